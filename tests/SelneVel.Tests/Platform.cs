using System.IO;
using Garvelin.Common;

namespace SelneVel.Tests
{
    /// <summary>
    /// Brings up the Android stand-in as the app does before anything reaches Logging.
    /// </summary>
    public static class Platform
    {
        static Platform()
        {
            Xamarin.Forms.Forms.Init(new Android.Content.Context(), null);
            Directory.CreateDirectory(Path.GetDirectoryName(Logging.Instance.LogFilePath));
        }

        public static void Init()
        {
        }
    }
}
