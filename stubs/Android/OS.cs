// Stand-in for Mono.Android: Android.OS, Android.Net, Android.Views, Android.Text, Android.Locations,
// Android.Provider, Android.Runtime and Java.Lang, as the app's head calls them.
using System;
using System.Text.RegularExpressions;

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static string Product => "stand-in";
        public static string Manufacturer => "SelneVel";
        public static string Model => "Device";

        public static class VERSION
        {
            /// <summary>
            /// This is always API 28 here, whatever device runs the code, whereas Android reports
            /// the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
            public static string Release => "9";
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public class PowerManager
    {
        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock(tag);

        /// <summary>
        /// The package name is ignored here and the answer comes from the switch in Phone, whereas
        /// Android checks the named package.
        /// </summary>
        public bool IsIgnoringBatteryOptimizations(string packageName) => Phone.IgnoringBatteryOptimizations;

        public class WakeLock : Lock
        {
            public WakeLock(string tag) : base("wake lock " + tag) { }
        }
    }

    /// <summary>A wake or Wi-Fi lock: held between Acquire and Release, listed by the phone while held.</summary>
    public class Lock
    {
        readonly string _name;

        protected Lock(string name)
        {
            _name = name;
        }

        public bool IsHeld { get; private set; }

        /// <summary>
        /// The lock is not reference-counted here: a second Acquire lists it twice and one Release
        /// clears IsHeld, whereas an Android lock acquired twice needs two releases.
        /// </summary>
        public void Acquire()
        {
            IsHeld = true;
            Phone.Locks.Add(this);
            Phone.RaiseChanged();
        }

        public void Release()
        {
            if (!IsHeld) throw new InvalidOperationException(_name + " is not held");
            IsHeld = false;
            Phone.Locks.Remove(this);
            Phone.RaiseChanged();
        }

        public override string ToString() => _name;
    }
}

namespace Android.Net
{
    public enum WifiMode
    {
        FullHighPerf = 3,
    }

    public class Uri
    {
        readonly string _text;

        Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => _text;
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
        public WifiLock CreateWifiLock(WifiMode mode, string tag) => new WifiLock(tag);

        public class WifiLock : OS.Lock
        {
            public WifiLock(string tag) : base("Wi-Fi lock " + tag) { }
        }
    }
}

namespace Android.Views
{
    public enum WindowFeatures
    {
        ActionBar = 8,
    }

    public class Window
    {
        public bool RequestFeature(WindowFeatures feature) => true;
    }
}

namespace Android.Text
{
    public static class Html
    {
        /// <summary>The text as the dialog shows it: line breaks kept, other tags dropped.</summary>
        public static string FromHtml(string html) => Regex.Replace(html.Replace("<br>", "\n"), "<[^>]+>", "");
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        /// <summary>
        /// Only the GPS provider can be on here, whereas Android reports each provider's own
        /// setting.
        /// </summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && Phone.GpsProviderEnabled;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>What Android does with an exception that reaches the main loop.</summary>
        public static void RaiseThrowable(Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            public const int IcMediaPause = 17301539;
        }
    }
}

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static void Exit(int status) => Android.Phone.Exit(status);
    }
}
