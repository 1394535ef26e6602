using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace FentaDex.Security
{
    public class Cryptography
    {
        /// <summary>
        /// AlphaNumeric is 62 letters and digits, Extended is codes 32–126 and Full is codes 1–127.
        /// All are ASCII, so a generated IV of n chars is always n UTF-8 bytes, which the IV
        /// lengths here depend on.
        /// </summary>
        public enum CharacterSet
        {
            AlphaNumeric,
            Extended,
            Full
        }
        #region String Encryption/Decryption

        /// <summary>
        /// Encrypts a plain text string to 3DES Base64 encoded cipher text
        /// </summary>
        /// <param name="plainText">Plain Text (Decrypted) to encrypt</param>
        /// <param name="key">Secret key to use</param>
        /// <returns>Encrypted Base64 Encoded Cipher Text</returns>
        public static string EncryptTripleDES(string plainText, string key)
        {
            return EncryptTripleDES(plainText, key, CharacterSet.AlphaNumeric, CipherMode.CBC);
        }
        public static string EncryptTripleDES(string plainText, string key, CharacterSet charSet)
        {
            return EncryptTripleDES(plainText, key, charSet, CipherMode.CBC);
        }
        private static string EncryptTripleDES(string plainText, string key, CharacterSet charSet, CipherMode cMode)
        {
            var tripleDes = new TripleDESCryptoServiceProvider();
            var md5 = new MD5CryptoServiceProvider();
            // MD5 always yields 16 bytes, whatever the key string's length, so 3DES runs with a
            // two-part 16-byte key.
            tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            // 8 ASCII chars give 8 IV bytes, the 3DES block size.
            var iv = GenerateUniqueKey(8, charSet);
            tripleDes.IV = Encoding.UTF8.GetBytes(iv);
            tripleDes.Mode = cMode;
            var tripleDesEncryptor = tripleDes.CreateEncryptor();
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // Example: a 5-byte plain text pads to one 8-byte block and 12 Base64 chars, so the
            // result is 8 IV chars plus 12, or more when "+" is expanded to "@@12".
            string encryptedText = Convert.ToBase64String(tripleDesEncryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length));
            encryptedText = iv + (encryptedText.Replace("+", "@@12"));
            tripleDes.Dispose();
            md5.Dispose();
            tripleDesEncryptor.Dispose();
            return encryptedText;
        }

        /// <summary>
        /// Decrypts a Base64 Encoded 3DES enrypted string to the original plain text
        /// </summary>
        /// <param name="base64Text">Bas64 Encoded and encrypted 3DES</param>
        /// <param name="key">Secret key to use to decrypt</param>
        /// <returns>Plain Text</returns>
        public static string DecryptTripleDES(string base64Text, string key)
        {
            return DecryptTripleDES(base64Text, key, CipherMode.CBC);
        }
        private static string DecryptTripleDES(string base64Text, string key, CipherMode cMode)
        {
            // The "@@12" replacement must be undone before the IV is split off and before Base64
            // decoding, or the lengths and alphabet no longer match.
            base64Text = base64Text.Replace("@@12", "+");
            // The first 8 chars are the IV that EncryptTripleDES wrote. An input shorter than 8
            // chars throws here.
            var iv = base64Text.Substring(0, 8);
            base64Text = base64Text.Substring(8, base64Text.Length - 8);
            using var tripleDesCryptoService = new TripleDESCryptoServiceProvider();
            using var md5CryptoService = new MD5CryptoServiceProvider();
            tripleDesCryptoService.Key = md5CryptoService.ComputeHash(Encoding.UTF8.GetBytes(key));
            tripleDesCryptoService.Mode = cMode;
            tripleDesCryptoService.IV = Encoding.UTF8.GetBytes(iv);
            using var decryptor = tripleDesCryptoService.CreateDecryptor();
            var bytes = Convert.FromBase64String(base64Text);
            return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(bytes, 0, bytes.Length));
        }

        /// <summary>
        /// Encrypts a plain text string to AES 256 Base64 encoded cipher text
        /// </summary>
        /// <param name="plainText">Plain Text (Decrypted) to encrypt</param>
        /// <param name="key">Secret key to use</param>
        /// <returns>Encrypted Base64 Encoded Cipher Text</returns>
        public static string EncryptAES(string plainText, string key, CharacterSet charSet = CharacterSet.AlphaNumeric, CipherMode cMode = CipherMode.CBC, bool matchBlockSize = false)
        {
            // 16 ASCII chars give the 16 IV bytes that a 128-bit block needs.
            string iv = GenerateUniqueKey(16, charSet);
            // This 256 is only applied when matchBlockSize is true. Otherwise the provider keeps
            // its default 128-bit block, which matches the 16-byte IV.
            var blockSize = 256;
            if (matchBlockSize)
            {
                // Example: a 24-char key gives a 192-bit block and a 24-char IV. This assumes an
                // ASCII key, so that the char count equals the byte count.
                blockSize = key.Length * 8;
                iv = GenerateUniqueKey(blockSize / 8, charSet);
            }
            var keyArray = Encoding.UTF8.GetBytes(key);
            var toEncryptArray = Encoding.UTF8.GetBytes(plainText);
            var ivArray = Encoding.UTF8.GetBytes(iv);

            var resultArray = EncryptAesByteArray(toEncryptArray, keyArray, ivArray, blockSize, charSet,  cMode, matchBlockSize);
            var encryptedText = Convert.ToBase64String(resultArray, 0, resultArray.Length);
            // Example: "hello" pads to 16 bytes, which is 24 Base64 chars, so the output is 40
            // chars, plus 3 more for each "+" that is replaced.
            encryptedText = iv + (encryptedText.Replace("+", "@@12"));

            return encryptedText;
        }

        /// <summary>
        /// The block size and IV length follow the key length. Decrypt with DecryptAES and
        /// matchBlockSize set to true, using the same key.
        /// </summary>
        public static string EncryptAESWithMatchedBlocksize(string plainText, string key, CharacterSet charSet = CharacterSet.AlphaNumeric)
        {
            return EncryptAES(plainText,key,charSet,CipherMode.CBC,true);
        }

        /// <summary>
        /// Encrypts a Byte array with AES
        /// </summary>
        /// <param name="toEncryptArray">byte array to encrypt</param>
        /// <param name="keyArray">Secret key to use</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="charSet">Full, Extended, AlphaNumeric</param>
        /// <param name="cMode">Cipher Modes</param>
        /// <param name="matchBlockSize">Match the Key length 128, 192 or 256</param>
        /// <returns>Encrypted Byte Array</returns>
        private static byte[] EncryptAesByteArray(
            byte[] toEncryptArray,
            byte[] keyArray,
            byte[] iv,
            int blockSize,
            CharacterSet charSet,
            CipherMode cMode,
            bool matchBlockSize)
        {
            RijndaelManaged rijndael;

            // Without matchBlockSize the key must still be 16, 24 or 32 bytes, or the Key setter
            // throws.
            if (!matchBlockSize)
            {
                rijndael = new RijndaelManaged
                {
                    Key = keyArray,
                    Padding = PaddingMode.PKCS7,
                    IV = iv,
                    Mode = cMode
                };
            }
            else
            {
                // Setting BlockSize discards any IV already set, so BlockSize must come before IV
                // in this initializer.
                rijndael = new RijndaelManaged
                {
                    BlockSize = blockSize, Key = keyArray, Padding = PaddingMode.PKCS7, IV = iv, Mode = cMode
                };
            }

            using (rijndael)
            using (var encryptor = rijndael.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
        }

        /// <summary>
        /// Decrypt a 256 AES encrypted string (encrypted using EncryptAES(plainText, key))
        /// </summary>
        /// <param name="base64Text">encrypted string to decrypt</param>
        /// <param name="key">your secret key</param>
        /// <returns>decrypted string</returns>
        public static string DecryptAES(string base64Text, string key, CipherMode cMode = CipherMode.CBC, bool matchBlockSize = false)
        {
            base64Text = base64Text.Replace("@@12", "+");
            var iv = base64Text.Substring(0, 16);
            var blockSize = 256;

            if (matchBlockSize)
            {
                blockSize = key.Length * 8;
                // The IV length here is taken from the key, so decryption only lines up if the key
                // is as long as the one used to encrypt.
                iv = base64Text.Substring(0, key.Length);
                base64Text = base64Text.Substring(key.Length, base64Text.Length - key.Length);
            }
            else
            {
                // The IV occupies the first 16 chars, as EncryptAES writes it when matchBlockSize
                // is false.
                base64Text = base64Text.Substring(16, base64Text.Length - 16);
            }

            var keyArray = Encoding.UTF8.GetBytes(key);
            var toDecryptArray = Convert.FromBase64String(base64Text);

            var ivArray = Encoding.UTF8.GetBytes(iv);

            var resultArray = DecryptAesByteArray(toDecryptArray, keyArray, ivArray, blockSize, cMode, matchBlockSize);
            return Encoding.UTF8.GetString(resultArray);
        }

        /// <summary>
        /// Decrypts a byte array to a byte array.
        /// </summary>
        /// <param name="encryptedArray">byte array to decrypt</param>
        /// <param name="keyArray">secret key</param>
        /// <param name="iv">Initialization Vector</param>
        /// <param name="cMode">Cipher Mode - for security use default</param>
        /// <param name="matchBlockSize">Match the Key size</param>
        /// <returns>a decrypted byte array</returns>
        private static byte[] DecryptAesByteArray(byte[] encryptedArray, byte[] keyArray, byte[] iv, int blockSize, CipherMode cMode, bool matchBlockSize)
        {
            RijndaelManaged rijndael;

            if (!matchBlockSize)
            {
                rijndael = new RijndaelManaged
                {
                    Key = keyArray,
                    Padding = PaddingMode.PKCS7,
                    IV = iv,
                    Mode = cMode
                };
            }
            else
            {
                // BlockSize must stay ahead of IV here too, because setting it clears the IV.
                rijndael = new RijndaelManaged
                {
                    BlockSize = blockSize, Key = keyArray, Padding = PaddingMode.PKCS7, IV = iv, Mode = cMode
                };
            }

            using (rijndael)
            using (var decryptor = rijndael.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(encryptedArray, 0, encryptedArray.Length);
            }
        }
        #endregion

        #region File Encryption / Decryption

        /// <summary>
        /// Will encrypt a file to AES Encyption
        /// </summary>
        /// <param name="fileToEncrypt">the parameter is the File you want to encrypt</param>
        /// <param name="key">the key for encryption file must be 16, 24 or 32 characters long</param>
        /// <returns>the encrypted Stream</returns>
        public static Stream EncryptFileAesToStream(string fileToEncrypt, string key)
        {
            // The file can be closed on return because the result is already fully buffered in a
            // MemoryStream.
            using (var file = File.Open(fileToEncrypt, FileMode.Open))
            {
                return EncryptStreamAes(file, key);
            }
        }

        /// <summary>
        /// Will decrypt a file to a Stream in memory
        /// </summary>
        /// <param name="encryptedFile">encrypted file to decrypt</param>
        /// <param name="key">encryption key</param>
        /// <returns>the decrypted Stream</returns>
        public static Stream DecryptFileAesToStream(string encryptedFile, string key)
        {
            // DecryptStreamAes disposes the stream it is given through its CryptoStream, so this
            // using closes an already-closed file.
            using (var file = File.Open(encryptedFile, FileMode.Open))
            {
                return DecryptStreamAes(file, key);
            }
        }

        /// <summary>
        /// Encrypts a file and returns the result in a Memory Stream
        /// </summary>
        /// <param name="fileToEncrypt">the parameter is the File you want to encrypt</param>
        /// <param name="key">the key for encryption file must be 16, 24 or 32 characters long</param>
        /// <returns>Encrypted File</returns>
        public static async Task<Stream> EncryptFileAesToStreamAsync(string fileToEncrypt, string key)
        {
            using (var file = File.Open(fileToEncrypt, FileMode.Open))
            {
                return await EncryptStreamAesAsync(file, key);
            }
        }

        /// <summary>
        /// Decrypts an encrypted file and returns the result in a Memory Stream
        /// </summary>
        /// <param name="encryptedFile">encrypted file to decrypt</param>
        /// <param name="key">encryption key</param>
        /// <returns>Decrypted File</returns>
        public static async Task<Stream> DecryptFileAesToStreamAsync(string encryptedFile, string key)
        {
            using (var file = File.Open(encryptedFile, FileMode.Open))
            {
                return await DecryptStreamAesAsync(file, key);
            }
        }

        /// <summary>
        /// Will encrypt a file to AES Encyption and saves it to the given path
        /// </summary>
        /// <param name="fileToEncrypt">the parameter is the File you want to encrypt</param>
        /// <param name="saveLocation">the location to save the encrypted file</param>
        /// <param name="key">the key for encryption file must be 16, 24 or 32 characters long</param>
        /// <returns>an encrypted file is saved in the specified path</returns>
        public static void EncryptFileAes(string fileToEncrypt, string saveLocation, string key)
        {
            // The whole encrypted file is held in memory before it is written. Any existing file
            // at saveLocation is replaced.
            SaveStreamToDisk(EncryptFileAesToStream(fileToEncrypt, key), saveLocation);
        }

        /// <summary>
        /// Will decrypt a file to a Stream in memory and save it to the given path
        /// </summary>
        /// <param name="encryptedFile">encrypted file to decrypt</param>
        /// <param name="saveLocation">the location to save the decrypted file</param>
        /// <param name="key">encryption key</param>
        public static void DecryptFileAes(string encryptedFile, string saveLocation, string key)
        {
            SaveStreamToDisk(DecryptFileAesToStream(encryptedFile, key), saveLocation);
        }

        /// <summary>
        /// Will encrypt a file to AES Encyption and saves it to the given path asynchronously
        /// </summary>
        /// <param name="fileToEncrypt">the parameter is the File you want to encrypt</param>
        /// <param name="saveLocation">the location to save the encrypted file</param>
        /// <param name="key">the key for encryption file must be 16, 24 or 32 characters long</param>
        /// <returns>an encrypted file is saved in the specified path</returns>
        public static async Task EncryptFileAesAsync(string fileToEncrypt, string saveLocation, string key)
        {
            await SaveStreamToDiskAsync(await EncryptFileAesToStreamAsync(fileToEncrypt, key), saveLocation);
        }

        /// <summary>
        /// Will decrypt a file to a Stream in memory and save it to the given path asynchronously
        /// </summary>
        /// <param name="encryptedFile">encrypted file to decrypt</param>
        /// <param name="saveLocation">the location to save the decrypted file</param>
        /// <param name="key">encryption key</param>
        /// <returns>a decrypted file is saved in the specified path</returns>
        public static async Task DecryptFileAesAsync(string encryptedFile, string saveLocation, string key)
        {
            await SaveStreamToDiskAsync(await DecryptFileAesToStreamAsync(encryptedFile, key), saveLocation);
        }

        private static void SaveStreamToDisk(Stream inputStream, string saveLocation)
        {
            // The stream is rewound so that it is written in full, whatever its current position.
            // It must be seekable. The caller keeps ownership and it is not disposed here.
            inputStream.Seek(0, SeekOrigin.Begin);
            // FileMode.Create truncates an existing file. FileShare.None keeps others from opening
            // it until the copy ends.
            using (var outputStream = new FileStream(saveLocation, FileMode.Create,
                FileAccess.Write, FileShare.None, 4096, true))
            {
                inputStream.CopyTo(outputStream);
            }
        }

        private static async Task SaveStreamToDiskAsync(Stream inputStream, string saveLocation)
        {
            inputStream.Seek(0, SeekOrigin.Begin);
            using (var outputStream = new FileStream(saveLocation, FileMode.Create,
                FileAccess.Write, FileShare.None, 4096, true))
            {
                await inputStream.CopyToAsync(outputStream);
            }
        }
        #endregion

        #region Stream Encryption / Decryption

        /// <summary>
        /// Encrypt a Stream to an AES 256 bit encrypted output Byte Array
        /// </summary>
        /// <param name="streamToEncrypt">Stream to encrypt</param>
        /// <param name="key">Secret Key</param>
        /// <returns>the encrypted output as a byte array</returns>
        public static byte[] EncryptStreamAesToByteArray(Stream streamToEncrypt, string key)
        {
            var msByteArray = TypeCasting.Byte.ToByteArray(streamToEncrypt);

            // Full-set chars are codes 1–127, so 16 chars are 16 bytes and form a valid 128-bit
            // AES IV.
            var iv = GenerateUniqueKey(16, CharacterSet.Full);

            var keyArray = Encoding.UTF8.GetBytes(key);

            var ivArray = Encoding.UTF8.GetBytes(iv);

            // The 256 is ignored because matchBlockSize is false, so this runs AES with a 128-bit
            // block in CBC mode.
            var results = EncryptAesByteArray(msByteArray, keyArray, ivArray, 256, CharacterSet.Full, CipherMode.CBC, false);

            return TypeCasting.Byte.Combine(ivArray, results);
        }

        /// <summary>
        /// Decrypt a Stream that has been encrypted with EncryptStreamAESToByteArray and return a decrypted byte array
        /// </summary>
        /// <param name="streamToDecrypt">encrypted Stream to decrypt</param>
        /// <param name="key">Secret Key</param>
        /// <returns>decrypted </returns>
        public static byte[] DecryptStreamAesToByteArray(Stream streamToDecrypt, string key)
        {
            var msByteArray = TypeCasting.Byte.ToByteArray(streamToDecrypt);

            var keyArray = Encoding.UTF8.GetBytes(key);

            // Setup our ivArray from the byte array
            var ivArray = new byte[16];
            // The input must hold at least 16 bytes: the IV, then the cipher text.
            Buffer.BlockCopy(msByteArray, 0, ivArray, 0, 16);

            // Setup our toDecrypt data array from the remainder of the byte aray
            var toDecryptArray = new byte[msByteArray.Length - 16];
            Buffer.BlockCopy(msByteArray, 16, toDecryptArray, 0, msByteArray.Length - 16);

            return DecryptAesByteArray(toDecryptArray, keyArray, ivArray, 256, CipherMode.CBC, false);
        }
        /// <summary>
        /// Encrypt a Stream, outputs a Stream
        /// </summary>
        /// <param name="inputStream">Stream to encrypt</param>
        /// <param name="key">Secret Key</param>
        /// <returns>the encrypted Stream</returns>
        public static Stream EncryptStreamAes(Stream inputStream, string key)
        {
            // The whole stream is encrypted from the start, not from its current position, so it
            // must be seekable.
            inputStream.Seek(0, SeekOrigin.Begin);
            
            var iv = GenerateUniqueKey(16, CharacterSet.Full);
            
            var keyArray = Encoding.UTF8.GetBytes(key);

            var ivArray = Encoding.UTF8.GetBytes(iv);

            Stream outputStream = new MemoryStream();
            
            // The IV is written in clear as the first 16 bytes. The Decrypt stream methods read it
            // back from there.
            outputStream.Write(ivArray, 0, ivArray.Length);

            // Setting KeySize discards any key already set, so it must precede Key. key.Length * 8
            // must equal the key's byte length: 16, 24 or 32 ASCII chars.
            var aesProvider = new AesCryptoServiceProvider
            {
                Padding = PaddingMode.PKCS7,
                KeySize = key.Length * 8,
                BlockSize = 128,
                Key = keyArray,
                IV = ivArray,
                Mode = CipherMode.CBC
            };

            try
            {
                using var encryptor = aesProvider.CreateEncryptor();
                // leaveOpen is true so that disposing the CryptoStream leaves the returned
                // MemoryStream usable.
                using var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write, true);

                inputStream.CopyTo(cryptoStream, 4096);

                if (!cryptoStream.HasFlushedFinalBlock)
                {
                    // The last padded block must be written before the rewind below. Otherwise
                    // disposal would flush it at position 0 and overwrite the IV. Once flushed,
                    // disposal writes nothing more.
                    cryptoStream.FlushFinalBlock();
                }
                
                outputStream.Seek(0, SeekOrigin.Begin);

                return outputStream;
            }
            finally
            {
                // Only the provider is released. The caller owns the returned stream and must
                // dispose it.
                aesProvider?.Dispose();
            }
        }

        /// <summary>
        /// Encrypt a Stream asynchronously, outputs a Stream
        /// </summary>
        /// <param name="inputStream">Stream to encrypt</param>
        /// <param name="key">Secret Key</param>
        /// <returns>the encrypted Stream</returns>
        public static async Task<Stream> EncryptStreamAesAsync(Stream inputStream, string key)
        {
            // Same layout and order of steps as EncryptStreamAes: IV first, flush the final block,
            // then rewind.
            inputStream.Seek(0, SeekOrigin.Begin);

            var iv = GenerateUniqueKey(16, CharacterSet.Full);

            var keyArray = Encoding.UTF8.GetBytes(key);

            var ivArray = Encoding.UTF8.GetBytes(iv);

            Stream outputStream = new MemoryStream();

            await outputStream.WriteAsync(ivArray, 0, ivArray.Length);

            var aesProvider = new AesCryptoServiceProvider
            {
                Padding = PaddingMode.PKCS7,
                KeySize = key.Length * 8,
                BlockSize = 128,
                Key = keyArray,
                IV = ivArray,
                Mode = CipherMode.CBC
            };

            try
            {
                using var encryptor = aesProvider.CreateEncryptor();
                using var cryptoStream = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Write, true);

                await inputStream.CopyToAsync(cryptoStream, 4096);

                if (!cryptoStream.HasFlushedFinalBlock)
                {
                    cryptoStream.FlushFinalBlock();
                }

                outputStream.Seek(0, SeekOrigin.Begin);
                
                return outputStream;
            }
            finally
            {
                aesProvider?.Dispose();
            }
        }

        /// <summary>
        /// Decrypt a Stream that has been AES Encrypted
        /// </summary>
        /// <param name="inputStream">Encrypted Stream to decrypt</param>
        /// <param name="key">Secret Key</param>
        /// <returns>the decrypted stream</returns>
        public static Stream DecryptStreamAes(Stream inputStream, string key)
        {
            var keyArray = Encoding.UTF8.GetBytes(key);

            var ivArray = new byte[16];

            inputStream.Seek(0, SeekOrigin.Begin);
            // This leaves the position at 16, so the CryptoStream below reads only the cipher
            // text.
            inputStream.Read(ivArray, 0, 16);

            Stream outputStream = new MemoryStream();

            using (var aesProvider = new AesCryptoServiceProvider()
            {
                Padding = PaddingMode.PKCS7, KeySize = key.Length * 8, BlockSize = 128, Key = keyArray, IV = ivArray, Mode = CipherMode.CBC
            })
            {
                // The CryptoStream is not told to leave its source open, so disposing it also
                // closes inputStream.
                using (var cryptoStream = new CryptoStream(inputStream, aesProvider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    cryptoStream.CopyTo(outputStream, 4096);
                    // The stream is rewound so the caller reads the plain text from the start. The
                    // caller owns it.
                    outputStream.Seek(0, SeekOrigin.Begin);
                    return outputStream;
                }
            }
        }

        /// <summary>
        /// Decrypt a Stream that has been AES Encrypted asynchronously
        /// </summary>
        /// <param name="inputStream">Encrypted Stream to decrypt</param>
        /// <param name="key">Secret Key</param>
        /// <returns>the decrypted stream</returns>
        public static async Task<Stream> DecryptStreamAesAsync(Stream inputStream, string key)
        {
            var keyArray = Encoding.UTF8.GetBytes(key);

            var ivArray = new byte[16];

            inputStream.Seek(0, SeekOrigin.Begin);
            // Same layout as DecryptStreamAes: 16 IV bytes, then cipher text from position 16.
            await inputStream.ReadAsync(ivArray, 0, 16);

            Stream outputStream = new MemoryStream();

            using (var aesProvider = new AesCryptoServiceProvider()
            {
                Padding = PaddingMode.PKCS7, KeySize = key.Length * 8, BlockSize = 128, Key = keyArray, IV = ivArray, Mode = CipherMode.CBC
            })
            {
                using (var cryptoStream = new CryptoStream(inputStream, aesProvider.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    await cryptoStream.CopyToAsync(outputStream, 4096);
                    outputStream.Seek(0, SeekOrigin.Begin);

                    return outputStream;
                }
            }
        }
        #endregion

        #region Random Key generator
        /// <summary>
        /// Generates a Unique Key.
        /// </summary>
        /// <param name="maxSize">Maximum Size of the Key</param>
        /// <returns>Unique Key</returns>
        public static string GenerateUniqueKey(int maxSize)
        {
            // AlphaNumeric keeps the key free of symbols and of Base64's "+" and "/".
            return GenerateUniqueKey(maxSize, CharacterSet.AlphaNumeric);
        }

        /// <summary>
        /// Generates a Unique Key.
        /// </summary>
        /// <param name="maxSize">Maximum Size of the Key</param>
        /// <param name="useExtendedCharacters">True allows symbols not included in Base64 character set</param>
        /// <returns>Unique Key</returns>
        public static string GenerateUniqueKey(int maxSize, bool useExtendedCharacters)
        {
            return GenerateUniqueKey(maxSize, useExtendedCharacters ? CharacterSet.Extended : CharacterSet.AlphaNumeric);
        }
        /// <summary>
        /// Generates a Unique Key.
        /// </summary>
        /// <param name="maxSize">Maximum Size of the Key</param>
        /// <param name="charSet">AlphaNumeric 62 characters, Extended 95 printable characters, Full 127 character set</param>
        /// <returns>Unique Key</returns>
        public static string GenerateUniqueKey(int maxSize, CharacterSet charSet)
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
            char[] chars = sb.ToString().ToCharArray();
            byte[] data = new byte[1];
            var crypto = new RNGCryptoServiceProvider();
            crypto.GetNonZeroBytes(data);
            data = new byte[maxSize];
            // GetNonZeroBytes gives values 1–255, one per output char, from a cryptographic
            // source.
            crypto.GetNonZeroBytes(data);
            var result = new StringBuilder(maxSize);
            foreach (byte b in data)
            {
                // The index is always below chars.Length - 1, so it stays in range. Example:
                // AlphaNumeric has 62 chars, so b = 200 gives 200 % 61 = 17, which is 'r'.
                result.Append(chars[b % (chars.Length - 1)]);
            }

            crypto.Dispose();
            return result.ToString();
        }
        #endregion
    }
}
