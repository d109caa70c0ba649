/*
 * Runs one round trip: a ProtoNetwork serves this process's id and a client socket connects to it.
 * Each side then sends the other one buffer, and every receipt counts down a two-count latch.
 */
using System;
using System.Threading;
using Dratavo.Tools;
using Dratavo.Tools.IPC;
using NorsaRex.ClientAPI.ProtoMQ;

using CountdownEvent received = new CountdownEvent(2);
using ProtoNetwork network = new ProtoNetwork();
network.MessageReceived += (sender, args) =>
{
    Console.WriteLine("network got " + args.Message);
    received.Signal();
};
network.AddClient(Environment.ProcessId);
using AsyncBufferedIPC client = new AsyncBufferedIPC(IPCType.UNIX, "PID-" + Environment.ProcessId, false);
client.OnReadCallback = data =>
{
    Console.WriteLine("client got " + new Message(data));
    received.Signal();
    return true;
};
network.SendMessage(new Message(new byte[] { 0xCA, 0xFE }));
client.Write(new byte[] { 0xBE, 0xEF });
received.Wait(5000);
