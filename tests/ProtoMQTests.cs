/*
 * Tests ProtoNetwork by connecting real AsyncBufferedIPC clients to the temp-folder socket named
 * PID-<pid>. They cover message formatting, delivery to several clients, the received event, and
 * adding and removing clients, and each test uses its own pids.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dratavo.Tools;
using Dratavo.Tools.IPC;
using Xunit;

namespace NorsaRex.ClientAPI.ProtoMQ.Tests
{
    public class ProtoMQTests
    {
        [Fact]
        public void MessagePrintsAsHex()
        {
            Message message = new Message(new List<byte[]> { new byte[] { 1, 0xAB }, new byte[] { 0xFF } }, new byte[] { 0x0A });
            // The address prints first, then each packet with its index, all as lowercase hex, so
            // the bytes {1, 0xAB} print as 01ab.
            Assert.Equal("address=0a packet0=01ab packet1=ff", message.ToString());
            Assert.Equal(new byte[] { 0xFF }, message[1]);
            // A message built from one buffer has a null address, printed as null, while an empty
            // address prints nothing after the equals sign.
            Assert.Equal("address=null packet0=07", new Message(new byte[] { 7 }).ToString());
            Assert.Equal("address= packet0=07", new Message(new byte[] { 7 }, new byte[0]).ToString());
        }

        /// <summary>
        /// Waits up to five seconds for the next item and fails the test if none arrives.
        /// </summary>
        private static T Take<T>(BlockingCollection<T> received)
        {
            Assert.True(received.TryTake(out T item, 5000));
            return item;
        }

        [Fact]
        public void SendsFirstFrameToEveryClient()
        {
            using ProtoNetwork network = new ProtoNetwork();
            network.AddClient(7101);
            network.AddClient(7102);
            // Both messages go out before any client connects, so they must be held until each
            // client arrives.
            network.SendMessage(new Message(new List<byte[]> { new byte[] { 1 }, new byte[] { 2 } }));
            network.QueueMessage(new Message(new byte[] { 3 }));
            foreach (int pid in new int[] { 7101, 7102 })
            {
                BlockingCollection<byte[]> received = new BlockingCollection<byte[]>();
                using AsyncBufferedIPC client = new AsyncBufferedIPC(IPCType.UNIX, "PID-" + pid, false);
                client.OnReadCallback = received.TryAdd;
                // Only the first packet of the two-packet message reaches a client, and the queued
                // message comes after it.
                Assert.Equal(new byte[] { 1 }, Take(received));
                Assert.Equal(new byte[] { 3 }, Take(received));
            }
        }

        [Fact]
        public void RaisesMessageReceived()
        {
            using ProtoNetwork network = new ProtoNetwork();
            network.AddClient(7201);
            using AsyncBufferedIPC client = new AsyncBufferedIPC(IPCType.UNIX, "PID-7201", false);
            client.Write(new byte[] { 5, 6 });
            // Lets the buffer arrive while nothing is subscribed.
            Thread.Sleep(200);
            BlockingCollection<Message> received = new BlockingCollection<Message>();
            network.MessageReceived += (sender, args) => received.Add(args.Message);
            // The buffer that arrived before anything subscribed still raises the event, and a
            // message made from a raw buffer has no address.
            Assert.Equal("address=null packet0=0506", Take(received).ToString());
        }

        [Fact]
        public void RemovesAndDisposesClients()
        {
            string path = Path.Combine(Path.GetTempPath(), "PID-7301");
            ProtoNetwork network = new ProtoNetwork();
            network.AddClient(7301);
            AsyncBufferedIPC replaced = network.IPC[7301];
            // Adding the same pid again replaces its channel with a new object.
            network.AddClient(7301);
            Assert.NotSame(replaced, network.IPC[7301]);
            // Removing a pid that was never added leaves the existing socket file in place.
            network.RemoveClient(7302);
            Assert.True(File.Exists(path));
            network.RemoveClient(7301);
            Assert.Empty(network.IPC);
            Assert.False(File.Exists(path));
            network.AddClient(7301);
            // Dispose removes the remaining client and deletes its socket file.
            network.Dispose();
            Assert.Empty(network.IPC);
            Assert.False(File.Exists(path));
        }
    }
}
