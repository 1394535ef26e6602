using System;
using FentaDex.Security;

namespace FentaDex.Example
{
    /// <summary>
    /// Hashes and checks a password, then round-trips a string through AES with a matched block size.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Prints each result.
        /// </summary>
        public static void Main()
        {
            var hash = Password.HashPasswordWithSha512("Correct-Horse-9", 10000);
            Console.WriteLine($"hash: {hash.Substring(0, 32)}... ({hash.Length} characters)");
            Console.WriteLine($"right password valid: {Password.ValidatePasswordWithSha512("Correct-Horse-9", hash, 10000)}");
            Console.WriteLine($"wrong password valid: {Password.ValidatePasswordWithSha512("wrong", hash, 10000)}");

            var key = Cryptography.GenerateUniqueKey(32);
            var cipherText = Cryptography.EncryptAESWithMatchedBlocksize("Hello, FentaDex!", key);
            Console.WriteLine($"encrypted: {cipherText}");
            Console.WriteLine($"decrypted: {Cryptography.DecryptAES(cipherText, key, matchBlockSize: true)}");
        }
    }
}
