using System;
using System.Linq;

namespace FentaDex.Security
{
    /// <summary>
    /// Salted, iterated password hashing. Each stored value is the salt followed by the hash, with
    /// no separator. Validation splits it by fixed lengths, so the same variant and loop count must
    /// be used to hash and to validate.
    /// </summary>
    public class Password
    {
        /// <summary>
        ///     Hash the plain text password utilizing variable loops with SHA256
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be hashed</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <returns>Returns the hashed password</returns>
        [Obsolete("Use HashPasswordWithHmac instead")]
        public static string HashPassword(string plainTextPassword, int hashLoops)
        {
            return HashPassword(plainTextPassword, hashLoops, false);
        }
        /// <summary>
        ///     Validates the plain text password to determine if it is valid against the correct password using SHA256
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be validated</param>
        /// <param name="correctHash">Hash that has been determined correct utilizing the InitialPasswordHash Function</param>
        /// <returns>returns true if valid and false if invalid</returns>
        [Obsolete("Use ValidatePasswordWithHmac instead")]
        public static bool ValidatePassword(string plainTextPassword, string correctHash, int hashLoops)
        {
            return ValidatePassword(plainTextPassword, correctHash, hashLoops, false);
        }
        /// <summary>
        ///     Hash the plain text password utilizing variable loops with SHA512
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be hashed</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <returns>Returns the hashed password</returns>
        [Obsolete("Use HashPasswordWithSha512 instead")]
        public static string HashPasswordWithSHA512(string plainTextPassword, int hashLoops)
        {
            return HashPassword(plainTextPassword, hashLoops, true);
        }

        /// <summary>
        ///     Validates the plain text password to determine if it is valid against the correct password using SHA512
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be validated</param>
        /// <param name="correctHash">Hash that has been determined correct utilizing the InitialPasswordHash Function</param>
        /// <returns>returns true if valid and false if invalid</returns>
        [Obsolete("Use ValidatePasswordWithSha512 instead")]
        public static bool ValidatePasswordWithSHA512(string plainTextPassword, string correctHash, int hashLoops)
        {
            return ValidatePassword(plainTextPassword, correctHash, hashLoops, true);
        }

        /// <summary>
        ///     Hash the plain text password utilizing variable loops with SHA512
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be hashed</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <returns>Returns the hashed password</returns>
        public static string HashPasswordWithSha512(string plainTextPassword, int hashLoops)
        {
            return HashPassword(plainTextPassword, hashLoops, true);
        }

        /// <summary>
        ///     Validates the plain text password to determine if it is valid against the correct password using SHA512
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be validated</param>
        /// <param name="correctHash">Hash that has been determined correct utilizing the InitialPasswordHash Function</param>
        /// <returns>returns true if valid and false if invalid</returns>
        public static bool ValidatePasswordWithSha512(string plainTextPassword, string correctHash, int hashLoops)
        {
            return ValidatePassword(plainTextPassword, correctHash, hashLoops, true);
        }
        public static string HashPasswordUsingSha256(string toHash, string salt, int hashLoops)
        {
            // Counts below 10,000 are rejected, and exactly 10,000 is accepted.
            if (hashLoops < 10000)
            {
                throw new Exception("Invalid Hash Loop Value.  Must be greater than 10,000");
            }
            return Hash.Sha256Hash(toHash, salt, hashLoops);
        }
        public static string HashPasswordUsingSha512(string toHash, string salt, int hashLoops)
        {
            if (hashLoops < 10000)
            {
                throw new Exception("Invalid Hash Loop Value.  Must be greater than 10,000");
            }
            return Hash.Sha512Hash(toHash, salt, hashLoops);
        }
        /// <summary>
        ///     Hash the plain text password utilizing variable loops with SHA256 (false) or SHA512 (true)
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be hashed</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <param name="use512">use SHA512 if true, use SHA256 if false</param>
        /// <returns>Returns the hashed password</returns>
        private static string HashPassword(string plainTextPassword, int hashLoops, bool use512)
        {
            // The salt argument is 64 for SHA512 and 32 for SHA256. Validation reads the first 128
            // or 64 characters as salt, so the salt string produced must be exactly that long.
            var salt = Hash.GenerateRandomSalt(use512 ? 64 : 32);
            // The salt is both prefixed to the password and passed separately to the hash.
            var hash = use512
                ? HashPasswordUsingSha512(salt + plainTextPassword, salt, hashLoops)
                : HashPasswordUsingSha256(salt + plainTextPassword, salt, hashLoops);
            return salt + hash;
        }

        /// <summary>
        ///     Validates the plain text password to determine if it is valid against the correct password using SHA256 (false) or
        ///     SHA512 (true)
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be validated</param>
        /// <param name="correctHash">Hash that has been determined correct utilizing the InitialPasswordHash Function</param>
        /// <param name="hashLoops">number cycles of hashing</param>
        /// <param name="useSHA512">SHA512 or SHA256</param>
        /// <returns>returns true or false</returns>
        private static bool ValidatePassword(string plainTextPassword, string correctHash, int hashLoops, bool useSHA512)
        {
            // 128 is the shortest stored value for either variant: 64 salt plus 64 hash for
            // SHA256, or 128 salt plus the hash for SHA512. A null correctHash throws
            // NullReferenceException here.
            if (correctHash.Length < 128)
            {
                throw new ArgumentException("Correct Hash must be at least 128 characters!");
            }

            var salt = correctHash.Substring(0, useSHA512 ? 128 : 64);

            // SHA512 takes everything after the salt. SHA256 takes exactly 64 characters, so
            // anything past position 128 is ignored.
            var correctPassword = useSHA512 ? correctHash.Substring(128) : correctHash.Substring(64, 64);

            var validationHash = useSHA512
                ? HashPasswordUsingSha512(salt + plainTextPassword, salt, hashLoops)
                : HashPasswordUsingSha256(salt + plainTextPassword, salt, hashLoops);

            // The comparison is ordinal, so case matters and culture rules do not apply.
            return string.CompareOrdinal(correctPassword, validationHash) == 0;
        }

        /// <summary>
        ///     Hash the plain text password utilizing variable loops with HmacSHA512
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be hashed</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <returns>Returns the hashed password</returns>
        public static string HashPasswordWithHmac(string plainTextPassword, int hashLoops)
        {
            // Always uses the HMAC-SHA512 variant, so hashLoops must be at least 30,000.
            return HashPasswordWithHmac(plainTextPassword, hashLoops, true);
        }

        /// <summary>
        ///     Validates the plain text password to determine if it is valid against the correct password using HmacSHA512
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be validated</param>
        /// <param name="correctHash">Hash that has been determined correct utilizing the InitialPasswordHash Function</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <returns>returns true if valid and false if invalid</returns>
        public static bool ValidatePasswordWithHmac(string plainTextPassword, string correctHash, int hashLoops)
        {
            // Must be given the same loop count that was used to hash, or the result is false even
            // for the right password.
            return ValidatePasswordWithHmac(plainTextPassword, correctHash, hashLoops, true);
        }
        public static string HashPasswordUsingHmacSha256(string toHash, string salt, int hashLoops)
        {
            if (hashLoops < 10000)
            {
                throw new Exception("Invalid Hash Loop Value.  Must be greater than 10,000");
            }
            return Hash.HmacSha256Hash(toHash, salt, hashLoops);
        }
        public static string HashPasswordUsingHmacSha512(string toHash, string salt, int hashLoops)
        {
            // This variant needs at least 30,000 loops, more than the 10,000 the others require.
            if (hashLoops < 30000)
            {
                throw new Exception("Invalid Hash Loop Value.  Must be greater than 30,000");
            }
            return Hash.HmacSha512Hash(toHash, salt, hashLoops);
        }
        /// <summary>
        ///     Hash the plain text password utilizing variable loops with HmacSHA256 (false) or HmacSHA512 (true)
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be hashed</param>
        /// <param name="hashLoops">Number of times to loop through the hash</param>
        /// <param name="use512">use HmacSHA512 if true, use HmacSHA256 if false</param>
        /// <returns>Returns the hashed password</returns>
        private static string HashPasswordWithHmac(string plainTextPassword, int hashLoops, bool use512)
        {
            // Same layout as HashPassword, so the 128 and 64 character split in validation relies
            // on the salt string being that long.
            var salt = Hash.GenerateRandomSalt(use512 ? 64 : 32);
            var hash = use512
                ? HashPasswordUsingHmacSha512(salt + plainTextPassword, salt, hashLoops)
                : HashPasswordUsingHmacSha256(salt + plainTextPassword, salt, hashLoops);
            return salt + hash;
        }

        /// <summary>
        ///     Validates the plain text password to determine if it is valid against the correct password using HmacSHA256
        ///     (false) or HmacSHA512 (true)
        /// </summary>
        /// <param name="plainTextPassword">Password in plain text to be validated</param>
        /// <param name="correctHash">Hash that has been determined correct utilizing the InitialPasswordHash Function</param>
        /// <param name="hashLoops">number cycles of hashing</param>
        /// <param name="use512">HmacSHA512 or HmacSHA256</param>
        /// <returns>returns true or false</returns>
        private static bool ValidatePasswordWithHmac(string plainTextPassword, string correctHash, int hashLoops,
            bool use512)
        {
            if (correctHash.Length < 128)
            {
                throw new ArgumentException("Correct Hash must be at least 128 characters!");
            }

            var salt = correctHash.Substring(0, use512 ? 128 : 64);

            // SHA512 takes the rest of the string after the salt. SHA256 takes exactly the 64
            // characters after its salt.
            var correctPassword = use512 ? correctHash.Substring(128) : correctHash.Substring(64, 64);

            var validationHash = use512
                ? HashPasswordUsingHmacSha512(salt + plainTextPassword, salt, hashLoops)
                : HashPasswordUsingHmacSha256(salt + plainTextPassword, salt, hashLoops);

            return string.CompareOrdinal(correctPassword, validationHash) == 0;
        }

        /// <param name="password">Password</param>
        /// <param name="minimumLength">The minimum number of characters in length that must be met in order for the password to pass.</param>
        /// <returns>true if minimum length and complexity checks pass, otherwise false.</returns>
        public static bool CheckPasswordStrength(string password, int minimumLength)
        {
            // A null password throws. Length counts UTF-16 code units, so a character outside the
            // BMP counts as two.
            if (password.Length < minimumLength)
            {
                return false;
            }

            // Only ASCII letters and digits count. Accented or other non-ASCII letters fall into
            // no class.
            var hasUpper = password.Any(IsUpperCase);
            var hasLower = password.Any(IsLowerCase);
            var hasDigit = password.Any(IsDigit);
            var hasSymbol = password.Any(IsSymbol);

            // For example, "abcDEF12" has upper, lower and digit, which gives 3 and passes.
            var characterTypesUsed = Convert.ToInt32(hasUpper) + Convert.ToInt32(hasLower) + Convert.ToInt32(hasDigit) +
                                     Convert.ToInt32(hasSymbol);

            // Any three of the four classes are enough.
            return characterTypesUsed >= 3;
        }

        private static bool IsLowerCase(char c)
        {
            return c >= 'a' && c <= 'z';
        }

        private static bool IsUpperCase(char c)
        {
            return c >= 'A' && c <= 'Z';
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static bool IsSymbol(char c)
        {
            // Symbols are the printable ASCII codes 33 to 126 minus letters and digits, so space
            // and non-ASCII characters never count.
            return c > 32 && c < 127 && !IsDigit(c) && !IsLowerCase(c) && !IsUpperCase(c);
        }

        /// <summary>
        /// Requires all four character classes and checks no length.
        /// </summary>
        private static bool IsValidPassword(string password)
        {
            return password.Any(IsLowerCase)
                   && password.Any(IsUpperCase)
                   && password.Any(IsDigit)
                   && password.Any(IsSymbol);
        }
    }
}
