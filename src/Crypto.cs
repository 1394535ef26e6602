/*
 * Wraps TripleDES and Rijndael encryption, SHA1 hashing and random string generation behind static
 * methods that take and return strings; the hex and MD5 helpers pass straight to FentaDex calls.
 * Both encrypt paths draw a random IV as text from GetUniqueKey, encrypt the UTF-8 plaintext and
 * Base64-encode the result. They then replace every "+" with "@@12" and put the IV characters in
 * front. The matching decrypt path undoes the replacement first, then takes the IV off the front
 * at a fixed length, so encrypt and decrypt must agree on key, mode and block-size choice.
 */
using System;
using System.Security.Cryptography;
using System.Text;

#pragma warning disable 1591

// ReSharper disable once CheckNamespace
public class Crypto
{
    /// <summary>
    /// Picks the alphabet GetUniqueKey draws from: AlphaNumeric is the 62 letters and digits,
    /// Extended the printable ASCII codes 32 to 126, and Full every code from 1 to 127. Every
    /// choice is single-byte under UTF-8, which the cipher methods rely on when they turn an IV of
    /// n characters into n bytes.
    /// </summary>
    [Obsolete("Use FentaDex.Security.Cryptography.CharacterSet")]
    public enum CharacterSet
    {
        AlphaNumeric = 0,
        Extended = 1,
        Full = 2,
    }

    [Obsolete("Use FentaDex.TypeCasting.Hex.ConvertStringToHex")]
    public static string ConvertStringToHex(string plainText)
    {
        return FentaDex.TypeCasting.Hex.ConvertStringToHex(plainText);
    }

    [Obsolete("Use FentaDex.TypeCasting.Hex.ConvertHexToString")]
    public static string ConvertHexToString(string hexText)
    {
        return FentaDex.TypeCasting.Hex.ConvertHexToString(hexText);
    }

    [Obsolete("Use FentaDex.Security.Hash.MD5Hash")]
    public static string GetMD5Hash(string dataToHash)
    {
        return FentaDex.Security.Hash.MD5Hash(dataToHash);
    }

    [Obsolete("Use FentaDex.Security.Hash.Sha1Hash")]
    public static string GetSha1Hash(string text, Encoding enc)
    {
        var data = enc.GetBytes(text);

        using var sha1 = new SHA1CryptoServiceProvider();
        var hashData = sha1.ComputeHash(data);
        // The 20-byte digest comes out as 40 uppercase hex digits, because BitConverter.ToString
        // writes uppercase pairs joined by dashes and the dashes are stripped.
        return BitConverter.ToString(hashData).Replace("-", "");
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptTripleDES")]
    public static string EncryptTripleDES(string plainText, string key)
    {
        return EncryptTripleDES(plainText, key, CharacterSet.AlphaNumeric, CipherMode.CBC);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptTripleDES")]
    public static string EncryptTripleDES(string plainText, string key, CharacterSet charSet)
    {
        return EncryptTripleDES(plainText, key, charSet, CipherMode.CBC);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptTripleDES")]
    private static string EncryptTripleDES(string plainText, string key, CharacterSet charSet, CipherMode cMode)
    {
        var tdes = new TripleDESCryptoServiceProvider();
        var hashProvider = new MD5CryptoServiceProvider();

        // The MD5 of the UTF-8 key is always 16 bytes, which is a valid TripleDES key size, so a
        // key string of any length works here.
        tdes.Key = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(key));

        // Eight ASCII characters give eight bytes, matching TripleDES's 64-bit block, which the IV
        // must fill exactly.
        var iv = GetUniqueKey(8, charSet);

        tdes.IV = Encoding.UTF8.GetBytes(iv);
        tdes.Mode = cMode;

        var encryptor = tdes.CreateEncryptor();
        var data = Encoding.UTF8.GetBytes(plainText);
        var encryptedData = Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        // The IV is prefixed after the substitution, so "@@12" only stands in for "+" inside the
        // Base64 part; DecryptTripleDES reads the first 8 characters back as the IV.
        encryptedData = iv + encryptedData.Replace("+", "@@12");

        tdes.Dispose();
        hashProvider.Dispose();
        encryptor.Dispose();

        return encryptedData;
    }

    [Obsolete("Use FentaDex.Security.Cryptography.DecryptTripleDES")]
    public static string DecryptTripleDES(string base64Text, string key)
    {
        return DecryptTripleDES(base64Text, key, CipherMode.CBC);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.DecryptTripleDES")]
    private static string DecryptTripleDES(string base64Text, string key, CipherMode cMode)
    {
        // "@@12" is turned back into "+" before the 8-character IV is split off; input shorter
        // than 8 characters makes Substring throw ArgumentOutOfRangeException.
        base64Text = base64Text.Replace("@@12", "+");
        var iv = base64Text.Substring(0, 8);
        base64Text = base64Text.Substring(8, base64Text.Length - 8);
        using var tdes = new TripleDESCryptoServiceProvider();
        using var hashProvider = new MD5CryptoServiceProvider();

        // Key hashing and IV decoding must mirror EncryptTripleDES; a wrong key usually shows up
        // as a CryptographicException from padding removal in TransformFinalBlock rather than as
        // garbled text.
        tdes.Key = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(key));
        tdes.Mode = cMode;
        tdes.IV = Encoding.UTF8.GetBytes(iv);

        using var decryptor = tdes.CreateDecryptor();
        var data = Convert.FromBase64String(base64Text);
        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptAES")]
    public static string EncryptAES(string plainText, string key)
    {
        return EncryptAES(plainText, key, CharacterSet.AlphaNumeric, CipherMode.CBC, false);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptAES")]
    public static string EncryptAES(string plainText, string key, CharacterSet charSet)
    {
        return EncryptAES(plainText, key, charSet, CipherMode.CBC, false);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptAESWithMatchedBlocksize")]
    public static string EncryptAESWithMatchedBlocksize(string plainText, string key)
    {
        return EncryptAES(plainText, key, CharacterSet.AlphaNumeric, CipherMode.CBC, true);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptAESWithMatchedBlocksize")]
    public static string EncryptAESWithMatchedBlocksize(string plainText, string key, CharacterSet charSet)
    {
        return EncryptAES(plainText, key, charSet, CipherMode.CBC, true);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.EncryptAES")]
    private static string EncryptAES(string plainText, string key, CharacterSet charSet, CipherMode cMode, bool matchBlockSize)
    {
        //Set preps
        var blockSizeBits = 256;
        // When BlockSize is left unset, as in the else branch below, RijndaelManaged uses a
        // 128-bit block, which the 16-byte IV fills; blockSizeBits only takes effect in the
        // matched branch.
        var iv = GetUniqueKey(16, charSet);

        if (matchBlockSize)
        {
            // The block and IV are sized from the key: a 32-character key gives a 256-bit block
            // and a 32-character IV, and a 24-character key gives 192 bits and 24 characters.
            blockSizeBits = key.Length * 8;
            iv = GetUniqueKey(blockSizeBits / 8, charSet);
        }

        // The key is used as its raw UTF-8 bytes without hashing, so it must be 16, 24 or 32
        // bytes; other sizes make the Key or BlockSize setter throw.
        var keyBytes = Encoding.UTF8.GetBytes(key);
        var data = Encoding.UTF8.GetBytes(plainText);

        RijndaelManaged aes;
        if (matchBlockSize)
        {
            aes = new RijndaelManaged
            {
                BlockSize = blockSizeBits,
                Key = keyBytes,
                Padding = PaddingMode.PKCS7,
                IV = Encoding.UTF8.GetBytes(iv),
                Mode = cMode
            };
        }
        else
        {
            aes = new RijndaelManaged
            {
                Key = keyBytes,
                Padding = PaddingMode.PKCS7,
                IV = Encoding.UTF8.GetBytes(iv),
                Mode = cMode
            };
        }

        var encryptor = aes.CreateEncryptor();

        //Encryption
        var encryptedData = encryptor.TransformFinalBlock(data, 0, data.Length);
        var base64Text = Convert.ToBase64String(encryptedData, 0, encryptedData.Length);
        // The output is the IV characters (16, or key.Length in matched mode) followed by the
        // altered Base64 text; DecryptAES splits on this layout and must be told the same
        // matchBlockSize.
        base64Text = iv + base64Text.Replace("+", "@@12");

        aes.Dispose();
        encryptor.Dispose();


        return base64Text;
    }

    [Obsolete("Use FentaDex.Security.Cryptography.DecryptAES")]
    public static string DecryptAES(string base64Text, string key)
    {
        return DecryptAES(base64Text, key, CipherMode.CBC, false);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.DecryptAES")]
    public static string DecryptAESWithMatchedBlocksize(string base64Text, string key)
    {
        return DecryptAES(base64Text, key, CipherMode.CBC, true);
    }

    private static string DecryptAES(string base64Text, string key, CipherMode cMode, bool matchBlockSize)
    {
        //Set preps
        base64Text = base64Text.Replace("@@12", "+");
        // The IV length is 16 by default and key.Length in matched mode, so text decrypted with
        // the other mode than it was encrypted with is split at the wrong place and fails.
        var iv = base64Text.Substring(0, 16);
        var blockSizeBits = 256;

        if (matchBlockSize)
        {
            blockSizeBits = key.Length * 8;
            iv = base64Text.Substring(0, key.Length);

            base64Text = base64Text.Substring(key.Length, base64Text.Length - key.Length);
        }
        else
        {
            base64Text = base64Text.Substring(16, base64Text.Length - 16);
        }


        var keyBytes = Encoding.UTF8.GetBytes(key);
        var data = Convert.FromBase64String(base64Text);

        RijndaelManaged aes;
        if (matchBlockSize)
        {
            aes = new RijndaelManaged
            {
                BlockSize = blockSizeBits,
                Key = keyBytes,
                Padding = PaddingMode.PKCS7,
                IV = Encoding.UTF8.GetBytes(iv),
                Mode = cMode
            };
        }
        else
        {
            aes = new RijndaelManaged
            {
                Key = keyBytes,
                Padding = PaddingMode.PKCS7,
                IV = Encoding.UTF8.GetBytes(iv),
                Mode = cMode
            };
        }

        // The using blocks dispose both the decryptor and the algorithm even when
        // TransformFinalBlock throws.
        using (aes)
        using (var decryptor = aes.CreateDecryptor())
        {
            //Decryption
            var result = decryptor.TransformFinalBlock(data, 0, data.Length);

            return Encoding.UTF8.GetString(result);
        }
    }

    [Obsolete("Use FentaDex.Security.Cryptography.GenerateUniqueKey")]
    public static string GetUniqueKey(int maxSize)
    {
        return GetUniqueKey(maxSize, CharacterSet.AlphaNumeric);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.GenerateUniqueKey")]
    public static string GetUniqueKey(int maxSize, bool useExtendedCharacters)
    {
        // true maps to Extended and false to AlphaNumeric; Full can only be reached through the
        // CharacterSet overload.
        return GetUniqueKey(maxSize, useExtendedCharacters ? CharacterSet.Extended : CharacterSet.AlphaNumeric);
    }

    [Obsolete("Use FentaDex.Security.Cryptography.GenerateUniqueKey")]
    public static string GetUniqueKey(int maxSize, CharacterSet charSet)
    {
        var sb = new StringBuilder();

        if (charSet == CharacterSet.Full)
        {
            for (var i = 1; i <= 127; i++)
            {
                sb.Append((char)i);
            }
        }
        else if (charSet == CharacterSet.Extended)
        {
            for (var i = 32; i <= 126; i++)
            {
                sb.Append((char)i);
            }
        }
        else
        {
            sb.Append("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890");
        }

        var chars = sb.ToString().ToCharArray();

        //get random bytes
        var data = new Byte[1];
        var crypto = new RNGCryptoServiceProvider();
        crypto.GetNonZeroBytes(data);

        data = new Byte[maxSize];
        // Each of the maxSize random non-zero bytes picks one character by remainder, so the
        // result has exactly maxSize characters. A size of 0 gives an empty string, and a negative
        // size makes the array allocation throw OverflowException.
        crypto.GetNonZeroBytes(data);

        sb = new StringBuilder(maxSize);
        foreach (var d in data)
        {
            sb.Append(chars[d % (chars.Length - 1)]);
        }

        crypto.Dispose();
        return sb.ToString();
    }
}
