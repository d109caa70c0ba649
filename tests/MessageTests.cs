using System.Collections.Generic;
using NorsaRex.ClientAPI.ProtoMQ;
using Xunit;

namespace NorsaRex.ClientAPI.ProtoMQ.Tests
{
    public class MessageTests
    {
        [Fact]
        public void PrintsAddressAndFramesAsHex()
        {
            Message message = new Message(new List<byte[]> { new byte[] { 1, 0xAB }, new byte[] { 0xFF } }, new byte[] { 0x0A });
            Assert.Equal("address=0a packet0=01ab packet1=ff", message.ToString());
            Assert.Equal(new byte[] { 0xFF }, message[1]);
            Assert.Equal("address=null packet0=07", new Message(new byte[] { 7 }).ToString());
            Assert.Equal("address= packet0=07", new Message(new byte[] { 7 }, new byte[0]).ToString());
        }
    }
}
