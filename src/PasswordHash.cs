/*
 * Produces salted, iterated SHA-256 or SHA-512 password hashes as one lowercase hex string, with
 * the random salt first and the digest after, and checks a password against such a string. Hashing
 * and validation share Sha256Hex and Sha512Hex, and the salt goes in as the UTF-8 bytes of its hex
 * text. A stored hash validates only when it is checked with the same algorithm and an equivalent
 * loop count. The one-argument SHA-256 overloads use one loop, and the one-argument SHA-512
 * overloads use defaultLoops.
 */
using System;
using System.Security.Cryptography;
using System.Text;

// ReSharper disable once CheckNamespace
public class PasswordHash
{

    /// <summary>
    /// Loop count for the one-argument SHA-512 overloads; hashes made with one value stop
    /// validating through those overloads if it changes.
    /// </summary>
    private const int defaultLoops = 4157;


    #region SHA256 methods


    [Obsolete("**NO LONGER VALID** - Use new FentaDex.Security.Password.HashPassword")]
    public static string HashPassword(string plainTextPassword)
    {
        return HashPassword(plainTextPassword, 1, false);
    }

    [Obsolete("Use FentaDex.Security.Password.HashPassword")]
    public static string HashPassword(string plainTextPassword, int hashLoops)
    {
        return HashPassword(plainTextPassword, hashLoops, false);
    }



    [Obsolete("**NO LONGER VALID** - Use FentaDex.Security.Password.HashPasswordWithSHA512")]
    public static string HashPasswordWithSHA512(string plainTextPassword)
    {
        return HashPassword(plainTextPassword, defaultLoops, true);
    }

    [Obsolete("Use FentaDex.Security.Password.HashPasswordWithSHA512")]
    public static string HashPasswordWithSHA512(string plainTextPassword, int hashLoops)
    {
        return HashPassword(plainTextPassword, hashLoops, true);
    }

    private static string HashPassword(string plainTextPassword, int hashLoops, bool useSHA512)
    {
        var stringSalt = GetRandomSalt(useSHA512);
        var hashedPassword = "";

        if (useSHA512)
        {
            hashedPassword = Sha512Hex(stringSalt + plainTextPassword, stringSalt, hashLoops);
        }
        else
        {
            hashedPassword = Sha256Hex(stringSalt + plainTextPassword, stringSalt, hashLoops);
        }

        // SHA-256 gives 64 salt hex characters plus a 64-character digest (128 in all), and
        // SHA-512 gives 128 plus 128 (256 in all); ValidatePassword splits the string at these
        // offsets.
        return stringSalt + hashedPassword;
    }


    [Obsolete("**NO LONGER VALID** - Use FentaDex.Security.Password.ValidatePassword")]
    public static bool ValidatePassword(string plainTextPassword, string correctHash)
    {
        return ValidatePassword(plainTextPassword, correctHash, 1, false);
    }

    [Obsolete("Use FentaDex.Security.Password.ValidatePassword")]
    public static bool ValidatePassword(string plainTextPassword, string correctHash, int hashLoops)
    {
        return ValidatePassword(plainTextPassword, correctHash, hashLoops, false);
    }



    [Obsolete("Use FentaDex.Security.Password.ValidatePasswordWithSHA512")]
    public static bool ValidatePasswordWithSHA512(string plainTextPassword, string correctHash)
    {
        return ValidatePassword(plainTextPassword, correctHash, defaultLoops, true);
    }

    [Obsolete("Use FentaDex.Security.Password.ValidatePasswordWithSHA512")]
    public static bool ValidatePasswordWithSHA512(string plainTextPassword, string correctHash, int hashLoops)
    {
        return ValidatePassword(plainTextPassword, correctHash, hashLoops, true);
    }

    private static bool ValidatePassword(string plainTextPassword, string correctHash, int hashLoops, bool useSHA512)
    {
        // For SHA-256, characters past 128 are ignored. A SHA-512 string of 128 to 255 characters
        // passes this check, but its shorter digest part makes the comparison return false.
        if (correctHash.Length < 128)
        {
            throw new ArgumentException("Correct Hash must be at least 128 characters!");
        }

        var stringSalt = "";
        if (useSHA512)
        {
            stringSalt = correctHash.Substring(0, 128);
        }
        else
        {
            stringSalt = correctHash.Substring(0, 64);
        }

        var databaseHash = "";
        if (useSHA512)
        {
            databaseHash = correctHash.Substring(128);
        }
        else
        {
            databaseHash = correctHash.Substring(64, 64);
        }

        var hashedPassword = "";
        if (useSHA512)
        {
            hashedPassword = Sha512Hex(stringSalt + plainTextPassword, stringSalt, hashLoops);
        }
        else
        {
            hashedPassword = Sha256Hex(stringSalt + plainTextPassword, stringSalt, hashLoops);
        }

        // Ordinal comparison is case-sensitive, matching the lowercase hex that BytesToHex writes.
        return string.CompareOrdinal(databaseHash, hashedPassword) == 0;
    }

    private static string Sha256Hex(string toHash, string salt, int hashLoops)
    {
        // The steps are: hash(salt + password text), then hashLoops rounds of hash(salt bytes
        // followed by the previous digest), then one final plain hash. Counts below 1 are treated
        // as 1.
        if (hashLoops < 1)
        {
            hashLoops = 1;
        }

        var convertedToHash = Encoding.UTF8.GetBytes(toHash);
        var currSalt = Encoding.UTF8.GetBytes(salt);

        using (var sha256 = new SHA256Managed())
        {
            convertedToHash = sha256.ComputeHash(convertedToHash);

            for (int i = 0; i < hashLoops; i++)
            {
                convertedToHash = sha256.ComputeHash(Combine(currSalt, convertedToHash));
            }

            return BytesToHex(sha256.ComputeHash(convertedToHash));
        }
    }

    private static string Sha512Hex(string toHash, string salt, int hashLoops)
    {
        // Counts below 1024 are raised to 1024, so 10 or 500 loops give the same hash as 1024;
        // unlike Sha256Hex, no extra hash follows the loop.
        if (hashLoops < 1024)
        {
            hashLoops = 1024;
        }

        var convertedToHash = Encoding.UTF8.GetBytes(toHash);
        var currSalt = Encoding.UTF8.GetBytes(salt);

        using (var sha512 = new SHA512Managed())
        {
            convertedToHash = sha512.ComputeHash(convertedToHash);

            for (int i = 0; i < hashLoops; i++)
            {
                convertedToHash = sha512.ComputeHash(Combine(currSalt, convertedToHash));
            }
        }

        return BytesToHex(convertedToHash);
    }

    private static byte[] Combine(byte[] firstArray, byte[] secondArray)
    {
        var arrayCombined = new byte[firstArray.Length + secondArray.Length];
        Buffer.BlockCopy(firstArray, 0, arrayCombined, 0, firstArray.Length);
        Buffer.BlockCopy(secondArray, 0, arrayCombined, firstArray.Length, secondArray.Length);
        return arrayCombined;
    }

    private static string GetRandomSalt(bool use512)
    {
        // 32 random bytes for SHA-256 and 64 for SHA-512 become 64 and 128 hex characters.
        var numBytes = use512 ? 64 : 32;

        using var rng = new RNGCryptoServiceProvider();
        var salt = new byte[numBytes];
        rng.GetBytes(salt);
        return BytesToHex(salt);
    }

    private static string BytesToHex(byte[] toConvert)
    {
        var hex = new StringBuilder(toConvert.Length * 2);
        foreach (var b in toConvert)
            hex.Append(b.ToString("x2"));

        return hex.ToString();
    }


    #endregion


}
