/*
 * Reads and updates single named settings in the ConfigInfo table, one row per cName. Each call
 * builds a new connection from the registry-stored settings through
 * DBConnectionFactory.GetConnection, opens it, and closes it in a finally block. A value can pass
 * through EncryptUtils Base64, so a value written with EncryptMethod.Base64 must be read back with
 * the same method. Reads turn every failure into null outputs, while writes let database errors
 * reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Melverel.MB.Common.Security;

namespace Melverel.MB.Common.DB
{
    /// <summary>
    /// 用于对 ConfigInfo 表进行存取操作的公共类
    /// </summary>
    public class ConfigInfoAccess
    {
        /// <summary>
        /// Both outputs are null when the name is empty, when no row matches, or when anything
        /// throws. That includes a NULL column that makes GetString fail and stored text that is
        /// not valid Base64. When several rows share the name, only one is read.
        /// </summary>
        public static void GetKeyValue(string keyName, EncryptMethod encryptMethod, out string keyValue, out string keyType)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                keyValue = null;
                keyType = null;
            }
            else
            {
                SqlConnection cn = null;
                try
                {
                    cn = DBConnectionFactory.GetConnection();
                    SqlCommand cmd = cn.CreateCommand();
                    cmd.CommandText = @"select top 1 cValue, cType from ConfigInfo where cName=@keyName";
                    cmd.Parameters.AddWithValue("@keyName", keyName);
                    cn.Open();
                    SqlDataReader sdr = cmd.ExecuteReader();
                    if (sdr.Read())
                    {
                        int keyValueIdx = sdr.GetOrdinal("cValue");
                        int keyTypeIdx = sdr.GetOrdinal("cType");
                        // For an EncryptMethod other than None or Base64 the value comes back
                        // null, yet keyType is still filled from the row.
                        if (EncryptMethod.None == encryptMethod)
                        {
                            keyValue = sdr.GetString(keyValueIdx);
                        }
                        else if (EncryptMethod.Base64 == encryptMethod)
                        {
                            keyValue = EncryptUtils.DecodeBase64(sdr.GetString(keyValueIdx));
                        }
                        else
                        {
                            keyValue = null;
                        }

                        keyType = sdr.GetString(keyTypeIdx);
                    }
                    else
                    {
                        keyValue = null;
                        keyType = null;
                    }
                    sdr.Close();
                }
                catch (Exception)
                {
                    keyValue = null;
                    keyType = null;
                }
                finally
                {
                    if (null != cn)
                    {
                        cn.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing row only; a name with no row changes nothing because no insert is
        /// done. A database error is thrown to the caller.
        /// </summary>
        public static void SetKeyValue(string keyName, EncryptMethod encryptMethod, string keyValue, string keyType)
        {
            if (string.IsNullOrEmpty(keyName))
            {
                return;
            }

            // An empty type is replaced with KeyType.STRING, so cType is never written empty or
            // null.
            if (string.IsNullOrEmpty(keyType))
            {
                keyType = KeyType.STRING;
            }

            if (EncryptMethod.None == encryptMethod)
            {
            }
            else if (EncryptMethod.Base64 == encryptMethod)
            {
                keyValue = EncryptUtils.EncodeBase64(keyValue);
            }
            else
            {
                // An EncryptMethod other than None or Base64 returns here, so nothing is written
                // and no error is raised.
                return;
            }

            SqlConnection cn = null;
            try
            {
                cn = DBConnectionFactory.GetConnection();
                cn.Open();
                SqlCommand cmd = cn.CreateCommand();
                cmd.CommandText = @"update ConfigInfo set cValue=@keyValue, cType=@keyType where cName=@keyName";
                // The value's size follows its length, so a long Base64 value is not cut; the type
                // and name sizes are fixed at 20 and 30 characters.
                cmd.Parameters.Add("@keyValue", SqlDbType.NVarChar);
                cmd.Parameters.Add("@keyType", SqlDbType.NVarChar, 20);
                cmd.Parameters.Add("@keyName", SqlDbType.NVarChar, 30);
                cmd.Parameters["@keyValue"].Value = keyValue;
                cmd.Parameters["@keyType"].Value = keyType;
                cmd.Parameters["@keyName"].Value = keyName;
                // The affected row count is not checked, so the caller cannot tell whether a row
                // was changed.
                cmd.ExecuteNonQuery();
            }
            finally
            {
                if (null != cn)
                {
                    cn.Close();
                }
            }
        }
    }
}
