/*
 * Checks the DES helpers: round trips under the default and a custom IV, and what failed
 * decryption gives.
 */
using Xunit;

namespace AutoUpdate2.Tests
{
    public class EncryptTests
    {
        [Fact]
        public void DesRoundTripsAndRejectsOtherText()
        {
            const string xml = "<VersionInfo><Version>1.2.3</Version></VersionInfo>";
            Assert.Equal(xml, Encrypt.DesDecrypt(Encrypt.DesEncrypt(xml)));
            // Failed decryption returns an empty string instead of throwing, both for text that is
            // not ciphertext and for one sealed under another key.
            Assert.Equal("", Encrypt.DesDecrypt("not a ciphertext"));
            Assert.Equal("", Encrypt.DesDecrypt(new DES().DesEncrypt(xml, "other key")));
        }

        [Fact]
        public void DesWithOwnIvRoundTripsAndDiffersFromDefault()
        {
            var des = new DES(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            var secret = des.DesEncrypt("text", "key");
            Assert.Equal("text", des.DesDecrypt(secret, "key"));
            Assert.NotEqual(new DES().DesEncrypt("text", "key"), secret);
        }
    }
}
