// Stand-in for the renderer side of Xamarin.Forms.Platform.Android: what the platform does for the
// app's pages without drawing them. Pages are marked platform-enabled, get Appearing and
// Disappearing as they are pushed and popped, and alerts wait for the device's answer.
using System;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class AndroidPlatform
    {
        static bool s_alertsHooked;

        public static Application Application { get; private set; }

        /// <summary>The alert on screen, or null.</summary>
        public static AlertArguments PendingAlert { get; private set; }

        /// <summary>Raised when what the screen shows may have changed.</summary>
        public static event Action ScreenChanged;

        /// <summary>The page on screen: the main page, through navigation pages.</summary>
        public static Page CurrentPage
        {
            get
            {
                var page = Application?.MainPage;
                while (page is NavigationPage navigation && navigation.CurrentPage != null) page = navigation.CurrentPage;
                return page;
            }
        }

        /// <summary>Shows the application's main page; runs on the UI thread.</summary>
        public static void Load(Application application)
        {
            Application = application;
            if (!s_alertsHooked)
            {
                s_alertsHooked = true;
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(AndroidPlatform), Page.AlertSignalName, (page, alert) =>
                {
                    PendingAlert = alert;
                    Console.WriteLine($"[device] alert \"{alert.Title}\": {alert.Message} [{alert.Accept}]" + (alert.Cancel == null ? "" : $" [{alert.Cancel}]"));
                    ScreenChanged?.Invoke();
                });
            }
            Attach(application.MainPage);
            application.MainPage.SendAppearing();
            ScreenChanged?.Invoke();
        }

        /// <summary>The user taps the alert's accept (true) or cancel (false) button.</summary>
        public static void AnswerAlert(bool accept)
        {
            var alert = PendingAlert;
            if (alert == null) return;
            PendingAlert = null;
            alert.SetResult(accept);
            ScreenChanged?.Invoke();
        }

        /// <summary>The back button: the pages may swallow it, else a navigation page pops.</summary>
        public static bool Back()
        {
            return Application?.MainPage?.SendBackButtonPressed() ?? false;
        }

        static void Attach(Page page)
        {
            page.IsPlatformEnabled = true;
            if (!(page is NavigationPage navigation)) return;
            foreach (var child in navigation.Pages) Attach(child);
            navigation.Pushed += (s, e) =>
            {
                Attach(e.Page);
                var stack = navigation.Navigation.NavigationStack;
                if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                e.Page.SendAppearing();
                ScreenChanged?.Invoke();
            };
            navigation.Popped += (s, e) =>
            {
                e.Page.SendDisappearing();
                navigation.CurrentPage?.SendAppearing();
                ScreenChanged?.Invoke();
            };
            navigation.PoppedToRoot += (s, e) =>
            {
                foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages) popped.SendDisappearing();
                navigation.CurrentPage?.SendAppearing();
                ScreenChanged?.Invoke();
            };
        }
    }
}
