/*
 * Checks the older Crypto and PasswordHash classes: hex conversion, digests, symmetric round trips
 * in each character set, random keys, and salted password hashes with iteration counts.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace FentaDex.Tests
{
    public class LegacyTests
    {
        [Fact]
        public void CryptoConvertsHashesAndEncrypts()
        {
            Assert.Equal("48692021", Crypto.ConvertStringToHex("Hi !"));
            Assert.Equal("Hi !", Crypto.ConvertHexToString("48692021"));
            // "é" encodes to two bytes and "€" to three, so the hex is taken from UTF-8 bytes and
            // written in lowercase.
            Assert.Equal("c3a9e282ac", Crypto.ConvertStringToHex("\u00e9\u20ac"));
            Assert.Equal("\u00e9\u20ac", Crypto.ConvertHexToString("c3a9e282ac"));
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", Crypto.GetMD5Hash("hello"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Crypto.GetMD5Hash(""));
            // SHA-1 is expected in uppercase hex, while the MD5 values above are lowercase.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Crypto.GetSha1Hash("abc", Encoding.UTF8));
            Assert.Equal("plain", Crypto.DecryptTripleDES(Crypto.EncryptTripleDES("plain", "key"), "key"));
            Assert.Equal("plain", Crypto.DecryptTripleDES(Crypto.EncryptTripleDES("plain", "key", Crypto.CharacterSet.Extended), "key"));
            // The key has 24 characters, one of the AES key lengths in bytes.
            var key = "0123456789abcdef01234567";
            Assert.Equal("plain", Crypto.DecryptAES(Crypto.EncryptAES("plain", key), key));
            Assert.Equal("plain", Crypto.DecryptAES(Crypto.EncryptAES("plain", key, Crypto.CharacterSet.Extended), key));
            Assert.Equal("plain", Crypto.DecryptAESWithMatchedBlocksize(Crypto.EncryptAESWithMatchedBlocksize("plain", key), key));
            Assert.Equal("plain", Crypto.DecryptAESWithMatchedBlocksize(Crypto.EncryptAESWithMatchedBlocksize("plain", key, Crypto.CharacterSet.Full), key));
            Assert.True(Crypto.GetUniqueKey(40).All(char.IsLetterOrDigit));
            Assert.Equal(40, Crypto.GetUniqueKey(40, true).Length);
        }

        [Fact]
        public void PasswordHashValidatesSha256AndSha512()
        {
            // Hashing and validating are given the same iteration count.
            var sha256 = PasswordHash.HashPassword("secret", 50);
            Assert.True(PasswordHash.ValidatePassword("secret", sha256, 50));
            Assert.False(PasswordHash.ValidatePassword("Secret", sha256, 50));
            Assert.True(PasswordHash.ValidatePassword("secret", PasswordHash.HashPassword("secret")));

            var sha512 = PasswordHash.HashPasswordWithSHA512("secret");
            Assert.Equal(256, sha512.Length);
            Assert.True(PasswordHash.ValidatePasswordWithSHA512("secret", sha512));
            // Validating the default-count hash at 5000 must fail, so the default is not 5000. Yet
            // a hash made with 10 iterations is expected to validate at 1024.
            Assert.False(PasswordHash.ValidatePasswordWithSHA512("secret", sha512, 5000));
            Assert.True(PasswordHash.ValidatePasswordWithSHA512("secret", PasswordHash.HashPasswordWithSHA512("secret", 10), 1024));
            // A stored hash that is too short throws ArgumentException instead of returning false.
            Assert.Throws<System.ArgumentException>(() => PasswordHash.ValidatePassword("secret", "short"));
        }
    }
}
