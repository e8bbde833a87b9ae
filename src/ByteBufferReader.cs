using System;

namespace App
{
    internal class ByteBufferReader
    {
        private byte[] buffer;
        private int position = 0;

        public ByteBufferReader(byte[] m) { buffer = m; }

        public int Remaining { get { return buffer.Length - position; } }

        public int ReadInto(byte[] m, int n, int o)
        {
            int p = buffer.Length - position;
            if (p == 0)
            {
                return p;
            }
            if (o > p)
            {
                o = p;
            }
            Buffer.BlockCopy(buffer, position, m, n, o);
            position += o;
            return o;
        }
    }
}
