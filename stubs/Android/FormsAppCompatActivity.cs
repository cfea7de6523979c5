// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and for the Android-only
// statics of the Geolocator and Permissions plugins.
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _started, _sleeping;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>Shows the app's main page; the activity's lifecycle is passed on to the app.</summary>
        protected void LoadApplication(Application application)
        {
            _application = application;
            AndroidPlatform.Load(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null) return;
            if (!_started) _application.SendStart();
            else if (_sleeping) _application.SendResume();
            _started = true;
            _sleeping = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (_application == null || _sleeping) return;
            _sleeping = true;
            _application.SendSleep();
        }
    }
}

namespace Plugin.Geolocator
{
    public static class GeolocatorImplementation
    {
        public static string[] ProvidersToUse { get; set; }

        public static string[] ProvidersToUseWhileListening { get; set; }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>The permission dialog's answer, as the activity passes it on.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            CrossPermissions.Current.AnswerRequest(System.Array.TrueForAll(grantResults, g => g == global::Android.Content.PM.Permission.Granted));
        }
    }
}
