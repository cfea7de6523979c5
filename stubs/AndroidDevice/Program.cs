// Stand-in for the phone itself: a console program that launches MainActivity as Android would,
// runs the app's main thread, shows the current screen as text and reads typed touches, one
// command a line (see Help below). The app's files live in one device folder.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Android;
using Android.App;
using Plugin.Connectivity;
using Plugin.Fingerprint;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using SelneVel.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public static class Program
    {
        const string Help = @"commands: type NAME TEXT | tap NAME | toggle NAME | pick NAME INDEX | answer CHOICE | back
          gps LAT LON [ALT HEADING SPEED] | network on|off | gps-provider on|off | enrol-finger
          home | resume | show | wait SECONDS | quit";

        static MainActivity s_activity;
        static Screen s_screen;

        public static int Main(string[] args)
        {
            string home = Path.GetFullPath("device"), networkSettings = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--home") home = Path.GetFullPath(args[++i]);
                else if (args[i] == "--network-settings") networkSettings = args[++i];
            }

            // The app's folders: its home (preferences, Documents) and the storage where it logs.
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.CreateDirectory("/storage/emulated/0");
            if (networkSettings != null)
                File.Copy(networkSettings, Path.Combine(home, "Documents", "SelneVelNetworkSettings.xml"), true);
            Console.WriteLine($"[device] home {home}");

            s_screen = new Screen();
            Phone.Changed += s_screen.Schedule;
            AndroidPlatform.ScreenChanged += s_screen.Schedule;
            CrossPermissions.Current.RequestShown += p => s_screen.Schedule();
            CrossFingerprint.Current.PromptShown += p => s_screen.Schedule();
            Phone.Exit = code =>
            {
                s_screen.Print();
                Console.WriteLine($"[device] the app's process ended ({code})");
                Environment.Exit(code);
            };
            // An exception that reaches the main loop goes to Android's handler, and the app stops.
            UiThread.UnhandledException += e =>
            {
                Android.Runtime.AndroidEnvironment.RaiseThrowable(e);
                Console.WriteLine("[device] SelneVel has stopped: " + e.Message);
                Phone.Exit(1);
            };

            UiThread.Invoke(() =>
            {
                s_activity = new MainActivity();
                s_activity.PerformCreate(null);
                s_activity.PerformStart();
                s_activity.PerformResume();
            });
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try
                {
                    Run(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[device] " + e.Message);
                }
                Thread.Sleep(300);
                s_screen.Print();
            }
            Run("quit");
            return 0;
        }

        static void Run(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => parts.Length > i ? parts[i] : throw new ArgumentException("missing argument: " + Help);
            double Number(int i) => double.Parse(Arg(i), CultureInfo.InvariantCulture);
            switch (parts[0])
            {
                case "type": UiThread.Invoke(() => s_screen.Find<Entry>(Arg(1)).Text = parts.Length > 2 ? parts[2] : ""); break;
                case "tap": UiThread.Invoke(() => s_screen.Tap(Arg(1))); break;
                case "toggle": UiThread.Invoke(() => { var s = s_screen.Find<Switch>(Arg(1)); s.IsToggled = !s.IsToggled; }); break;
                case "pick": UiThread.Invoke(() => s_screen.Find<Picker>(Arg(1)).SelectedIndex = int.Parse(Arg(2))); break;
                case "answer": UiThread.Invoke(() => Answer(line.Substring(7).Trim())); break;
                case "back": UiThread.Invoke(() => { if (!AndroidPlatform.Back()) Quit(); }); break;
                case "gps":
                    var gps = Array.ConvertAll(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)[1..], v => double.Parse(v, CultureInfo.InvariantCulture));
                    if (!Phone.GpsProviderEnabled) { Console.WriteLine("[device] the GPS is switched off"); break; }
                    double Value(int i) => gps.Length > i ? gps[i] : 0;
                    CrossGeolocator.Current.ReportPosition(new Position
                    {
                        Timestamp = DateTimeOffset.UtcNow, Latitude = gps[0], Longitude = gps[1], Altitude = Value(2), Heading = Value(3), Speed = Value(4),
                    });
                    break;
                case "network": UiThread.Invoke(() => CrossConnectivity.Current.SetConnected(Arg(1) == "on")); break;
                case "gps-provider": Phone.GpsProviderEnabled = Arg(1) == "on"; break;
                case "enrol-finger": CrossFingerprint.Current.IsEnrolled = true; break;
                // Android also saves the activity's instance state when it goes to the background;
                // here only pause and stop happen.
                case "home": UiThread.Invoke(() => { s_activity.PerformPause(); s_activity.PerformStop(); }); break;
                // Android calls OnRestart before OnStart when a stopped activity comes back; this
                // step is skipped here.
                case "resume": UiThread.Invoke(() => { s_activity.PerformStart(); s_activity.PerformResume(); }); break;
                case "show": break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(Number(1))); break;
                case "quit": UiThread.Invoke(Quit); break;
                default: Console.WriteLine(Help); break;
            }
        }

        /// <summary>The app is closed: Android pauses, stops and destroys the activity.</summary>
        static void Quit()
        {
            s_activity.PerformPause();
            s_activity.PerformStop();
            s_activity.PerformDestroy();
        }

        /// <summary>
        /// Answers what is on screen: a dialog or an alert by one of its buttons, the permission
        /// dialog by allow or deny, the fingerprint prompt by touch or cancel.
        /// </summary>
        static void Answer(string choice)
        {
            bool Is(string text) => string.Equals(choice, text, StringComparison.OrdinalIgnoreCase);
            var alert = AndroidPlatform.PendingAlert;
            if (Phone.Dialog != null && Phone.Dialog.Buttons.Exists(b => Is(b.Text)))
                Phone.Dialog.Click(choice);
            else if (alert != null && (Is(alert.Accept) || Is(alert.Cancel)))
                AndroidPlatform.AnswerAlert(Is(alert.Accept));
            else if (CrossPermissions.Current.PendingRequest != null && (Is("allow") || Is("deny")))
            {
                var result = Is("allow") ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
                var permissions = Array.ConvertAll(CrossPermissions.Current.PendingRequest, p => "android.permission." + p);
                // Here every permission gets the same answer and the request code is always 1,
                // whereas Android asks about each permission and returns the request code the app
                // passed to its request.
                s_activity.OnRequestPermissionsResult(1, permissions, Array.ConvertAll(permissions, p => result));
            }
            else if (CrossFingerprint.Current.PendingPrompt != null && (Is("touch") || Is("cancel")))
                CrossFingerprint.Current.Answer(Is("touch"));
            else
                Console.WriteLine($"[device] nothing on screen answers \"{choice}\"");
        }
    }
}
