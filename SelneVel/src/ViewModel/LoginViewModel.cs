/*
 * Backs a login screen. It restores the last user name, password, server name, call sign and
 * remember-me flag from persisted settings, and writes each one back as soon as its property
 * changes. The constructor picks the server configuration whose name matches the saved or current
 * network name. Choosing a configuration copies its URL, IP, ports and SSL flag into the shared
 * application settings and the client. Login is enabled only while idle, with both credentials
 * filled in and a connection present. A successful login stores the returned account details
 * globally and then navigates on.
 */
using Garvelin.Common;
using Garvelin.SettingsManager;
using Garvelin.ThunderCloud.Client;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using ApplicationSettings = Garvelin.SettingsManager.SettingsManager;
namespace SelneVel.ViewModel
{
	public class LoginViewModel : ViewModelBase
	{
		private INavigation _navigation;

		private bool _isBusy = false;
		private string _userName;
		private string _password = string.Empty;
		private string _servername = string.Empty;
		private bool _rememberMe;
		private int _selectedServerConfigIndex;
		private string _callSign;
		private bool _isInternetAvailable;

		/// <summary>
		/// Static, so every instance reads and writes the same persisted store.
		/// </summary>
		private static ISettings AppSettings = CrossSettings.Current;

		public LoginViewModel(INavigation mainPageNav)
		{
			_navigation = mainPageNav;
			// LoadUserFromSettings fills the backing fields directly, so loading writes nothing
			// back to settings and raises no change notifications.
			Commands.Add("Login", new Command(CmdLogin, CanExecute));
			LoadUserFromSettings();
			Logging.Instance.LogInformation("Load Login ViewModel");

			// Seeded before subscribing so the command state is correct even if no connectivity
			// event ever fires.
			IsInternetAvailable = CrossConnectivity.Current.IsConnected;

			CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

			// With no saved server name, the current network configuration's name is used instead.
			if (string.IsNullOrEmpty(_servername))
				_servername = Garvelin.SettingsManager.NetworkSettings.Current.ConfigName;
			// Matching configs [A, B] against a saved "B" sets index 1 through the setter. If
			// nothing matches, the index stays 0 and the setter never runs, so no configuration is
			// pushed into the application settings.
			for (var i = 0; i < Configurations.Count; i++)
			{
				if (_servername == Configurations[i].ConfigName)
				{
					SelectedServerConfigIndex = i;
					break;
				}
			}
		}

		private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			// Each connectivity change re-evaluates whether Login can execute.
			IsInternetAvailable = e.IsConnected;
		}

		/// <summary>
		/// Drops the handler on the global connectivity event, so a page that has gone no longer
		/// keeps this view model alive.
		/// </summary>
		public void StopFollowingConnectivity()
		{
			CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
		}

		private void LoadUserFromSettings()
		{
			//Load last user
			string userName = AppSettings.GetValueOrDefault("ThunderCloudUsername", string.Empty);
			string password = AppSettings.GetValueOrDefault("ThunderCloudPassword", string.Empty);
			string serverName = AppSettings.GetValueOrDefault("ServerName", string.Empty);
			string callSign = AppSettings.GetValueOrDefault("CallSign", string.Empty);
			if (string.IsNullOrEmpty(callSign))
				callSign = ApplicationSettings.ThunderCloudUserAlias;
			_userName = userName;
			_password = password;
			_servername = serverName;
			_callSign = callSign;
			_rememberMe = AppSettings.GetValueOrDefault("RememberMe", false);
		}


		public string UserName
		{
			get
			{
				return _userName;
			}
			set
			{
				SetField(ref _userName, value, () => UserName);
				// Credentials are persisted on every change whether or not RememberMe is set.
				AppSettings.AddOrUpdateValue("ThunderCloudUsername", value);
				RaiseCommandCanExecute("Login");
			}
		}



		public string Password
		{
			get
			{
				return _password;
			}
			set
			{
				SetField(ref _password, value, () => Password);
				AppSettings.AddOrUpdateValue("ThunderCloudPassword", value);
				RaiseCommandCanExecute("Login");
			}
		}
		public string ServerName
		{
			get
			{
				return _servername;
			}
			set
			{
				SetField(ref _servername, value, () => ServerName);
				AppSettings.AddOrUpdateValue("ServerName", value);
			}
		}

		/// <summary>
		/// Read through on every access, so it reflects whatever list NetworkSettings currently
		/// holds.
		/// </summary>
		public List<ServerConfig> Configurations { get { return NetworkSettings.Current.Configurations; } }

		public string CallSign
		{
			get
			{
				return _callSign;
			}
			set
			{
				SetField(ref _callSign, value, () => CallSign);
				AppSettings.AddOrUpdateValue("CallSign", value);
			}
		}

		public bool RememberMe
		{
			get
			{
				return _rememberMe;
			}
			set
			{
				SetField(ref _rememberMe, value, () => RememberMe);
				AppSettings.AddOrUpdateValue("RememberMe", value);
			}
		}

		public int SelectedServerConfigIndex
		{
			get
			{
				return _selectedServerConfigIndex;
			}
			set
			{
				SetField(ref _selectedServerConfigIndex, value, () => SelectedServerConfigIndex);
				// The value must be a valid index into Configurations. ServiceUrl is copied only
				// after LiveServicesServerUrl has been updated, so the client follows the new
				// server.
				ServerName = Configurations[_selectedServerConfigIndex].ConfigName;
				ApplicationSettings.LiveServicesServerUrl = Configurations[_selectedServerConfigIndex].LiveServicesServerUrl;
				ThunderCloudClient.ServiceUrl = ApplicationSettings.LiveServicesServerUrl;
				ApplicationSettings.LiveServicesServerIp = Configurations[_selectedServerConfigIndex].LiveServicesServerIp;
				ApplicationSettings.PeerTrackingPort = Configurations[_selectedServerConfigIndex].PeerTrackingPort;
				ApplicationSettings.UseSsl = Configurations[_selectedServerConfigIndex].Ssl;
				ApplicationSettings.MapAnnotationsPort = Configurations[_selectedServerConfigIndex].MapAnnotationsPort;
				AppSettings.AddOrUpdateValue("SelectedServerConfigIndex", value);
			}
		}

		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				SetField(ref _isBusy, value, () => IsBusy);
				RaiseCommandCanExecute("Login");
			}
		}

		public bool IsInternetAvailable
		{
			get { return _isInternetAvailable; }
			set
			{
				SetField(ref _isInternetAvailable, value, () => IsInternetAvailable);
				// ShowNoInternetWarning is derived from this flag and has no setter of its own, so
				// its change must be announced here.
				OnPropertyChanged("ShowNoInternetWarning");
				RaiseCommandCanExecute("Login");
			}
		}

		public bool ShowNoInternetWarning
		{
			get
			{
				return !IsInternetAvailable;
			}
		}

		public string AppVersion
		{
			get
			{
				// The platform provider is resolved on every read.
				string versionString = DependencyService.Get<IAppVersionProvider>().AppVersion;
				return "Version: " + versionString;
			}
		}
		private void CmdLogin(object obj)
		{
			// Guards against a second attempt while a request is in flight; the command's
			// CanExecute already disables the button while busy.
			if (IsBusy)
			{
				Logging.Instance.LogInformation("In the middle of logging in, cannot login again!");
				return;
			}
			IsBusy = true;
			Logging.Instance.LogInformation("Try to login to server '" + ServerName + "'");
			ThunderCloudClient.GetUserSubscriptions(UserName, Password, false, userSubscriptions =>
			{
				// The result arrives through a callback, so the UI work (alert, settings,
				// navigation) is done on the main thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (!string.IsNullOrEmpty(userSubscriptions.Error))
						await Application.Current.MainPage.DisplayAlert("Log In Failed", userSubscriptions.Error, "OK");
					else
					{
						ApplicationSettings.IsUserAuthenticated = true;
						ApplicationSettings.ThunderCloudUserId = userSubscriptions.UserId;
						ApplicationSettings.ThunderCloudUsername = UserName;
						ApplicationSettings.ThunderCloudPassword = Password;
						ApplicationSettings.ThunderCloudGroupName = userSubscriptions.GroupName;
						ApplicationSettings.ThunderCloudSupergroupId = userSubscriptions.GroupId;
						ApplicationSettings.ThunderCloudSuperuser = userSubscriptions.Superuser;
						ApplicationSettings.ThunderCloudUserAlias = userSubscriptions.UserAlias;
						// The last tracking time is removed after a successful login so that
						// tracking state starts fresh for the account just logged in.
						ApplicationSettings.RemoveLastTrackingTime();
						Logging.Instance.LogInformation("Logged into server '" + ServerName + "'");
						if (!string.IsNullOrEmpty(CallSign))
						{
							// Not awaited: navigation goes ahead at once, and the stored alias
							// changes only if the server accepts the call sign.
							ThunderCloudClient.SetAlias(CallSign, r =>
							{
								if (!string.IsNullOrEmpty(r.Error))
									Logging.Instance.LogInformation("Unable to set callsign, error: '" + r.Error + "'");
								else
								{
									Logging.Instance.LogInformation("Callsign '" + CallSign + "' is set.");
									ApplicationSettings.ThunderCloudUserAlias = CallSign;
								}
							});
						}
						await _navigation.PushAsync((Application.Current as App).SelneVelPage);
					}
					// Runs after either the alert or the navigation completes, so the command
					// re-enables in both outcomes.
					IsBusy = false;
				});
			});
		}

		private bool CanExecute(object obj)
		{
			// Example: with user name and password filled and no internet, the command stays
			// disabled.
			return (!IsBusy && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && IsInternetAvailable);
		}
	}
}
