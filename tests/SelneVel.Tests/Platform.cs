using System;
using System.IO;
using Garvelin.Common;

namespace SelneVel.Tests
{
    /// <summary>
    /// Brings up the Android stand-in as the app does before anything reaches Logging, with the
    /// app's home (preferences, Documents) in a fresh folder.
    /// </summary>
    public static class Platform
    {
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "SelneVelTests-" + Guid.NewGuid().ToString("N"));

        static Platform()
        {
            Directory.CreateDirectory(Path.Combine(Home, "Documents"));
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(Home, true);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Xamarin.Forms.Forms.Init(new Android.Content.Context(), null);
            Directory.CreateDirectory(Path.GetDirectoryName(Logging.Instance.LogFilePath));
        }

        public static void Init()
        {
        }
    }
}
