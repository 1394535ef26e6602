/*
 * Checks FentaDex.Security: TripleDES and AES round trips for strings, streams and files, random
 * keys and salts, fixed digests, and the password hashing rules. Each case encrypts or hashes,
 * then decrypts or validates, and compares the result with the input or a fixed expected value.
 * The assembly attribute below turns off parallel runs for every test class in this assembly,
 * including those that start gateway and SMTP processes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FentaDex.Security;
using FentaDex.TypeCasting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FentaDex.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// The key has 32 characters, the longest AES key length in bytes.
        /// </summary>
        private const string Key = "0123456789abcdefghijABCDEFGHIJ12";

        private static byte[] Data()
        {
            // 10007 bytes make 625 full 16-byte AES blocks plus 7 bytes, so the last block is only
            // partly filled and the padding must be removed exactly.
            var data = new byte[10007];
            // The fixed seed gives the same bytes on every call, so the stream and file tests use
            // identical input.
            new Random(7).NextBytes(data);
            return data;
        }

        [Fact]
        public void TripleDesRoundTrips()
        {
            var cipherText = Cryptography.EncryptTripleDES("secret text", "any key");
            // NotEqual shows that the text was changed, and the round trip then needs the same
            // key.
            Assert.NotEqual("secret text", cipherText);
            Assert.Equal("secret text", Cryptography.DecryptTripleDES(cipherText, "any key"));
            Assert.Equal("secret text", Cryptography.DecryptTripleDES(Cryptography.EncryptTripleDES("secret text", "any key", Cryptography.CharacterSet.Extended), "any key"));
        }

        /// <summary>
        /// Keys of 16, 24 and 32 characters, the three AES key lengths in bytes. Ciphertext from
        /// the matched-block-size encryption must be decrypted with matchBlockSize: true.
        /// </summary>
        [Theory]
        [InlineData("0123456789abcdef")]
        [InlineData("0123456789abcdef01234567")]
        [InlineData(Key)]
        public void AesRoundTripsWithMatchedBlockSize(string key)
        {
            var cipherText = Cryptography.EncryptAESWithMatchedBlocksize("Hello, AES!", key);
            Assert.Equal("Hello, AES!", Cryptography.DecryptAES(cipherText, key, matchBlockSize: true));
            Assert.Equal("Hello, AES!", Cryptography.DecryptAES(Cryptography.EncryptAES("Hello, AES!", key), key));
        }

        [Fact]
        public async Task StreamsDecryptToTheExactBytes()
        {
            var data = Data();
            // ToByteArray comes from FentaDex.TypeCasting. The sync, async and byte-array variants
            // are each decrypted by their own counterpart.
            var encrypted = Cryptography.EncryptStreamAes(new MemoryStream(data), Key);
            Assert.NotEqual(data, encrypted.ToByteArray());
            Assert.Equal(data, Cryptography.DecryptStreamAes(encrypted, Key).ToByteArray());

            var encryptedAsync = await Cryptography.EncryptStreamAesAsync(new MemoryStream(data), Key);
            Assert.Equal(data, (await Cryptography.DecryptStreamAesAsync(encryptedAsync, Key)).ToByteArray());

            var encryptedBytes = Cryptography.EncryptStreamAesToByteArray(new MemoryStream(data), Key);
            Assert.Equal(data, Cryptography.DecryptStreamAesToByteArray(new MemoryStream(encryptedBytes), Key));
        }

        [Fact]
        public async Task FilesDecryptToTheExactBytes()
        {
            var data = Data();
            // GetTempFileName creates each file empty, and the encryptions below write over them.
            var source = Path.GetTempFileName();
            var encrypted = Path.GetTempFileName();
            var decrypted = Path.GetTempFileName();
            File.WriteAllBytes(source, data);

            Cryptography.EncryptFileAes(source, encrypted, Key);
            Assert.NotEqual(data, File.ReadAllBytes(encrypted));
            Cryptography.DecryptFileAes(encrypted, decrypted, Key);
            Assert.Equal(data, File.ReadAllBytes(decrypted));
            Assert.Equal(data, Cryptography.DecryptFileAesToStream(encrypted, Key).ToByteArray());

            await Cryptography.EncryptFileAesAsync(source, encrypted, Key);
            await Cryptography.DecryptFileAesAsync(encrypted, decrypted, Key);
            Assert.Equal(data, File.ReadAllBytes(decrypted));
            // The stream result is written to disk, so DecryptFileAesToStreamAsync reads a file
            // produced by the stream path.
            File.WriteAllBytes(encrypted, (await Cryptography.EncryptFileAesToStreamAsync(source, Key)).ToByteArray());
            Assert.Equal(data, (await Cryptography.DecryptFileAesToStreamAsync(encrypted, Key)).ToByteArray());
        }

        [Fact]
        public void UniqueKeysUseTheirCharacterSet()
        {
            var alphaNumeric = Cryptography.GenerateUniqueKey(64);
            Assert.Equal(64, alphaNumeric.Length);
            Assert.True(alphaNumeric.All(char.IsLetterOrDigit));
            // Passing true gives printable ASCII from 32 to 126, CharacterSet.Full gives codes
            // from 1 to 127, and the default gives only letters and digits.
            Assert.True(Cryptography.GenerateUniqueKey(64, true).All(c => c >= 32 && c <= 126));
            Assert.True(Cryptography.GenerateUniqueKey(64, Cryptography.CharacterSet.Full).All(c => c >= 1 && c <= 127));
            // Two 64-character keys are expected to differ, so keys change from call to call.
            Assert.NotEqual(alphaNumeric, Cryptography.GenerateUniqueKey(64));
        }

        [Fact]
        public void HashesMatchKnownValues()
        {
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", Hash.MD5Hash("hello"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Hash.MD5Hash(""));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hash.Sha1Hash("abc", Encoding.UTF8));
            // The third argument is an iteration count, and the SHA-256 and HMAC results are
            // lowercase hex.
            Assert.Equal("1b8069ef8b3e9870e89eae045a7f0936a78078dcea07ae4f6d372d6b391c1b5d", Hash.Sha256Hash("abc", "salt", 3));
            Assert.Equal("85b0ea8f62246cca5571e14761c7a8bff53118ca006fa6ab1b513aae4bd915f02078e7d3a3d76488c165de039cda5ba0d063c8bc89f586d28253e6db7c004d7c", Hash.Sha512Hash("abc", "salt", 3));
            Assert.Equal("a9e89d67e29a3bc4e8ccdd755dacefa74ce21eaa879c40ab8d1ad4dd503ce23a", Hash.HmacSha256Hash("abc", "salt", 3));
            Assert.Equal("6bde1e02189d26afbf0f620cee41f918ba5f9560e96a340f38eea3b28f28570f21d09672600d01e67493aa91ff21633b4f4da19ce9827be5cb6e78ac9fa58c00", Hash.HmacSha512Hash("abc", "salt", 3));
            var salt = Hash.GenerateRandomSalt(32);
            // 32 salt bytes come out as 64 lowercase hex digits, two per byte.
            Assert.Matches("^[0-9a-f]{64}$", salt);
            Assert.NotEqual(salt, Hash.GenerateRandomSalt(32));
        }

        [Fact]
        public void PasswordsHashAndValidate()
        {
            var sha512 = Password.HashPasswordWithSha512("Pa55word!", 10000);
            // SHA-512 hashes are 256 characters long and SHA-256 ones 128. Two hashes of the same
            // password are expected to differ.
            Assert.Equal(256, sha512.Length);
            Assert.True(Password.ValidatePasswordWithSha512("Pa55word!", sha512, 10000));
            Assert.False(Password.ValidatePasswordWithSha512("pa55word!", sha512, 10000));
            Assert.NotEqual(sha512, Password.HashPasswordWithSha512("Pa55word!", 10000));

            var hmac = Password.HashPasswordWithHmac("Pa55word!", 30000);
            Assert.True(Password.ValidatePasswordWithHmac("Pa55word!", hmac, 30000));
            Assert.False(Password.ValidatePasswordWithHmac("Pa55word?", hmac, 30000));

            var sha256 = Password.HashPassword("Pa55word!", 10000);
            Assert.Equal(128, sha256.Length);
            Assert.True(Password.ValidatePassword("Pa55word!", sha256, 10000));
            // Validation must use the hash's own iteration count, so 10001 fails.
            Assert.False(Password.ValidatePassword("Pa55word!", sha256, 10001));
        }

        [Fact]
        public void PasswordRulesThrow()
        {
            // All three validators refuse a stored hash of 127 characters with ArgumentException.
            Assert.Throws<ArgumentException>(() => Password.ValidatePasswordWithSha512("x", new string('a', 127), 10000));
            Assert.Throws<ArgumentException>(() => Password.ValidatePasswordWithHmac("x", new string('a', 127), 30000));
            Assert.Throws<ArgumentException>(() => Password.ValidatePassword("x", new string('a', 127), 10000));
            // Assert.Throws matches the exact exception type, so these expect a plain Exception.
            // The limits are below 10000 iterations for SHA-256, SHA-512 and HMAC-SHA256, and
            // below 30000 for HMAC-SHA512 and HashPasswordWithHmac.
            Assert.Throws<Exception>(() => Password.HashPasswordUsingSha256("x", "salt", 9999));
            Assert.Throws<Exception>(() => Password.HashPasswordUsingSha512("x", "salt", 9999));
            Assert.Throws<Exception>(() => Password.HashPasswordUsingHmacSha256("x", "salt", 9999));
            Assert.Throws<Exception>(() => Password.HashPasswordUsingHmacSha512("x", "salt", 29999));
            Assert.Throws<Exception>(() => Password.HashPasswordWithHmac("x", 29999));
            // At an allowed count, the password hash equals Hash.Sha512Hash with the same salt and
            // count.
            Assert.Equal(Hash.Sha512Hash("x", "salt", 10000), Password.HashPasswordUsingSha512("x", "salt", 10000));
        }

        /// <summary>
        /// "Abcdef1" fails on length, 7 being below 8, and "abcdefgh1" has only lowercase letters
        /// and digits. "ABCD efgh" is expected to be weak although it mixes cases and a space. Each
        /// strong case has at least eight characters and three of: uppercase, lowercase, digit and
        /// symbol.
        /// </summary>
        [Theory]
        [InlineData("Abcdefg1", 8, true)]
        [InlineData("abcdefg!1", 8, true)]
        [InlineData("Abcdef1", 8, false)]
        [InlineData("abcdefgh1", 8, false)]
        [InlineData("ABCD efgh", 8, false)]
        public void PasswordStrengthNeedsLengthAndThreeTypes(string password, int minimumLength, bool strong)
        {
            Assert.Equal(strong, Password.CheckPasswordStrength(password, minimumLength));
        }
    }
}
