/*
 * Runs the app end to end, as a user would. Each test builds a fresh MainActivity through
 * Android's lifecycle calls, waits for pages to appear and works named views, while a server
 * fixture created for each test answers the client's calls. The constructor resets the shared
 * phone, settings, fingerprint and permission state and points the "Local" server configuration at
 * the fixture's ports, so no test sees state left by another. The "Settings" collection stops
 * xUnit from running these tests in parallel with others in that collection. Every view access
 * goes through Ui, and WaitUntil polls, because login, navigation and server replies finish
 * asynchronously.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Garvelin.Common;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.SubscriptionInfo;
using Plugin.Connectivity;
using Plugin.Fingerprint;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.ShareFile;
using Android;
using Microsoft.AppCenter.Analytics;
using SelneVel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static SelneVel.Tests.ServerFixture;

namespace SelneVel.Tests
{
    /// <summary>
    /// The app started through MainActivity on the Android stand-in, against the server stand-in.
    /// Views are driven as a user would, on the UI thread.
    /// </summary>
    [Collection("Settings")]
    public class AppTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own
        /// server with fresh ports.
        /// </summary>
        readonly ServerFixture _fixture = new ServerFixture();
        MainActivity _activity;
        App _app;
        /// <summary>
        /// Stays null until the app asks to exit; Dispose reads it to decide whether the app still
        /// has to be shut down.
        /// </summary>
        int? _exitCode;

        public AppTests()
        {
            // The app's exit request is recorded here rather than acted on, so a test can assert
            // the code; the crash test expects 1.
            Phone.Exit = code => _exitCode = code;
            Phone.Dialog = null;
            Phone.OpenedScreens.Clear();
            Phone.GpsProviderEnabled = true;
            Phone.IgnoringBatteryOptimizations = true;
            // Settings are static and outlive a test, so remember-me and any saved credentials
            // from an earlier test are cleared before this one starts.
            SettingsManager.RememberMe = false;
            SettingsManager.RemoveSettings();
            CrossFingerprint.Current.IsEnrolled = false;
            // Location is granted by default so tracking can start after login; the permission
            // test sets it back to Unknown itself.
            CrossPermissions.Current.SetStatus(Permission.Location, PermissionStatus.Granted);
            // An earlier test may already have added "Local", so it is reused rather than added
            // twice; only a missing entry is created, enabled.
            var local = NetworkSettings.Current.Configurations.FirstOrDefault(c => c.ConfigName == "Local");
            if (local == null) NetworkSettings.Current.AddConfiguration(local = new ServerConfig { ConfigName = "Local", Enabled = true });
            (local.LiveServicesServerUrl, local.LiveServicesServerIp, local.PeerTrackingPort, local.MapAnnotationsPort, local.Ssl) =
                (_fixture.Server.ServiceUrl, "127.0.0.1", _fixture.Server.LocationPort, _fixture.Server.WhiteboardPort, false);
            // Makes "Local" the active configuration; LogIn also selects it in the picker.
            NetworkSettings.Current.SetConfiguration("Local");
        }

        /// <summary>
        /// Logs out first, then quits the app only if it has not already exited, and disposes the
        /// server last, after logout and shutdown have run against it.
        /// </summary>
        public void Dispose()
        {
            // The null-conditional operators make this a no-op when no app was started or when the
            // page's binding context is not a TrackingViewModel.
            Ui(() => (_app?.SelneVelPage.BindingContext as ViewModel.TrackingViewModel)?.Commands["LogOut"].Execute(null));
            // A recorded exit code means the app has already gone through shutdown, as in the
            // crash test, so the lifecycle is not run a second time.
            if (_exitCode == null) Quit();
            _fixture.Dispose();
        }

        /// <summary>Closing the app: Android pauses, stops and destroys the activity.</summary>
        void Quit()
        {
            // Pause, stop and destroy run in Android's order within one UI-thread call.
            Ui(() => { _activity.PerformPause(); _activity.PerformStop(); _activity.PerformDestroy(); });
            // Fails the test if any service is still running after 15 seconds.
            WaitUntil(() => Phone.RunningServices.Count == 0);
        }

        /// <summary>
        /// Both Ui overloads run their delegate on the UI thread and wait for it; views and app
        /// state are only read or changed through them.
        /// </summary>
        static T Ui<T>(Func<T> function) => UiThread.Invoke(function);

        static void Ui(Action action) => UiThread.Invoke(action);

        /// <summary>
        /// SpinUntil re-checks the condition on the UI thread for up to 15000 ms and returns false
        /// on timeout, which Assert.True turns into a test failure.
        /// </summary>
        static void WaitUntil(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(() => Ui(condition), 15000));

        /// <summary>
        /// Looks up the name on whatever page is current; callers wait for the right page first,
        /// because another page may not hold that name.
        /// </summary>
        static T View<T>(string name) where T : Element => AndroidPlatform.CurrentPage.FindByName<T>(name);

        /// <summary>Launches the app as Android does.</summary>
        void Start()
        {
            Ui(() =>
            {
                // A new activity is built on every call, so a second Start in one test runs the
                // whole start-up again against the settings the first run left.
                _activity = new MainActivity();
                _activity.PerformCreate(null);
                _activity.PerformStart();
                _activity.PerformResume();
                // Application.Current is read only after the lifecycle calls have run; the cast
                // requires it to be an App.
                _app = (App)Xamarin.Forms.Application.Current;
            });
        }

        /// <summary>
        /// Waits for the login page and a filled server picker, then fills in the form and clicks
        /// login. It does not wait for the result, so callers wait for SelneVelPage or an alert.
        /// The call sign defaults to empty.
        /// </summary>
        void LogIn(string username, string password, string callSign = "")
        {
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage && View<Picker>("serverPicker").ItemsSource != null);
            Ui(() =>
            {
                // Selects by the index of "Local" in the configuration list, so the picker's items
                // must follow that list's order.
                View<Picker>("serverPicker").SelectedIndex = NetworkSettings.Current.Configurations.FindIndex(c => c.ConfigName == "Local");
                View<Entry>("usernameEntry").Text = username;
                View<Entry>("passwordEntry").Text = password;
                View<Entry>("callsignEntry").Text = callSign;
                ((IButtonController)View<Button>("loginButton")).SendClicked();
            });
        }

        [Fact]
        public void LogIn_NeedsCredentialsAndInternetAndOpensTheMainPage()
        {
            Start();
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage && View<Picker>("serverPicker").ItemsSource != null);
            // With username and password empty the login button is disabled.
            Assert.False(Ui(() => View<Button>("loginButton").IsEnabled));
            Ui(() => { View<Entry>("usernameEntry").Text = "alice"; View<Entry>("passwordEntry").Text = "wrong"; });
            Assert.True(Ui(() => View<Button>("loginButton").IsEnabled));
            Ui(() => CrossConnectivity.Current.SetConnected(false));
            // Losing connectivity disables the button again even though both credentials are
            // filled in.
            Assert.False(Ui(() => View<Button>("loginButton").IsEnabled));
            Ui(() => CrossConnectivity.Current.SetConnected(true));

            // A wrong password leads to a failure alert, which is then dismissed before the real
            // login.
            Ui(() => ((IButtonController)View<Button>("loginButton")).SendClicked());
            WaitUntil(() => AndroidPlatform.PendingAlert != null);
            Assert.Equal(("Log In Failed", "Invalid username or password"), Ui(() => (AndroidPlatform.PendingAlert.Title, AndroidPlatform.PendingAlert.Message)));
            Ui(() => AndroidPlatform.AnswerAlert(true));

            LogIn("alice", "alice1", "Ace");
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage);
            // User id 1 and "Blue Team" are the fixture server's data for alice.
            Assert.Equal((1, "alice", "Blue Team"), (SettingsManager.ThunderCloudUserId, SettingsManager.ThunderCloudUsername, SettingsManager.ThunderCloudGroupName));
            Assert.True(SettingsManager.IsUserAuthenticated);
            // The alias is stored asynchronously after the page change, so it is polled for.
            WaitUntil(() => SettingsManager.ThunderCloudUserAlias == "Ace");
            // Reads the subscriptions straight from the server to show that the call sign reached
            // it, not just local settings.
            Assert.Equal("Ace", Wait<UserSubscriptions>(cb => ThunderCloudClient.GetUserSubscriptions("alice", "alice1", false, cb)).UserAlias);
        }

        [Fact]
        public void PickingAServer_StoresItsAddresses()
        {
            Start();
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage && View<Picker>("serverPicker").ItemsSource != null);
            // Index 0 is the first configuration, not "Local". Its URL, host, ports and SSL flag
            // are copied into the client and the settings as soon as the picker changes, without a
            // login.
            Ui(() => View<Picker>("serverPicker").SelectedIndex = 0);
            Assert.Equal(("https://live2.example:8081/", "live2.example", 60013, 60014, true),
                (ThunderCloudClient.ServiceUrl, SettingsManager.LiveServicesServerIp, SettingsManager.PeerTrackingPort, SettingsManager.MapAnnotationsPort, SettingsManager.UseSsl));
            Assert.Equal("https://live2.example:8081/", SettingsManager.LiveServicesServerUrl);
        }

        [Fact]
        public void Fingerprint_LogsInWithSavedCredentials_AndWithoutRememberMeTheyAreWiped()
        {
            // Leaves bob's credentials in the settings, as the prompt text and the later username
            // check show.
            SignIn(2, "bob", "bob1");
            // Remember-me together with an enrolled fingerprint makes start-up prompt for the
            // fingerprint instead of waiting for the form.
            SettingsManager.RememberMe = true;
            CrossFingerprint.Current.IsEnrolled = true;
            Start();
            WaitUntil(() => CrossFingerprint.Current.PendingPrompt != null);
            Assert.Equal("Please use your fingerprint to log in as bob.", CrossFingerprint.Current.PendingPrompt);
            // Approving the prompt logs in with the saved credentials, without the login form.
            CrossFingerprint.Current.Answer(true);
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage);
            Assert.True(SettingsManager.IsUserAuthenticated);

            Ui(() => ((ViewModel.TrackingViewModel)_app.SelneVelPage.BindingContext).Commands["LogOut"].Execute(null));
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage);
            // With remember-me on, logging out keeps the saved username.
            Assert.Equal("bob", SettingsManager.ThunderCloudUsername);

            // Starting again with remember-me off wipes the saved username and password. The wipe
            // happens during start-up, so it is polled for.
            SettingsManager.RememberMe = false;
            CrossFingerprint.Current.IsEnrolled = false;
            Start();
            WaitUntil(() => SettingsManager.ThunderCloudUsername == "");
            Assert.Equal("", SettingsManager.ThunderCloudPassword);
        }

        [Fact]
        public void TermsLabel_ShowsTheTerms()
        {
            Start();
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage);
            // Single throws unless the label has exactly one gesture recognizer.
            Ui(() => ((TapGestureRecognizer)View<Label>("termsAndConditionLabel").GestureRecognizers.Single()).Command.Execute(null));
            WaitUntil(() => AndroidPlatform.PendingAlert != null);
            Assert.Equal("Terms & Condition", Ui(() => AndroidPlatform.PendingAlert.Title));
            Assert.Contains("shares your location", Ui(() => AndroidPlatform.PendingAlert.Message));
            // The version text comes from the login page's view model.
            Assert.Equal("Version: 1.0", Ui(() => ((ViewModel.LoginViewModel)AndroidPlatform.CurrentPage.BindingContext).AppVersion));
        }

        [Fact]
        public void Tracking_SendsGpsFixesToTheGroupUntilSwitchedOff()
        {
            // Collects every location update that bob's separate client receives.
            var bob = new BlockingCollection<LocationUpdateData>();
            SignIn(2, "bob", "bob1");
            // A second client logs in as user 2 and pushes each update it receives into the queue;
            // using var disconnects it when the test ends.
            using var bobClient = new PeerLocationUpdater("127.0.0.1", _fixture.Server.LocationPort, false, new Receiver(bob), 2);

            Start();
            LogIn("alice", "alice1");
            // Tracking switches itself on after login, and the geolocator is listening without any
            // user action.
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage && View<Switch>("trackingSwitch").IsToggled);
            Assert.True(CrossGeolocator.Current.IsListening);
            WaitUntil(() => View<Button>("logOutButton").Text == "Log out Alpha");

            // One fix from the geolocator should reach bob within 15 seconds, marked with alice's
            // id 1 and with latitude and longitude as floats.
            CrossGeolocator.Current.ReportPosition(new Position { Latitude = 51.5, Longitude = -0.1, Altitude = 20, Heading = 45, Speed = 3 });
            Assert.True(bob.TryTake(out var fix, 15000));
            Assert.Equal((1, 51.5f, -0.1f), (fix.Id, fix.Latitude, fix.Longitude));

            // Switching off stops listening at once; a later fix must not reach bob within 500 ms.
            Ui(() => View<Switch>("trackingSwitch").IsToggled = false);
            Assert.False(CrossGeolocator.Current.IsListening);
            CrossGeolocator.Current.ReportPosition(new Position { Latitude = 52, Longitude = 0 });
            Assert.False(bob.TryTake(out _, 500));
        }

        [Fact]
        public async System.Threading.Tasks.Task LocationPermission_GrantedInTheDialog_CountsAtOnce()
        {
            Start();
            // Status Unknown forces CheckPermissions to raise a request, which the test answers
            // once it is pending.
            CrossPermissions.Current.SetStatus(Permission.Location, PermissionStatus.Unknown);
            var check = Ui(() => Utils.CheckPermissions(Permission.Location, true));
            Assert.True(SpinWait.SpinUntil(() => CrossPermissions.Current.PendingRequest != null, 15000));
            CrossPermissions.Current.AnswerRequest(true);
            // The check started before the answer must complete true within 15 seconds, so a grant
            // given in the dialog counts straight away.
            Assert.True(await check.WaitAsync(TimeSpan.FromSeconds(15)));
        }

        /// <summary>
        /// Queues location updates for a test; disconnect and removal callbacks are ignored.
        /// </summary>
        class Receiver : IPeerLocationUpdateReceiver
        {
            readonly BlockingCollection<LocationUpdateData> _updates;
            public Receiver(BlockingCollection<LocationUpdateData> updates) => _updates = updates;
            public void PeerLocationUpdated(LocationUpdateData data) => _updates.Add(data);
            public void PeerDisconnected(int id) { }
            public void RemovePeer(int id) { }
        }

        /// <summary>
        /// Reads the first child of the current page's StackLayout; any cast throws if the page is
        /// laid out differently.
        /// </summary>
        static string GroupLabel() => ((Label)((StackLayout)((ContentPage)AndroidPlatform.CurrentPage).Content).Children[0]).Text;

        [Fact]
        public void GroupName_FollowsAGroupChange_AndLogOutReturnsToLogin()
        {
            Start();
            LogIn("carol", "carol1");
            // Carol starts in "Red Team".
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage && GroupLabel() == "Red Team");

            // As alice, user 3 is invited to group 10. Then as carol, user 3, the only pending
            // invite is accepted, and the app's label moves to "Blue Team" without a new login.
            SignIn(1, "alice", "alice1");
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.SendGroupInvite(3, 10, cb)).Error);
            SignIn(3, "carol", "carol1");
            var invite = Wait<ThunderCloudResponse>(cb => ThunderCloudClient.GetGroupInvites(cb)).GroupInvites.Single();
            Assert.Null(Wait<ThunderCloudResponse>(cb => ThunderCloudClient.ProcessGroupInvite(invite.Id, true, cb)).Error);
            WaitUntil(() => GroupLabel() == "Blue Team");

            // Logging out returns to the login page, clears authentication and resets the user id
            // to -1.
            Ui(() => ((IButtonController)View<Button>("logOutButton")).SendClicked());
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage);
            Assert.False(SettingsManager.IsUserAuthenticated);
            Assert.Equal(-1, SettingsManager.ThunderCloudUserId);
        }

        [Fact]
        public void Logs_AreListedNewestFirst_SharedAndDeletedAfterConfirmation()
        {
            Start();
            LogIn("bob", "bob1");
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage);
            // The back press on the main page must return true before the log tools are used.
            Assert.True(Ui(() => AndroidPlatform.Back()));
            // Marks the log so this line can be found at the top of the list.
            Logging.Instance.LogInformation("newest line");

            // The show-log button is visible once the log tools switch is on.
            Ui(() => View<Switch>("logToolsSwitch").IsToggled = true);
            Assert.True(Ui(() => View<Button>("showLogButton").IsVisible));
            Ui(() => ((IButtonController)View<Button>("showLogButton")).SendClicked());
            WaitUntil(() => AndroidPlatform.CurrentPage is LogsPage && View<ListView>("listView").ItemsSource != null);
            var lines = Ui(() => View<ListView>("listView").ItemsSource.Cast<string>().ToList());
            // Entries naming "Logs" or "Disappearing" are skipped, and the first of the remaining
            // entries must be the marked line.
            Assert.EndsWith("newest line", lines.First(l => !l.Contains("Logs") && !l.Contains("Disappearing")));
            // The first three list entries must equal the last three lines of the log file in
            // reverse, so the list runs newest first.
            Assert.Equal(File.ReadAllLines(Logging.Instance.LogFilePath).Reverse().Take(3), lines.Take(3));

            // Sharing copies the log, as SelneVelLog.txt, into this folder under the platform's
            // home directory.
            CrossShareFile.Current.SharedFolder = Path.Combine(Platform.Home, "Shared");
            Ui(() => ((IButtonController)View<Button>("shareButton")).SendClicked());
            Assert.Contains("newest line", File.ReadAllText(Path.Combine(Platform.Home, "Shared", "SelneVelLog.txt")));

            Ui(() => AndroidPlatform.Back());
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage);
            // Delete asks for confirmation first. Answering no keeps the file; answering yes to
            // the second request removes it, which is polled for.
            Ui(() => ((IButtonController)View<Button>("deleteLogButton")).SendClicked());
            WaitUntil(() => AndroidPlatform.PendingAlert != null);
            Ui(() => AndroidPlatform.AnswerAlert(false));
            Assert.True(File.Exists(Logging.Instance.LogFilePath));
            Ui(() => ((IButtonController)View<Button>("deleteLogButton")).SendClicked());
            WaitUntil(() => AndroidPlatform.PendingAlert != null);
            Ui(() => AndroidPlatform.AnswerAlert(true));
            WaitUntil(() => !File.Exists(Logging.Instance.LogFilePath));
        }

        [Fact]
        public void Start_ShowsTheServers_AndTheKeepAliveServiceRunsUntilStopped()
        {
            Start();
            // The picker is filled asynchronously, so it is waited for until it holds items,
            // "Local" among them.
            WaitUntil(() => AndroidPlatform.CurrentPage is GarvelinLoginPage && View<Picker>("serverPicker").Items.Count > 0);
            Assert.Contains("Local", Ui(() => View<Picker>("serverPicker").Items));
            // The keep-alive service starts with the app and holds two locks.
            WaitUntil(() => Phone.RunningServices.ContainsKey(typeof(KeepAliveService)) && Phone.Locks.Count == 2);
            // The service's notification has exactly one action, "Stop".
            var notification = Phone.Notifications[10001];
            Assert.Equal(("SelneVel", "Stop"), (notification.Title, notification.Actions.Single().Title));
            Assert.True(Microsoft.AppCenter.AppCenter.Started);

            // Sending the Stop action's intent stops all services, releases both locks and removes
            // the notification.
            notification.Actions.Single().Intent.Send();
            WaitUntil(() => Phone.RunningServices.Count == 0);
            Assert.Empty(Phone.Locks);
            Assert.Empty(Phone.Notifications);
        }

        [Fact]
        public void Start_AsksForBatteryExemptionAndGps()
        {
            Phone.IgnoringBatteryOptimizations = false;
            Phone.GpsProviderEnabled = false;
            Start();
            // With GPS disabled the location settings screen has already opened by the time Start
            // returns; the battery warning dialog comes later.
            Assert.Equal(Android.Provider.Settings.ActionLocationSourceSettings, Phone.OpenedScreens.Single().Action);
            WaitUntil(() => Phone.Dialog != null);
            Assert.Equal("Warning", Phone.Dialog.Title);
            Assert.Contains("disable battery optimisation for the SelneVel App", Phone.Dialog.Message);

            // The "System" button closes the dialog and opens the request to ignore battery
            // optimisation for the app's own package.
            Ui(() => Phone.Dialog.Click("System"));
            Assert.Null(Phone.Dialog);
            Assert.Equal((Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations, "package:com.garvelin.selnevel"),
                (Phone.OpenedScreens.Last().Action, Phone.OpenedScreens.Last().Data.ToString()));
        }

        [Fact]
        public void Crash_IsLoggedAndTracked_AndDestroyStopsEverything()
        {
            Start();
            LogIn("alice", "alice1");
            WaitUntil(() => AndroidPlatform.CurrentPage is SelneVelPage && View<Switch>("trackingSwitch").IsToggled);

            // An unhandled throwable raised through AndroidEnvironment is written to the log file,
            // naming the handler and the message.
            Android.Runtime.AndroidEnvironment.RaiseThrowable(new InvalidOperationException("boom"));
            Assert.Contains(File.ReadLines(Logging.Instance.LogFilePath), l => l.Contains("App crashed: AndroidEnvironment_UnhandledExceptionRaiser") && l.Contains("boom"));
            // The same crash is also tracked as an "Android crashed" analytics event carrying the
            // message.
            Assert.Contains(Analytics.TrackedEvents, e => e.Name == "Android crashed" && e.Properties["message"].Contains("boom"));

            var peers = new BlockingCollection<int>();
            SignIn(2, "bob", "bob1");
            using var bob = new PeerLocationUpdater("127.0.0.1", _fixture.Server.LocationPort, false, new Disconnects(peers), 2);
            // Bob's connection must be active, so that alice's disconnect can reach him.
            WaitUntil(bob.ConnectionActive);
            Quit();
            // After the crash, shutting down exits with code 1 and frees every lock.
            Assert.Equal(1, _exitCode);
            Assert.Empty(Phone.Locks);
            // Bob is told within 15 seconds that peer 1, alice, has disconnected.
            Assert.True(peers.TryTake(out var gone, 15000));
            Assert.Equal(1, gone);
        }

        /// <summary>
        /// Queues only the ids of disconnected peers.
        /// </summary>
        class Disconnects : IPeerLocationUpdateReceiver
        {
            readonly BlockingCollection<int> _ids;
            public Disconnects(BlockingCollection<int> ids) => _ids = ids;
            public void PeerLocationUpdated(LocationUpdateData data) { }
            public void PeerDisconnected(int id) => _ids.Add(id);
            public void RemovePeer(int id) { }
        }
    }
}
