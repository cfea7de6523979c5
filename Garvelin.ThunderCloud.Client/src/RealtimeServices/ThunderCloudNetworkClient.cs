/*
 * Keeps one TCP or SSL connection to a live-comms server for a subclass, and resends outgoing
 * packets until the server acknowledges them. Connect reads address, port, SSL flag and user id
 * from SettingsManager and opens the socket, through a local proxy tunnel if one is set.
 * HandleConnected then sends a Connect command, and the server's ConnectionEstablished reply marks
 * the client ready and resends every unacknowledged packet. Each non-Ack packet stays in a map
 * keyed by packet id until an AckPacket with that id arrives, and can be mirrored to disk. A 5 s
 * timer reconnects after 30 s of silence, a 20 s timer pings, and loss of device connectivity
 * disconnects.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Timers;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

using Garvelin.Common;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace Garvelin.ThunderCloud.Client.RealtimeServices
{
    /// <summary>
    /// Subclasses supply Name, which is also the key for the on-disk packet cache, and handle the
    /// commands and messages this class does not handle itself.
    /// </summary>
    public abstract class ThunderCloudNetworkClient : IDisposable
    {
        /// <summary>
        /// Set by Connect and cleared by Disconnect, so null means there is no live socket;
        /// SendCommandPacket tests for null, while SendPacket relies on _isReady instead.
        /// </summary>
        private SocketClient _socketClient;
        private Socket _socket;
        private int _thunderCloudUserId;

        private System.Timers.Timer _connectionCheckTimer;
        private System.Timers.Timer _pingTimer;

        private string _ipAddress;
        private int _port;

        /// <summary>
        /// Refreshed on every arrival, on a successful connect and on Reconnect; the
        /// connection-check timer measures silence from this value.
        /// </summary>
        private DateTime _lastReceiveTime = DateTime.Now;
        /// <summary>
        /// Keyed by PacketId in a SortedDictionary, so packets are resent in ascending id order;
        /// the dictionary is also the lock object for every access to it.
        /// </summary>
        IDictionary<long, Packet> _packetsAwaitingAcknowledgment;

        /// <summary>
        /// True only from the server's ConnectionEstablished command until Disconnect; while false,
        /// SendPacket queues packets without writing them.
        /// </summary>
        private bool _isReady;
        /// <summary>
        /// The constructor and each ConnectionEstablished set this, and a ClearData command clears
        /// it, which stops both the ping and reconnect timers.
        /// </summary>
        private bool _reconnectIfLost = false;

        private long _bytesSent;
        private long _bytesReceived;

        /// <summary>
        /// When a subclass sets this, the unacknowledged set is written to disk under Name after
        /// every change and read back on each successful connect.
        /// </summary>
        protected bool _cachePackets = false;
        private int _bytesUploaded;
        private int _bytesDownloaded;

        protected bool _initialised;
        protected bool _isSsl;

        /// <summary>
        /// Set from the outcome passed to HandleConnected and cleared by Disconnect; Connect does
        /// nothing while it is true.
        /// </summary>
        protected bool _connected;

        /// <summary>
        /// When true, running upload and download totals are written to the console.
        /// </summary>
        private bool _bandwidthLogging;

        private bool _verbose = false;

        public abstract string Name { get; }

        private bool _enabled;
        /// <summary>
        /// Before the constructor finishes, _initialised is false and the setter only stores the
        /// value; afterwards, setting true connects and setting false disconnects.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                if (_initialised)
                {
                    if (_enabled)
                    {
                        Connect();
                    }
                    else
                    {
                        Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// While set, the connection-check timer logs the fact and skips its reconnect test.
        /// </summary>
        private bool _connectionPending;

        /// <summary>
        /// Holds the constructor's value until the first Connect, which replaces it with the id
        /// from settings.
        /// </summary>
        public int ThunderCloudUserId
        {
            get { return _thunderCloudUserId; }
        }

        /// <summary>
        /// Because connect and Reconnect also reset this time, it can be later than the last real
        /// message.
        /// </summary>
        public DateTime LastUpdateReceived
        {
            get { return _lastReceiveTime; }
        }

        /// <summary>
        /// Hook run after the queued packets have been resent in reply to the server's
        /// ConnectionEstablished command.
        /// </summary>
        protected virtual void ConnectionEstablished()
        {

        }

        /// <summary>
        /// Any exception is logged and swallowed, which leaves _initialised false, so later changes
        /// to Enabled will not connect or disconnect.
        /// </summary>
        public ThunderCloudNetworkClient(int thunderCloudUserId, string ipAddress, int port, bool isSsl, bool connectImmediately)
        {
            try
            {
                _thunderCloudUserId = thunderCloudUserId;
                _ipAddress = ipAddress;
                _port = port;

                _reconnectIfLost = true;
                _enabled = true;

                _isSsl = isSsl;

                _packetsAwaitingAcknowledgment = new SortedDictionary<long, Packet>();

                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

                // Removes any disk cache stored under this client's Name, so a cache from before
                // construction is not reloaded by HandleConnected.
                PacketSerialiser.DeleteCachedPackets(Name);

                // Ticks every 5 s. If data was last received 31 s ago, the next tick calls
                // Reconnect; at exactly 30 s it waits. Reconnect resets the receive time, so a
                // failing server is retried at most about every 30 s.
                _connectionCheckTimer = new System.Timers.Timer(5000);

                _connectionCheckTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
                {
                    if (_connectionPending)
                    {
                        Logging.Instance.LogError("Connection timer elapsed - connection currently pending");
                    }

                    if (!_connectionPending && Enabled && CrossConnectivity.Current.IsConnected && _reconnectIfLost)
                    {
                        if ((DateTime.Now - _lastReceiveTime).TotalSeconds > 30)
                        {
                            Logging.Instance.LogError(string.Format("{1} Connection timer elapsed - last received {0}", (DateTime.Now - _lastReceiveTime).TotalSeconds, GetType().Name));
                            Reconnect();
                        }
                    }

                };

                // Started only by a successful HandleConnected and stopped by Disconnect. Any
                // packet received, a Ping included, refreshes _lastReceiveTime.
                _pingTimer = new System.Timers.Timer(20000);
                _pingTimer.Elapsed += (object sender, ElapsedEventArgs e) =>
                {
                    if (CrossConnectivity.Current.IsConnected && _reconnectIfLost)
                    {
                        SendCommandPacket(Command.Ping);
                    }

                };


                // Without an immediate connect, the client still comes up later: _lastReceiveTime
                // starts at construction, so about 30 to 35 s later the check timer calls
                // Reconnect, which connects.
                if (CrossConnectivity.Current.IsConnected && connectImmediately)
                {
                    Connect();
                }

                _connectionCheckTimer.Start();

                _initialised = true;
            }
            catch (Exception ex)
            {
                Logging.Instance.LogError("ThunderCloudNetworkClient..ctor", ex.Message);
            }
        }

        /// <summary>
        /// Gets every command except Ping, Disconnect and ConnectionEstablished; ClearData also
        /// arrives here, after reconnection has been turned off.
        /// </summary>
        protected abstract void ProcessCommand(CommandPacket command);

        /// <summary>
        /// Gets packets that are neither commands nor acks, with the type taken from the first byte
        /// and the whole raw buffer passed along.
        /// </summary>
        protected abstract void ProcessMessage(PacketType packetType, byte[] data);

        /// <summary>
        /// Only loss of connectivity is acted on here; regaining it is left to the connection-check
        /// timer.
        /// </summary>
        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// The timers stop before Disconnect so that no tick can ping or reconnect the socket being
        /// torn down.
        /// </summary>
        public void Dispose()
        {
            _isReady = false;
            _connectionCheckTimer.Stop();
            _pingTimer.Stop();
            _connectionCheckTimer.Dispose();
            _pingTimer.Dispose();
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;

            Disconnect();
        }

        /// <summary>
        /// Accepts a certificate only when there are no policy errors. Any error is logged and the
        /// result is false, which makes AuthenticateAsClient in Connect fail.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            else
            {
                Logging.Instance.LogError("Certificate error", sslPolicyErrors.ToString());
                return false;
            }
        }


        /// <summary>
        /// Each call first overwrites address, SSL flag and user id from settings. The port is
        /// replaced only for PeerLocationUpdater and WhiteboardClient; any other subclass keeps its
        /// constructor port.
        /// </summary>
        public void Connect()
        {
            Logging.Instance.LogInformation(string.Format("Connect to server {0} ip Address {1} userID: {2}", SettingsManager.SettingsManager.LiveServicesServerUrl, SettingsManager.SettingsManager.LiveServicesServerIp, SettingsManager.SettingsManager.ThunderCloudUserId));
            _ipAddress = SettingsManager.SettingsManager.LiveServicesServerIp;

            if (this is PeerLocationUpdater)
            {
                _port = SettingsManager.SettingsManager.PeerTrackingPort;
            }
            else if (this is Whiteboard.WhiteboardClient)
            {
                _port = SettingsManager.SettingsManager.MapAnnotationsPort;
            }

            _isSsl = SettingsManager.SettingsManager.UseSsl;
            _thunderCloudUserId = SettingsManager.SettingsManager.ThunderCloudUserId;

            LogVerboseConsole("{3} IP: {0} Port {1} SSL {2}", _ipAddress, _port, _isSsl, GetType().Name);

            // A connect that has not yet reached HandleConnected blocks a second attempt; the flag
            // is cleared there, in the catch below or by Disconnect.
            if (_connectionPending)
            {
                Logging.Instance.LogInformation("###### {0} Connection already pending ", GetType().Name);
                return;
            }

            // A disabled client returns here without logging; an already connected one only logs.
            if (_enabled && !_connected)
            {
                try
                {
                    _connectionPending = true;


                    TcpClient tcpClient;

                    // Without SSL the TcpClient is created unconnected, and the endpoint is built
                    // with IPAddress.Parse. A host name instead of a literal IP therefore throws,
                    // and the outer catch clears the pending flag.
                    if (!_isSsl)
                    {
                        tcpClient = new TcpClient(AddressFamily.InterNetwork);
                        tcpClient.ReceiveTimeout = tcpClient.SendTimeout = 60000;
                        _socketClient = new SocketClient(tcpClient, 8192);
                    }
                    else
                    {
                        NetworkStream networkStream;

                        // For SSL the TCP connection is opened synchronously inside
                        // GetProxyClient, so the handshake below runs on the calling thread.
                        GetProxyClient(out tcpClient, out networkStream);

                        SslStream sslStream = new SslStream(networkStream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
                        try
                        {
                            LogVerboseConsole("{0} Authenticating client for SSL...", GetType().Name);
                            // The configured address is passed as the target host, so the server
                            // certificate has to be issued for that same name or IP for validation
                            // to pass.
                            sslStream.AuthenticateAsClient(_ipAddress);
                            LogVerboseConsole("{0} ...Authenticated", GetType().Name);
                            _socketClient = new SocketClient(tcpClient, sslStream, 8192);
                        }
                        catch (AuthenticationException ex)
                        {
                            Logging.Instance.LogError(GetType().Name + "Client Authentication error", ex.Message);
                            if (ex.InnerException != null)
                            {
                                Logging.Instance.LogError("inner exception", ex.InnerException.Message);
                            }

                            _socketClient.Close();
                            _socketClient = null;

                            return;
                        }
                    }

                    // Handlers are attached before the connection is completed or raised, so the
                    // Connected result cannot be missed.
                    _socketClient.Connected += HandleConnected;
                    _socketClient.MessageArrived += HandleMessageArrived;
                    _socketClient.Disconnected += HandleDisconnected;
                    _socketClient.MessageSent += HandleMessageSent;

                    // The SSL socket is already connected at this point, so receiving is started
                    // and HandleConnected is called directly with a success result.
                    if (_isSsl)
                    {
                        _socketClient.SetupRecieveCallback();
                       
                        LogVerboseConsole("{0} Raising HandleConnected() for SSL", GetType().Name);
                        HandleConnected(this, new SocketConnectedEventArgs(true, ""));
                    }
                    else
                    {
                        // The outcome of this connect reaches HandleConnected through the
                        // Connected handler attached above.
                        _socketClient.Connect(new IPEndPoint(IPAddress.Parse(_ipAddress), _port));
                    }
                }
                catch (Exception ex)
                {
                    _connectionPending = false;
                    Logging.Instance.LogError("ThunderCloudNetworkClient.Connect", ex.Message);
                }
            }
            else if (_connected)
            {
                Logging.Instance.LogError(string.Format("{0} was already connected", GetType().Name));
            }
        }

        private void GetProxyClient(out TcpClient tcpClient, out NetworkStream networkStream)
        {
            Uri destination = new Uri("https://" + _ipAddress);
            Uri proxyUri = null;

            using (var wb = new WebClient())
            {
                proxyUri = wb.Proxy.GetProxy(destination);
            }

            // GetProxy returns the destination itself, or null, when no proxy applies, which is what the
            // first tests detect.
            if (proxyUri != null && !proxyUri.Equals(destination) && proxyUri.Host.ToLower() == "localhost")
            {
                // The proxy's port is kept, but the host is fixed to the IPv4 loopback address.
                Uri tunnelConfig = new Uri($"http://127.0.0.1:{proxyUri.Port}/");

                tcpClient = new TcpClient(tunnelConfig.Host, tunnelConfig.Port);
                networkStream = tcpClient.GetStream();

                LogVerboseConsole("{0} Establishing TCP tunnel..", GetType().Name);

                //Send CONNECT instruction to the local proxy to start TCP tunnel
                byte[] connectBytes = System.Text.Encoding.UTF8.GetBytes(string.Format("CONNECT {0}:{1}  HTTP/1.1\r\nHost: {0}\r\n\r\n", _ipAddress, _port));
                networkStream.Write(connectBytes, 0, connectBytes.Length);
                networkStream.Flush();

                //Receive 200 response
                byte[] responseByteRawResponse = new byte[2048];
                // A single read of up to 2048 bytes takes the proxy's reply, which is only logged
                // before the stream is handed to SSL.
                int iBytes = networkStream.Read(responseByteRawResponse, 0, responseByteRawResponse.Length);
                LogVerboseConsole("{0} Tunnel response: {1}", GetType().Name, System.Text.Encoding.UTF8.GetString(responseByteRawResponse, 0, iBytes));
            }
            else
            {
                tcpClient = new TcpClient(_ipAddress, _port);
                networkStream = tcpClient.GetStream();
            }
        }

        /// <summary>
        /// The pending flag clears on either outcome. On success, _isReady stays false until the
        /// server answers the Connect command sent here with ConnectionEstablished.
        /// </summary>
        private void HandleConnected(object sender, SocketConnectedEventArgs e)
        {
            _connectionPending = false;

            if (e.Connected)
            {
                LogVerboseConsole("{0} Connected", GetType().Name);
                _lastReceiveTime = DateTime.Now;
                if (_cachePackets)
                {
                    // With caching on, packets saved on disk replace the in-memory set so that
                    // unacknowledged sends survive a restart. The set is refilled under its lock, so
                    // every thread goes on locking the same object.
                    var cached = PacketSerialiser.DeserialisePackets(Name);
                    lock (_packetsAwaitingAcknowledgment)
                    {
                        _packetsAwaitingAcknowledgment.Clear();
                        foreach (var item in cached) _packetsAwaitingAcknowledgment.Add(item);
                    }
                }

                _pingTimer.Start();

                this.SendCommandPacket(Command.Connect);
            }
            else
            {
                Logging.Instance.LogInformation(string.Format("{0} Connection error: {1}", GetType().Name, e.Error));
            }

            _connected = e.Connected;
        }

        /// <summary>
        /// A socket-level drop gets the same teardown as a local Disconnect; reconnecting is left
        /// to the check timer.
        /// </summary>
        private void HandleDisconnected(object sender, EventArgs e)
        {
            LogVerboseConsole("{0} Disconnected", GetType().Name);
            Disconnect();
        }

        private void HandleMessageArrived(object sender, MessageArrivedEventArgs e)
        {
            // The time is refreshed before the empty-data check, so even an empty arrival counts
            // as activity for the 30 s timeout.
            _lastReceiveTime = DateTime.Now;

            var data = e.Data;

            if (data == null || data.Length == 0)
            {
                Logging.Instance.LogInformation(GetType().Name + " ThunderCloudNetworkClient.HandleMessageArrived - no data");
                return;
            }
            _bytesReceived += data.Length;

            if (_bandwidthLogging)
            {
                _bytesDownloaded += e.Data.Length;
                Console.WriteLine("Bytes Downloaded {0} : {1}", GetType().Name, _bytesDownloaded);
            }

            // PacketFromBytes picks the packet class; commands and acks are handled here, and
            // everything else goes to ProcessMessage.
            Packet packet = Packet.PacketFromBytes(data);
            LogVerbose("{0}: {1} received", GetType().Name, packet.GetType().Name);

            if (packet is CommandPacket)
            {
                var commandPacket = packet as CommandPacket;
                switch (commandPacket.Command)
                {
                    case Command.Ping:
                        break;

                    case Command.Disconnect:
                        Console.WriteLine("{0} Client was disconnected by server", GetType().Name);
                        this.Disconnect();
                        break;

                    case Command.ConnectionEstablished:
                        {
                            Console.WriteLine("--- {0} Connection Established", GetType().Name);
                            _isReady = true;
                            _reconnectIfLost = true;

                            List<Packet> packets;
                            // The queue is copied and cleared under the lock, and the disk copy is
                            // written empty. Each packet is then re-added and re-saved by
                            // SendPacket as it goes out, in ascending id order, so it keeps
                            // waiting for its ack.
                            lock (_packetsAwaitingAcknowledgment)
                            {
                                packets = new List<Packet>(_packetsAwaitingAcknowledgment.Values);
                                _packetsAwaitingAcknowledgment.Clear();
                                if (_cachePackets)
                                {
                                    PacketSerialiser.SerialisePackets(Name, _packetsAwaitingAcknowledgment);
                                }
                            }

                            foreach (var pkt in packets)
                            {
                                SendPacket(pkt);
                            }

                            this.ConnectionEstablished();

                            break;
                        }

                    case Command.ClearData:
                        {
                            // With this cleared, the timers neither ping nor reconnect, and
                            // ConnectionActive reports true. It is only set again by the next
                            // ConnectionEstablished, which needs an explicit Connect.
                            _reconnectIfLost = false;
                            ProcessCommand(commandPacket);
                            break;
                        }

                    default:
                        {
                            ProcessCommand(commandPacket);
                            break;
                        }
                }
            }
            else if (packet is AckPacket)
            {
                // An ack for an unknown id is ignored, and the disk copy is rewritten only when a
                // packet was actually removed.
                var ackPacket = (AckPacket)packet;
                lock (_packetsAwaitingAcknowledgment)
                {
                    if (_packetsAwaitingAcknowledgment.ContainsKey(ackPacket.AckId))
                    {
                        Console.WriteLine(">> Removing packet Id {0} from {1} cache", ackPacket.AckId, Name);
                        _packetsAwaitingAcknowledgment.Remove(ackPacket.AckId);
                        if (_cachePackets)
                        {
                            PacketSerialiser.SerialisePackets(Name, _packetsAwaitingAcknowledgment);
                        }
                    }
                }
            }
            else
            {
                this.ProcessMessage((PacketType)data[0], data);
            }
        }

        private void HandleMessageSent(object sender, MessageSentEventArgs e)
        {
            _bytesSent += e.BytesSent;
        }

        /// <summary>
        /// Handlers are detached before the socket is closed so its own disconnect event does not
        /// call back into this method; a connect still pending is dropped with them.
        /// </summary>
        public void Disconnect()
        {
            Logging.Instance.LogInformation("{0} - Disconnect", GetType().Name);

            try
            {
                this._pingTimer.Stop();
                _isReady = false;
                if (_socketClient != null)
                {
                    _socketClient.Connected -= HandleConnected;
                    _socketClient.Disconnected -= HandleDisconnected;
                    _socketClient.MessageArrived -= HandleMessageArrived;
                    _socketClient.MessageSent -= HandleMessageSent;
                    this._socketClient.Disconnect(false);
                    if (_socket != null)
                    {
                        _socket.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogError("Failed to disconnect", ex);
            }
            finally
            {
                // These resets run even if teardown throws, so the next Connect starts from a
                // clean state.
                _socket = null;
                _socketClient = null;
                _connected = false;
                _connectionPending = false;
            }
        }

        /// <summary>
        /// The receive time is reset first so the check timer does not trigger another reconnect
        /// for 30 s, even if this Connect fails.
        /// </summary>
        public void Reconnect()
        {
            Logging.Instance.LogInformation("{0} - Reconnecting...", GetType().Name);

            _lastReceiveTime = DateTime.Now;
            this.Disconnect();
            this.Connect();
        }

        /// <summary>
        /// Command packets use the current tick count as their id and are never queued for an ack.
        /// They are sent even before _isReady, which the Connect command needs, and are silently
        /// skipped when there is no socket. A send error triggers Reconnect.
        /// </summary>
        protected void SendCommandPacket(Command command)
        {
            LogVerbose("{0} Send Command Packet {1}", GetType().Name, command);
            var commandPacket = new CommandPacket(DateTime.Now.Ticks, command, this.ThunderCloudUserId);
            try
            {

                if (_socketClient != null)
                {
                    _socketClient.SendPacket(commandPacket.ToBytes());
                }

                if (_bandwidthLogging)
                {
                    _bytesUploaded += commandPacket.GetSize();
                    Console.WriteLine("Bytes uploaded {0}: {1}", GetType().Name, _bytesUploaded);
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogError("ThunderCloudNetworkClient.SendCommandPacket()", ex.Message);
                Reconnect();
            }

        }

        protected void SendPacket(Packet packet)
        {
            LogVerbose("{0} Send Packet {1}", GetType().Name, packet.PacketType);
            // Every non-Ack packet is recorded before any send attempt, so packets sent while
            // disconnected go out on the next ConnectionEstablished. A duplicate id keeps the
            // first packet, but the disk copy is still rewritten.
            if (packet.PacketType != PacketType.Ack)
            {
                lock (_packetsAwaitingAcknowledgment)
                {
                    Console.WriteLine(">> Adding packet Id {0} ({1}) to {2} cache", packet.PacketId, packet.PacketType, Name);
                    if (!_packetsAwaitingAcknowledgment.ContainsKey(packet.PacketId))
                    {
                        _packetsAwaitingAcknowledgment.Add(packet.PacketId, packet);
                    }
                    if (_cachePackets)
                    {
                        PacketSerialiser.SerialisePackets(Name, _packetsAwaitingAcknowledgment);
                    }
                }
            }

            // While not ready, nothing is written and the packet just waits in the queue. On a
            // send error it also stays queued, and Reconnect runs.
            if (_isReady)
            {
                try
                {
                    _socketClient.SendPacket(packet.ToBytes());

                    if (_bandwidthLogging)
                    {
                        _bytesUploaded += packet.GetSize();
                        Console.WriteLine("Bytes uploaded {0}: {1}", GetType().Name, _bytesUploaded);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Instance.LogError("ThunderCloudNetworkClient.SendPacket()", ex);
                    Reconnect();
                }
            }
        }

        /// <summary>
        /// Returns true when the connection is ready, or when reconnection is off. After ClearData,
        /// for example, it reports true even with no socket open.
        /// </summary>
        public bool ConnectionActive()
        {
            return !_reconnectIfLost || _isReady;
        }

        protected void LogVerbose(string fmt, params object[] args)
        {
            if (_verbose)
            {
                Logging.Instance.LogInformation(fmt, args);
            }
        }

        /// <summary>
        /// When verbose mode is off, the message goes to the console in the same format instead, so
        /// it is rerouted rather than dropped.
        /// </summary>
        protected void LogVerboseConsole(string fmt, params object[] args)
        {
            if (_verbose)
            {
                Logging.Instance.LogInformation(fmt, args);
            }
            else
            {
                Console.WriteLine(fmt, args);
            }
        }
    }
}
