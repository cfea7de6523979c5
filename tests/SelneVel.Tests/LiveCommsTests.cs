/*
 * Checks the live-comms wire format and socket transport. Sixteen sample packets, one per type
 * built here, go to bytes and back, and selected ones are checked field by field. A pair of
 * SocketClients over loopback TCP must deliver whole messages in order and report the far end
 * closing. PacketSerialiser writes, reads and deletes a cache file named after a given key.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.LiveComms;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Xunit;

namespace SelneVel.Tests
{
    public class LiveCommsTests
    {
        /// <summary>
        /// xunit makes a new instance per test, so this runs before each one.
        /// </summary>
        public LiveCommsTests() => Platform.Init();

        /// <summary>
        /// A shared two-point list for both line packet formats.
        /// </summary>
        static readonly List<LinePoint> Points = new List<LinePoint> { new LinePoint(51.5f, -0.1f), new LinePoint(51.6f, -0.2f) };

        /// <summary>
        /// MemberData takes one object array per theory case, so each packet is wrapped alone.
        /// </summary>
        public static IEnumerable<object[]> AllPackets() => new Packet[]
        {
            new AckPacket(1, 99),
            new CommandPacket(2, Command.GroupChanged, 7),
            new LocationPacket(3, 5, 51.5f, -0.1f, -12, 90, 3.5f, 2),
            new LocationPacket2(4, 5, 51.5f, -0.1f, 120, 270, 1.5f, 3, 1),
            new G4sLocationPacket(5, 6, "G4S-1 ", 10, 20, 30, 40, 1, 15),
            new SelneVelerLocationPacket(6, 7, "123456789012345", 1, 2, 3, 4),
            new SierraPacket(7, 8, "DEV-123456789012345", 1, 2, 3, 4, 5),
            new PlaybackPacket(8, 500),
            new LinePacket(9, 5, Points),
            new LinePacket2(10, 5, 1, 0xFF0000FF, 0x00FF00FF, 2.5f, 52, 51, -1, 1, 2, Points, 3, true, false, true, 4),
            new DeletePacket(11, 10),
            new TextPacket(12, 5, "4,alice|~|hello"),
            new TextPacket2(13, 5, 6, "psst"),
            new RoutePacket(14, 6),
            new GroupInvitePacket(15, 5, 6, 3, true),
            new NotificationPacket(16, 5, NotificationType.AliasChanged, 2, "Alice"),
        }.Select(p => new object[] { p });

        [Theory]
        [MemberData(nameof(AllPackets))]
        public void EveryPacketSurvivesItsBytes(Packet packet)
        {
            // The first byte is the packet type tag and GetSize must predict the encoded length.
            // Parsing must give back the same runtime type and id, and re-encoding must give
            // identical bytes.
            var bytes = packet.ToBytes();
            Assert.Equal((byte)packet.PacketType, bytes[0]);
            Assert.Equal(bytes.Length, packet.GetSize());

            var back = Packet.PacketFromBytes(bytes);
            Assert.IsType(packet.GetType(), back);
            Assert.Equal(packet.PacketId, back.PacketId);
            Assert.Equal(bytes, back.ToBytes());
        }

        [Fact]
        public void PacketsKeepTheirValues()
        {
            // The LocationPacket2 values come back as typed: altitude as ushort, colour and flags
            // as bytes.
            var location = LocationPacket2.FromBytes(new LocationPacket2(4, 5, 51.5f, -0.1f, 120, 270, 1.5f, 3, 1).ToBytes());
            Assert.Equal((5, 51.5f, -0.1f, (ushort)120, 270f, 1.5f, (byte)3, (byte)1),
                (location.UserId, location.Latitude, location.Longitude, location.Altitude, location.Heading, location.SpeedMetresPerSecond, location.Colour, location.Flags));

            // The points, the colour, the thickness of 3, the three arrow and dash flags and hatch
            // style 4 must all survive.
            var line = LinePacket2.FromBytes(new LinePacket2(10, 5, 1, 0xFF0000FF, 7, 2.5f, 52, 51, -1, 1, 2, Points, 3, true, false, true, 4).ToBytes());
            Assert.Equal(new[] { 51.5f, 51.6f }, line.Points.Select(p => p.Latitude));
            Assert.Equal((0xFF0000FFu, (ushort)3, true, false, true, (byte)4), (line.ColourRgba, line.LineThickness, line.ArrowAtStart, line.ArrowAtEnd, line.IsDashed, line.HatchStyle));

            var invite = GroupInvitePacket.FromBytes(new GroupInvitePacket(15, 5, 6, 3, true).ToBytes());
            Assert.Equal((5, 6, 3, true), (invite.SenderId, invite.RecipientId, invite.SetId, invite.Accepted));
            Assert.Equal(10, ((DeletePacket)DeletePacket.FromBytes(new DeletePacket(11, 10).ToBytes())).TargetPacketId);
            Assert.Equal("Alice", NotificationPacket.FromBytes(new NotificationPacket(1, 5, NotificationType.AliasChanged, 2, "Alice").ToBytes()).Text);
            // A KeepAlive tag followed by zero bytes is rejected by PacketFromBytes with
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => Packet.PacketFromBytes(new byte[] { (byte)PacketType.KeepAlive, 0, 0, 0, 0, 0, 0, 0, 0 }));
        }

        [Fact]
        public void SocketClient_DeliversWholeMessagesAndReportsTheOtherEndClosing()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            var client = new SocketClient(new TcpClient(AddressFamily.InterNetwork), 8192);
            using var connected = new ManualResetEventSlim();
            using var disconnected = new ManualResetEventSlim();
            client.Connected += (s, e) => { if (e.Connected) connected.Set(); };
            client.Disconnected += (s, e) => disconnected.Set();
            client.Connect(new IPEndPoint(IPAddress.Loopback, port));

            var accepted = listener.AcceptTcpClient();
            // The listener stops after its one accept, and the accepted connection stays open.
            listener.Stop();
            var server = new SocketClient(accepted, 8192);
            var arrived = new BlockingCollection<byte[]>();
            // The handler is attached before SetupRecieveCallback starts receiving on the server
            // side.
            server.MessageArrived += (s, e) => arrived.Add(e.Data);
            server.SetupRecieveCallback();
            Assert.True(connected.Wait(5000));

            // At 20000 bytes this is larger than the 8192 buffer. It must still arrive as one
            // message, after the three-byte one.
            var big = Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray();
            client.SendPacket(new byte[] { 1, 2, 3 });
            client.SendPacket(big);
            Assert.True(arrived.TryTake(out var first, 5000));
            Assert.Equal(new byte[] { 1, 2, 3 }, first);
            Assert.True(arrived.TryTake(out var second, 5000));
            Assert.Equal(big, second);

            // Closing the server side must raise the client's Disconnected event.
            server.Close();
            Assert.True(disconnected.Wait(5000));
        }

        [Fact]
        public void PacketSerialiser_SavesLoadsAndDeletesTheCache()
        {
            var packets = new SortedDictionary<long, Packet>
            {
                { 1, new TextPacket(1, 5, "hello") },
                { 2, new RoutePacket(2, 6) },
                { 3, new LocationPacket2(3, 5, 1, 2, 3, 4, 5, 6, 1) },
            };
            PacketSerialiser.SerialisePackets("Test", packets);
            // The cache file is built from Platform.Home, "Documents" and "PacketCache" + key +
            // ".dat".
            var cache = Path.Combine(Platform.Home, "Documents", "PacketCacheTest.dat");
            Assert.True(File.Exists(cache));

            var loaded = PacketSerialiser.DeserialisePackets("Test");
            // Only keys 1 and 3 come back. The RoutePacket under key 2 is not restored from the
            // cache.
            Assert.Equal(new long[] { 1, 3 }, loaded.Keys);
            Assert.Equal("hello", ((TextPacket)loaded[1]).Text);
            Assert.Equal(packets[3].ToBytes(), loaded[3].ToBytes());

            PacketSerialiser.DeleteCachedPackets("Test");
            Assert.False(File.Exists(cache));
            // After deletion, reading the same key gives an empty result rather than an error.
            Assert.Empty(PacketSerialiser.DeserialisePackets("Test"));
        }
    }
}
