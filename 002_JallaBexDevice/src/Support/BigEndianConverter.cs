using System;
using System.Linq;
using System.Numerics;

namespace JallaBex.Support
{
    /// <summary>
    /// Converts card numbers that readers report as hex.
    /// </summary>
    public static class BigEndianConverter
    {
        /// <summary>
        /// Reads the hex text as one unsigned big-endian number and writes it in decimal;
        /// reverseBytes first reverses the byte order.
        /// </summary>
        public static string ToDecimalString(string hex, bool reverseBytes)
        {
            var bytes = Convert.FromHexString(hex);
            if (reverseBytes)
                bytes = bytes.Reverse().ToArray();

            return new BigInteger(bytes, true, true).ToString();
        }
    }
}
