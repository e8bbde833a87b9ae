/*
 * Event arguments that carry the opcode and payload bytes of a received message. The text is
 * produced from the payload on the first read of Text or Data, and the decoded flag makes that
 * step run only once. Close frames skip decoding, so their Text stays null.
 */
using RenmeTraConexao;
using NHttp;

namespace App
{
    /// <summary>
    /// Argumentos de entrada de uma requisição WebSocket no RenmeTra
    /// </summary>
    public class MessageReceivedEventArgs : System.EventArgs
    {
        private string text;
        private bool decoded;

        internal RenmeTraConexao.Opcode Opcode
        {
            get
            {
                return this.opcode;
            }
        }

        private RenmeTraConexao.Opcode opcode;
        /// <summary>
        /// Takes the opcode and payload bytes directly from the packet, with no length check.
        /// </summary>
        internal MessageReceivedEventArgs(Packet packet)
        {
            opcode = packet.Opcode;
            data = packet.Payload.Data;
        }

        internal MessageReceivedEventArgs(RenmeTraConexao.Opcode frameOpcode, byte[] payload)
        {
            // The length is cast to ulong so it can be compared with LazyDataSegment.MaxLength.
            // Longer payloads are rejected with a GuardException before any field is set.
            if ((ulong)payload.LongLength > LazyDataSegment.MaxLength)
            {
                throw new GuardException((ErrorCode)Numbers.GetConstant(1628));
            }

            opcode = frameOpcode;
            data = payload;
        }

        public string Text
        {
            get
            {
                Decode();
                return text;
            }
        }

        /// <summary>
        /// This and the two properties below compare the opcode's byte value with constants from
        /// Numbers.
        /// </summary>
        public bool IsContinuation
        {
            get
            {
                return (byte)opcode == Numbers.GetConstant(1604);
            }
        }

        public bool IsText
        {
            get
            {
                return (byte)this.opcode == Numbers.GetConstant(1608);
            }
        }

        public bool IsClose
        {
            get
            {
                return (byte)opcode == Numbers.GetConstant(1612);
            }
        }
        private byte[] data;
        public byte[] Data
        {
            get
            {
                this.Decode();
                return this.data;
            }
        }
        /// <summary>
        /// The decoded flag is set on both paths, so the conversion by Buffers.ToText happens at
        /// most once per instance.
        /// </summary>
        private void Decode()
        {
            if (decoded)
            {
                return;
            }

            if (opcode
                    == Opcode.Close)
            {
                decoded = true;
                return;
            }

            text
                = Buffers
                    .ToText(data);
            decoded = true;
        }
    }
}
