// Stand-in for the phone's screen: the current page's views as text, with what Android shows over
// it (notifications, dialogs, alerts, prompts), and the lookup of a view by the name a command gives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android;
using Plugin.Fingerprint;
using Plugin.Permissions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    class Screen
    {
        readonly object _lock = new object();
        Timer _timer;
        string _last;

        /// <summary>Prints the screen once things have settled.</summary>
        public void Schedule()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = new Timer(_ => Print(), null, 300, Timeout.Infinite);
            }
        }

        public void Print()
        {
            var text = UiThread.Invoke(Render);
            lock (_lock)
            {
                if (text == _last) return;
                _last = text;
                Console.Write(text);
            }
        }

        /// <summary>The names of the page's views, as x:Name gives them.</summary>
        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            if (page == null) return names;
            foreach (var field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(page) is Element element) names[element] = field.Name;
            }
            return names;
        }

        static IEnumerable<View> Views(Element element)
        {
            if (element is View view)
            {
                if (!view.IsVisible) yield break;
                yield return view;
            }
            // Only a ContentPage's content and the children of a Layout<View> are walked here, so
            // views inside a ScrollView, a Frame or another single-child layout are not listed,
            // though the phone would draw them.
            var children = element is ContentPage page ? new Element[] { page.Content }
                : element is Layout<View> layout ? layout.Children.Cast<Element>() : Enumerable.Empty<Element>();
            foreach (var child in children.Where(c => c != null))
                foreach (var descendant in Views(child)) yield return descendant;
        }

        static bool IsTappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        string Render()
        {
            var page = AndroidPlatform.CurrentPage;
            var names = Names(page);
            string Name(View v) => names.TryGetValue(v, out var n) ? n + " " : "";
            var text = new StringBuilder($"=== {page?.GetType().Name} \"{page?.Title}\" ===\n");
            foreach (var view in Views(page))
            {
                switch (view)
                {
                    case Label label when IsTappable(label): text.Append($"  tappable {Name(label)}\"{label.Text}\"\n"); break;
                    case Label label when !string.IsNullOrEmpty(label.Text): text.Append($"  {label.Text}\n"); break;
                    case Entry entry: text.Append($"  entry {Name(entry)}\"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\" ({entry.Placeholder})\n"); break;
                    case Button button: text.Append($"  button {Name(button)}\"{button.Text}\"{(button.IsEnabled ? "" : " (disabled)")}\n"); break;
                    case Switch toggle: text.Append($"  switch {Name(toggle)}{(toggle.IsToggled ? "on" : "off")}\n"); break;
                    case Picker picker:
                        var items = picker.Items.Select((item, i) => i == picker.SelectedIndex ? $"[{i} {item}]" : $"{i} {item}");
                        text.Append($"  picker {Name(picker)}{picker.Title}: {string.Join(" | ", items)}\n");
                        break;
                    // The indicator is listed as busy whether or not it is running, whereas on
                    // Android an indicator that is not running is hidden.
                    case ActivityIndicator indicator: text.Append("  (busy)\n"); break;
                    case ListView list:
                        var rows = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                        text.Append($"  list {Name(list)}({rows.Count} items)\n");
                        // Rows are shown by their ToString and cut off at 15 here, whereas the
                        // phone draws each row through the list's item template.
                        foreach (var row in rows.Take(15)) text.Append($"    {row}\n");
                        break;
                }
            }
            foreach (var notification in Phone.Notifications)
                text.Append($"notification {notification.Key}: {notification.Value.Title}: {notification.Value.Text}" +
                    string.Concat(notification.Value.Actions.Select(a => $" [{a.Title}]")) + "\n");
            if (Phone.Locks.Count > 0) text.Append("held: " + string.Join(", ", Phone.Locks) + "\n");
            if (Phone.OpenedScreens.Count > 0) text.Append("opened: " + Phone.OpenedScreens.Last().Action + "\n");
            if (Phone.Dialog != null)
                text.Append($"dialog \"{Phone.Dialog.Title}\": {Phone.Dialog.Message}" + string.Concat(Phone.Dialog.Buttons.Select(b => $" [{b.Text}]")) + "\n");
            var alert = AndroidPlatform.PendingAlert;
            if (alert != null) text.Append($"alert \"{alert.Title}\": {alert.Message} [{alert.Accept}]" + (alert.Cancel == null ? "" : $" [{alert.Cancel}]") + "\n");
            if (CrossPermissions.Current.PendingRequest != null)
                text.Append($"permission: allow SelneVel to use {string.Join(", ", CrossPermissions.Current.PendingRequest)}? [allow] [deny]\n");
            if (CrossFingerprint.Current.PendingPrompt != null) text.Append($"fingerprint: {CrossFingerprint.Current.PendingPrompt} [touch] [cancel]\n");
            return text.ToString();
        }

        /// <summary>A visible view on the current page, by its name or its text.</summary>
        public T Find<T>(string name) where T : View
        {
            var page = AndroidPlatform.CurrentPage;
            var names = Names(page);
            var found = Views(page).OfType<T>().FirstOrDefault(v =>
                (names.TryGetValue(v, out var n) && string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) ||
                (v is Button b && string.Equals(b.Text, name, StringComparison.OrdinalIgnoreCase)) ||
                (v is Label l && string.Equals(l.Text, name, StringComparison.OrdinalIgnoreCase)));
            return found ?? throw new ArgumentException($"no {typeof(T).Name.ToLower()} \"{name}\" on the screen");
        }

        /// <summary>Taps a button, a tappable label or a notification's action.</summary>
        public void Tap(string name)
        {
            foreach (var notification in Phone.Notifications.Values.ToList())
            {
                var action = notification.Actions.FirstOrDefault(a => string.Equals(a.Title, name, StringComparison.OrdinalIgnoreCase));
                if (action.Intent != null) { action.Intent.Send(); return; }
            }
            var view = Find<View>(name);
            if (view is Button button)
            {
                if (!button.IsEnabled) throw new ArgumentException($"button \"{name}\" is disabled");
                ((IButtonController)button).SendClicked();
            }
            else if (view is Label label && IsTappable(label))
            {
                // Every tap recognizer fires on a single tap here, whatever its
                // NumberOfTapsRequired, unlike a real touch.
                foreach (var tap in label.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(label);
            }
            else
            {
                throw new ArgumentException($"\"{name}\" cannot be tapped");
            }
        }
    }
}
