using System;
using System.Security.Cryptography;
using System.Text;

namespace FentaDex.Security
{
    /// <summary>
    /// Hashing class for producing many different types of hashes
    /// Simple Hashes are useful for determining if something has changed
    /// Secure Hashes can be salted and hashed an arbitrary number of times so passwords are secured
    /// Salting protects from rainbow attacks
    /// Hashing a password an arbitrary number of times reduces the brute force attack potential
    /// </summary>
    public class Hash
    {
        /// <summary>
        /// Simple MD5 hash used for comparisions
        /// </summary>
        /// <param name="dataToHash">The data being hashed</param>
        /// <returns>An MD5 Hash</returns>
        public static string MD5Hash(string dataToHash)
        {
            // Output is always 32 lowercase hex characters, two per byte of the 16-byte digest. A
            // null input throws from Encoding.GetBytes.
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] data = Encoding.UTF8.GetBytes(dataToHash);
            byte[] md5Hash = md5.ComputeHash(data);

            md5.Dispose();
            return TypeCasting.Hex.BytesToHex(md5Hash);
        }

        /// <summary>
        /// Sha1 Hash
        /// </summary>
        /// <param name="text">The data to be hashed</param>
        /// <param name="enc">The Encoding to use</param>
        /// <returns>The Encoded Sha Hash</returns>
        public static string Sha1Hash(string text, Encoding enc)
        {
            var buffer = enc.GetBytes(text);
            using var sha1 = new SHA1CryptoServiceProvider();
            // BitConverter gives upper-case hex, so this 40-character result differs in case from
            // the lower-case BytesToHex output used by the other methods.
            return BitConverter.ToString(sha1.ComputeHash(buffer)).Replace("-", "");
        }

        /// <summary>
        /// Hmac SHA 256 Hash
        /// </summary>
        /// <param name="toHash">The data to be hashed</param>
        /// <param name="salt">The salt to use</param>
        /// <param name="hashLoops">The number of times to perform hash operations</param>
        /// <returns>An Encoded Hmac SHA 256 Hash</returns>
        public static string HmacSha256Hash(string toHash, string salt, int hashLoops = 0)
        {
            var buffer = Encoding.UTF8.GetBytes(toHash);
            var saltBuffer = Encoding.UTF8.GetBytes(salt);
            // The UTF-8 salt is the HMAC key and, in every extra round, also a prefix of the data
            // being hashed.
            using (var hmac = new HMACSHA256(saltBuffer))
            {
                buffer = hmac.ComputeHash(buffer);

                // A hashLoops of zero or less leaves the single keyed hash. Each extra round
                // rehashes the salt followed by the previous 32-byte digest, and the result is 64
                // hex characters.
                if (hashLoops > 0)
                {
                    for (var i = 0; i < hashLoops; i++)
                    {
                        buffer = hmac.ComputeHash(Combine(saltBuffer, buffer));
                    }
                }

                return TypeCasting.Hex.BytesToHex(buffer);
            }
        }

        /// <summary>
        /// Hmac SHA 512 Hash
        /// </summary>
        /// <param name="toHash">the data to be hashed</param>
        /// <param name="salt">the salt to use</param>
        /// <param name="hashLoops">The number of times to perform additional hashing</param>
        /// <returns>an encoded Hmac SHA 512 hash</returns>
        public static string HmacSha512Hash(string toHash, string salt, int hashLoops)
        {
            var buffer = Encoding.UTF8.GetBytes(toHash);
            var saltBuffer = Encoding.UTF8.GetBytes(salt);
            using (var hmac = new HMACSHA512(saltBuffer))
            {
                buffer = hmac.ComputeHash(buffer);

                // Same scheme as HmacSha256Hash with a 64-byte digest, giving 128 hex characters.
                if (hashLoops > 0)
                {
                    for (var i = 0; i < hashLoops; i++)
                    {
                        buffer = hmac.ComputeHash(Combine(saltBuffer, buffer));
                    }
                }

                return TypeCasting.Hex.BytesToHex(buffer);
            }
        }

        /// <summary>
        /// SHA 256 Hash
        /// </summary>
        /// <param name="toHash">data to be hashed</param>
        /// <param name="salt">the salt to use</param>
        /// <param name="hashLoops">The number of times you wish to hash the data</param>
        /// <returns>a 256 bit SHA hash</returns>
        public static string Sha256Hash(string toHash, string salt, int hashLoops)
        {
            var buffer = Encoding.UTF8.GetBytes(toHash);
            var saltBuffer = Encoding.UTF8.GetBytes(salt);
            using (var sha256 = new SHA256Managed())
            {
                // hash first time to avoid Null String Hack
                buffer = sha256.ComputeHash(buffer);

                // With hashLoops of zero or less the salt is never used, so the result depends on
                // toHash alone.
                for (var i = 0; i < hashLoops; i++)
                {
                    buffer = sha256.ComputeHash(Combine(saltBuffer, buffer));
                }
                // One more hash follows the loop here but not in Sha512Hash. Stored values depend
                // on this, so the two are not interchangeable.
                return TypeCasting.Hex.BytesToHex(sha256.ComputeHash(buffer));
            }
        }

        /// <summary>
        /// SHA 512 Hash
        /// </summary>
        /// <param name="toHash">the data to be hashed</param>
        /// <param name="salt">the salt to use</param>
        /// <param name="hashLoops">the number of times to apply hashing operations</param>
        /// <returns>an encoded SHA 512 Hash</returns>
        public static string Sha512Hash(string toHash, string salt, int hashLoops)
        {
            var buffer = Encoding.UTF8.GetBytes(toHash);
            var saltBuffer = Encoding.UTF8.GetBytes(salt);
            using (var sha512 = new SHA512Managed())
            {
                // hash first time to avoid Null String Hack
                buffer = sha512.ComputeHash(buffer);

                for (var i = 0; i < hashLoops; i++)
                {
                    buffer = sha512.ComputeHash(Combine(saltBuffer, buffer));
                }
            }

            // 128 lowercase hex characters, with no final extra hash, unlike Sha256Hash.
            return TypeCasting.Hex.BytesToHex(buffer);
        }

        /// <summary>
        /// Combines two arrays
        /// </summary>
        /// <param name="firstArray">First byte string</param>
        /// <param name="secondArray">Second byte string</param>
        /// <returns>the combined byte array</returns>
        private static byte[] Combine(byte[] firstArray, byte[] secondArray)
        {
            // The order is first then second. The hash methods pass the salt first, and swapping
            // the arguments changes every result.
            byte[] result = new byte[firstArray.Length + secondArray.Length];
            Buffer.BlockCopy(firstArray, 0, result, 0, firstArray.Length);
            Buffer.BlockCopy(secondArray, 0, result, firstArray.Length, secondArray.Length);
            return result;
        }

        /// <summary>
        /// Generates the Salt used by the hash
        /// </summary>
        /// <param name="size">Size of the Salt</param>
        /// <returns>The Salt</returns>
        public static string GenerateRandomSalt(int size)
        {
            using var rngCrypto = new RNGCryptoServiceProvider();
            // Returns 2 * size hex characters, e.g. size 16 gives 32. Size 0 gives an empty
            // string, and a negative size throws on array creation.
            var salt = new byte[size];
            rngCrypto.GetBytes(salt);

            return TypeCasting.Hex.BytesToHex(salt);

        }
    }
}
