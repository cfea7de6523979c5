// Stand-in for the Android support library: NotificationCompat, as the app's head calls it.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            /// <summary>
            /// The channel ID is dropped here, whereas the support library's builder sets it on the
            /// notification.
            /// </summary>
            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder AddAction(Action action) { _notification.Actions.Add((action.Title, action.Intent)); return this; }
            public Builder SetOngoing(bool ongoing) { _notification.Ongoing = ongoing; return this; }
            public Notification Build() => _notification;
        }

        public class Action
        {
            public string Title { get; private set; }
            public PendingIntent Intent { get; private set; }

            public class Builder
            {
                readonly Action _action = new Action();

                public Builder(int icon, string title, PendingIntent intent)
                {
                    _action.Title = title;
                    _action.Intent = intent;
                }

                public Action Build() => _action;
            }
        }
    }
}
