/*
 * Extension helpers that concatenate two byte arrays into a new array, the first array's bytes
 * followed by the second's, and that read a whole stream into a byte array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FentaDex.TypeCasting
{
    public static class Byte
    {
        public static byte[] Combine(this byte[] firstArray, byte[] secondArray)
        {
            var arrayCombined = new byte[firstArray.Length + secondArray.Length];
            Buffer.BlockCopy(firstArray, 0, arrayCombined, 0, firstArray.Length);
            Buffer.BlockCopy(secondArray, 0, arrayCombined, firstArray.Length, secondArray.Length);

            return arrayCombined;
        }
        
        public static byte[] ToByteArray(this Stream inputStream)
        {
            using (var ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end and leaves the stream open,
                // positioned at its end.
                inputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
