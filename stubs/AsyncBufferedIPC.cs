// Stand-in for the Dratavo.Tools IPC library, which no registry serves: a channel of
// length-prefixed buffers over a UNIX domain socket, with only the members ProtoNetwork calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Dratavo.Tools
{
    public enum IPCType
    {
        UNIX
    }
}

namespace Dratavo.Tools.IPC
{
    public class AsyncBufferedIPC : IDisposable
    {
        public Func<byte[], bool> OnReadCallback;
        private string _path;
        private Socket _listener;
        private Socket _socket;
        private List<byte[]> _pending = new List<byte[]>();
        private volatile bool _disposed;

        public AsyncBufferedIPC(IPCType type, string name, bool server)
        {
            _path = Path.Combine(Path.GetTempPath(), name);
            Socket socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            if (server)
            {
                File.Delete(_path);
                socket.Bind(new UnixDomainSocketEndPoint(_path));
                socket.Listen(1);
                _listener = socket;
            }
            else
            {
                socket.Connect(new UnixDomainSocketEndPoint(_path));
                _socket = socket;
            }
            new Thread(Run) { IsBackground = true }.Start();
        }

        public void Write(byte[] data)
        {
            lock (_pending)
            {
                _pending.Add(data);
                Flush();
            }
        }

        private void Flush()
        {
            if (_socket == null)
                return;
            foreach (byte[] data in _pending)
            {
                _socket.Send(BitConverter.GetBytes(data.Length));
                _socket.Send(data);
            }
            _pending.Clear();
        }

        private void Run()
        {
            try
            {
                if (_listener != null)
                {
                    Socket socket = _listener.Accept();
                    lock (_pending)
                    {
                        _socket = socket;
                        if (_disposed)
                            socket.Dispose();
                        Flush();
                    }
                }
                BinaryReader reader = new BinaryReader(new NetworkStream(_socket));
                while (true)
                {
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    // An unhandled buffer is offered again.
                    while (!_disposed && (OnReadCallback == null || !OnReadCallback(data)))
                        Thread.Sleep(50);
                }
            }
            catch (Exception) // closing the sockets ends the loop
            {
            }
        }

        public void Dispose()
        {
            lock (_pending)
            {
                _disposed = true;
                _socket?.Dispose();
            }
            if (_listener != null)
            {
                _listener.Dispose();
                File.Delete(_path);
            }
        }
    }
}
