/*
 * Each test starts its own ServerFixture and connects clients as numbered users. For each client
 * the user is signed in first and the client is built second. Results are collected from client
 * callbacks into blocking collections or events and waited on with 10-second limits. Location
 * tests cover peer updates, breadcrumb trails read back through ThunderCloudClient, refusal of an
 * unknown user, reconnecting after a disconnect, the older location packet and G4S fix filtering.
 * Whiteboard tests cover relaying, storage, replay, deletes, private texts and an accepted group
 * invite.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garvelin.Core;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.Whiteboard;
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Xunit;
using static SelneVel.Tests.ServerFixture;

namespace SelneVel.Tests
{
    /// <summary>
    /// PeerLocationUpdater and WhiteboardClient against the server stand-in's live services.
    /// </summary>
    [Collection("Settings")]
    public class LiveServiceTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance per fact, so every test gets a fresh server.
        /// </summary>
        readonly ServerFixture _fixture = new ServerFixture();
        readonly List<IDisposable> _clients = new List<IDisposable>();

        public void Dispose()
        {
            // Clients are disposed before the fixture, so they close while the server is still
            // running.
            foreach (var client in _clients) client.Dispose();
            _fixture.Dispose();
        }

        /// <summary>
        /// Turns callbacks into blocking collections that tests can wait on with timeouts.
        /// RemovePeer calls are ignored.
        /// </summary>
        class Receiver : IPeerLocationUpdateReceiver
        {
            public readonly BlockingCollection<LocationUpdateData> Updates = new BlockingCollection<LocationUpdateData>();
            public readonly BlockingCollection<int> Disconnected = new BlockingCollection<int>();

            public void PeerLocationUpdated(LocationUpdateData data) => Updates.Add(data);
            public void PeerDisconnected(int id) => Disconnected.Add(id);
            public void RemovePeer(int id) { }
        }

        /// <summary>Each client takes the signed-in user's id at its connect, as in the app.</summary>
        T Connect<T>(int userId, Func<T> create) where T : IDisposable
        {
            SignIn(userId, "", "");
            var client = create();
            // Keeping every client here lets Dispose close it even if the test fails partway.
            _clients.Add(client);
            return client;
        }

        PeerLocationUpdater Location(int userId, Receiver receiver) =>
            Connect(userId, () => new PeerLocationUpdater("127.0.0.1", _fixture.Server.LocationPort, false, receiver, userId));

        WhiteboardClient Whiteboard(int userId) =>
            Connect(userId, () => new WhiteboardClient("127.0.0.1", _fixture.Server.WhiteboardPort, false, userId, true));

        /// <summary>
        /// Polls the condition for up to 10 s and fails the test if it never holds.
        /// </summary>
        static void WaitUntil(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 10000));

        /// <summary>
        /// Reads the private _packetsAwaitingAcknowledgment collection on ThunderCloudNetworkClient
        /// by reflection and returns its count.
        /// </summary>
        static int Pending(object client) =>
            ((System.Collections.ICollection)typeof(Garvelin.ThunderCloud.Client.RealtimeServices.ThunderCloudNetworkClient)
                .GetField("_packetsAwaitingAcknowledgment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(client)).Count;

        [Fact]
        public void Locations_ReachTheGroupAndTheTrail()
        {
            // Bob is connected and active first, so he is already listening when alice's update is
            // relayed.
            var bob = new Receiver();
            var bobClient = Location(2, bob);
            WaitUntil(bobClient.ConnectionActive);

            var alice = Location(1, new Receiver());
            // Sent before the server has answered the connect: it waits, goes out after, and is acked.
            alice.UpdateCurrentLocation(51.5, -0.12, 35, 90, -1, 4);
            Assert.True(bob.Updates.TryTake(out var update, 10000));
            var peer = Assert.IsType<PeerUpdateData>(update);
            // Alice sent a speed of -1, which bob receives as 0. Colour 4 comes through and the
            // status is 1.
            Assert.Equal((1, 51.5f, -0.12f, 35f, 90f, 0f, 4, (byte)1), (peer.Id, peer.Latitude, peer.Longitude, peer.Altitude, peer.Heading, peer.Speed, peer.ColourIndex, peer.Status));
            // Alice's packet list must drain to zero, meaning the server acknowledged her update.
            WaitUntil(() => Pending(alice) == 0);

            // The trail holds alice, user 1, with a single point that is marked as the start.
            SignIn(2, "bob", "bob1");
            var trail = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetBreadcrumbs("bob", "bob1", cb)).Breadcrumbs.Single();
            Assert.Equal((1, "alice", 51.5f, true), (trail.UserId, trail.UserName, trail.Points.Single().Lat, trail.Points.Single().IsStart));

            // Disposing alice must make the server tell bob that user 1 has gone.
            alice.Dispose();
            Assert.True(bob.Disconnected.TryTake(out var gone, 10000));
            Assert.Equal(1, gone);
        }

        [Fact]
        public void UnknownUser_IsRefused()
        {
            // Made while the phone is offline, so the handler is there before the connect.
            Plugin.Connectivity.CrossConnectivity.Current.SetConnected(false);
            var stranger = Location(77, new Receiver());
            Plugin.Connectivity.CrossConnectivity.Current.SetConnected(true);
            var refused = new ManualResetEventSlim();
            // The refusal handler is attached after construction but before Connect, so the event
            // cannot be missed.
            stranger.ConnectionRefused += (s, e) => refused.Set();
            stranger.Connect();
            Assert.True(refused.Wait(10000));
        }

        [Fact]
        public void ADisconnectDuringAConnect_LetsTheNextConnectRun()
        {
            // Built offline as in the previous test, so nothing connects until Connect is called
            // explicitly.
            Plugin.Connectivity.CrossConnectivity.Current.SetConnected(false);
            var bob = Location(2, new Receiver());
            Plugin.Connectivity.CrossConnectivity.Current.SetConnected(true);
            // Connect, Disconnect and Connect are issued back to back, and the second Connect must
            // still end with the connection active.
            bob.Connect();
            bob.Disconnect();
            bob.Connect();
            WaitUntil(bob.ConnectionActive);
        }

        /// <summary>A bare connection to the location service, for packets the app's clients never send.</summary>
        SocketClient ConnectRaw(int id)
        {
            // Both handlers are attached before Connect. On connecting, the client sends a Connect
            // command carrying the id, and the method returns only after the server replies with
            // ConnectionEstablished.
            var raw = new SocketClient(new TcpClient(AddressFamily.InterNetwork), 8192);
            var established = new ManualResetEventSlim();
            raw.MessageArrived += (s, e) => { if (Packet.PacketFromBytes(e.Data) is CommandPacket c && c.Command == Command.ConnectionEstablished) established.Set(); };
            // The current UTC ticks serve as the packet id.
            raw.Connected += (s, e) => raw.SendPacket(new CommandPacket(DateTime.UtcNow.Ticks, Command.Connect, id).ToBytes());
            raw.Connect(new IPEndPoint(IPAddress.Loopback, _fixture.Server.LocationPort));
            Assert.True(established.Wait(10000));
            return raw;
        }

        [Fact]
        public void FirstFormatLocations_ReachTheGroupAndTheTrail()
        {
            var bob = new Receiver();
            WaitUntil(Location(2, bob).ConnectionActive);

            var dave = ConnectRaw(4);
            // User 4 sends the older LocationPacket format. Bob receives it as PeerUpdateData, and
            // the breadcrumbs hold the same latitude.
            dave.SendPacket(new LocationPacket(DateTime.UtcNow.Ticks, 4, 50.8f, -1.1f, 12, 45, 2, 3).ToBytes());
            Assert.True(bob.Updates.TryTake(out var update, 10000));
            Assert.Equal((4, 50.8f, -1.1f, 12f), (update.Id, update.Latitude, update.Longitude, ((PeerUpdateData)update).Altitude));
            Assert.Equal(50.8f, Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetBreadcrumbs("bob", "bob1", cb)).Breadcrumbs.Single(t => t.UserId == 4).Points.Single().Lat);
            dave.Close();
        }

        [Fact]
        public void G4sCellFixes_AreDroppedSoonAfterAGpsFix()
        {
            var bob = new Receiver();
            WaitUntil(Location(2, bob).ConnectionActive);

            // The tracker connects as user 500.
            var tracker = ConnectRaw(500);

            // Sends a G4S fix under the given name at a fixed position, varying only the fix type.
            void Fix(string name, byte fixType) => tracker.SendPacket(new G4sLocationPacket(DateTime.UtcNow.Ticks, 500, name, 52, 1, 180, 3, fixType, 10).ToBytes());
            // The fix of type 1 for G4S-1 is relayed, and the type 2 fix for G4S-1 straight after
            // it is not. The type 2 fix for G4S-2, a name with no earlier fix, is relayed. Nothing
            // more arrives within 500 ms.
            Fix("G4S-1", 1);
            Fix("G4S-1", 2);
            Fix("G4S-2", 2);
            Assert.True(bob.Updates.TryTake(out var gps, 10000));
            Assert.Equal(("G4S-1", (byte)1), (gps.Name, ((G4sUpdateData)gps).FixType));
            Assert.True(bob.Updates.TryTake(out var cell, 10000));
            Assert.Equal(("G4S-2", (byte)2), (cell.Name, ((G4sUpdateData)cell).FixType));
            Assert.False(bob.Updates.TryTake(out _, 500));
            tracker.Close();
        }

        [Fact]
        public void Whiteboard_RelaysStoresReplaysAndDeletes()
        {
            var bob = Whiteboard(2);
            var lines = new BlockingCollection<LinePacket2>();
            var deletes = new BlockingCollection<long>();
            var privateTexts = new BlockingCollection<string>();
            // Handlers are attached before the wait for all three connections, so no relayed
            // packet is missed.
            bob.Line2Received += (s, e) => lines.Add(e.Value);
            bob.DeleteReceived += (s, e) => deletes.Add(e.Value.TargetPacketId);
            bob.PrivateTextReceived += (s, e) => privateTexts.Add(e.Value.Text);
            var dave = Whiteboard(4);
            var daveTexts = new BlockingCollection<string>();
            dave.PrivateTextReceived += (s, e) => daveTexts.Add(e.Value.Text);
            var alice = Whiteboard(1);
            WaitUntil(() => bob.ConnectionActive() && dave.ConnectionActive() && alice.ConnectionActive());

            alice.SendAnnotation(1001, 1, 0xFF0000FF, 0, 1, new[] { 51.5f, -0.1f, 51.6f, -0.2f }, 51.6f, 51.5f, -0.2f, -0.1f, 2, false, true, false, 0);
            alice.SendAnnotation(1002, 1, 0x00FF00FF, 0, 1, new[] { 52f, 0f, 52.1f, 0.1f }, 52.1f, 52f, 0f, 0.1f, 2, false, false, false, 0);
            Assert.True(lines.TryTake(out var line, 10000));
            Assert.Equal((1001L, 1, 2), (line.PacketId, line.UserId, line.Points.Count));
            Assert.True(lines.TryTake(out _, 10000));

            // Bob receives the delete as the target id 1001.
            alice.DeleteAnnotation(1001);
            Assert.True(deletes.TryTake(out var deleted, 10000));
            Assert.Equal(1001, deleted);

            // The private text addressed to user 2 reaches bob, and dave gets nothing within 300
            // ms.
            alice.SendPrivateTextMessage(2001, "for bob", 2);
            Assert.True(privateTexts.TryTake(out var text, 10000));
            Assert.Equal("for bob", text);
            Assert.False(daveTexts.TryTake(out _, 300));

            // A new connection replays what the group's board holds, without the deleted line.
            var replayed = new BlockingCollection<long>();
            var late = Whiteboard(4);
            late.Line2Received += (s, e) => replayed.Add(e.Value.PacketId);
            Assert.True(replayed.TryTake(out var first, 10000));
            Assert.Equal(1002, first);
            Assert.False(replayed.TryTake(out _, 300));
        }

        [Fact]
        public void AcceptedInvite_ChangesTheGroupAndIsAnnounced()
        {
            // Carol is user 3, bob is user 2 and alice is user 1. Handlers are attached before the
            // connections are awaited.
            var carol = Whiteboard(3);
            var invited = new ManualResetEventSlim();
            var newGroup = new BlockingCollection<int>();
            carol.GroupInviteReceived += (s, e) => invited.Set();
            carol.GroupChanged += (s, e) => newGroup.Add(e.Value);
            var bob = Whiteboard(2);
            var texts = new BlockingCollection<string>();
            bob.TextReceived += (s, e) => texts.Add(e.Value.Text);
            var alice = Whiteboard(1);
            WaitUntil(() => carol.ConnectionActive() && bob.ConnectionActive() && alice.ConnectionActive());

            // Signed in as alice, the client invites user 3 to group 10, and carol's whiteboard
            // must get the invite event.
            SignIn(1, "alice", "alice1");
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SendGroupInvite(3, 10, cb)).Error);
            Assert.True(invited.Wait(10000));

            // Signed in as carol, the client fetches her single invite and accepts it. Carol's
            // GroupChanged then reports group 10.
            SignIn(3, "carol", "carol1");
            var invite = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetGroupInvites(cb)).GroupInvites.Single();
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.ProcessGroupInvite(invite.Id, true, cb)).Error);
            Assert.True(newGroup.TryTake(out var group, 10000));
            Assert.Equal(10, group);
            // Bob receives the acceptance as a text, and TextMessage classifies it as a System
            // message.
            Assert.True(texts.TryTake(out var announcement, 10000));
            Assert.EndsWith("|~|Invite from alice to join Blue Team was accepted by carol", announcement);
            Assert.Equal(TextMessageType.System, new TextMessage(0, 1, announcement, DateTime.UtcNow).GetMessageType(announcement));
        }
    }
}
