// Stand-in for the ThunderCloud server: the two live TCP services, peer locations and the
// whiteboard, built on the project's own SocketClient and packet classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace ThunderCloudServer
{
    public partial class Server
    {
        LiveService _location;
        LiveService _whiteboard;

        /// <summary>Whiteboard items per group, by packet id.</summary>
        readonly Dictionary<int, SortedDictionary<long, Packet>> _boards = new Dictionary<int, SortedDictionary<long, Packet>>();

        public int LocationPort => _location.Port;
        public int WhiteboardPort => _whiteboard.Port;

        void StartLiveServices(int locationPort, int whiteboardPort)
        {
            _location = new LiveService(this, locationPort, OnLocationPacket);
            _whiteboard = new LiveService(this, whiteboardPort, OnWhiteboardPacket);
        }

        void StopLiveServices()
        {
            _location?.Stop();
            _whiteboard?.Stop();
        }

        /// <summary>The group a connected id belongs to: a user's group, or the tracker's.</summary>
        int? GroupOf(int id) => FindUser(id)?.GroupId ?? _data.Trackers.FirstOrDefault(t => t.Id == id)?.GroupId;

        /// <summary>Sends to every connected member of the group but one.</summary>
        void SendToGroup(LiveService service, int groupId, int except, Packet packet)
        {
            foreach (var id in service.Connected.Where(id => id != except && GroupOf(id) == groupId).ToList())
            {
                service.Send(id, packet);
            }
        }

        void SendWhiteboard(int userId, Packet packet) => _whiteboard.Send(userId, packet);

        /// <summary>Moves a user to another group: the old group hears that the user left, the user hears the new group.</summary>
        void MoveUser(ServerUser user, int groupId)
        {
            var oldGroup = user.GroupId;
            if (oldGroup == groupId) return;
            user.GroupId = groupId;
            SendToGroup(_location, oldGroup, user.Id, new CommandPacket(DateTime.UtcNow.Ticks, Command.EXTERNAL_DELETED, user.Id));
            _whiteboard.Send(user.Id, new CommandPacket(DateTime.UtcNow.Ticks, Command.GroupChanged, groupId));
        }

        void OnLocationPacket(LiveService service, int senderId, Packet packet, bool firstOfConnection)
        {
            var group = GroupOf(senderId).Value;
            switch (packet)
            {
                case CommandPacket command when command.Command == Command.Disconnect:
                    SendToGroup(service, group, senderId, new CommandPacket(DateTime.UtcNow.Ticks, Command.PEER_DISCONNECTED, senderId));
                    break;
                case LocationPacket first:
                    AddBreadcrumb(senderId, first.Latitude, first.Longitude, first.Altitude, first.Heading, firstOfConnection);
                    SendToGroup(service, group, senderId, first);
                    break;
                case LocationPacket2 location:
                    AddBreadcrumb(senderId, location.Latitude, location.Longitude, location.Altitude, location.Heading, firstOfConnection);
                    SendToGroup(service, group, senderId, location);
                    break;
                case G4sLocationPacket g4s:
                    AddBreadcrumb(senderId, g4s.Latitude, g4s.Longitude, 0, g4s.Heading, firstOfConnection);
                    SendToGroup(service, group, senderId, g4s);
                    break;
                case SelneVelerLocationPacket tracker:
                    AddBreadcrumb(senderId, tracker.Latitude, tracker.Longitude, 0, tracker.Heading, firstOfConnection);
                    SendToGroup(service, group, senderId, tracker);
                    break;
                case SierraPacket sierra:
                    AddBreadcrumb(senderId, sierra.Latitude, sierra.Longitude, sierra.Altitude, sierra.Heading, firstOfConnection);
                    SendToGroup(service, group, senderId, sierra);
                    break;
            }
        }

        void OnWhiteboardPacket(LiveService service, int senderId, Packet packet, bool firstOfConnection)
        {
            var group = GroupOf(senderId).Value;
            if (!_boards.TryGetValue(group, out var board)) _boards[group] = board = new SortedDictionary<long, Packet>();
            switch (packet)
            {
                case LinePacket _:
                case LinePacket2 _:
                case TextPacket _:
                    board[packet.PacketId] = packet;
                    SendToGroup(service, group, senderId, packet);
                    break;
                case DeletePacket delete:
                    board.Remove(delete.TargetPacketId);
                    SendToGroup(service, group, senderId, delete);
                    break;
                case TextPacket2 text:
                    board[text.PacketId] = text;
                    service.Send(text.RecipientId, text);
                    break;
                case RoutePacket route:
                    service.Send(route.RecipientId, route);
                    break;
                case NotificationPacket notification:
                    SendToGroup(service, group, senderId, notification);
                    break;
                case PlaybackPacket playback:
                    foreach (var item in board.Values.Where(p => !(p is TextPacket2 t) || t.UserId == senderId || t.RecipientId == senderId).Take(playback.MaxItems).ToList())
                    {
                        service.Send(senderId, item);
                    }
                    break;
                case CommandPacket command when command.Command == Command.DeleteAllAnnotations
                                              || command.Command == Command.DeleteAllGroupText
                                              || command.Command == Command.DeleteAllPrivateText:
                    var cleared = command.Command == Command.DeleteAllAnnotations ? typeof(LinePacket2)
                        : command.Command == Command.DeleteAllGroupText ? typeof(TextPacket) : typeof(TextPacket2);
                    foreach (var key in board.Where(p => p.Value.GetType() == cleared || (cleared == typeof(LinePacket2) && p.Value is LinePacket)).Select(p => p.Key).ToList())
                    {
                        board.Remove(key);
                    }
                    SendToGroup(service, group, senderId, command);
                    break;
            }
        }

        /// <summary>
        /// One live service: accepts connections, answers Connect, acks and pings, and hands every
        /// other packet from a connected id to its handler, once, under the server's lock.
        /// </summary>
        class LiveService
        {
            readonly Server _server;
            readonly TcpListener _listener;
            readonly Action<LiveService, int, Packet, bool> _handler;
            readonly Dictionary<int, SocketClient> _connections = new Dictionary<int, SocketClient>();
            readonly HashSet<(int, long)> _handled = new HashSet<(int, long)>();

            public int Port { get; }

            public IEnumerable<int> Connected => _connections.Keys;

            public LiveService(Server server, int port, Action<LiveService, int, Packet, bool> handler)
            {
                _server = server;
                _handler = handler;
                _listener = new TcpListener(IPAddress.Loopback, port);
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(AcceptLoop) { IsBackground = true, Name = "LiveService " + Port }.Start();
            }

            public void Stop()
            {
                _listener.Stop();
                lock (_server._lock)
                {
                    foreach (var socket in _connections.Values.ToList()) socket.Close();
                    _connections.Clear();
                }
            }

            public void Send(int id, Packet packet)
            {
                if (_connections.TryGetValue(id, out var socket)) Send(socket, packet);
            }

            static void Send(SocketClient socket, Packet packet)
            {
                try
                {
                    socket.SendPacket(packet.ToBytes());
                }
                catch (Exception e)
                {
                    Console.WriteLine("LiveService: send failed: " + e.Message);
                }
            }

            void AcceptLoop()
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = _listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var socket = new SocketClient(client, 8192);
                    int? id = null;
                    var first = true;
                    socket.MessageArrived += (s, e) =>
                    {
                        lock (_server._lock)
                        {
                            Packet packet;
                            try
                            {
                                packet = Packet.PacketFromBytes(e.Data);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("LiveService: unreadable packet: " + ex.Message);
                                return;
                            }
                            var command = packet as CommandPacket;
                            if (command?.Command == Command.Connect)
                            {
                                if (_server.GroupOf(command.UserId) == null)
                                {
                                    Send(socket, new CommandPacket(DateTime.UtcNow.Ticks, Command.CONNECTION_REFUSED, command.UserId));
                                    return;
                                }
                                if (_connections.TryGetValue(command.UserId, out var old) && old != socket) old.Close();
                                id = command.UserId;
                                _connections[command.UserId] = socket;
                                Send(socket, new CommandPacket(DateTime.UtcNow.Ticks, Command.ConnectionEstablished, command.UserId));
                                return;
                            }
                            if (command?.Command == Command.Ping)
                            {
                                Send(socket, new CommandPacket(DateTime.UtcNow.Ticks, Command.Ping, command.UserId));
                                return;
                            }
                            if (packet is AckPacket || id == null) return;
                            Send(socket, new AckPacket(DateTime.UtcNow.Ticks, packet.PacketId));
                            // A packet resent before its ack arrived is acked again but handled once.
                            if (!_handled.Add((id.Value, packet.PacketId))) return;
                            _handler(this, id.Value, packet, first);
                            first = false;
                        }
                    };
                    socket.Disconnected += (s, e) =>
                    {
                        lock (_server._lock)
                        {
                            if (id == null || !_connections.TryGetValue(id.Value, out var current) || current != socket) return;
                            _connections.Remove(id.Value);
                            _handler(this, id.Value, new CommandPacket(DateTime.UtcNow.Ticks, Command.Disconnect, id.Value), false);
                        }
                    };
                    socket.SetupRecieveCallback();
                }
            }
        }
    }
}
