/*
 * Keeps one AsyncBufferedIPC channel per process id and raises MessageReceived for data arriving
 * on any of them. Outgoing messages are broadcast to every registered channel. AddClient replaces
 * any existing channel for a pid, RemoveClient disposes and drops it, and Dispose removes all. A
 * shared lock guards the dictionary during add, remove and send.
 */
using System;
using System.Collections.Generic;
using Dratavo.Tools.IPC;
using Dratavo.Tools;

namespace NorsaRex.ClientAPI.ProtoMQ
{
    public class ProtoNetwork : IDisposable
    {
        /// <summary>
        /// Keyed by process id, so each pid has at most one channel.
        /// </summary>
        public Dictionary<int, AsyncBufferedIPC> IPC = new Dictionary<int, AsyncBufferedIPC>();
        private object _lock = new object();

        public ProtoNetwork()
        {

        }

        public event EventHandler<MessageNotificationArgs> MessageReceived;

        /// <summary>
        /// Only frame 0 is written to each channel; further frames and the address are not sent.
        /// </summary>
        public void SendMessage(Message message)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<int, AsyncBufferedIPC> pair in IPC)
                {
                    pair.Value.Write(message[0]);
                }
            }
        }

        public void QueueMessage(Message message)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<int, AsyncBufferedIPC> pair in IPC)
                {
                    pair.Value.Write(message[0]);
                }
            }
        }

        /// <summary>
        /// Each incoming buffer becomes a one-frame Message with no address; returns true only when
        /// a handler is attached.
        /// </summary>
        private bool ReadCallback(byte[] data)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, new MessageNotificationArgs(new Message(data)));
                return true;
            }
            else
                return false;
        }

        public void AddClient(int pid)
        {
            // Removal runs first so an old channel for this pid is disposed before being replaced.
            RemoveClient(pid);

            lock (_lock)
            {
                // Channel name is built from the pid, e.g. pid 42 gives "PID-42".
                IPC[pid] = new AsyncBufferedIPC(IPCType.UNIX, "PID-" + pid, true);
                IPC[pid].OnReadCallback = ReadCallback;
            }
        }

        public void RemoveClient(int pid)
        {
            lock (_lock)
            {
                if (IPC.ContainsKey(pid))
                {
                    // Dispose failures are swallowed so the entry is still removed.
                    try
                    {
                        IPC[pid].Dispose();
                    }
                    catch
                    {
                    }

                    try
                    {
                        IPC.Remove(pid);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void Dispose()
        {
            // Iterates over a copy of the keys because RemoveClient changes the dictionary during
            // the loop.
            foreach (int pid in new List<int>(IPC.Keys))
            {
                RemoveClient(pid);
            }
        }
    }

    public class MessageNotificationArgs : EventArgs
    {
        public Message Message;

        public MessageNotificationArgs(Message message)
        {
            Message = message;
        }
    }
}
