/*
 * Shows the app's log file newest line first and lets the user share or delete it. The constructor
 * queues LoadLogFile on the main thread, and read or delete errors are swallowed, leaving the list
 * unchanged.
 */
using System;
using System.IO;
using System.Linq;
using SelneVel.ViewModel;
using Plugin.ShareFile;
using Garvelin.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelneVel
{
    public partial class LogsPage : ContentPage
    {
        public LogsPage()
        {
            InitializeComponent();
            Device.BeginInvokeOnMainThread(() =>
            {
                LoadLogFile();
            });
        }

        void LoadLogFile()
        {
            try
            {
                if (File.Exists(Logging.Instance.LogFilePath))
                {
                    var allLines = File.ReadAllLines(Logging.Instance.LogFilePath);
                    // Reverse puts the last written line first: a file with lines A, B, C is
                    // listed as C, B, A.
                    listView.BindingContext = allLines.Reverse();
                }
            }
            catch (Exception) { }
        }

        void Handle_Clicked(object sender, System.EventArgs e)
        {
            CrossShareFile.Current.ShareLocalFile(Logging.Instance.LogFilePath, "Share log file");
        }

        void DeleteLogFile_Clicked(object sender, EventArgs e)
        {
            try {
                // The list is not reloaded here, so lines already shown stay visible after
                // deletion.
                File.Delete(Logging.Instance.LogFilePath);
            }
            catch (Exception) { }
        }
    }
}
