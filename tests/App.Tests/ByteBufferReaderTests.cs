/*
 * Checks that ByteBufferReader.ReadInto copies at the given target offset and returns the count
 * copied: fewer than asked when fewer remain, and zero at the end.
 */
using Xunit;

namespace App.Tests
{
    public class ByteBufferReaderTests
    {
        [Fact]
        public void ReadsInChunksAtAnOffsetUntilTheEnd()
        {
            ByteBufferReader reader = new ByteBufferReader(new byte[] { 1, 2, 3, 4, 5 });
            byte[] target = new byte[8];

            Assert.Equal(3, reader.ReadInto(target, 1, 3));
            Assert.Equal(2, reader.Remaining);
            Assert.Equal(2, reader.ReadInto(target, 4, 3));
            Assert.Equal(0, reader.Remaining);
            Assert.Equal(0, reader.ReadInto(target, 0, 3));
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 0, 0 }, target);
        }
    }
}
