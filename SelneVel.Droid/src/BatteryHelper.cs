/*
 * Checks whether the app is exempt from Android battery optimisation and, if it is not, shows a
 * warning dialog. The dialog's second button opens the system screen that asks the user to exempt
 * this package. Failures in the check or in opening that screen are logged, not thrown.
 */
using System;
using Android.OS;
using Garvelin.Common;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Text;
namespace SelneVel.Droid
{
    public class BatteryHelper
    {
        /// <summary>
        /// Parsed with Html.FromHtml, so the b and br tags show as bold text and line breaks in the
        /// dialog.
        /// </summary>
        const string MESSAGE = "Location sharing is currently being restricted by the battery usage settings, please disable <b>battery optimisation</b> for the <b>SelneVel</b> App in your device settings.<br><br>This may require you to restart your device. If you would like some help with this change, please contact your support representative.";
        public static void CheckBatteryOptimization(Context appContext, Activity activity)
        {
            
            try
            {
                // The battery optimisation exemption exists only from API 23 (M), so on older
                // devices nothing is checked or shown.
                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    PowerManager powerManager = (PowerManager)appContext.GetSystemService(Context.PowerService);
                    Logging.Instance.LogInformation(String.Format("isIgnoringBatteryOptimizations={0}", powerManager.IsIgnoringBatteryOptimizations(appContext.PackageName)));

                    if (!powerManager.IsIgnoringBatteryOptimizations(appContext.PackageName))
                    {
                        // The dialog is built and shown on the given activity's UI thread, so
                        // callers need not be on that thread themselves.
                        activity.RunOnUiThread(() =>
                        {
                            AlertDialog.Builder builder = new AlertDialog.Builder(activity);
                            builder.SetTitle("Warning");
                            builder.SetMessage(Html.FromHtml(MESSAGE));
                            builder.SetPositiveButton("OK", delegate {
                                return;
                            });
                            builder.SetNegativeButton("System", delegate {
                                try
                                {
                                    Intent i = new Intent();
                                    i.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);
                                    // The "package:" URI names this app, so the settings request
                                    // targets it directly.
                                    i.SetData(global::Android.Net.Uri.Parse("package:" + appContext.PackageName));
                                    activity.StartActivity(i);
                                }
                                catch (Exception ex)
                                {
                                    Logging.Instance.LogError("ActionRequestIgnoreBatteryOptimizations:", ex);
                                }
                                return;
                            });
                            builder.Create().Show();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged here, while the inner handler passes the whole
                // exception.
                Logging.Instance.LogError("CheckBatteryOptimization failed: " + ex.Message);
            }
        }
    }
}
