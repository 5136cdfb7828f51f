/*
 * Builds new byte arrays from existing ones by copying, leaving the inputs unchanged.
 */
using System;
using System.Collections.Generic;

namespace EvbeDex.Ftp
{
    public class FtpHelper
    {
        /// <summary>
        /// Concatenates in list order, using one pass to size the result and one to copy; [1,2] and
        /// [3] give [1,2,3], and an empty list gives an empty array.
        /// </summary>
        public static byte[] GetTotalBytes(List<byte[]> bytesList)
        {
            int totalLength = 0;
            foreach (byte[] bytes in bytesList)
            {
                totalLength += bytes.Length;
            }

            byte[] totalBytes = new byte[totalLength];
            int currentIndex = 0;
            foreach (byte[] bytes in bytesList)
            {
                Array.Copy(bytes, 0, totalBytes, currentIndex, bytes.Length);
                currentIndex += bytes.Length;
            }

            return totalBytes;
        }

        /// <summary>
        /// Returns a new array holding the prefix followed by the target.
        /// </summary>
        public static byte[] PrefixBytes(byte[] prefixBytes, byte[] targetBytes)
        {
            byte[] newBytes = new byte[prefixBytes.Length + targetBytes.Length];

            Array.Copy(prefixBytes, 0, newBytes, 0, prefixBytes.Length);
            Array.Copy(targetBytes, 0, newBytes, prefixBytes.Length, targetBytes.Length);

            return newBytes;
        }

    }
}
