/*
 * Turns the tracking switch into geolocator listening, and each GPS fix goes to a
 * PeerLocationUpdater that is built on first enable, paused on disable and dropped by
 * AbortPeerLocation. A WhiteboardClient, made once by ConnectToWhiteboard, refetches the group
 * name whenever the group changes. The updater's peer callbacks are only logged. Log out tears
 * both links down, forgets the settings unless the user asked to be remembered, and returns to the
 * root page.
 */
using System;
using Garvelin.Common;
using Garvelin.ThunderCloud.Client;
using Garvelin.ThunderCloud.Client.Whiteboard;
using Garvelin.ThunderCloud.LiveComms.CommsPacket;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using ApplicationSettings = Garvelin.SettingsManager.SettingsManager;

namespace SelneVel.ViewModel
{
	/// <summary>
	/// The main page's logic: shares the phone's GPS fixes with the group through the live location
	/// service, keeps the whiteboard link for group changes, and logs out.
	/// </summary>
	public class TrackingViewModel : ViewModelBase, IPeerLocationUpdateReceiver
	{
		private INavigation _navigation;
		private PeerLocationUpdater _peerLocationUpdater;
		private WhiteboardClient _whiteboardClient;
		private bool _enableTracking;
		private string _groupName = ApplicationSettings.ThunderCloudGroupName;

		public TrackingViewModel(INavigation navigation)
		{
			_navigation = navigation;
			FirstTime = true;
			Commands.Add("LogOut", new Xamarin.Forms.Command(CmdLogOut));
		}

		public bool FirstTime { get; set; }

		public bool AliasChangedNotificationSent { get; set; }

		public bool IsInternetAvailable
		{
			get { return CrossConnectivity.Current.IsConnected; }
		}

		/// <summary>
		/// Asks for the location permission when it is not granted yet. True only when it is
		/// granted already, so a grant in answer to the request counts from the next check.
		/// </summary>
		public bool HasLocationPermission
		{
			get
			{
				var check = Utils.CheckPermissions(Permission.Location, true);
				return check.IsCompleted && check.Result;
			}
		}

		public bool EnableTracking
		{
			get { return _enableTracking; }
			set
			{
				// Nothing below runs when SetField gives false, which keeps a repeated assignment
				// from adding the position handler a second time.
				if (!SetField(ref _enableTracking, value, () => EnableTracking))
					return;

				if (value)
				{
					// This view model is passed in as the updater's receiver; later enables only
					// flip Enabled, and a new updater is built only after AbortPeerLocation has
					// set the field to null.
					if (_peerLocationUpdater == null)
					{
						_peerLocationUpdater = new PeerLocationUpdater(ApplicationSettings.LiveServicesServerIp, ApplicationSettings.PeerTrackingPort,
							ApplicationSettings.UseSsl, this, ApplicationSettings.ThunderCloudUserId);
					}
					else
					{
						_peerLocationUpdater.Enabled = true;
					}
					CrossGeolocator.Current.PositionChanged += Geolocator_PositionChanged;
					// Asks for at most one fix every five seconds and only after a five-metre
					// move; true asks for the heading too, which the handler passes on.
					CrossGeolocator.Current.StartListeningAsync(TimeSpan.FromSeconds(5), 5, true);
					Logging.Instance.LogInformation("Tracking enabled");
				}
				else
				{
					CrossGeolocator.Current.PositionChanged -= Geolocator_PositionChanged;
					CrossGeolocator.Current.StopListeningAsync();
					if (_peerLocationUpdater != null)
						_peerLocationUpdater.Enabled = false;
					Logging.Instance.LogInformation("Tracking disabled");
				}
			}
		}

		public string GroupName
		{
			get { return _groupName; }
			set { SetField(ref _groupName, value, () => GroupName); }
		}

		public string LogOutText
		{
			get
			{
				// The alias wins, and the username is shown when the alias is null or empty.
				var name = string.IsNullOrEmpty(ApplicationSettings.ThunderCloudUserAlias) ? ApplicationSettings.ThunderCloudUsername : ApplicationSettings.ThunderCloudUserAlias;
				return "Log out " + name;
			}
		}

		/// <summary>
		/// LogOutText is read from settings, not stored, so no setter raises its change; call this
		/// after the alias or username changes.
		/// </summary>
		public void RaiseLogOutTextChanged()
		{
			OnPropertyChanged(nameof(LogOutText));
		}

		private void Geolocator_PositionChanged(object sender, PositionEventArgs e)
		{
			var position = e.Position;
			// Altitude is clamped into the ushort range before the cast: -12.3 becomes 0, 70000
			// becomes 65535, and 123.7 truncates to 123. Fixes that arrive while no updater exists
			// are dropped.
			_peerLocationUpdater?.UpdateCurrentLocation(position.Latitude, position.Longitude, (ushort)Math.Max(0, Math.Min(ushort.MaxValue, position.Altitude)),
				(float)position.Heading, (float)position.Speed, 0);
		}

		public void SetLastEnableTrackingTime()
		{
			if (EnableTracking)
				ApplicationSettings.LastEnabledTrackingTime = DateTime.UtcNow;
		}

		public void AbortPeerLocation()
		{
			// Nulling after Dispose makes the next enable build a new updater rather than
			// re-enable a disposed one.
			_peerLocationUpdater?.Dispose();
			_peerLocationUpdater = null;
		}

		/// <summary>
		/// Makes the whiteboard link once, and tells the group of the user's alias once per
		/// appearance of the page.
		/// </summary>
		public void ConnectToWhiteboard()
		{
			if (_whiteboardClient == null)
			{
				_whiteboardClient = new WhiteboardClient(ApplicationSettings.LiveServicesServerIp, ApplicationSettings.MapAnnotationsPort,
					ApplicationSettings.UseSsl, ApplicationSettings.ThunderCloudUserId, true);
				// The handler is attached only when the client is created, so repeated calls do
				// not add it again.
				_whiteboardClient.GroupChanged += (sender, e) => UpdateThunderCloudGroupName();
			}

			if (!AliasChangedNotificationSent)
			{
				_whiteboardClient.SendNotificationPacket(ApplicationSettings.ThunderCloudUserId, NotificationType.AliasChanged, 0, ApplicationSettings.ThunderCloudUserAlias);
				AliasChangedNotificationSent = true;
			}
		}

		public void UpdateThunderCloudGroupName()
		{
			// On an error GroupName keeps its value; otherwise the new name is applied through
			// BeginInvokeOnMainThread, so the property change reaches bound controls on the UI
			// thread.
			ThunderCloudClient.GetUserSubscriptions(ApplicationSettings.ThunderCloudUsername, ApplicationSettings.ThunderCloudPassword, false, subscriptions =>
			{
				if (!string.IsNullOrEmpty(subscriptions.Error))
				{
					Logging.Instance.LogInformation("Unable to get the group name: " + subscriptions.Error);
					return;
				}
				Device.BeginInvokeOnMainThread(() => GroupName = subscriptions.GroupName);
			});
		}

		private async void CmdLogOut(object obj)
		{
			// Switching tracking off first unsubscribes from the geolocator and stops listening
			// before the updater is disposed.
			EnableTracking = false;
			AbortPeerLocation();
			_whiteboardClient?.Dispose();
			_whiteboardClient = null;

			ApplicationSettings.IsUserAuthenticated = false;
			// With RememberMe set, the stored settings stay for the next login and only the
			// authenticated flag is cleared.
			if (!ApplicationSettings.RememberMe)
				ApplicationSettings.RemoveSettings();
			Logging.Instance.LogInformation("Logged out");

			await _navigation.PopToRootAsync();
		}

		public void PeerLocationUpdated(LocationUpdateData data)
		{
			Logging.Instance.LogInformation("Peer {0} {1} at {2}, {3} heading {4} speed {5}", data.Id, data.Name, data.Latitude, data.Longitude, data.Heading, data.Speed);
		}

		public void PeerDisconnected(int id)
		{
			Logging.Instance.LogInformation("Peer {0} disconnected", id);
		}

		public void RemovePeer(int id)
		{
			Logging.Instance.LogInformation("Peer {0} removed from the group", id);
		}
	}
}
