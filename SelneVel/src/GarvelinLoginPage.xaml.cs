/*
 * Shows the login form and, each time the page appears, tries a fingerprint login with the stored
 * credentials before leaving the form to the user. The constructor chains the entries' Completed
 * events and hooks the terms label. OnAppearing binds a fresh LoginViewModel, then on the main
 * thread prompts through AuthenticateAsync only when a saved username and password exist and
 * fingerprint is available. A success marks the user authenticated and pushes the app's
 * SelneVelPage. A failure clears the busy flag and removes settings unless remember-me is set.
 * OnDisappearing stops that view model following connectivity.
 */
using SelneVel.ViewModel;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SettingsManager = Garvelin.SettingsManager;

namespace SelneVel
{
    public partial class GarvelinLoginPage : ContentPage
    {
        /// <summary>
        /// The cancellation token source
        /// </summary>
        System.Threading.CancellationTokenSource _cancel;
        /// <summary>
        /// Replaced on every appearance; AuthenticateAsync and OnDisappearing use whichever
        /// instance OnAppearing last created, so they rely on OnAppearing having run first.
        /// </summary>
        LoginViewModel _loginViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="GarvelinLoginPage"/> class.
        /// </summary>
        public GarvelinLoginPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            AddTnCHandler();

            // Pressing return moves focus along username, password, callsign and finally the
            // server picker.
            usernameEntry.Completed += (sender, e) => passwordEntry.Focus();
            passwordEntry.Completed += (sender, e) => callsignEntry.Focus();
            callsignEntry.Completed += (sender, e) => serverPicker.Focus();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android gets white entry text; other platforms keep the colors from the
                // markup.
                SetAndroidEntryTextColor();
            }
        }

        void SetAndroidEntryTextColor()
        {
            usernameEntry.TextColor = Color.White;
            passwordEntry.TextColor = Color.White;
            callsignEntry.TextColor = Color.White;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new view model per appearance, so state from a previous visit to the page is not
            // carried over.
            BindingContext = _loginViewModel = new LoginViewModel(Navigation);

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Both stored values must be non-empty; one alone does not count as an earlier
                // login.
                var hasLoggedInBefore = !string.IsNullOrEmpty(SettingsManager.SettingsManager.ThunderCloudUsername) && !string.IsNullOrEmpty(SettingsManager.SettingsManager.ThunderCloudPassword);
                var isFingerPrintSupported = await CrossFingerprint.Current.IsAvailableAsync(false);

                var isAuthenticated = false;
                if (hasLoggedInBefore && isFingerPrintSupported)
                {
                    // Cancel and fallback titles are passed as null, so neither is set on the
                    // dialog.
                    isAuthenticated = await AuthenticateAsync($"Please use your fingerprint to log in as {SettingsManager.SettingsManager.ThunderCloudUsername}.", null, null);
                }

                // Also reached without any prompt, when credentials are missing or fingerprint is
                // unavailable.
                if (!isAuthenticated)
                {
                    // AuthenticateAsync sets IsBusy and never clears it, so the failure path has
                    // to.
                    _loginViewModel.IsBusy = false;
                    if (!SettingsManager.SettingsManager.RememberMe)
                    {
                        SettingsManager.SettingsManager.RemoveSettings();
                    }
                }

                if (isAuthenticated)
                {
                    SettingsManager.SettingsManager.IsUserAuthenticated = true;
                    // The indicator runs only while the push is awaited and is hidden again once
                    // it completes.
                    activityIndicator.IsVisible = true; activityIndicator.IsRunning = true;

                    // The app's single SelneVelPage instance is reused, so its view model survives
                    // between logins.
                    await Navigation.PushAsync((Application.Current as App).SelneVelPage);

                    activityIndicator.IsVisible = false; activityIndicator.IsRunning = false;
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The next appearance builds a view model of its own, which follows connectivity anew.
            _loginViewModel.StopFollowingConnectivity();
        }

        /// <summary>
        /// Authenticates the user by fingerprint.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <param name="cancel">The cancel.</param>
        /// <param name="fallback">The fallback.</param>
        /// <param name="tooFast">The too fast.</param>
        /// <returns>Whether the user was authenticated.</returns>
        async System.Threading.Tasks.Task<bool> AuthenticateAsync(string reason, string cancel = null, string fallback = null, string tooFast = null)
        {
            // Each call makes a new source whose token cancels the fingerprint dialog after 20
            // seconds.
            _cancel = new System.Threading.CancellationTokenSource(System.TimeSpan.FromSeconds(20));

            var dialogConfig = new AuthenticationRequestConfiguration(reason)
            {
                CancelTitle = cancel,
                FallbackTitle = fallback,
                AllowAlternativeAuthentication = false
            };

            // Set before the dialog opens; OnAppearing clears it again when authentication fails.
            _loginViewModel.IsBusy = true;
            var result = await CrossFingerprint.Current.AuthenticateAsync(dialogConfig, _cancel.Token);

            return result.Authenticated;
        }

        #region Tnc

        private void AddTnCHandler()
        {
            // Read once when the handler is added, so the alert shows the resource value as it was
            // at construction.
            var terms = Application.Current.Resources["termsAndCondition"].ToString();

            termsAndConditionLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await DisplayAlert("Terms & Condition", terms, "Agree"); })
            });
        }

        #endregion
    }
}
