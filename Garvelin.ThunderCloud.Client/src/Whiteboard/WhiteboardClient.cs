/*
 * Connects a shared whiteboard session to the base network client. Incoming command packets and
 * raw messages are sorted by type, parsed into packet objects and raised as events for
 * annotations, deletions, chat text, routes, notifications and group changes. Public methods go
 * the other way: they build packets stamped with `ThunderCloudUserId` and hand them to
 * `SendPacket`. Whenever the base reports a connection, `Playback` clears local annotations
 * through `DeleteAll` and then asks for a replay. A received group invite starts an asynchronous
 * lookup, and its callback sends a system chat message back through this client.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Garvelin.ThunderCloud.Client.RealtimeServices;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Garvelin.Core;
using Garvelin.Common;
using Garvelin.SettingsManager;

namespace Garvelin.ThunderCloud.Client.Whiteboard
{
    public class WhiteboardClient : ThunderCloudNetworkClient
    {
        #region Properties and Fields

        /// <summary>
        /// Set by every constructor call, so it holds the most recently constructed client and
        /// stays null until one is created.
        /// </summary>
        public static WhiteboardClient Instance;
        public override string Name => "Whiteboard";

        #endregion
        #region Events

        /// <summary>
        /// Each of these events is raised synchronously from `ProcessMessage` or `ProcessCommand`
        /// with the parsed packet; the `?.Invoke` calls mean having no subscribers is not an error.
        /// </summary>
        public event EventHandler<EventArgs<LinePacket>> LineReceived; 
        public event EventHandler<EventArgs<LinePacket2>> Line2Received;
        public event EventHandler<EventArgs<DeletePacket>> DeleteReceived;
        public event EventHandler<EventArgs<TextPacket>> TextReceived;
        public event EventHandler<EventArgs<TextPacket2>> PrivateTextReceived;
        public event EventHandler<EventArgs<RoutePacket>> RouteReceived;
        /// <summary>
        /// Raised both by a remote `DeleteAllAnnotations` command and locally at the start of every
        /// `Playback`, so handlers should only clear local state and must not send anything.
        /// </summary>
        public event EventHandler DeleteAll;
        /// <summary>
        /// The two flags follow the same order as `DeleteAllText`'s parameters: a private-text
        /// command gives (true, false) and a group-text command gives (false, true).
        /// </summary>
        public event EventHandler<DeleteChatEventArgs> DeleteAllChat;
        /// <summary>
        /// The payload is the `UserId` carried by the incoming command packet.
        /// </summary>
        public event EventHandler<EventArgs<int>> GroupChanged;
        public event EventHandler GroupInviteReceived;
        public event EventHandler<EventArgs<NotificationPacket>> NotificationReceived;


        #endregion
        #region Constructors

        public WhiteboardClient(string ip, int port, bool useSsl, int thunderCloudUserId, bool connectImmediately) : 
            base(thunderCloudUserId, ip, port, useSsl, connectImmediately)
        {
            Instance = this;
        }

        #endregion

        #region Methods
        #region Protected

        /// <summary>
        /// Logs each command, then raises the matching event; command values not listed here are
        /// ignored without an error.
        /// </summary>
        protected override void ProcessCommand(CommandPacket command)
        {
            System.Console.WriteLine("ProcessPacket: {0}", command.Command);
            switch (command.Command)
            {
                case Command.DeleteAllAnnotations:
                {
                    DeleteAll?.Invoke(this, EventArgs.Empty);
                    break;
                }
                case Command.DeleteAllGroupText:
                {
                    DeleteAllChat?.Invoke(this, new DeleteChatEventArgs(false, true));
                    break;
                }
                case Command.DeleteAllPrivateText:
                {
                    DeleteAllChat?.Invoke(this, new DeleteChatEventArgs(true, false));
                    break;
                }
                case Command.GroupChanged:
                {
                    GroupChanged?.Invoke(this, new EventArgs<int>(command.UserId));
                    break;
                }
                case Command.GroupInvite:
                {
                    GroupInviteReceived?.Invoke(this, EventArgs.Empty);
                    break;
                }
            }
        }

        protected override void ProcessMessage(PacketType packetType, byte[] data)
        {
            // An empty payload returns here, before `data[0]` would throw an index exception.
            if (data.Length == 0)
                return;
            // The packet type comes from the first byte of the payload, and the whole array,
            // including that byte, is passed to each `FromBytes` parser.
            PacketType type = (PacketType) data[0];
            switch (type)
            {
                // These types are recognised but raise no event; types not listed in the switch
                // are also dropped silently.
                case PacketType.Playback:
                case PacketType.KeepAlive:
                case PacketType.Authenticate:
                    {
                        // no processing required
                        break;
                    }
                case PacketType.Line:
                {
                    var linePacket = LinePacket.FromBytes(data);
                    LineReceived?.Invoke(this, new EventArgs<LinePacket>(linePacket));
                    break;
                }
                case PacketType.Line2:
                {
                    var linePacket = LinePacket2.FromBytes(data);
                    Line2Received?.Invoke(this, new EventArgs<LinePacket2>(linePacket));
                    break;
                }
                case PacketType.Delete:
                {
                    var deletePacket = DeletePacket.FromBytes(data);
                    DeleteReceived?.Invoke(this, new EventArgs<DeletePacket>(deletePacket));
                    break;
                }
                case PacketType.Text:
                {
                    var textPacket = TextPacket.FromBytes(data);
                    TextReceived?.Invoke(this, new EventArgs<TextPacket>(textPacket));
                    break;
                }
                case PacketType.PrivateChat:
                {
                    var textPacket = TextPacket2.FromBytes(data);
                    PrivateTextReceived?.Invoke(this, new EventArgs<TextPacket2>(textPacket));
                    break;
                }
                case PacketType.Route:
                {
                    var routePacket = RoutePacket.FromBytes(data);
                    RouteReceived?.Invoke(this, new EventArgs<RoutePacket>(routePacket));
                    break;
                }
                case PacketType.GroupInvite:
                {
                    var invitePacket = GroupInvitePacket.FromBytes(data);
                    // Resolves the sender, recipient and set named in the invite, and the callback
                    // runs once the lookup answers. A non-empty `Error` is only logged. Otherwise
                    // a system message reports the outcome; for example, `Accepted` true yields
                    // "... was accepted by ...".
                    ThunderCloudClient.GetInviteInfo(invitePacket.SenderId, invitePacket.RecipientId, invitePacket.SetId, r =>
                    {
                        if (!string.IsNullOrEmpty(r.Error))
                        {
                            Logging.Instance.LogError("SendGroupInvite: ", r.Error);
                        }
                        else
                        {
                            string accepted = invitePacket.Accepted ? "accepted" : "declined";
                            // The message goes out as ordinary text under the configured username,
                            // via `SendSystemMessage`, `SendMessage` and `SendTextMessage`.
                            SendSystemMessage(SettingsManager.SettingsManager.ThunderCloudUsername, $"Invite from {r.InviteInfo.Sender.Name} to join {r.InviteInfo.Set.Name} was {accepted} by {r.InviteInfo.Recipient.Name}");
                        }
                    });
                    break;
                }
                case PacketType.Notification:
                {
                    var notificationPacket = NotificationPacket.FromBytes(data);
                    System.Console.WriteLine("WhiteboardClient Notification received: UserId {0}, Type {1}, Param1 {2}, Text{3}", notificationPacket.UserId, notificationPacket.NotificationType, notificationPacket.Param1, notificationPacket.Text);
                    NotificationReceived?.Invoke(this, new EventArgs<NotificationPacket>(notificationPacket));
                    break;
                }
            }
        }

        /// <summary>
        /// Triggers a replay every time the base signals an established connection, so the local
        /// view is rebuilt from the server's history.
        /// </summary>
        protected override void ConnectionEstablished()
        {
            Playback();
        }


        #endregion

        #region Public

        public void Playback()
        {
            System.Console.WriteLine("*****************************");
            System.Console.WriteLine("****   Playback          ****");
            System.Console.WriteLine("*****************************");

            // Local annotations are cleared first, so the replayed packets do not duplicate
            // drawings that are already shown.
            DeleteAll?.Invoke(this, EventArgs.Empty);

            // As in the other packets here, the first argument is a tick-based id, taken from
            // local time.
            var playbackPacket = new PlaybackPacket(DateTime.Now.Ticks, 500);
            SendPacket(playbackPacket);
        }

        public void SendTextMessage(long packetId, string text)
        {
            System.Console.WriteLine("Sending text: " + text);
            // The sender is always this client's `ThunderCloudUserId`; the caller supplies only
            // the id and the text.
            var textPacket = new TextPacket(packetId, ThunderCloudUserId, text);
            SendPacket(textPacket);
        }

        public void SendPrivateTextMessage(long packetId, string text, int recipientId)
        {
            System.Console.WriteLine("Sending private text to {0} : {1} ", recipientId, text);
            var textPacket = new TextPacket2(packetId, ThunderCloudUserId, recipientId, text);
            SendPacket(textPacket);
        }

        public void SendSystemMessage(string username, string text)
        {
            SendMessage(TextMessageType.System, username, text);
        }

        public void SendMessage(TextMessageType messageType, string username, string text)
        {
            // Builds a small text protocol: the integer value of the message type, a comma, the
            // username, the `|~|` separator and then the text. For example, username "user1" and
            // text "Hi" give "n,user1|~|Hi", where n is the enum's numeric value.
            string message = $"{(int)messageType},{username}|~|{text}";
            // Uses UTC ticks as the packet id.
            SendTextMessage(DateTime.UtcNow.Ticks, message);
        }

        public void SendAnnotation(long packetId, byte brush, uint colourRgba, uint fillColourRgba, float zoomScale, float[] latLonPoints, float topLatitude, float bottomLatitude, 
            float leftLongitude, float rightLongitude, ushort lineThickness, bool arrowAtStart, bool arrowAtEnd, bool isDashed, byte hatchStyle)
        {
            // `latLonPoints` holds interleaved pairs, so [51.5, -0.1, 51.6, -0.2] becomes two
            // points. An odd-length array throws `IndexOutOfRangeException` on the last pair,
            // before anything is sent.
            var linePoints = new List<LinePoint>(latLonPoints.Length / 2);
            for (int i = 0; i < latLonPoints.Length; i += 2)
            {
                linePoints.Add(new LinePoint(latLonPoints[i], latLonPoints[i + 1]));
            }
            
            System.Console.WriteLine("Sending annotation {0}", packetId);
            // The point count is narrowed to `ushort`, so the count in the packet matches the list
            // only while there are at most 65535 pairs.
            var linePacket = new LinePacket2(packetId, ThunderCloudUserId, brush, colourRgba, fillColourRgba, zoomScale, topLatitude, bottomLatitude,
                leftLongitude, rightLongitude, (ushort) linePoints.Count, linePoints, lineThickness, arrowAtStart, arrowAtEnd, isDashed, hatchStyle);
            SendPacket(linePacket);
        }

        /// <summary>
        /// The route packet carries only the id and the recipient; unlike the text and line
        /// packets, no sender id is added here.
        /// </summary>
        public void SentRoutePacket(long packetId, int recipientId)
        {
            var routePacket = new RoutePacket(packetId, recipientId);
            SendPacket(routePacket);
        }

        public void DeleteAnnotation(long packetId)
        {
            System.Console.WriteLine("Deleting annotation: {0}", packetId);
            // The new packet gets its own tick-based id, and `packetId` names the annotation to
            // remove.
            var deletePacket = new DeletePacket(DateTime.Now.Ticks, packetId);
            SendPacket(deletePacket);
        }

        public void DeleteAllAnnotations()
        {
            System.Console.WriteLine("Deleting all annotations");
            // Sent as a command rather than a message; receivers handle it in `ProcessCommand` and
            // raise `DeleteAll`.
            var deletePacket = new CommandPacket(DateTime.Now.Ticks, Command.DeleteAllAnnotations, ThunderCloudUserId);
            SendPacket(deletePacket);
        }

        public void DeleteAllText(bool deletePrivate, bool deleteGroup)
        {
            // Each flag sends its own command packet, private first. With both flags false nothing
            // is sent.
            if (deletePrivate)
            {
                System.Console.WriteLine("Deleting private text");
                var deletePacket = new CommandPacket(DateTime.Now.Ticks, Command.DeleteAllPrivateText, ThunderCloudUserId);
                SendPacket(deletePacket);
            }

            if (deleteGroup)
            {
                System.Console.WriteLine("Deleting group text");
                var deletePacket = new CommandPacket(DateTime.Now.Ticks, Command.DeleteAllGroupText, ThunderCloudUserId);
                SendPacket(deletePacket);
            }
        }

        public void SendNotificationPacket(int userId, NotificationType type, int param1, string text)
        {
            // The id uses UTC ticks, like `SendMessage`, whereas the delete and playback packets
            // use local-time ticks.
            var notificationPacket =
                new NotificationPacket(DateTime.Now.ToUniversalTime().Ticks, userId, type, param1, text);
            SendPacket(notificationPacket);
        }

        #endregion
        #endregion

    }
}
