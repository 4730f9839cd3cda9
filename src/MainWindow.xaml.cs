/*
 * The window registers itself as the static instance, loads the logo, and refuses to close. It
 * then starts the update check, passing its status text, its progress bar and a handler that adds
 * up progress across the sequential downloads.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media.Imaging;
using System.IO;
using System.Reflection;

namespace BellaRia
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set before InitializeComponent so Download's completion handler can reach the window
        /// through GetInstance.
        /// </summary>
        private static MainWindow _instance;
        private long _lastBytesReceived;
        private double _finishedBytes;
               
        public MainWindow()
        {
            _instance = this;
            this.InitializeComponent();
            CheckLogo();

            // Every close is cancelled; the process ends only through Environment.Exit in
            // Download.
            Closing += (sender, args) =>
            {
                args.Cancel = true;
            };

            Download.CheckUpdate(Info, Progress, client_DownloadProgressChanged);
        }

        /// <summary>
        /// Each download reports BytesReceived starting from zero, so a drop marks a new file and
        /// the current bar value is banked. For example, if file A ends at 100, the bar shows 100.
        /// A first report of 20 for file B is below 100, so finished becomes 100 and the bar shows
        /// 120.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.BytesReceived < this._lastBytesReceived)
            {
                _finishedBytes = Progress.Value;
            }
            Progress.Value = this._finishedBytes + e.BytesReceived;
            this._lastBytesReceived = e.BytesReceived;
        }

        public static MainWindow GetInstance()
        {
            return _instance;
        }

        public void CheckLogo()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Single throws if zero or several resources end in icon.png. The exception is
                // swallowed, and the logo stays as it was.
                var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("icon.png"));
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    // OnLoad reads the whole image during EndInit, so disposing the stream
                    // afterwards is fine.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.StreamSource = stream;
                    imageSource.EndInit();
                    Logo.Source = imageSource;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
