/*
 * Tests that EncryptUtils Base64-encodes the GB2312 bytes of a string and decodes them back, and
 * that malformed input reaches the caller as FormatException.
 */
using System;
using Melverel.MB.Common.Security;
using Xunit;

namespace Melverel.MB.Common.Tests
{
    public class EncryptUtilsTests
    {
        [Fact]
        public void EncodesGB2312BytesAsBase64AndBack()
        {
            // "中文" is D6 D0 CE C4 in GB2312.
            Assert.Equal("1tDOxA==", EncryptUtils.EncodeBase64("中文"));
            Assert.Equal("中文", EncryptUtils.DecodeBase64("1tDOxA=="));
        }

        [Fact]
        public void InvalidBase64ReachesTheCaller()
        {
            Assert.Throws<FormatException>(() => EncryptUtils.DecodeBase64("not base64!"));
        }
    }
}
