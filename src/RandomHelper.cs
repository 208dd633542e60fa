/*
 * Makes random strings from 62 letters and digits, drawing on one shared Random; a length of 0
 * gives an empty string and a negative length throws.
 */
namespace CALLANIX
{
    using System;
    using System.Linq;

    static class RandomHelper
    {
        static readonly Random Random = new Random();

        /// <summary>
        /// A string of length random letters and digits.
        /// </summary>
        public static string NextString(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            // Random is not thread-safe, so callers take turns on it under this lock.
            lock (Random)
            {
                return new string(Enumerable.Range(0, length).Select(i => chars[Random.Next(chars.Length)]).ToArray());
            }
        }
    }
}
