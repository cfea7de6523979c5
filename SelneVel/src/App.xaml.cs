/*
 * Sets up the Xamarin.Forms application object. The constructor asks iOS for the finest
 * geolocation accuracy, loads the XAML, roots navigation at a login page with a grey bar and white
 * text, and builds one SelneVelPage held for the app's lifetime. On start it registers App Center
 * analytics and crash reporting.
 */
using Plugin.Fingerprint;
using Plugin.Geolocator;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
namespace SelneVel
{
    public partial class App : Application
    {
        public readonly SelneVelPage SelneVelPage;
        public static bool IsAppInBackground { get; set; }
        public static iPhoneMargin IPhoneMargin { get; set; }
        public App()
        {
            
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                // Only iOS; accuracy is in meters, so 1 asks for the finest fixes.
                CrossGeolocator.Current.DesiredAccuracy = 1;
            }
            InitializeComponent();
            // The casts that follow depend on MainPage being this NavigationPage, because "as"
            // would give null and the property sets would then throw.
            MainPage = new NavigationPage(new GarvelinLoginPage());
            
            (MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#5D5F60");
            (MainPage as NavigationPage).BarTextColor = Color.White;
            // Readonly, so it can only be assigned in this constructor.
            SelneVelPage = new SelneVelPage();
        }

        /// <summary>
        /// Runs after the constructor when the app launches, so App Center starts only once the
        /// main page exists.
        /// </summary>
        protected override void OnStart()
        {
            //App Center stuff:
            AppCenter.Start("android={android-app-secret};" +
                            "ios={ios-app-secret};" +
                            "uwp={uwp-app-secret}",
                typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Left empty, so nothing happens when the app goes to the background or comes back.
        /// </summary>
        protected override void OnSleep()
        {

        }
        protected override void OnResume()
        {
        }
    }
}
