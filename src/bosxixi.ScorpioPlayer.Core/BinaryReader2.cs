/*
 * Parses the player's requests from a stream. Numbers are byte-reversed before decoding, and
 * ReadString adds the bytes it used to the caller's running count.
 */
using System;
using System.IO;
using System.Text;

namespace bosxixi.ScorpioPlayer.Core
{
    /// <summary>
    /// Reads numbers big-endian and strings as a UInt32 count of UTF-8 bytes, as the player sends them.
    /// </summary>
    public class BinaryReader2 : BinaryReader
    {
        public BinaryReader2(Stream input) : base(input)
        {
        }

        /// <summary>
        /// On a little-endian machine the four bytes are reversed before BitConverter reads them,
        /// so 00 00 00 06 becomes 6.
        /// </summary>
        public override int ReadInt32() => BitConverter.ToInt32(ReadBigEndian(4), 0);

        public override uint ReadUInt32() => BitConverter.ToUInt32(ReadBigEndian(4), 0);

        public override ulong ReadUInt64() => BitConverter.ToUInt64(ReadBigEndian(8), 0);

        public string ReadString(ref int bytesIn)
        {
            // For "é" the prefix is 2, two bytes follow, and bytesIn grows by 4 + 2 = 6.
            var bytes = ReadBytes((int)ReadUInt32());
            bytesIn += 4 + bytes.Length;
            return Encoding.UTF8.GetString(bytes);
        }

        private byte[] ReadBigEndian(int count)
        {
            var bytes = ReadBytes(count);
            // ReadBytes returns a short array at the end of the stream rather than throwing, so
            // this check turns a cut-off number into EndOfStreamException.
            if (bytes.Length < count)
            {
                throw new EndOfStreamException();
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
