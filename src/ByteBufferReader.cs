/*
 * Hands out a byte array in sequential chunks, tracking a read position that only moves forward.
 */
using System;

namespace App
{
    internal class ByteBufferReader
    {
        private byte[] buffer;
        private int position = 0;

        public ByteBufferReader(byte[] buffer) { this.buffer = buffer; }

        public int Remaining { get { return buffer.Length - position; } }

        /// <summary>
        /// Copies at most count bytes and returns how many it copied. For example, with 10 bytes at
        /// position 8 and count 5 it copies 2, and after that it returns 0.
        /// </summary>
        public int ReadInto(byte[] target, int offset, int count)
        {
            int remaining = buffer.Length - position;
            if (remaining == 0)
            {
                return remaining;
            }
            if (count > remaining)
            {
                count = remaining;
            }
            Buffer.BlockCopy(buffer, position, target, offset, count);
            position += count;
            return count;
        }
    }
}
