/*
 * Checks a runtime permission and, when alerts are allowed, either sends the user to app settings
 * or asks for the permission. The result is true only when the status it ends with is Granted.
 */
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelneVel
{
    public static class Utils
    {
		/// <summary>
		/// Without showAlert this only reports whether the current status is Granted. A Denied
		/// status with showAlert on iOS or Android queues the settings prompt and returns false
		/// without requesting again.
		/// </summary>
		public static async Task<bool> CheckPermissions(Permission permission, bool showAlert = false)
		{
			var permissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

			bool isLocationDisabled = false;
            var title = "Enable location services";
            var question = "You must enable location services in order to share your location via SelneVel";
            var positive = "Open Settings";
            var negative = "Cancel";
			if (permissionStatus == PermissionStatus.Denied && showAlert)
			{
				if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
				{
                    question = Device.RuntimePlatform == Device.iOS ? "Please enable location services and set to \"Always\" to share your location via SelneVel" : "You must enable location services in order to share your location via SelneVel";
                    Device.BeginInvokeOnMainThread(async () => {
						// DisplayAlert completes with true for the positive button, so only "Open
						// Settings" opens the app settings.
						if (await Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative))
						{
							CrossPermissions.Current.OpenAppSettings();
						}
					});
					return false;
				} else
                {
                    // On other platforms a denial falls through to an ordinary permission request.
                    isLocationDisabled = true;
				}
			}

			// For example, an Unknown status with showAlert set reaches the request, while Granted
			// skips it.
			if (isLocationDisabled || (permissionStatus != PermissionStatus.Granted && showAlert))
			{
				var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

                //Best practice to always check that the key exists
                if (results.ContainsKey(permission) && results[permission] != PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (await Application.Current?.MainPage?.DisplayAlert(title, question, positive, negative))
                        {
                            CrossPermissions.Current.OpenAppSettings();
                        }
                    });
                    // The prompt runs on the main thread, so false is returned before the user
                    // answers it.
                    return false;
                }
                // A permission granted in the request just above counts at once.
                if (results.ContainsKey(permission))
                    permissionStatus = results[permission];
            }

			return permissionStatus == PermissionStatus.Granted;
		}
    }
}
