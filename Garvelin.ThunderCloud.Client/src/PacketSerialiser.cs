/*
 * Saves a dictionary of pending packets to a per-name file in the user's Documents folder and
 * loads it back, using DataContractSerializer over a list of PacketItem id/packet pairs.
 * CreateSerialiser registers every concrete Packet subtype in Packet's assembly as a known type,
 * so subclass instances round-trip through the Packet-typed field. SerialisePackets takes a
 * snapshot under a lock on the dictionary, leaving out route packets, and deletes the file when
 * the snapshot is empty; DeserialisePackets rebuilds a dictionary sorted by id. All three methods
 * log errors and return normally.
 */
using Garvelin.Common;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Garvelin.ThunderCloud.Client
{
    public class PacketSerialiser
    {
        /// <summary>
        /// {0} is the caller's base name; for example, baseName "Location" gives
        /// PacketCacheLocation.dat.
        /// </summary>
        public const string _file = "PacketCache{0}.dat";

        private static DataContractSerializer CreateSerialiser()
        {
            // Known types are required because the list declares Packet but holds subclasses;
            // abstract and open generic types are left out because they cannot be instantiated.
            var knownTypes = typeof(Packet).Assembly.GetTypes()
                .Where(t => typeof(Packet).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);

            return new DataContractSerializer(typeof(List<PacketItem>), knownTypes);
        }

        public static void DeleteCachedPackets(string baseName)
        {
            try
            {
                string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), string.Format(_file,baseName));

                // if file exists, delete it

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("PacketSerialiser.DeleteCachedPackets() - error deleting cache",e);
            }
        }

        public static void SerialisePackets(string baseName, IDictionary<long, Packet> packetDic)
        {
            try
            {
                // turn dictionary into a list

                List<PacketItem> packetList = new List<PacketItem>();

                // Locking the dictionary instance itself guards the copy only against other code
                // that locks the same object.
                lock (packetDic)
                {
                    foreach (var kv in packetDic)
                    {
						if (!(kv.Value is RoutePacket)) // not sure about this - we'll get the route packet again when we reconnect
						{
							packetList.Add(new PacketItem(kv.Key, kv.Value));
						}
                    }
                }

                string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), string.Format(_file, baseName));

                // With nothing to keep, any existing file is removed, so a later
                // DeserialisePackets returns an empty dictionary rather than old packets.
                if (packetList.Count > 0)
                {
                    // FileMode.Create truncates an existing file, so each save replaces the whole
                    // cache.
                    using (Stream fs = File.Open(fileName, FileMode.Create))
                    {
                        DataContractSerializer serialiser = CreateSerialiser();

                        serialiser.WriteObject(fs, packetList);
                    }
                }
                else
                {
                    // ok list is empty delete file if it exists

                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("PacketSerialiser.SerialisePackets() - error serialising packets", e);
            }
        }

        public static SortedDictionary<long, Packet> DeserialisePackets(string baseName)
        {
            SortedDictionary<long, Packet> result = new SortedDictionary<long, Packet>();

            try
            {
                List<PacketItem> packetList = new List<PacketItem>();

                string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), string.Format(_file, baseName));

                if (File.Exists(fileName))
                {
                    using (Stream fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        DataContractSerializer serialiser = CreateSerialiser();

                        packetList = (List<PacketItem>)serialiser.ReadObject(fs);
                    }

                    // convert list back to dictionary

                    foreach (PacketItem pi in packetList)
                    {
                        // Add throws on a duplicate id, and the catch then returns only the
                        // entries added before it.
                        result.Add(pi.Id, pi.Packet);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("PacketSerialiser.DeserialisePackets() - error deserialising packets", e);
            }

            // A missing or unreadable file gives an empty dictionary, never null.
            return result;
        }
    }

    /// <summary>
    /// Flat form of one dictionary entry, since the serialiser writes a list of these pairs.
    /// </summary>
    [DataContract]
    public class PacketItem
    {
        [DataMember]
        public long Id;

        [DataMember]
        public Packet Packet;

        public PacketItem(long id, Packet pkt)
        {
            Id = id;
            Packet = pkt;
        }
    }
}
