/*
 * Hosts the Xamarin.Forms application as the portrait launcher activity and ties its lifecycle to
 * KeepAliveService. OnCreate registers crash handlers first, starts the service and initialises
 * Forms with the geolocator limited to GPS. It then loads App, prompts for GPS and battery
 * settings, and starts a periodic garbage-collection timer. OnResume and OnStop toggle the shared
 * App.IsAppInBackground flag, and OnDestroy stops the service, aborts the page connection and ends
 * the process. Unhandled exceptions from the .NET domain, unobserved tasks and the Android runtime
 * all pass through LogCrashed to the log and an App Center analytics event.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Xamarin.Forms.Platform.Android;
using Java.Lang;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Permissions;
using Debug = System.Diagnostics.Debug;
using SelneVel.Droid;
using System.Threading.Tasks;
using Android.Locations;
using Garvelin.Common;
using SelneVel;
using Microsoft.AppCenter.Analytics;
using Android.Net.Wifi;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using System.Timers;

namespace SelneVel.Droid
{
    /// <summary>
    /// Listing orientation and screen size changes means the activity is not recreated on rotation.
    /// SingleTop reuses the instance at the top of the stack instead of starting another.
    /// </summary>
    [Activity(Label = "SelneVel", Icon = "@drawable/icon", Theme = "@style/splashscreen", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        App _app;

        const int GC_INTERVAL_SECS = 10;
        /// <summary>
        /// The interval is 10 × 500 = 5000 ms, so the timer ticks every 5 seconds.
        /// </summary>
        System.Timers.Timer _gcTimer = new System.Timers.Timer(GC_INTERVAL_SECS * 500);
        System.DateTime _lastGC = System.DateTime.Now; // Avoid running GC too often (mainly in heavy map mode)

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // Handlers are attached before anything else, so failures in the rest of OnCreate
                // are also reported.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

                // FormsAppCompatActivity reads these layouts during base.OnCreate, so they are set
                // beforehand.
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;

                // RequestFeature must run before content is added, hence before base.OnCreate and
                // LoadApplication.
                Window.RequestFeature(WindowFeatures.ActionBar);

                SetTheme(SelneVel.Droid.Resource.Style.MyTheme);
                App.IsAppInBackground = false;

                base.OnCreate(bundle);

                KeepAliveService.StartKeepAlive(this);
                Xamarin.Forms.Forms.Init(this, bundle);

                // Location is read only from the GPS provider, both for single reads and while
                // listening.
                GeolocatorImplementation.ProvidersToUse = new string[] { "gps" };
                GeolocatorImplementation.ProvidersToUseWhileListening = new string[] { "gps" };
                _app = new App();
                LoadApplication(_app);
                CheckGpsStatus();
                BatteryHelper.CheckBatteryOptimization(base.ApplicationContext, this);

                _gcTimer.Elapsed += (s, e) =>
                {
                    // Ticks come 5 s apart, but a collection needs 10 s since the last one. With a
                    // collection at 0 s, the 5 s tick is skipped and the 10 s tick collects, so
                    // collection runs about every second tick.
                    if ((System.DateTime.Now - _lastGC).TotalSeconds < GC_INTERVAL_SECS)
                        return; // GC done recently already

                    try
                    {
                        System.GC.Collect();
                        
                    }catch(System.Exception ex)
                    {
                        Logging.Instance.LogError("GC.Collect failed: " + ex.Message);
                    }
                    _lastGC = System.DateTime.Now;
                };
                _gcTimer.Start();
            }
            catch (System.Exception ex)
            {
                LogCrashed("OnCreate: " + ex.ToString());
            }
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogCrashed(string.Format("CurrentDomain_UnhandledException: {0}", e.ExceptionObject));
        }
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed keeps the task scheduler from escalating it after it
            // is logged.
            e.SetObserved();

            LogCrashed("TaskScheduler_UnobservedTaskException: " + e.Exception.ToString());
        }
        private  void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {

            LogCrashed("AndroidEnvironment_UnhandledExceptionRaiser: " + e.Exception.ToString());
        }

        private  void LogCrashed(string message)
        {
            Logging.Instance.LogInformation("App crashed: " + message);
            Analytics.TrackEvent("Android crashed", new Dictionary<string, string> { { "message", message } });
            
        }
        private void CheckGpsStatus()
        {
            LocationManager locationManager = (LocationManager)GetSystemService(LocationService);
            // When GPS is off, the location settings screen is opened over the app, and its
            // outcome is not checked here.
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                Intent gpsOptionsIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                StartActivity(gpsOptionsIntent);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Results are forwarded to Plugin.Permissions so that its pending permission requests
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Logging.Instance.LogInformation("Starting app " + ApplicationInfo.LoadLabel(PackageManager) + " on " + Android.OS.Build.Product + " " + Android.OS.Build.Manufacturer + " " + Android.OS.Build.Model + " OS: " + Android.OS.Build.VERSION.Release);
        }
        protected override void OnResume()
        {
            base.OnResume();

            App.IsAppInBackground = false;
            Logging.Instance.LogInformation("App resumes foreground mode");
        }
        protected override void OnStop()
        {
            base.OnStop();
            App.IsAppInBackground = true;

            Logging.Instance.LogInformation("App enters background mode");
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            KeepAliveService.StopKeepAlive(this);
            // _app is still null if OnCreate failed before assigning it, hence the
            // null-conditional call.
            _app?.SelneVelPage.AbortConnection();

            Logging.Instance.LogInformation("Manual exit OK"); // Workaround
            // Ends the whole process, and with it the in-process keep-alive service, right after
            // the stop request and connection abort.
            JavaSystem.Exit(1); // Workaround

        }

        protected override void OnPause()
        {
            base.OnPause();
        }
    }

}
