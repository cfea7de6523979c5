/*
 * Runs a foreground Android service that keeps the process alive while the app runs. On creation
 * it takes a partial CPU wake lock and a high-performance Wi-Fi lock, and on a start action it
 * posts an ongoing notification and enters the foreground. MainActivity calls StartKeepAlive and
 * StopKeepAlive, and the notification's Stop action sends a stop action back to OnStartCommand,
 * which calls StopSelf. Either path ends in OnDestroy, which releases both locks and removes the
 * notification. The _isStarted flag keeps repeated start intents from registering the foreground
 * notification twice.
 */
using System;

using Android.App;
using Android.Content;
using Xamarin.Forms;
using SelneVel;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Debug = System.Diagnostics.Debug;
using Garvelin.Common;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;

[assembly: Dependency(typeof(SelneVel.Droid.KeepAliveService))]
namespace SelneVel.Droid
{
    /// <summary>
    /// The Service attribute makes Xamarin.Android add this class to the manifest, so the intents
    /// built by StartKeepAlive can reach it.
    /// </summary>
    [Service]
    public class KeepAliveService : Service
    {
        /// <summary>
        /// The same ID is passed to StartForeground and to Cancel in OnDestroy, so both must stay
        /// in step.
        /// </summary>
        const int SERVICE_RUNNING_NOTIFICATION_ID = 10001;
        const string NOTIFICATION_CHANNEL_ID = "SelneVelKeepAlive.Notification.Channel";
        const string NOTIFICATION_CHANNEL_NAME = "SelneVelKeepAlive.Notification.ChannelName";
        const string NOTIFICATION_CHANNEL_DESC = "Notifications from SelneVel KeepAlive";
        const string ACTION_START_SERVICE = "SelneVelKeepAlive.action.START_SERVICE";
        const string ACTION_STOP_SERVICE = "SelneVelKeepAlive.action.STOP_SERVICE";
        const string WAKE_LOCK_ID = "SelneVelKeepAliveWakeLock";
        const string WIFI_LOCK_ID = "SelneVelKeepAliveWifiLock";

        /// <summary>
        /// True from a handled start action until a stop action or destroy, and checked so
        /// RegisterForegroundService runs once per started period.
        /// </summary>
        bool _isStarted;
        /// <summary>
        /// Set in OnCreate by GetWakeLocks, and left null if acquiring it threw, a case
        /// ReleaseLocks handles.
        /// </summary>
        PowerManager.WakeLock _wakelock;
        WifiManager.WifiLock _wifilock;

        public static void StartKeepAlive(Activity activity)
        {
           
            Intent startService = new Intent(activity, typeof(KeepAliveService));
            startService.SetAction(ACTION_START_SERVICE);
            activity.StartService(startService);
        }

        public static void StopKeepAlive(Activity activity)
        {
           
            Intent stopIntent = new Intent(activity, typeof(KeepAliveService));
            // StopService goes straight to OnDestroy without passing the stop action through
            // OnStartCommand, so the cleanup lives in OnDestroy.
            activity.StopService(stopIntent);
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Logging.Instance.LogInformation("KeepAlive: OnCreate: The service is initializing.");

            // Locks are taken at creation, not on the start action, so they are held for the whole
            // life of each service instance.
            GetWakeLocks();

        }

        // The system calls this method when an activity, requests the service be started
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // On a sticky restart Android may deliver a null intent. It is ignored, so the
            // recreated service holds its locks but enters the foreground only when a new start
            // action arrives.
            if (intent != null &&  intent.Action != null)
            {
                if (intent.Action.Equals(ACTION_START_SERVICE))
                {
                    if (_isStarted)
                    {
                        // Already started, do nothing
                        Logging.Instance.LogInformation("KeepAlive: OnStartCommand: The service is already running.");
                    }
                    else
                    {
                        Logging.Instance.LogInformation("KeepAlive: OnStartCommand: The service is starting.");
                        RegisterForegroundService();
                        _isStarted = true;
                    }
                }
                else if (intent.Action.Equals(ACTION_STOP_SERVICE))
                {
                    Logging.Instance.LogInformation("KeepAlive: OnStartCommand: The service is stopping.");
                    // Passing true also removes the notification as the service leaves the
                    // foreground.
                    StopForeground(true);
                    // StopSelf leads the system to call OnDestroy, where the locks are released.
                    StopSelf();
                    _isStarted = false;
                }
            }
            // This tells Android to restart the service if it is killed to reclaim resources.
            return StartCommandResult.Sticky;
        }

        // This method must be overridden, but since we aren't using binding, just return null
        public override IBinder OnBind(Intent intent) { return null; }

        public override void OnDestroy()
        {
            Logging.Instance.LogInformation("KeepAlive: OnDestroy: The service is shutting down.");

            // Locks are released before base.OnDestroy. Each lock has its own try, so a failure on
            // the wake lock still lets the Wi-Fi lock be released.
            ReleaseLocks();

            // Remove the notification from the status bar.
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Cancel(SERVICE_RUNNING_NOTIFICATION_ID);

            _isStarted = false;
            base.OnDestroy();
        }

        void RegisterForegroundService()
        {
            NotificationCompat.Builder builder;
            // Notification channels exist from API 26 (O). There, a low-importance channel is
            // registered and the builder is bound to its ID, while older versions use the builder
            // without a channel.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, NOTIFICATION_CHANNEL_NAME, NotificationImportance.Low);
                channel.Description = NOTIFICATION_CHANNEL_DESC;
                var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);

                builder = new NotificationCompat.Builder(this, NOTIFICATION_CHANNEL_ID);
            }
            else
            {
                builder = new NotificationCompat.Builder(this);
            }

            // SetOngoing keeps the user from swiping the notification away, which leaves its Stop
            // action as the way to end the service from the notification.
            var notification = builder.SetContentTitle("SelneVel")
                .SetContentText("The SelneVel service is running.")
                .SetSmallIcon(Resource.Drawable.icon)
                .AddAction(BuildStopServiceAction())
                .SetOngoing(true)
                .Build();

            // Enlist this instance of the service as a foreground service
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        NotificationCompat.Action BuildStopServiceAction()
        {
            var stopServiceIntent = new Intent(this, GetType());
            stopServiceIntent.SetAction(ACTION_STOP_SERVICE);
            // The pending intent re-sends the stop action to this service when the Stop button is
            // tapped, with request code 0 and no flags.
            var stopServicePendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, 0);
            var builder = new NotificationCompat.Action.Builder(Android.Resource.Drawable.IcMediaPause, "Stop", stopServicePendingIntent);
            return builder.Build();
        }

        private void GetWakeLocks()
        {
            try
            {
                PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
                // A partial wake lock keeps the CPU running with the screen off, and the Wi-Fi
                // lock below keeps the radio in high-performance mode. The two attempts are in
                // separate try blocks, so one failing does not skip the other.
                _wakelock = pm.NewWakeLock(WakeLockFlags.Partial, WAKE_LOCK_ID);
                _wakelock.Acquire();
                Logging.Instance.LogInformation("KeepAlive: GetWakeLocks powermanager wakelock OK");
            }
            catch(Exception ex) { Logging.Instance.LogError("KeepAlive: GetWakeLocks failed to acquire powermanager wakelock: " + ex.Message); }

            try
            {
                WifiManager wifiManager = (WifiManager)GetSystemService(Context.WifiService);
                _wifilock = wifiManager.CreateWifiLock(Android.Net.WifiMode.FullHighPerf, WIFI_LOCK_ID);
                _wifilock.Acquire();
                Logging.Instance.LogInformation("KeepAlive: GetWakeLocks WIFIlock OK");
            }
            catch (Exception ex) { Logging.Instance.LogError("KeepAlive: GetWakeLocks failed in WIFIlock: " + ex.Message); }

        }

        private void ReleaseLocks()
        {

            try
            {
                if (_wakelock != null)
                {
                    // IsHeld is checked because releasing a lock that is not held throws.
                    if (_wakelock.IsHeld)
                    {
                        _wakelock.Release();
                        Logging.Instance.LogInformation("KeepAlive: Released wakelock OK");
                    }
                    else
                    {
                        Logging.Instance.LogInformation("KeepAlive: Wakelock not held");
                    }
                }
                else
                {
                    Logging.Instance.LogInformation("KeepAlive: Wakelock null");
                }
            }
            catch (Exception ex) { Logging.Instance.LogError("KeepAlive: ReleaseLocks failed in wakelock: " +  ex.Message); }

            try
            {
                if (_wifilock != null)
                {
                    if (_wifilock.IsHeld)
                    {
                        _wifilock.Release();
                        Logging.Instance.LogInformation("KeepAlive: Released WIFIlock OK");
                    }
                    else
                    {
                        Logging.Instance.LogInformation("KeepAlive: WIFIlock not held");
                    }
                }
                else
                {
                    Logging.Instance.LogInformation("KeepAlive: WIFIlock null");
                }
            }
            catch (Exception ex) { Logging.Instance.LogError("KeepAlive: ReleaseLocks failed in WIFIlock: " + ex.Message); }
        }


    }
}
