/*
 * The main tracking screen, which keeps one TrackingViewModel for its lifetime and rebinds it on
 * each appearance. OnAppearing applies iOS safe-area padding, turns tracking on for the first
 * visit only when internet and location permission are both present, raises the log-out text
 * change once after two seconds, and reconnects to the whiteboard. OnDisappearing records when
 * tracking was last enabled. AbortConnection lets outside callers stop peer location.
 */
using System.IO;
using SelneVel.ViewModel;
using Plugin.ShareFile;
using Xamarin.Forms;
using Garvelin.Common;
using Garvelin.SettingsManager;
using System;

namespace SelneVel
{
    public partial class SelneVelPage : ContentPage
    {
        /// <summary>
        /// Created on first appearance and kept after that; AbortConnection allows for it still
        /// being null.
        /// </summary>
        TrackingViewModel _viewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelneVelPage"/> class.
        /// </summary>
        public SelneVelPage()
        {
			InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            showLogButton.IsVisible = false;
            shareLogButton.IsVisible = false;
            deleteLogButton.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Logging.Instance.LogInformation("Selnevel page appearing");

            // Only applied when the app reports a positive top margin, keeping content clear of
            // it.
            if (Device.RuntimePlatform == Device.iOS && App.IPhoneMargin.Top > 0)
                Padding = new Thickness(Padding.Left, App.IPhoneMargin.Top, Padding.Right, App.IPhoneMargin.Bottom);

            if (_viewModel == null)
            {
                _viewModel = new TrackingViewModel(Navigation);
            }

            // FirstTime is cleared only when tracking is actually enabled, so a first visit
            // without internet or permission tries again on the next appearance.
            if (_viewModel.FirstTime && _viewModel.IsInternetAvailable && _viewModel.HasLocationPermission)
            {
                _viewModel.EnableTracking = true;
                _viewModel.FirstTime = false;
            }

            BindingContext = _viewModel;

            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                _viewModel.RaiseLogOutTextChanged();
                // Returning false stops the timer, so the change is raised exactly once per
                // appearance.
                return false;
            });
            _viewModel.AliasChangedNotificationSent = false;

            _viewModel.ConnectToWhiteboard();
            _viewModel.UpdateThunderCloudGroupName();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // leaves this page.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Assumes OnAppearing has already created the view model.
            _viewModel.SetLastEnableTrackingTime();

            Logging.Instance.LogInformation("Selnevel page Disappearing");
        }

		private async void HandleShowLogButton_Clicked(object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new NavigationPage(new LogsPage()));
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            CrossShareFile.Current.ShareLocalFile(Logging.Instance.LogFilePath, "Share log file");
        }

        private async void DeleteLogFileButton_Clicked(object sender, EventArgs e)
        {
            // The file is deleted only after the user confirms with the Yes button.
            var result = await DisplayAlert("Delete log file", "Are you sure to delete log file?", "Yes", "No");
            if (result)
            {
                try
                {
                    File.Delete(Logging.Instance.LogFilePath);
                }
                catch (Exception) { }
            }
        }

        public void AbortConnection()
        {
            _viewModel?.AbortPeerLocation();
        }
    }
}
