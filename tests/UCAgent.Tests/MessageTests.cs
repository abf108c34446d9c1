using UCAgent.Model.Messaging;
using UCAgent.Utils;
using Xunit;
using static UCAgent.Model.Messaging.InputMessage;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UCAgent.Tests
{
    public class MessageTests
    {
        [Fact]
        public void ParseOfAnUnknownCodeIsNull()
        {
            Assert.Null(MessageManager.parse(new byte[32]));
        }

        [Fact]
        public void FlagBitsLeaveTheirNeighboursAlone()
        {
            var message = new KeyInputMessage(true, true, true, true, 65, KeyInputType.Down, 0);
            message.ShiftPressed = false;
            Assert.Equal(0x15, message.getBytes()[2]);
            message.InputType = KeyInputType.Up;
            Assert.Equal(KeyInputType.Up, ((KeyInputMessage)MessageManager.parse(message.getBytes())).InputType);
            Assert.True(message.ControlPressed && message.AltPressed && message.CommandPressed);
        }

        [Fact]
        public void NumbersReadBackAsWritten()
        {
            var bytes = new byte[2];
            ByteUtils.Insert((short)1, bytes, 0);
            Assert.Equal(1, ByteUtils.FetchShort(bytes, 0));
            const long timestamp = 0x0102030405060708;
            var key = (KeyInputMessage)MessageManager.parse(new KeyInputMessage(false, false, false, false, 65, KeyInputType.Tap, timestamp).getBytes());
            var typed = (TypeCharMessage)MessageManager.parse(new TypeCharMessage('x', timestamp).getBytes());
            Assert.Equal(timestamp, key.Timestamp);
            Assert.Equal(timestamp, typed.Timestamp);
            Assert.Equal(1, typed.getBytes()[24]);
        }

        [Fact]
        public void AckKeepsASixteenByteAuthenticationName()
        {
            var ack = (ConnectionAckMessage)MessageManager.parse(new ConnectionAckMessage(7, "living-room-desk").getBytes());
            Assert.Equal("living-room-desk", ack.AuthenticationName);
            Assert.True(ack.AuthenticationRequired);
            Assert.Equal(7, ack.Port);
        }
    }
}
