// Stand-in for Mono.Android: Android.Content and Android.Content.PM, as the app's head calls them.
using System;
using Android.App;
using Android.Locations;
using Android.Net.Wifi;
using Android.OS;
using Xamarin.Forms;

namespace Android.Content
{
    public class Context
    {
        public const string PowerService = "power";
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";
        public const string LocationService = "location";

        static readonly PowerManager s_power = new PowerManager();
        static readonly WifiManager s_wifi = new WifiManager();
        static readonly NotificationManager s_notifications = new NotificationManager();
        static readonly LocationManager s_location = new LocationManager();

        public string PackageName => Phone.PackageName;

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public PM.ApplicationInfo ApplicationInfo { get; } = new PM.ApplicationInfo();

        public Context ApplicationContext => Android.App.Application.Context;

        public object GetSystemService(string name)
        {
            switch (name)
            {
                case PowerService: return s_power;
                case WifiService: return s_wifi;
                case NotificationService: return s_notifications;
                case LocationService: return s_location;
                default: return null;
            }
        }

        /// <summary>As on Android, the service starts on the main thread after the caller's work:
        /// made once (OnCreate), then given the intent (OnStartCommand).</summary>
        public void StartService(Intent intent)
        {
            UiThread.Post(() =>
            {
                if (!Phone.RunningServices.TryGetValue(intent.Component, out var service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    Phone.RunningServices[intent.Component] = service;
                    service.OnCreate();
                }
                service.OnStartCommand(intent, StartCommandFlags.None, ++service.StartId);
                Phone.RaiseChanged();
            });
        }

        /// <summary>
        /// Returns nothing in this stub; the Xamarin.Android StopService reports whether a running
        /// service was stopped, and StartService returns the started component.
        /// </summary>
        public void StopService(Intent intent)
        {
            UiThread.Post(() =>
            {
                if (!Phone.RunningServices.Remove(intent.Component, out var service)) return;
                service.OnDestroy();
                Phone.RaiseChanged();
            });
        }

        /// <summary>Opens another screen (a settings page); the device shows what was opened.</summary>
        public void StartActivity(Intent intent)
        {
            Phone.OpenedScreens.Add(intent);
            Console.WriteLine("[device] opens " + intent.Action + (intent.Data == null ? "" : " " + intent.Data));
            Phone.RaiseChanged();
        }
    }

    public class Intent
    {
        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        /// <summary>The class the intent is addressed to.</summary>
        public Type Component { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public class PackageManager
    {
        /// <summary>
        /// Any package name yields info here and flags are ignored; Android throws
        /// PackageManager.NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { PackageName = packageName, VersionName = Phone.VersionName };
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    public class ApplicationInfo
    {
        public string LoadLabel(PackageManager packageManager) => Phone.Label;
    }
}
