// Stand-in for the ThunderCloud server: every *.ashx handler that ThunderCloudClient calls, each
// computing its answer from the data file and the earlier calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.SubscriptionInfo;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;

namespace ThunderCloudServer
{
    public partial class Server
    {
        class Invite
        {
            public int Id, SenderId, RecipientId, SetId;
            public string SenderName, RecipientName, SetName;
            public DateTime Timestamp;
            public bool Answered;
        }

        class Gar
        {
            public int UserId;
            public string Xml, CancelReason;
        }

        readonly Dictionary<(string Store, int GroupId), string> _sharedPois = new Dictionary<(string, int), string>();
        readonly Dictionary<int, string> _uploadedPois = new Dictionary<int, string>();
        readonly List<Invite> _invites = new List<Invite>();
        readonly Dictionary<int, Gar> _gars = new Dictionary<int, Gar>();
        readonly Dictionary<int, List<(DateTime Time, BreadcrumbPoint Point)>> _trails = new Dictionary<int, List<(DateTime, BreadcrumbPoint)>>();

        const string EmptyPoiStore = "<PointsOfInterestStore><PointsOfInterest /></PointsOfInterestStore>";

        Dictionary<string, Func<Call, Reply>> CreateHandlers()
        {
            return new Dictionary<string, Func<Call, Reply>>(StringComparer.OrdinalIgnoreCase)
            {
                ["UserValidationHandler.ashx"] = UserValidation,
                ["logon.ashx"] = Logon,
                ["SetAlias.ashx"] = c => Change(c, u =>
                {
                    if (string.IsNullOrEmpty(c["alias"])) return "No alias given";
                    u.Alias = c["alias"];
                    return null;
                }),
                ["SetIcon.ashx"] = c => Change(c, u => { u.Icon = c["imagename"]; return null; }),
                ["CreateAccount.ashx"] = CreateAccount,
                ["UploadLog.ashx"] = UploadLog,
                ["UserDetails.ashx"] = UserDetails,
                ["TrackerDetails.ashx"] = TrackerDetails,
                ["UserFilesHandler.ashx"] = UserFiles,
                ["ShareFile.ashx"] = ShareFile,
                ["DeleteFile2.ashx"] = c => Change(c, u => WithFile(u, c, (set, file) => { set.Files.Remove(file); })),
                ["RenameFile2.ashx"] = c => Change(c, u => WithFile(u, c, (set, file) => { file.Name = c["newfilename"]; })),
                ["MoveFile.ashx"] = c =>
                {
                    var user = Authenticate(c);
                    if (user == null) return Reply.Text(BadLogin, 403);
                    var error = WithFile(user, c, (set, file) => { file.Path = c["destinationpath"]; });
                    return error == null ? Reply.Text("OK") : Reply.Text(error, 404);
                },
                ["GetPois2.ashx"] = c => WithUser(c, u => Reply.Zip(new ThunderCloudResponse
                {
                    PoiStore = ReadPoiStore(_uploadedPois.TryGetValue(u.Id, out var xml) ? xml : EmptyPoiStore),
                })),
                ["GetSharedPois2.ashx"] = c => WithUser(c, u => Reply.Zip(SharedPois("SharePois2.ashx", u.GroupId))),
                ["GetSharedPois3.ashx"] = c => WithUser(c, u => Reply.Zip(SharedPois("SharePois3.ashx", u.GroupId))),
                ["GetSharedMovingPois3.ashx"] = c => WithUser(c, u => Reply.Zip(Reply.ToXml(_data.MovingPointsOfInterest, "PointsOfInterestStore"))),
                ["SharePois2.ashx"] = c => StorePois(c, (u, xml) => _sharedPois[("SharePois2.ashx", u.GroupId)] = xml),
                ["SharePois3.ashx"] = c => StorePois(c, (u, xml) => _sharedPois[("SharePois3.ashx", u.GroupId)] = xml),
                ["UploadPois2.ashx"] = c => StorePois(c, (u, xml) => _uploadedPois[u.Id] = xml),
                ["GetGroup.ashx"] = GetGroup,
                ["GetGroupUsers.ashx"] = GetGroupUsers,
                ["GetContainers.ashx"] = GetContainers,
                ["GetBreadcrumbs.ashx"] = GetBreadcrumbs,
                ["GetOrbat.ashx"] = c => Authenticate(c) == null ? Reply.Error(BadLogin, true) : Reply.Zip(new ThunderCloudResponse { Orbat = _data.Orbat }),
                ["SituationalDataHandler.ashx"] = SituationalData,
                ["MissionHandler.ashx"] = Mission,
                ["GroupInviteHandler.ashx"] = GroupInvite,
                ["UploadGar.ashx"] = UploadGar,
                ["CancelGar.ashx"] = c => Change(c, u =>
                {
                    if (!_gars.TryGetValue(c.Int("garid"), out var gar) || gar.UserId != u.Id) return "Unknown GAR " + c["garid"];
                    gar.CancelReason = c["reason"] ?? "";
                    return null;
                }),
                ["GetAnonymousFeedsHandler.ashx"] = c => Reply.Xml(new AnonymousFeeds { Feeds = _data.AnonymousFeeds }),
                ["FeedHandler.ashx"] = FeedFile,
                ["AnonymousFeedHandler.ashx"] = c => FeedBytes(_data.AnonymousFeeds.FirstOrDefault(f => f.Name == c.Query["feedname"] || f.File == c.Query["feedname"])),
                ["Ping.ashx"] = c => Reply.Text("ping"),
            };
        }

        /// <summary>
        /// The usual shape of a call that changes something: check the user, apply the change
        /// (which gives an error text or null), answer a zipped ThunderCloudResponse.
        /// </summary>
        Reply Change(Call call, Func<ServerUser, string> change)
        {
            var user = Authenticate(call);
            var error = user == null ? BadLogin : change(user);
            return error == null ? Reply.Ok(true) : Reply.Error(error, true);
        }

        Reply UserValidation(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Zip(new UserSubscriptions { Error = BadLogin });
            return Reply.Zip(new UserSubscriptions
            {
                UserId = user.Id,
                UserAlias = string.IsNullOrEmpty(user.Alias) ? user.Username : user.Alias,
                GroupId = user.GroupId,
                GroupName = GroupName(user.GroupId),
                SupergroupId = user.SupergroupId,
                Superuser = user.Superuser,
                Subscriptions = user.Subscriptions,
            });
        }

        Reply Logon(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Error(BadLogin, false);
            Startups.Add($"{user.Username} {call["appname"]} {call["appversion"]} {call["instid"]}");
            var response = new ThunderCloudResponse { Status = "OK" };
            if (Version.TryParse(call["appversion"], out var version) && version < Version.Parse(_data.MinimumAppVersion))
            {
                response.Upgrade = new Upgrade { Required = true, Version = _data.MinimumAppVersion };
            }
            return Reply.Xml(response);
        }

        Reply CreateAccount(Call call)
        {
            if (string.IsNullOrEmpty(call["username"]) || string.IsNullOrEmpty(call["password"]))
                return Reply.Xml(new CreateUserResponse { Error = "Username and password are needed" });
            if (_data.Users.Any(u => string.Equals(u.Username, call["username"], StringComparison.OrdinalIgnoreCase)))
                return Reply.Xml(new CreateUserResponse { Error = "Username already exists" });
            var user = new ServerUser
            {
                Id = _data.Users.Max(u => u.Id) + 1,
                Username = call["username"],
                Password = call["password"],
                FirstNames = call["firstNames"],
                FamilyName = call["familyName"],
                Subscriptions = new SubscriptionList { Items = new List<Subscription>() },
            };
            _data.Users.Add(user);
            return Reply.Xml(new CreateUserResponse { UserId = user.Id });
        }

        Reply UploadLog(Call call)
        {
            if (Authenticate(call) == null) return Reply.Text(BadLogin, 403);
            UploadedLogs[call.Unzip().Name] = call.Body;
            return Reply.Text("OK");
        }

        Reply UserDetails(Call call)
        {
            if (Authenticate(call) == null) return Reply.Xml(new PeerUserInfoList { Users = new List<PeerUserInfo>() });
            var users = new List<PeerUserInfo>();
            foreach (var id in Ids(call["userlist"]))
            {
                var user = FindUser(id);
                users.Add(user == null ? new PeerUserInfo { Id = id, Error = "Not found" } : new PeerUserInfo
                {
                    Id = id, Username = user.Username, Alias = user.Alias, FirstName = user.FirstNames, FamilyName = user.FamilyName, Icon = user.Icon,
                });
            }
            return Reply.Xml(new PeerUserInfoList { Users = users });
        }

        Reply TrackerDetails(Call call)
        {
            if (Authenticate(call) == null) return Reply.Xml(new TrackerInfoList { Trackers = new List<TrackerInfo>() });
            var trackers = new List<TrackerInfo>();
            foreach (var imei in (call["trackerlist"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var tracker = _data.Trackers.FirstOrDefault(t => t.Imei == imei);
                trackers.Add(tracker == null ? new TrackerInfo { Imei = imei, Error = "Not found" } : new TrackerInfo { Imei = imei, Name = tracker.Name, Phone = tracker.Phone });
            }
            return Reply.Xml(new TrackerInfoList { Trackers = trackers });
        }

        static IEnumerable<int> Ids(string list) =>
            (list ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.TryParse(s, out var id) ? id : 0);

        Reply UserFiles(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Text(BadLogin);
            var category = call["category"];
            var sets = user.Filesets.Where(s => !s.Shared).Concat(SharedFilesets(user.GroupId))
                .Where(s => string.IsNullOrEmpty(category) || s.Category == category).ToList();
            return Reply.Xml(new UserFilesets { GroupId = user.GroupId, GroupName = GroupName(user.GroupId), Filesets = sets });
        }

        /// <summary>The shared filesets of a group are held by the users who shared into them.</summary>
        IEnumerable<UserFileset> SharedFilesets(int groupId) =>
            _data.Users.SelectMany(u => u.Filesets).Where(s => s.Shared && s.GroupId == groupId);

        /// <summary>Finds the user's own file named by category, path and filename and acts on it.</summary>
        string WithFile(ServerUser user, Call call, Action<UserFileset, UserFile> action)
        {
            var set = user.Filesets.FirstOrDefault(s => !s.Shared && s.Category == call["category"]);
            var file = set?.Files.FirstOrDefault(f => f.Name == call["filename"] && f.Path == call["path"]);
            if (file == null) return "File not found: " + call["filename"];
            action(set, file);
            return null;
        }

        Reply ShareFile(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Text(BadLogin, 403);
            UserFile original = null;
            UserFileset from = null;
            var error = WithFile(user, call, (set, file) => { from = set; original = file; });
            if (error != null) return Reply.Text(error, 404);
            if (SharedFilesets(user.GroupId).Any(s => s.Category == from.Category && s.Files.Any(f => f.Name == original.Name && f.Path == original.Path)))
                return Reply.Text("File already shared by someone else");

            var shared = user.Filesets.FirstOrDefault(s => s.Shared && s.GroupId == user.GroupId && s.Category == from.Category);
            if (shared == null)
            {
                shared = new UserFileset { Category = from.Category, RawDestination = from.RawDestination, Shared = true, GroupId = user.GroupId, GroupName = GroupName(user.GroupId), Files = new List<UserFile>() };
                user.Filesets.Add(shared);
            }
            shared.Files.Add(new UserFile
            {
                Name = original.Name, Path = original.Path, Size = original.Size, Md5 = original.Md5, Updated = original.Updated,
                Shared = true, Originator = user.Id, OriginatorName = user.Username, Exists = true, SharedDate = DateTime.UtcNow,
            });
            return Reply.Text("OK");
        }

        static TcPoiStore ReadPoiStore(string xml) =>
            (TcPoiStore)new XmlSerializer(typeof(TcPoiStore), new XmlRootAttribute("PointsOfInterestStore")).Deserialize(new StringReader(xml));

        string SharedPois(string store, int groupId) => _sharedPois.TryGetValue((store, groupId), out var xml) ? xml : EmptyPoiStore;

        /// <summary>Answers a refused log-in with 403, as the service does for the POI calls.</summary>
        Reply WithUser(Call call, Func<ServerUser, Reply> reply)
        {
            var user = Authenticate(call);
            return user == null ? Reply.Text(BadLogin, 403) : reply(user);
        }

        /// <summary>The key names the user; the zip's XML becomes the store.</summary>
        Reply StorePois(Call call, Action<ServerUser, string> store) => WithUser(call, user =>
        {
            string xml;
            try
            {
                xml = call.Unzip().Text;
                ReadPoiStore(xml);
            }
            catch (Exception e)
            {
                return Reply.Error("Not a points of interest store: " + e.Message, true);
            }
            store(user, xml);
            return Reply.Ok(true);
        });

        Reply GetGroup(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Error(BadLogin, true);
            return Reply.Zip(new ThunderCloudResponse
            {
                GroupId = user.GroupId,
                GroupName = GroupName(user.GroupId),
                Superuser = user.Superuser,
                Groups = _data.Groups.Select(g => new Group { Id = g.Id, Name = g.Name }).ToList(),
            });
        }

        Reply GetGroupUsers(Call call)
        {
            if (Authenticate(call) == null) return Reply.Zip(new GroupMembership { Error = BadLogin });
            var groups = Ids(call["grouplist"]).Select(id => _data.Groups.FirstOrDefault(g => g.Id == id)).ToList();
            if (groups.Contains(null)) return Reply.Zip(new GroupMembership { Error = "Unknown group in " + call["grouplist"] });
            return Reply.Zip(new GroupMembership { Status = "OK", Groups = groups.Select(g => new Group { Id = g.Id, Name = g.Name }).ToList() });
        }

        Reply GetContainers(Call call)
        {
            if (Authenticate(call) == null) return Reply.Zip(new UserGroupCollection());
            var root = int.TryParse(call["parent"], out var parentId)
                ? _data.Groups.FirstOrDefault(g => g.Id == parentId)
                : _data.Groups.FirstOrDefault(g => g.ParentId == 0);
            return Reply.Zip(new UserGroupCollection { RootGroup = root == null ? null : Container(root) });
        }

        UserGroup Container(ServerGroup group)
        {
            return new UserGroup
            {
                Id = group.Id,
                Name = group.Name,
                ColourData = group.Colour,
                Parent = ParentOf(group.ParentId),
                Users = _data.Users.Where(u => u.GroupId == group.Id).Select(u => new UserFile { Name = u.Username }).ToList(),
                ChildGroups = _data.Groups.Where(g => g.ParentId == group.Id && g.Id != group.Id).Select(Container).ToList(),
            };
        }

        ParentGroup ParentOf(int id)
        {
            var group = _data.Groups.FirstOrDefault(g => g.Id == id);
            return group == null ? null : new ParentGroup { Id = group.Id, Name = group.Name, Parent = ParentOf(group.ParentId) };
        }

        /// <summary>Adds a point to a user's or tracker's trail; the first point of a connection starts a new leg.</summary>
        void AddBreadcrumb(int id, float lat, float lon, float alt, float head, bool isStart)
        {
            if (!_trails.TryGetValue(id, out var trail)) _trails[id] = trail = new List<(DateTime, BreadcrumbPoint)>();
            trail.Add((DateTime.UtcNow, new BreadcrumbPoint { Lat = lat, Lon = lon, Alt = alt, Head = head, IsStart = isStart }));
        }

        Reply GetBreadcrumbs(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Error(BadLogin, true);
            var since = DateTime.TryParse(call["syncdate"], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out var sync) ? sync : DateTime.MinValue;
            Breadcrumb Trail(int id, string name) => new Breadcrumb
            {
                UserId = id,
                UserName = name,
                Points = _trails.TryGetValue(id, out var trail) ? trail.Where(p => p.Time >= since).Select(p => p.Point).ToList() : new List<BreadcrumbPoint>(),
            };
            return Reply.Zip(new ThunderCloudResponse
            {
                Breadcrumbs = _data.Users.Where(u => u.GroupId == user.GroupId).Select(u => Trail(u.Id, u.Username)).Where(t => t.Points.Count > 0).ToList(),
                TrackerBreadcrumbs = _data.Trackers.Where(t => t.GroupId == user.GroupId).Select(t => Trail(t.Id, t.Name)).Where(t => t.Points.Count > 0).ToList(),
            });
        }

        Reply SituationalData(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Error(BadLogin, true);
            switch (call["command"])
            {
                case "0": return Reply.Zip(new ThunderCloudResponse { Status = "OK", Tag = _data.ControlMeasures });
                case "1": _data.ControlMeasures = null; return Reply.Ok(true);
                default: return Reply.Error("Unknown command " + call["command"], true);
            }
        }

        Reply Mission(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Error(BadLogin, true);
            var command = call.Int("command");
            var supergroup = _data.Supergroup;
            if (command == 1)
            {
                var target = FindUser(call.Int("userid"));
                return target == null ? Reply.Error("Unknown user " + call["userid"], true) : Reply.Zip(new ThunderCloudResponse { Superuser = target.Superuser });
            }
            if (command == 2)
            {
                return call.Int("supergroupid") == supergroup.Id ? Reply.Zip(new ThunderCloudResponse { Supergroup = supergroup }) : Reply.Error("Unknown supergroup " + call["supergroupid"], true);
            }
            if (!user.Superuser) return Reply.Error("Only a superuser can change missions", true);

            var mission = supergroup.Missions.FirstOrDefault(m => m.Id == call.Int("missionid"));
            var member = FindUser(call.Int("userid"));
            string error = null;
            switch (command)
            {
                case 3:
                    if (call.Int("supergroupid") != supergroup.Id) { error = "Unknown supergroup " + call["supergroupid"]; break; }
                    var missionClass = ClassNamed(call["classname"]);
                    supergroup.Missions.Add(new SupergroupMission
                    {
                        Id = supergroup.Missions.Select(m => m.Id).DefaultIfEmpty().Max() + 1,
                        Name = call["missionname"],
                        DefaultClass = missionClass.Name,
                        DefaultClassId = missionClass.Id,
                        GroupMembers = new List<GroupMember>(),
                    });
                    break;
                case 4:
                case 6:
                    if (mission == null || member == null) { error = "Unknown mission or user"; break; }
                    mission.GroupMembers.RemoveAll(m => m.Id == member.Id);
                    if (command == 4) mission.GroupMembers.Add(new GroupMember { Id = member.Id, Name = member.Username });
                    break;
                case 5:
                case 7:
                    if (mission == null) { error = "Unknown mission " + call["missionid"]; break; }
                    mission.GroupMembers = command == 5 ? supergroup.GroupMembers.Select(m => new GroupMember { Id = m.Id, Name = m.Name }).ToList() : new List<GroupMember>();
                    break;
                case 9:
                    if (member == null || !supergroup.Classes.Any(c => c.Id == call.Int("classid"))) { error = "Unknown user or class"; break; }
                    member.ClassId = call.Int("classid");
                    member.Superuser = bool.TryParse(call["issuperuser"], out var superuser) && superuser;
                    break;
                case 10:
                    if (call.Int("supergroupid") != supergroup.Id) { error = "Unknown supergroup " + call["supergroupid"]; break; }
                    ClassNamed(call["classname"]);
                    break;
                default:
                    error = "Unknown command " + call["command"];
                    break;
            }
            return error != null ? Reply.Error(error, true) : Reply.Zip(new ThunderCloudResponse { Status = "OK", Supergroup = supergroup });
        }

        /// <summary>The supergroup's class of that name, made if there is none.</summary>
        SupergroupClass ClassNamed(string name)
        {
            var classes = _data.Supergroup.Classes;
            var found = classes.FirstOrDefault(c => c.Name == name);
            if (found == null) classes.Add(found = new SupergroupClass { Id = classes.Select(c => c.Id).DefaultIfEmpty().Max() + 1, Name = name });
            return found;
        }

        Reply GroupInvite(Call call)
        {
            var user = Authenticate(call);
            if (user == null) return Reply.Error(BadLogin, true);
            switch (call["command"])
            {
                case "0":
                    return Reply.Zip(new ThunderCloudResponse
                    {
                        GroupInvites = _invites.Where(i => i.RecipientId == user.Id && !i.Answered)
                            .Select(i => new Garvelin.ThunderCloud.Client.GroupInvite { Id = i.Id, SenderId = i.SenderId, Sender = i.SenderName, SetId = i.SetId, SetName = i.SetName, Timestamp = i.Timestamp }).ToList(),
                    });
                case "1":
                {
                    var invite = _invites.FirstOrDefault(i => i.Id == call.Int("inviteid") && i.RecipientId == user.Id && !i.Answered);
                    if (invite == null) return Reply.Error("No such invite " + call["inviteid"], true);
                    invite.Answered = true;
                    var accepted = bool.TryParse(call["accept"], out var accept) && accept;
                    if (accepted) MoveUser(user, invite.SetId);
                    SendWhiteboard(invite.SenderId, new GroupInvitePacket(DateTime.UtcNow.Ticks, invite.SenderId, invite.RecipientId, invite.SetId, accepted));
                    return Reply.Ok(true);
                }
                case "2":
                {
                    var recipient = FindUser(call.Int("recipientid"));
                    var group = _data.Groups.FirstOrDefault(g => g.Id == call.Int("setid"));
                    if (recipient == null || group == null) return Reply.Error("Unknown recipient or group", true);
                    _invites.Add(new Invite
                    {
                        Id = _invites.Count + 1, SenderId = user.Id, RecipientId = recipient.Id, SetId = group.Id,
                        SenderName = user.Username, RecipientName = recipient.Username, SetName = group.Name, Timestamp = DateTime.UtcNow,
                    });
                    SendWhiteboard(recipient.Id, new CommandPacket(DateTime.UtcNow.Ticks, Command.GroupInvite, user.Id));
                    return Reply.Ok(true);
                }
                case "3":
                {
                    // Either order of the two ids finds the invite: the whiteboard client passes the sender first.
                    int a = call.Int("recipientid"), b = call.Int("senderid");
                    var invite = _invites.LastOrDefault(i => i.SetId == call.Int("setid") &&
                        ((i.RecipientId == a && i.SenderId == b) || (i.RecipientId == b && i.SenderId == a)));
                    if (invite == null) return Reply.Error("No such invite", true);
                    return Reply.Zip(new ThunderCloudResponse
                    {
                        InviteInfo = new GroupInviteInfo
                        {
                            Id = invite.Id,
                            Recipient = new GroupMember { Id = invite.RecipientId, Name = invite.RecipientName },
                            Sender = new GroupMember { Id = invite.SenderId, Name = invite.SenderName },
                            Set = new GroupSet { Id = invite.SetId, Name = invite.SetName },
                        },
                    });
                }
                default:
                    return Reply.Error("Unknown command " + call["command"], true);
            }
        }

        /// <summary>The key names the user the GAR is filed under; the zip's first entry is the GAR.</summary>
        Reply UploadGar(Call call) => WithUser(call, user =>
        {
            try
            {
                var xml = call.Unzip().Text;
                var id = _gars.Count + 1;
                _gars[id] = new Gar { UserId = user.Id, Xml = xml };
                return Reply.Zip(new ThunderCloudResponse { Status = "OK", Tag = id.ToString() });
            }
            catch (Exception e)
            {
                return Reply.Error("Not a GAR upload: " + e.Message, true);
            }
        });

        Reply FeedFile(Call call)
        {
            var user = FindUser(int.TryParse(call.Query["userid"], out var userId) ? userId : 0);
            var feedId = int.TryParse(call.Query["feedid"], out var id) ? id : 0;
            var feed = user?.Subscriptions?.Items?.SelectMany(s => s.Feeds).FirstOrDefault(f => f.Id == feedId);
            return feed == null ? Reply.Text("Not subscribed to feed " + feedId, 403) : FeedBytes(feed);
        }

        Reply FeedBytes(Feed feed)
        {
            var path = feed == null ? null : Path.Combine(_data.Folder, "Feeds", feed.File);
            return path != null && File.Exists(path) ? Reply.Bytes(File.ReadAllBytes(path)) : Reply.Text("No such feed", 404);
        }
    }
}
