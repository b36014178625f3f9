using System;
using System.IO;
using System.Text;

namespace bosxixi.ScorpioPlayer.Core
{
    /// <summary>
    /// Writes numbers big-endian and strings as a UInt32 count of UTF-8 bytes, as the player reads them.
    /// </summary>
    public class BinaryWriter2 : BinaryWriter
    {
        public BinaryWriter2(Stream output) : base(output)
        {
        }

        /// <summary>
        /// Only UInt64 is overridden; other numeric Write overloads keep BinaryWriter's
        /// little-endian order.
        /// </summary>
        public override void Write(ulong value) => WriteBigEndian(BitConverter.GetBytes(value));

        public void Write(string value, ref int bytesOut)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            // The prefix counts UTF-8 bytes, not characters: "é" is one character but 2 bytes.
            WriteBigEndian(BitConverter.GetBytes((uint)bytes.Length));
            // The byte[] overload writes the bytes raw, with no length prefix.
            Write(bytes);
            bytesOut += 4 + bytes.Length;
        }

        private void WriteBigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            Write(bytes);
        }
    }
}
