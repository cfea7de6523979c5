using System;
using System.IO;
using System.Linq;
using System.Text;
using Garvelin.Common;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.SubscriptionInfo;
using Xunit;
using static SelneVel.Tests.ServerFixture;

namespace SelneVel.Tests
{
    /// <summary>
    /// Every ThunderCloudClient web call against the server stand-in, each on a fresh server.
    /// </summary>
    [Collection("Settings")]
    public class WebServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts and later stops its own
        /// server.
        /// </summary>
        readonly ServerFixture _fixture = new ServerFixture();

        public void Dispose() => _fixture.Dispose();

        /// <summary>
        /// One campsite in the points-of-interest XML format. The share tests expect this exact
        /// text back.
        /// </summary>
        const string Poi = "<PointsOfInterestStore><PointsOfInterest><PointOfInterest Name=\"Camp\" Type=\"Campsite\" Latitude=\"51.5\" Longitude=\"-0.1\" /></PointsOfInterest></PointsOfInterestStore>";

        [Fact]
        public void LogIn_AnswersTheUserOrTheError()
        {
            var alice = Wait<UserSubscriptions>(cb => ThunderCloudClient.GetUserSubscriptions("alice", "alice1", false, cb));
            Assert.Null(alice.Error);
            // Compares every identity field of the good log-in in one tuple.
            Assert.Equal((1, "Alpha", 10, "Blue Team", 100, true), (alice.UserId, alice.UserAlias, alice.GroupId, alice.GroupName, alice.SupergroupId, alice.Superuser));
            Assert.Equal(new[] { 20 }, alice.GetAllFeeds().Select(f => f.Id));

            var wrong = Wait<UserSubscriptions>(cb => ThunderCloudClient.GetUserSubscriptions("alice", "nope", false, cb));
            Assert.Equal("Invalid username or password", wrong.Error);
            // A failed fetch keeps the group settings the last good one stored.
            Assert.Equal((100, true, "Blue Team"), (SettingsManager.ThunderCloudSupergroupId, SettingsManager.ThunderCloudSuperuser, SettingsManager.ThunderCloudGroupName));

            // Version 0.9 gets an answer with an upgrade marked as required, 1.2 gets no upgrade
            // object, and the server keeps a record of the startup.
            var old = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.LogStartup("bob", "bob1", "SelneVel", "0.9", cb));
            Assert.Null(old.Error);
            Assert.True(old.Upgrade.Required);
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.LogStartup("bob", "bob1", "SelneVel", "1.2", cb)).Upgrade);
            Assert.Contains(_fixture.Server.Startups, s => s.StartsWith("bob SelneVel 1.2"));
        }

        [Fact]
        public void AliasAndIcon_AreStoredAndReturned()
        {
            // SetAlias and SetUserIcon take no credentials, so they act on the user stored here,
            // id 2.
            SignIn(2, "bob", "bob1");
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SetAlias("Bandit", cb)).Error);
            // An empty alias is refused.
            Assert.NotNull(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SetAlias("", cb)).Error);
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SetUserIcon("star.png", cb)).Error);
            Assert.Equal("Bandit", Wait<UserSubscriptions>(cb => ThunderCloudClient.GetUserSubscriptions("bob", "bob1", false, cb)).UserAlias);

            // Id 99 is unknown, but it still comes back in the second slot, with its id and "Not
            // found" instead of user details.
            var details = Wait<PeerUserInfoList>(cb => ThunderCloudClient.GetUserDetailsAsync("alice", "alice1", new[] { 2, 99 }, cb));
            Assert.Equal(("bob", "Bandit", "star.png"), (details.Users[0].Username, details.Users[0].Alias, details.Users[0].Icon));
            Assert.Equal((99, "Not found"), (details.Users[1].Id, details.Users[1].Error));

            // Tracker lookups follow the same rule: an unknown entry keeps its place and carries
            // an error.
            var trackers = Wait<TrackerInfoList>(cb => ThunderCloudClient.GetTrackerDetailsAsync("alice", "alice1", new[] { "356000000000001", "1" }, cb));
            Assert.Equal("Tracker One", trackers.Trackers[0].Name);
            Assert.Equal("Not found", trackers.Trackers[1].Error);
        }

        [Fact]
        public void CreateAccount_MakesAUserThatCanLogIn()
        {
            // Synchronous call. The new account is expected to get id 5 and can log in straight
            // away.
            var created = ThunderCloudClient.CreateUserAccount("erin", "erin1", "e@example.com", "Ms", "Erin", "Ellis", ThunderCloudClient.Sex.Male, "", "", "GB");
            Assert.Null(created.Error);
            Assert.Equal(5, created.UserId);
            Assert.Equal(5, Wait<UserSubscriptions>(cb => ThunderCloudClient.GetUserSubscriptions("erin", "erin1", false, cb)).UserId);
            // "Alice" clashes with the existing "alice", so the duplicate check ignores case.
            Assert.Equal("Username already exists", ThunderCloudClient.CreateUserAccount("Alice", "x", "", "", "", "", ThunderCloudClient.Sex.Female, "", "", "").Error);
        }

        [Fact]
        public void UploadLogFile_KeepsTheZippedLog()
        {
            SignIn(1, "alice", "alice1");
            // Writes to the log so that the uploaded file holds at least this line.
            Logging.Instance.LogInformation("line for the upload");
            Assert.Equal(ThunderCloudClient.LogfileUploadStatus.OK, Wait<ThunderCloudClient.LogfileUploadStatus>(cb => ThunderCloudClient.UploadLogFile("caption", cb)));
            var (name, zip) = _fixture.Server.UploadedLogs.Single();
            // The stored name is the user id, a timestamp whose time part uses dots, and the app's
            // log name.
            Assert.Matches(@"^1 \d{4}-\d\d-\d\d \d\d\.\d\d\.\d\d SelneVel Log\.txt$", name);
            // The log arrives zipped, with the caption added as a "User caption:" line.
            Assert.Contains("User caption: caption", TextZipper.UnzipContent(zip));

            SignIn(1, "alice", "wrong");
            // A bad stored password gives a status other than OK, and nothing new is stored, so
            // the count stays at one.
            Assert.NotEqual(ThunderCloudClient.LogfileUploadStatus.OK, Wait<ThunderCloudClient.LogfileUploadStatus>(cb => ThunderCloudClient.UploadLogFile("caption", cb)));
            Assert.Single(_fixture.Server.UploadedLogs);
        }

        [Fact]
        public void UserFiles_AreListedSharedRenamedMovedAndDeleted()
        {
            var filesets = ThunderCloudClient.GetUserFilesets("alice", "alice1", "routes");
            Assert.Equal("coast.gpx", filesets.Filesets.Single().Files.Single().Name);
            // Listings are per category, and alice has nothing under "maps".
            Assert.Empty(ThunderCloudClient.GetUserFilesets("alice", "alice1", "maps").Filesets);

            Assert.False(ThunderCloudClient.ShareUserFile("alice", "wrong", "routes", "routes", "coast.gpx", out var permanent));
            // A failed log-in returns false with permanent unset, which sets it apart from the
            // lasting refusal below.
            Assert.False(permanent);
            Assert.True(ThunderCloudClient.ShareUserFile("alice", "alice1", "routes", "routes", "coast.gpx", out permanent));
            var shared = ThunderCloudClient.GetUserFilesets("bob", "bob1", "routes").Filesets.Single();
            // The share places a copy in bob's list, with a destination under group 10, Blue
            // Team's id from the log-in test.
            Assert.Equal(Path.Combine("SharedData", "10", "Routes"), shared.Destination);
            Assert.False(ThunderCloudClient.ShareUserFile("alice", "alice1", "routes", "routes", "coast.gpx", out permanent));
            // Sharing the same file again fails, and this time permanent is true.
            Assert.True(permanent);

            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.RenameUserFile("alice", "alice1", "routes", "routes", "coast.gpx", "shore.gpx", cb)).Error);
            Assert.False(ThunderCloudClient.MoveUserFile("alice", "wrong", "routes", "routes", "shore.gpx", "archive"));
            Assert.True(ThunderCloudClient.MoveUserFile("alice", "alice1", "routes", "routes", "shore.gpx", "archive"));
            // Once the file is in "archive", the same move fails.
            Assert.False(ThunderCloudClient.MoveUserFile("alice", "alice1", "routes", "routes", "shore.gpx", "archive"));
            // The shared set is listed as well, so the filter picks alice's own fileset.
            var file = ThunderCloudClient.GetUserFilesets("alice", "alice1", "routes").Filesets.First(s => !s.Shared).Files.Single();
            Assert.Equal(("shore.gpx", "archive"), (file.Name, file.Path));

            // Deleting at the old path fails, because the file now lives in "archive".
            Assert.NotNull(ThunderCloudClient.DeleteFile("alice", "alice1", "routes", "routes", "shore.gpx").Error);
            Assert.Null(ThunderCloudClient.DeleteFile("alice", "alice1", "routes", "archive", "shore.gpx").Error);
            Assert.Empty(ThunderCloudClient.GetUserFilesets("alice", "alice1", "routes").Filesets.First(s => !s.Shared).Files);
        }

        [Fact]
        public void PointsOfInterest_AreStoredAndReturned()
        {
            Assert.Null(ThunderCloudClient.UploadUserPointsOfInterestXmlAsync2("alice", "alice1", Poi).Error);
            var mine = ThunderCloudClient.GetUserPointsOfInterestXml2("alice", "alice1");
            Assert.Equal(("Camp", TcPointOfInterestType.Campsite), (mine.PoiStore.PointsOfInterest.Single().Name, mine.PoiStore.PointsOfInterest.Single().Type));
            // Points of interest are stored per user, so bob's store is empty.
            Assert.Empty(ThunderCloudClient.GetUserPointsOfInterestXml2("bob", "bob1").PoiStore.PointsOfInterest);

            var refused = ThunderCloudClient.SharePointsOfInterestXml3("alice", "wrong", Poi);
            // Bad credentials give error code 403 along with an error message.
            Assert.Equal((403, true), (refused.ErrorCode, refused.Error != null));
            Assert.DoesNotContain("Camp", ThunderCloudClient.GetSharedPointsOfInterestXml3("bob", "bob1"));
            Assert.Null(ThunderCloudClient.SharePointsOfInterestXml3("alice", "alice1", Poi).Error);
            // After the share, bob receives the document unchanged, while carol, who is not in
            // Blue Team's user list, does not.
            Assert.Equal(Poi, ThunderCloudClient.GetSharedPointsOfInterestXml3("bob", "bob1"));
            Assert.DoesNotContain("Camp", ThunderCloudClient.GetSharedPointsOfInterestXml3("carol", "carol1"));
            // A wrong password returns an empty string, not an error.
            Assert.Equal("", ThunderCloudClient.GetSharedPointsOfInterestXml3("bob", "wrong"));
            // The call without the 3 suffix reads a separate store: the share above does not show
            // here until SharePointsOfInterestXml2 is used.
            Assert.DoesNotContain("Camp", ThunderCloudClient.GetSharedPointsOfInterestXml("bob", "bob1"));
            Assert.Null(ThunderCloudClient.SharePointsOfInterestXml2("alice", "alice1", Poi).Error);
            Assert.Equal(Poi, ThunderCloudClient.GetSharedPointsOfInterestXml("bob", "bob1"));
            Assert.DoesNotContain("Camp", ThunderCloudClient.GetSharedPointsOfInterestXml("carol", "carol1"));
            // An unknown user also gets an empty string.
            Assert.Equal("", ThunderCloudClient.GetSharedPointsOfInterestXml("nobody", "x"));
            // The moving ones come from the data file.
            var moving = ThunderCloudClient.GetSharedMovingPointsOfInterestXml3("bob", "bob1");
            Assert.Contains("Safety boat", moving);
            Assert.Contains("Support vehicle", moving);
            // A document that is not a points-of-interest store is refused.
            Assert.NotNull(ThunderCloudClient.SharePointsOfInterestXml2("alice", "alice1", "<notpois/>").Error);
        }

        [Fact]
        public void Groups_ComeFromTheDataFile()
        {
            var info = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetGroupInfo("bob", "bob1", cb));
            Assert.Equal((10, "Blue Team", false), (info.GroupId, info.GroupName, info.Superuser));
            // Groups come back in the data file's order, starting with the top group.
            Assert.Equal(new[] { "Everyone", "Blue Team", "Red Team" }, info.Groups.Select(g => g.Name));

            Assert.Equal(new[] { 11 }, Wait<GroupMembership>(cb => ThunderCloudClient.GetGroupMembership("bob", "bob1", "11", cb)).Groups.Select(g => g.Id));
            // One unknown id in the list fails the whole request instead of being left out.
            Assert.NotNull(Wait<GroupMembership>(cb => ThunderCloudClient.GetGroupMembership("bob", "bob1", "11,77", cb)).Error);

            // A null root asks for the whole tree below the top group.
            var tree = Wait<UserGroupCollection>(cb => ThunderCloudClient.GetUserGroupCollection("bob", "bob1", null, cb)).RootGroup;
            Assert.Equal(new[] { "Blue Team", "Red Team" }, tree.ChildGroups.Select(g => g.Name));
            Assert.Equal(new[] { "alice", "bob", "dave" }, tree.ChildGroups[0].Users.Select(u => u.Name));
            // Asking from group 11 gives that group with its parent filled in.
            Assert.Equal("Everyone", Wait<UserGroupCollection>(cb => ThunderCloudClient.GetUserGroupCollection("bob", "bob1", 11, cb)).RootGroup.Parent.Name);
        }

        [Fact]
        public void OrbatAndControlMeasures_AreServedAndDeleted()
        {
            Assert.Equal("Alpha", Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetOrbat("bob", "bob1", cb)).Orbat.Players.Single().Callsign);
            Assert.Contains("Phase line A", Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetSituationalData("bob", "bob1", cb)).Tag);
            SignIn(2, "bob", "bob1");
            // Deletion acts on the stored log-in, and afterwards the situational data has no tag.
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.DeleteControlMeasures(cb)).Error);
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetSituationalData("bob", "bob1", cb)).Tag);
            Assert.Equal("Invalid username or password", Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetOrbat("bob", "x", cb)).Error);
        }

        [Fact]
        public void Missions_ChangeOnlyForASuperuser()
        {
            SignIn(2, "bob", "bob1");
            // User 1 is a superuser and user 2, who is signed in, is not, which the refused
            // mission below depends on.
            Assert.True(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetSuperuser(1, cb)).Superuser);
            Assert.Equal("Exercise", Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetSupergroup(100, cb)).Supergroup.Name);
            Assert.NotNull(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.CreateMission(100, "Recce", "Scouts", cb)).Error);

            SignIn(1, "alice", "alice1");
            // With the superuser signed in, creation returns the whole supergroup, so the new
            // mission is found by name.
            var created = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.CreateMission(100, "Recce", "Scouts", cb)).Supergroup;
            var recce = created.Missions.Single(m => m.Name == "Recce");
            // The class given by name comes back with its id as well.
            Assert.Equal(("Scouts", 2), (recce.DefaultClass, recce.DefaultClassId));

            // Each membership call returns the updated supergroup: adding user 2 gives [2], adding
            // everyone gives 3 members, removing user 3 leaves 2, and removing everyone leaves
            // none.
            Assert.Equal(new[] { 2 }, Wait<ThunderCloudResponse>(cb => ThunderCloudClient.AddUserToMission(recce.Id, 2, cb)).Supergroup.Missions.Single(m => m.Id == recce.Id).GroupMembers.Select(m => m.Id));
            Assert.Equal(3, Wait<ThunderCloudResponse>(cb => ThunderCloudClient.AddAllUsersToMission(recce.Id, cb)).Supergroup.Missions.Single(m => m.Id == recce.Id).GroupMembers.Count);
            Assert.Equal(2, Wait<ThunderCloudResponse>(cb => ThunderCloudClient.RemoveUserFromMission(recce.Id, 3, cb)).Supergroup.Missions.Single(m => m.Id == recce.Id).GroupMembers.Count);
            Assert.Empty(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.RemoveAllUsersFromMission(recce.Id, cb)).Supergroup.Missions.Single(m => m.Id == recce.Id).GroupMembers);
            // An unknown mission id gives an error.
            Assert.NotNull(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.AddUserToMission(99, 2, cb)).Error);

            // The supergroup has three classes once "Medics" is added.
            Assert.Equal(3, Wait<ThunderCloudResponse>(cb => ThunderCloudClient.CreateClass(100, "Medics", cb)).Supergroup.Classes.Count);
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SetMemberProperties(2, true, 3, cb)).Error);
            // After SetMemberProperties(2, true, 3), user 2 reads back as a superuser.
            Assert.True(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetSuperuser(2, cb)).Superuser);
        }

        [Fact]
        public void Invites_AreSentListedDescribedAndAnswered()
        {
            SignIn(1, "alice", "alice1");
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SendGroupInvite(3, 10, cb)).Error);
            // An unknown recipient is refused.
            Assert.NotNull(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SendGroupInvite(99, 10, cb)).Error);

            SignIn(3, "carol", "carol1");
            // The invite appears in the recipient's own list once carol is signed in.
            var invite = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetGroupInvites(cb)).GroupInvites.Single();
            Assert.Equal(("alice", "Blue Team"), (invite.Sender, invite.SetName));
            // The whiteboard client asks with the sender first; either order finds the invite.
            var info = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetInviteInfo(1, 3, 10, cb)).InviteInfo;
            Assert.Equal(("alice", "carol", "Blue Team"), (info.Sender.Name, info.Recipient.Name, info.Set.Name));

            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.ProcessGroupInvite(invite.Id, true, cb)).Error);
            // Accepting removes the invite and makes Blue Team the recipient's group.
            Assert.Empty(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetGroupInvites(cb)).GroupInvites);
            Assert.Equal("Blue Team", Wait<UserSubscriptions>(cb => ThunderCloudClient.GetUserSubscriptions("carol", "carol1", false, cb)).GroupName);
            // The same invite cannot be accepted twice.
            Assert.NotNull(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.ProcessGroupInvite(invite.Id, true, cb)).Error);
        }

        [Fact]
        public void Gar_IsUploadedAndCancelled()
        {
            SignIn(2, "bob", "bob1");
            // Tag holds the id of the new GAR, which the cancel call needs.
            var uploaded = ThunderCloudClient.UploadGARAsync("bob", "bob1", "<gar />");
            Assert.Null(uploaded.Error);
            Assert.Null(ThunderCloudClient.CancelGARAsync("bob", "bob1", uploaded.Tag, "weather").Error);
            // An unknown id gives an error that quotes it.
            Assert.Equal("Unknown GAR 42", ThunderCloudClient.CancelGARAsync("bob", "bob1", "42", "weather").Error);
            var refused = ThunderCloudClient.UploadGARAsync("bob", "bob-wrong", "<gar />");
            Assert.Equal((403, true), (refused.ErrorCode, refused.Error != null));
            SignIn(1, "alice", "alice1");
            // The explicit credentials, not the stored log-in, decide whose GAR this is, so bob's
            // can still be cancelled while alice is signed in.
            var bobs = ThunderCloudClient.UploadGARAsync("bob", "bob1", "<gar />");
            Assert.Null(ThunderCloudClient.CancelGARAsync("bob", "bob1", bobs.Tag, "weather").Error);
        }

        [Fact]
        public void Feeds_AndPing()
        {
            // Succeeds while the fixture's server is running.
            Assert.True(ThunderCloudClient.Ping());
            Assert.Equal("Demo charts", ThunderCloudClient.GetAnonymousFeeds().Single().Name);
            Assert.Equal(30, ThunderCloudClient.GetAnonymousFeed("demo-charts.txt", "SelneVel", "1.0").Id);
            // The anonymous feed is downloaded through the URL built from its name.
            Assert.Contains("Demo chart feed", Encoding.UTF8.GetString(ThunderCloudClient.DownloadByteArray(ThunderCloudClient.GetAnonymousFeedDownloadUrl("Demo charts"))));
            Assert.Contains("Navigation feed", Encoding.UTF8.GetString(ThunderCloudClient.DownloadByteArray(ThunderCloudClient.GetFeedDownloadUrl(1, 20))));
            // Feed 20 belongs to alice (see the log-in test), so user 1 can download it and user 2
            // gets null.
            Assert.Null(ThunderCloudClient.DownloadByteArray(ThunderCloudClient.GetFeedDownloadUrl(2, 20)));
        }
    }
}
