/*
 * Exposes app-wide settings as static properties over the Plugin.Settings store from
 * CrossSettings.Current. Each property uses its own name as its key and gives a default when the
 * key is unset. The static constructor binds the store and runs Setup on the first use of any
 * member, which seeds missing server values and a device identifier. Product and AppScope are
 * plain statics rather than stored values. RemoveSettings clears the account keys, while the
 * server, SSL, identifier and RememberMe values stay.
 */
using Garvelin.SettingsManager;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;

namespace Garvelin.SettingsManager
{
    public static class SettingsManager
    {
        /// <summary>
        /// This is assigned before Setup runs, because every stored property reads and writes
        /// through it.
        /// </summary>
        static ISettings AppSettings;

        static SettingsManager() {
            AppSettings = CrossSettings.Current;

            Setup();
        }

        private static void Setup()
        {
            // Product and AppScope are not stored, so these values are set again on every start.
            AppScope = AppScope.Ground;
            Product = Product.SelneVel;

            // The stored login flag is reset on each start, so a flag from an earlier run does not
            // carry over.
            IsUserAuthenticated = false;

            // The identifier is generated once and then stored, so later runs keep the same GUID.
            if (String.IsNullOrEmpty(Identifier)) Identifier = Guid.NewGuid().ToString();

            if (String.IsNullOrEmpty(LiveServicesServerIp)) LiveServicesServerIp = "live2.example";

            if (String.IsNullOrEmpty(LiveServicesServerUrl)) LiveServicesServerUrl = "https://live2.example:8081/";

			// The getter returns -1 for a missing key, which this check catches; a stored 0 is
			// replaced as well.
			if (PeerTrackingPort <= 0) PeerTrackingPort = 60013;
        }

        public static void RemoveSettings()
        {
            // Keys come from nameof, so renaming a property changes its key and leaves the old
            // stored value unreachable.
            AppSettings.Remove(nameof(ThunderCloudUserId));
            AppSettings.Remove(nameof(ThunderCloudUsername));
            AppSettings.Remove(nameof(ThunderCloudPassword));
            AppSettings.Remove(nameof(ThunderCloudSupergroupId));
            AppSettings.Remove(nameof(ThunderCloudSuperuser));
            AppSettings.Remove(nameof(ThunderCloudGroupName));
            AppSettings.Remove(nameof(IsUserAuthenticated));
            AppSettings.Remove(nameof(ThunderCloudUserAlias));
            // No property in this class owns CallSign, so its key is spelled out.
            AppSettings.Remove("CallSign");
        }

        public static bool RememberMe
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(RememberMe), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(RememberMe), value);
            }
        }

        /// <summary>
        /// Once the key is removed, the getter falls back to the current time.
        /// </summary>
        public static void RemoveLastTrackingTime()
		{
			AppSettings.Remove(nameof (LastEnabledTrackingTime));
		}

        public static int ThunderCloudUserId
        {
            get
            {
                // A value of -1 means no user; HockeyAppUserId depends on it.
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudUserId), -1);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudUserId), value);
            }
        }
        public static string ThunderCloudUsername
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudUsername), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudUsername), value);
            }
        }

        public static string ThunderCloudUserAlias
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudUserAlias), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudUserAlias), value);
            }
        }

        public static string ThunderCloudPassword
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudPassword), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudPassword), value);
            }
        }

        public static string LiveServicesServerUrl
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(LiveServicesServerUrl), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(LiveServicesServerUrl), value);
            }
        }

        public static string Identifier
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(Identifier), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(Identifier), value);
            }
        }

        public static int ThunderCloudSupergroupId
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudSupergroupId), -1);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudSupergroupId), value);
            }
        }

        public static bool ThunderCloudSuperuser
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudSuperuser), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudSuperuser), value);
            }
        }

        /// <summary>
        /// This key is not removed by RemoveSettings, so it outlasts a call to it.
        /// </summary>
        public static bool DisableNetworkTraffic
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(DisableNetworkTraffic), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(DisableNetworkTraffic), value);
            }
        }

        public static string ThunderCloudGroupName
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(ThunderCloudGroupName), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(ThunderCloudGroupName), value);
            }
        }

        public static int PeerTrackingPort
        {
            get
            {
                // A value of -1 means unset; Setup replaces any value of 0 or less.
                return AppSettings.GetValueOrDefault(nameof(PeerTrackingPort), -1);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(PeerTrackingPort), value);
            }
        }

        public static string LiveServicesServerIp
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(LiveServicesServerIp), string.Empty);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(LiveServicesServerIp), value);
            }
        }

        public static bool UseSsl
        {
            get
            {
                // This defaults to true when it has never been set.
                return AppSettings.GetValueOrDefault(nameof(UseSsl), true);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(UseSsl), value);
            }
        }

        public static bool IsUserAuthenticated
        {
            get
            {
                return AppSettings.GetValueOrDefault(nameof(IsUserAuthenticated), false);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(IsUserAuthenticated), value);
            }
        }

        /// <summary>
        /// This is held in memory only and is never read from or written to AppSettings.
        /// </summary>
        public static Product Product { get; set; }

        public static AppScope AppScope { get; set; }

        public static int MapAnnotationsPort
        {
            get
            {
                // Returns -1 when unset; Setup seeds no default for this port.
                return AppSettings.GetValueOrDefault(nameof(MapAnnotationsPort), -1);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(MapAnnotationsPort), value);
            }
        }

        public static DateTime LastEnabledTrackingTime
        {
            get
            {
                // The default is evaluated on each read, so an unset value reports the current UTC
                // time, which changes from one read to the next.
                return AppSettings.GetValueOrDefault(nameof(LastEnabledTrackingTime), DateTime.UtcNow);
            }
            set
            {
                AppSettings.AddOrUpdateValue(nameof(LastEnabledTrackingTime), value);
            }
        }

        public static string HockeyAppUserId
        {
            get
            {
                // Example: user 42, alias ops, username pilot1 and group blue give 42:ops
                // (pilot1):blue. The format always inserts its separators, so id is never empty.
                var id = String.Format("{0}:{1} ({2}):{3}", ThunderCloudUserId, ThunderCloudUserAlias, ThunderCloudUsername, ThunderCloudGroupName);
                // Logged out, the format yields "-1: ():".
                if (String.IsNullOrEmpty(id) || id == "-1: ():") return "Unknown.";

                // Partly filled values, such as a real id with empty names, are returned just as
                // formatted.
                return id;
            }
        }
    }
}
