// Stand-in for the phone under Mono.Android: the state that Android keeps for the app and shows on
// the screen (services, notifications, dialogs, opened screens, locks, switches), for the device
// console to show and change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Phone
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static XElement s_manifest;

        public static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();
        public static readonly Dictionary<int, Notification> Notifications = new Dictionary<int, Notification>();
        public static readonly List<Intent> OpenedScreens = new List<Intent>();
        public static readonly List<object> Locks = new List<object>();

        /// <summary>The dialog on screen, or null.</summary>
        public static AlertDialog Dialog { get; set; }

        /// <summary>The location settings switch of the GPS provider.</summary>
        public static bool GpsProviderEnabled { get; set; } = true;

        /// <summary>Whether the user has exempted the app from battery optimisation.</summary>
        public static bool IgnoringBatteryOptimizations { get; set; }

        /// <summary>Ends the process; the device may watch it.</summary>
        public static Action<int> Exit { get; set; } = Environment.Exit;

        /// <summary>Raised when what the phone shows may have changed.</summary>
        public static event Action Changed;

        internal static void RaiseChanged() => Changed?.Invoke();

        /// <summary>The installed app's manifest, Properties/AndroidManifest.xml beside the program.</summary>
        static XElement Manifest => s_manifest ??= XElement.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml"));

        public static string PackageName => (string)Manifest.Attribute("package");

        public static string VersionName => (string)Manifest.Attribute(AndroidNs + "versionName");

        public static string Label => (string)Manifest.Element("application")?.Attribute(AndroidNs + "label");
    }
}
