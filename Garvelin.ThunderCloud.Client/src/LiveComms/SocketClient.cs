/*
 * Sends and receives length-framed messages over one TCP connection. Connect dials on a
 * thread-pool task, then starts a background receive thread and raises Connected. The receive
 * thread raises MessageArrived once per frame, while SendPacket may be called from any thread
 * under a lock. The _closing flag lets the receive thread tell a local Close from the peer going
 * away.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Garvelin.Common;

namespace Garvelin.ThunderCloud.LiveComms
{
    /// <summary>
    /// One end of a live link over TCP, plain or through an authenticated SSL stream. Each message
    /// goes out behind its length as 4 little-endian bytes, so every MessageArrived carries
    /// exactly one whole message.
    /// </summary>
    public class SocketClient
    {
        private readonly TcpClient _tcpClient;
        private readonly int _bufferSize;
        /// <summary>
        /// Serialises SendPacket callers so that two frames never interleave on the stream.
        /// </summary>
        private readonly object _sendLock = new object();
        /// <summary>
        /// Set by the SSL constructor or, failing that, from the TCP client when receiving starts;
        /// SendPacket throws while it is null.
        /// </summary>
        private Stream _stream;
        /// <summary>
        /// Volatile because Close sets it on one thread while the receive thread tests it.
        /// </summary>
        private volatile bool _closing;

        public event EventHandler<SocketConnectedEventArgs> Connected;
        public event EventHandler<MessageArrivedEventArgs> MessageArrived;
        public event EventHandler Disconnected;
        public event EventHandler<MessageSentEventArgs> MessageSent;

        public SocketClient(TcpClient tcpClient, int bufferSize)
        {
            _tcpClient = tcpClient;
            _bufferSize = bufferSize;
        }

        public SocketClient(TcpClient tcpClient, SslStream sslStream, int bufferSize) : this(tcpClient, bufferSize)
        {
            _stream = sslStream;
        }

        /// <summary>
        /// Connects in the background, then starts the receive loop and raises Connected, with
        /// the error when the connect failed.
        /// </summary>
        public void Connect(IPEndPoint endPoint)
        {
            // Returns at once; Connected is raised later on a thread-pool thread.
            Task.Run(async () =>
            {
                try
                {
                    await _tcpClient.ConnectAsync(endPoint.Address, endPoint.Port);
                }
                catch (Exception ex)
                {
                    Connected?.Invoke(this, new SocketConnectedEventArgs(false, ex.Message));
                    return;
                }
                // The stream and receive thread are set up before Connected fires, so a handler
                // can call SendPacket straight away.
                SetupRecieveCallback();
                Connected?.Invoke(this, new SocketConnectedEventArgs(true, ""));
            });
        }

        /// <summary>
        /// Starts reading messages on a thread of its own; the other end closing raises
        /// Disconnected.
        /// </summary>
        public void SetupRecieveCallback()
        {
            if (_stream == null) _stream = _tcpClient.GetStream();
            new Thread(ReceiveLoop) { IsBackground = true, Name = "SocketClient" }.Start();
        }

        private void ReceiveLoop()
        {
            var header = new byte[4];
            try
            {
                while (!_closing)
                {
                    _stream.ReadExactly(header, 0, 4);
                    // BitConverter uses the machine's byte order; on little-endian hardware the
                    // bytes 10 00 00 00 give a length of 10.
                    int length = BitConverter.ToInt32(header, 0);
                    if (length < 0) throw new InvalidDataException("Negative message length");
                    var data = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        // Each read asks for at most _bufferSize bytes; with a buffer of 4096, a
                        // 10000-byte message takes at least three reads.
                        int n = _stream.Read(data, read, Math.Min(_bufferSize, length - read));
                        if (n == 0) throw new EndOfStreamException();
                        read += n;
                    }
                    // A failing handler is logged and skipped, so one bad message does not end the
                    // link.
                    try
                    {
                        MessageArrived?.Invoke(this, new MessageArrivedEventArgs(data));
                    }
                    catch (Exception ex)
                    {
                        Logging.Instance.LogError("SocketClient: message handler failed", ex);
                    }
                }
            }
            catch (Exception)
            {
                // The stream ended or failed: the link is gone.
            }

            // True when Close ran on this side; Disconnected is raised only when the peer or the
            // network ended the link.
            if (!_closing)
            {
                Close();
                Disconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SendPacket(byte[] data)
        {
            // Builds one frame: a 5-byte payload becomes 9 bytes, the length 5 in BitConverter's
            // byte order followed by the payload.
            var message = new byte[data.Length + 4];
            BitConverter.GetBytes(data.Length).CopyTo(message, 0);
            data.CopyTo(message, 4);
            lock (_sendLock)
            {
                if (_stream == null) throw new InvalidOperationException("The socket is not connected");
                _stream.Write(message, 0, message.Length);
                _stream.Flush();
            }
            // Raised outside the lock with the frame size, which counts the 4-byte prefix.
            MessageSent?.Invoke(this, new MessageSentEventArgs(message.Length));
        }

        /// <summary>
        /// Closes the link from this end; Disconnected is not raised for it.
        /// </summary>
        public void Disconnect(bool reuseSocket)
        {
            Close();
        }

        /// <summary>
        /// Set before disposal so that the receive thread, whose read then fails, sees it and skips
        /// Disconnected.
        /// </summary>
        public void Close()
        {
            _closing = true;
            _stream?.Dispose();
            _tcpClient.Close();
        }
    }

    /// <summary>
    /// Error is empty on success and holds the exception message when the connect failed.
    /// </summary>
    public class SocketConnectedEventArgs : EventArgs
    {
        public SocketConnectedEventArgs(bool connected, string error)
        {
            Connected = connected;
            Error = error;
        }

        public bool Connected { get; private set; }

        public string Error { get; private set; }
    }

    public class MessageArrivedEventArgs : EventArgs
    {
        public MessageArrivedEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        public MessageSentEventArgs(int bytesSent)
        {
            BytesSent = bytesSent;
        }

        public int BytesSent { get; private set; }
    }
}
