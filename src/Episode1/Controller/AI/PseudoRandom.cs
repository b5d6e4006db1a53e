/*
 * Random integers drawn from the platform's cryptographic generator.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace BrariTro.Episode1.Controller.AI
{
    public class PseudoRandom
    {
        private RandomNumberGenerator generator;
        private byte[] data;

        public PseudoRandom()
        {
            generator = new RNGCryptoServiceProvider();
            data = new byte[260];
        }

        public Int32 GetInt32()
        {
            generator.GetBytes(data);
            // data[1] is 0 to 255, so the four bytes read always fit in the 260-byte buffer.
            return BitConverter.ToInt32(data, data[1]);
        }

        public Int32 GetInt32(int min, int max)
        {
            // Both bounds are inclusive: min 3 and max 5 give GetInt32(3), which is 0 to 2, plus
            // 3.
            return GetInt32(max - min + 1) + min;
        }

        /// <summary>
        /// A max of 0 raises DivideByZeroException from the remainder.
        /// </summary>
        public Int32 GetInt32(int max)
        {
            Int32 remainder = GetInt32() % max;
            if (remainder < 0) return -remainder;
            return remainder;
        }
    }
}
