/*
 * Checks that MessageReceivedEventArgs gives a text frame's payload both as UTF-8 text and as
 * bytes, and gives a close frame's bytes with a null Text.
 */
using System.Text;
using RenmeTraConexao;
using Xunit;

namespace App.Tests
{
    public class MessageReceivedEventArgsTests
    {
        [Fact]
        public void TextFrameGivesItsTextAndDataAndCloseFrameNoText()
        {
            byte[] payload = Encoding.UTF8.GetBytes("olá");
            // 1 is the WebSocket text opcode, which the Opcode enum does not name.
            MessageReceivedEventArgs text = new MessageReceivedEventArgs(new Packet { Opcode = (Opcode)1, Payload = new LazyDataSegment { Data = payload } });
            Assert.Equal("olá", text.Text);
            Assert.Equal(payload, text.Data);

            MessageReceivedEventArgs close = new MessageReceivedEventArgs(Opcode.Close, payload);
            Assert.Null(close.Text);
            Assert.Equal(payload, close.Data);
        }
    }
}
