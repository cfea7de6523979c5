/*
 * Checks that the app's stored settings survive a reload and that the server choice is kept across
 * restarts, with every test in a collection that runs one at a time. SettingsManager values are
 * written, then read back through a second preferences store of the same type, and RemoveSettings
 * is checked to reset the user's identity while leaving the server fields alone. NetworkSettings
 * is driven through its built-in configurations, added ones and the fallbacks, then reloaded
 * through its private Load to prove the saved XML restores the selection and that an unreadable
 * file yields null.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Garvelin.SettingsManager;
using Xunit;

namespace SelneVel.Tests
{
    /// <summary>
    /// SettingsManager, NetworkSettings, the app and its log file are process-wide, so the tests
    /// that use them run one at a time.
    /// </summary>
    [CollectionDefinition("Settings", DisableParallelization = true)]
    public class SettingsCollection
    {
    }

    /// <summary>
    /// Joins the serial collection that WebServiceTests also uses, because both write the same
    /// process-wide settings.
    /// </summary>
    [Collection("Settings")]
    public class SettingsTests
    {
        /// <summary>
        /// Init is empty, but calling it forces Platform's static constructor to run first, so HOME
        /// already points at the temporary folder before any setting is read or written.
        /// </summary>
        public SettingsTests() => Platform.Init();

        [Fact]
        public void SettingsManager_PersistsAndRemoveSettingsKeepsServerValues()
        {
            // The values cover both kinds that RemoveSettings treats differently: the user
            // identity, and the remember-me and server fields it keeps.
            SettingsManager.RememberMe = true;
            SettingsManager.ThunderCloudUserId = 42;
            SettingsManager.ThunderCloudUsername = "alice";
            SettingsManager.ThunderCloudGroupName = "Blue";
            SettingsManager.LiveServicesServerIp = "127.0.0.1";
            SettingsManager.PeerTrackingPort = 61000;
            SettingsManager.UseSsl = false;
            // A fixed UTC instant lets the round trip through the file be compared exactly.
            var when = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            SettingsManager.LastEnabledTrackingTime = when;

            // A new preferences store reads the same values back from the file.
            var reread = (Plugin.Settings.Abstractions.ISettings)Activator.CreateInstance(Plugin.Settings.CrossSettings.Current.GetType());
            // Each fallback differs from the value that was written (for example -1 against 42),
            // so a key that never reached the file makes the assertion fail.
            Assert.Equal(42, reread.GetValueOrDefault(nameof(SettingsManager.ThunderCloudUserId), -1));
            Assert.Equal("alice", reread.GetValueOrDefault(nameof(SettingsManager.ThunderCloudUsername), ""));
            Assert.Equal(when, reread.GetValueOrDefault(nameof(SettingsManager.LastEnabledTrackingTime), DateTime.MinValue));
            Assert.False(reread.GetValueOrDefault(nameof(SettingsManager.UseSsl), true));
            // The composite id is built from the user id, username and group name: 42, "alice" and
            // "Blue" give "42: (alice):Blue".
            Assert.Equal("42: (alice):Blue", SettingsManager.HockeyAppUserId);

            // Only the identity fields go back to their defaults of -1 and the empty string, while
            // the other asserted values keep what was set above.
            SettingsManager.RemoveSettings();
            Assert.Equal(-1, SettingsManager.ThunderCloudUserId);
            Assert.Equal("", SettingsManager.ThunderCloudUsername);
            Assert.Equal("", SettingsManager.ThunderCloudGroupName);
            // With the identity cleared, the composite id falls back to this text.
            Assert.Equal("Unknown.", SettingsManager.HockeyAppUserId);
            Assert.True(SettingsManager.RememberMe);
            Assert.Equal("127.0.0.1", SettingsManager.LiveServicesServerIp);
            Assert.Equal(61000, SettingsManager.PeerTrackingPort);
            Assert.False(SettingsManager.UseSsl);
            // Identifier is still present after removal.
            Assert.False(string.IsNullOrEmpty(SettingsManager.Identifier));
        }

        [Fact]
        public void NetworkSettings_DefaultsRestoreAndFallBack()
        {
            // The file NetworkSettings saves to, inside the fresh home that Platform created.
            var path = Path.Combine(Platform.Home, "Documents", "SelneVelNetworkSettings.xml");
            var settings = NetworkSettings.Current;
            // Because the home folder is new, Current starts from the three built-in
            // configurations, and the last of them is the one selected.
            Assert.Equal(new[] { "Garvelin Server 2 (SSL)", "Garvelin Server 3 (SSL)", "UK ES Server (SSL)" }, settings.Configurations.Select(c => c.ConfigName));
            Assert.Equal("UK ES Server (SSL)", settings.ConfigName);
            Assert.Equal("live4.example", settings.LiveServicesIpOrDomain);
            // Just reading Current has already written the file.
            Assert.True(File.Exists(path));

            settings.AddConfiguration(new ServerConfig { ConfigName = "Local", LiveServicesServerUrl = "http://127.0.0.1:5000/", LiveServicesServerIp = "127.0.0.1", PeerTrackingPort = 6001, MapAnnotationsPort = 6002, Enabled = true });
            // A disabled entry, used to test the fallback.
            settings.AddConfiguration(new ServerConfig { ConfigName = "Off", Enabled = false });
            settings.SetConfiguration("Local");
            Assert.Equal("127.0.0.1", settings.LiveServicesIpOrDomain);
            // Choosing a disabled configuration switches to the first built-in one instead of
            // keeping "Local".
            settings.SetConfiguration("Off");
            Assert.Equal("Garvelin Server 2 (SSL)", settings.ConfigName);
            // "Custom" is neither built in nor added here, yet selecting it still yields the
            // server IP that this assertion pins.
            settings.SetConfiguration("Custom");
            Assert.Equal("203.0.113.10", settings.LiveServicesServerIp);
            // "Local" is chosen last so the saved file records it as the selection.
            settings.SetConfiguration("Local");

            // The load that the next start makes restores the saved file.
            var restored = Load();
            // Load builds a new object from the file instead of handing back Current.
            Assert.NotSame(settings, restored);
            Assert.Equal(0.23f, restored.Version);
            Assert.Equal("Local", restored.ConfigName);
            // Five entries: the three built-in ones plus "Local" and "Off", so "Custom" is not
            // stored as a configuration.
            Assert.Equal(5, restored.ConfigurationCount);
            // Selecting the restored name applies that entry's values, and only after this does
            // MapAnnotationsPort read Local's 6002.
            restored.SetConfiguration(restored.ConfigName);
            Assert.Equal(6002, restored.MapAnnotationsPort);

            // A corrupt file makes Load return null rather than throw.
            File.WriteAllText(path, "not xml");
            Assert.Null(Load());
        }

        /// <summary>
        /// Load is private and static, so it is reached through reflection to repeat the load the
        /// app makes at start.
        /// </summary>
        static NetworkSettings Load() =>
            (NetworkSettings)typeof(NetworkSettings).GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }
}
