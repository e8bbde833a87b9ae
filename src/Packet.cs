using System;
using System.Text;

namespace RenmeTraConexao
{
    /// <summary>
    /// WebSocket frame opcodes, numbered as the protocol numbers them.
    /// </summary>
    public enum Opcode : byte
    {
        Close = 8
    }

    internal class Packet
    {
        public Opcode Opcode;

        public LazyDataSegment Payload;
    }

    /// <summary>
    /// A frame's payload.
    /// </summary>
    internal class LazyDataSegment
    {
        /// <summary>
        /// The largest payload length accepted.
        /// </summary>
        public const ulong MaxLength = long.MaxValue;

        public byte[] Data;
    }

    public enum ErrorCode
    {
    }

    public class GuardException : Exception
    {
        public GuardException(ErrorCode code)
            : base(code.ToString())
        {
            Code = code;
        }

        public ErrorCode Code { get; private set; }
    }

    internal static class Buffers
    {
        internal static string ToText(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
