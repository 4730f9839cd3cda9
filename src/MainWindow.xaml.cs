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
        private static MainWindow _instance;
        private long _lastSize;
        private double _constValue;
               
        public MainWindow()
        {
            _instance = this;
            this.InitializeComponent();
            CheckLogo();

            Closing += (sender, args) =>
            {
                args.Cancel = true;
            };

            Download.CheckUpdate(Info, Progress, worker_ProgressChanged);
        }

        private void worker_ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (e.BytesReceived < this._lastSize)
            {
                _constValue = Progress.Value;
            }
            Progress.Value = this._constValue + e.BytesReceived;
            this._lastSize = e.BytesReceived;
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
                var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith("icon.png"));
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.StreamSource = stream;
                    imageSource.EndInit();
                    Background.Source = imageSource;
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
