// Stand-in for Mono.Android: Android.App (activities, services, dialogs, notifications), as the
// app's head calls them. Lifecycle methods are called by the device on the main thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Xamarin.Forms;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();

        public int ThemeResId { get; private set; }

        /// <summary>
        /// The stub only records the id; Android applies the theme to the activity's views.
        /// </summary>
        public void SetTheme(int resId) => ThemeResId = resId;

        public void RunOnUiThread(Action action)
        {
            if (UiThread.IsCurrent) action();
            else UiThread.Post(action);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        /// <summary>The device's way in: Android calls the lifecycle methods by these.</summary>
        public void PerformCreate(Bundle bundle) => OnCreate(bundle);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy() => OnDestroy();
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
    }

    public abstract class Service : Context
    {
        int _foregroundId = -1;

        internal int StartId { get; set; }

        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            Phone.Notifications[id] = notification;
            Phone.RaiseChanged();
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification) Phone.Notifications.Remove(_foregroundId);
            _foregroundId = -1;
            Phone.RaiseChanged();
        }

        public void StopSelf() => StopService(new Intent(this, GetType()));
    }

    public class Notification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool Ongoing { get; internal set; }
        public List<(string Title, PendingIntent Intent)> Actions { get; } = new List<(string, PendingIntent)>();
    }

    public enum NotificationImportance
    {
        Low = 2,
    }

    public class NotificationChannel
    {
        /// <summary>
        /// The importance argument is dropped in this stub, whereas Android's NotificationChannel
        /// keeps it as the channel's Importance.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Description { get; set; }
    }

    public class NotificationManager
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public void CreateNotificationChannel(NotificationChannel channel) => Channels[channel.Id] = channel;

        public void Cancel(int id)
        {
            Phone.Notifications.Remove(id);
            Phone.RaiseChanged();
        }
    }

    public class PendingIntent
    {
        Context _context;

        public Intent Intent { get; private set; }

        /// <summary>
        /// This stub ignores requestCode and flags and always makes a new PendingIntent; Android
        /// may return an existing matching one and honours flags such as UpdateCurrent.
        /// </summary>
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, int flags) =>
            new PendingIntent { _context = context, Intent = intent };

        /// <summary>Delivers the intent, as tapping a notification action does.</summary>
        public void Send() => _context.StartService(Intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class AlertDialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public List<(string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, EventHandler<DialogClickEventArgs>)>();

        public void Show()
        {
            Phone.Dialog = this;
            Console.WriteLine($"[device] dialog \"{Title}\": {Message}");
            Phone.RaiseChanged();
        }

        /// <summary>The user taps one of the dialog's buttons: its handler runs and the dialog closes.</summary>
        public void Click(string text)
        {
            var button = Buttons.Find(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
            if (button.Text == null) return;
            Phone.Dialog = null;
            button.Handler?.Invoke(this, new DialogClickEventArgs());
            Phone.RaiseChanged();
        }

        public class Builder
        {
            readonly AlertDialog _dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title) { _dialog.Title = title; return this; }
            public Builder SetMessage(string message) { _dialog.Message = message; return this; }
            /// <summary>
            /// Here each call adds a button, so repeated positive or negative buttons pile up in
            /// order; an Android dialog has one positive and one negative button, and setting one
            /// again replaces it.
            /// </summary>
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add((text, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.Buttons.Add((text, handler)); return this; }
            public AlertDialog Create() => _dialog;
        }
    }
}
