// Stand-in for the ThunderCloud server: the data file it starts from (users, groups, trackers, a
// supergroup, an orbat, feeds, moving points of interest). Loaded with XmlSerializer; all later
// changes live in memory.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.SubscriptionInfo;

namespace ThunderCloudServer
{
    [XmlRoot("ServerData")]
    public class ServerData
    {
        [XmlAttribute] public int WebPort { get; set; }
        [XmlAttribute] public int LocationPort { get; set; }
        [XmlAttribute] public int WhiteboardPort { get; set; }
        [XmlAttribute] public string MinimumAppVersion { get; set; }

        [XmlArray("Users"), XmlArrayItem("User")] public List<ServerUser> Users { get; set; }
        [XmlArray("Groups"), XmlArrayItem("Group")] public List<ServerGroup> Groups { get; set; }
        [XmlArray("Trackers"), XmlArrayItem("Tracker")] public List<ServerTracker> Trackers { get; set; }
        [XmlElement("supergroup")] public Supergroup Supergroup { get; set; }
        [XmlElement("orbat")] public TcOrbat Orbat { get; set; }
        [XmlArray("AnonymousFeeds"), XmlArrayItem("feed")] public List<Feed> AnonymousFeeds { get; set; }
        [XmlElement] public string ControlMeasures { get; set; }
        /// <summary>The store GetSharedMovingPois3 answers; nothing uploads moving points of interest.</summary>
        [XmlElement] public TcPoiStore MovingPointsOfInterest { get; set; } = new TcPoiStore();

        /// <summary>The folder of the data file, where feed files are found.</summary>
        [XmlIgnore] public string Folder { get; set; }

        public static ServerData Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var data = (ServerData)new XmlSerializer(typeof(ServerData)).Deserialize(stream);
                data.Folder = Path.GetDirectoryName(Path.GetFullPath(path));
                return data;
            }
        }
    }

    public class ServerUser
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Username { get; set; }
        [XmlAttribute] public string Password { get; set; }
        [XmlAttribute] public string Alias { get; set; }
        [XmlAttribute] public string FirstNames { get; set; }
        [XmlAttribute] public string FamilyName { get; set; }
        [XmlAttribute] public string Icon { get; set; }
        [XmlAttribute] public int GroupId { get; set; }
        [XmlAttribute] public int SupergroupId { get; set; }
        [XmlAttribute] public bool Superuser { get; set; }
        [XmlAttribute] public int ClassId { get; set; }
        [XmlElement("subscriptions")] public SubscriptionList Subscriptions { get; set; }
        [XmlArray("filesets"), XmlArrayItem("userfileset")] public List<UserFileset> Filesets { get; set; } = new List<UserFileset>();
    }

    public class ServerGroup
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public int ParentId { get; set; }
        [XmlAttribute] public string Colour { get; set; }
    }

    /// <summary>A tracker connects to the location service with its Id, and its fixes go to its group.</summary>
    public class ServerTracker
    {
        [XmlAttribute] public int Id { get; set; }
        [XmlAttribute] public string Imei { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Phone { get; set; }
        [XmlAttribute] public int GroupId { get; set; }
    }
}
