/*
 * Converts text to and from Base64 through its GB2312 bytes, for example abc to YWJj; the storage
 * code uses it for stored passwords.
 */
using System;
using System.Text;

namespace Melverel.MB.Common.Security
{
    public class EncryptUtils
    {
        public static string EncodeBase64(string code)
        {
            string encode = "";
            string charSet = "gb2312";
            byte[] bytes = Encoding.GetEncoding(charSet).GetBytes(code);
            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }
            return encode;
        }

        public static string DecodeBase64(string code)
        {
            string decode = "";
            string charSet = "gb2312";
            // Input that is not valid Base64 throws FormatException here, outside the try, so the
            // caller gets the error rather than the input back.
            byte[] bytes = Convert.FromBase64String(code);
            try
            {
                decode = Encoding.GetEncoding(charSet).GetString(bytes);
            }
            catch
            {
                decode = code;
            }
            return decode;
        }
    }
}
