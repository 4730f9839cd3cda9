/*
 * Fetches a file manifest from the server, queues each listed file that is missing locally or
 * whose MD5 differs, and downloads the queue one file at a time. It then extracts the archives,
 * creates shortcuts, runs the updater jar and ends the process. CheckUpdate must run first,
 * because it stores the status text, progress bar and progress handler in static fields.
 * DownloadOne, the completion handler and Unzip all use those fields. Each finished download calls
 * DownloadOne again, and an empty queue starts Unzip on a background thread.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace BellaRia
{

    public static class Download
    {
        private const String FileListUrl = "https://www.obnovik.example/launcher/installer/index.php";
        private static readonly HttpClient Client = new HttpClient();
        /// <summary>
        /// A FIFO queue: DownloadOne always takes and removes element 0.
        /// </summary>
        private static readonly ArrayList FilesToDownload = new ArrayList();
        /// <summary>
        /// Holds every .zip entry in the manifest, whether or not it was queued for download, so
        /// Unzip extracts each archive on every run.
        /// </summary>
        private static readonly ArrayList FilesToUnzip = new ArrayList();
        private static DownloadProgressChangedEventHandler _progress;

        private static TextBlock _info;
        private static ProgressBar _progressBar;

        /// <summary>
        /// Any exception while reading the manifest is swallowed, and DownloadOne still runs. If
        /// the fetch fails, the queue is empty, and the code goes straight to extraction and
        /// launch. A bad entry keeps only the files queued before it.
        /// </summary>
        public static async void CheckUpdate(TextBlock info, ProgressBar progressBar, DownloadProgressChangedEventHandler progress)
        {
            _progress = progress;
            _info = info;
            _progressBar = progressBar;
            try
            {
                bool osIsWindows = Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX;
                // Only on Windows is the OS bitness sent, as ?bits=64 or ?bits=32. The response is
                // split into lines at carriage returns.
                string[] files = (await (await Client.GetAsync(FileListUrl + (osIsWindows ? "?bits=" + (Environment.Is64BitOperatingSystem ? 64 : 32) : ""))).Content.ReadAsStringAsync()).Split('\r');

                var bootstrapDir = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\";

                Directory.CreateDirectory(bootstrapDir);
                var fileEntries = Directory.GetFiles(bootstrapDir);
                Directory.CreateDirectory(bootstrapDir + @"temp\");
                fileEntries = fileEntries.Concat(Directory.GetFiles(bootstrapDir + @"temp\")).ToArray();

                progressBar.Maximum = 0;

                foreach (string file in files)
                {
                    // An entry with four or more fields is url;name;md5;size. Two fields are a
                    // path relative to the game directory plus a firewall rule name. Any other
                    // count is skipped.
                    string[] parts = file.Split(';');
                    if (parts.Length < 4)
                    {
                        if (parts.Length == 2)
                        {
                            Firewall.AllowFirewall(GameDir.GetGameDir("Obnovik") + "\\" + parts[0], parts[1]);
                        }

                        continue;
                    }
                    var url = parts[0];
                    var name = parts[1];
                    var expectedHash = parts[2];
                    // A non-numeric size throws, which ends processing of the rest of the
                    // manifest.
                    var size = long.Parse(parts[3]);

                    // Rejects names that could leave the bootstrap folder. For example,
                    // "sub\a.jar" fails because Path.GetFileName returns "a.jar", and ".." fails
                    // outright.
                    if (!IsPlainFileName(name))
                    {
                        continue;
                    }

                    if (name.Contains(".zip"))
                    {
                        FilesToUnzip.Add(new ObnovikFile(url, name, size));
                    }

                    bool download = true;

                    // Local files from both bootstrap\ and temp\ are matched by name alone. The
                    // first match decides, and a file with no match is downloaded.
                    foreach (var filename in fileEntries)
                    {
                        if (Path.GetFileName(filename) != name) continue;
                        string currHash;
                        using (var md5 = MD5.Create())
                        {
                            using (var stream = File.OpenRead(filename))
                            {
                                // The hash is lowercase hex without dashes, so the manifest hash
                                // must be in the same form to count as equal.
                                currHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                                download = expectedHash != currHash;
                                break;
                            }
                        }
                    }

                    if (!download) continue;

                    FilesToDownload.Add(new ObnovikFile(url, name, size));
                    // The bar's maximum is the sum of sizes of queued files only, starting from
                    // the 0 set above.
                    progressBar.Maximum += size;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            DownloadOne();
        }

        /// <summary>
        /// True only for a non-empty single file name with no invalid characters that is not "." or
        /// "..".
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && name != "." && name != ".."
                && name == Path.GetFileName(name);
        }

        /// <summary>
        /// Runs on a background thread. For "jre-x64.zip", the existing jre folder is renamed to
        /// "jre-64", the archive is extracted into bootstrap\, and "jre-64" is renamed back to jre.
        /// Each step swallows its exception, so a missing folder or an existing target leaves that
        /// step undone and the loop continues.
        /// </summary>
        static void Unzip(IEnumerable filesToExtract)
        {
            var tempDir = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\temp\";

            Directory.CreateDirectory(tempDir);

            foreach (ObnovikFile file in filesToExtract)
            {
                var loc = tempDir + file.GetName();
                String origdir = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\jre";
                String newdir = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\" + file.GetName().Replace("-x64.zip", "-64").Replace("-x32.zip", "-32");
                
                Console.Out.WriteLineAsync("Extracting " + file.GetName());

                try
                {
                    Directory.Move(origdir, newdir);
                }
                catch (Exception) { }

                try
                {
                    ZipFile.ExtractToDirectory(loc,
                    GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\");
                }
                catch (Exception) { }

                try
                {
                    Directory.Move(newdir, origdir);
                }
                catch (Exception) { }
            }

            // UI elements belong to the UI thread, so this background thread updates them through
            // the dispatcher.
            Application.Current.Dispatcher.Invoke(delegate {
                _info.Text = "Launching...";
            });

            Shortcuts.CreateShortcut(Shortcuts.GetDesktopShortcutAddress());
            Shortcuts.CreateShortcut(Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%") + @"\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\BellaRia.lnk");


            // Starts the bundled javaw on updater.jar with a 1 GB heap, using the game directory
            // as working directory, and captures its output.
            var updater = new Process {
                EnableRaisingEvents = false,
                StartInfo = {
                WorkingDirectory = GameDir.GetGameDir("Obnovik"),
                FileName = GameDir.GetGameDir("Obnovik") + "/launcher/bootstrap/jre/bin/javaw.exe",
                Arguments = "-Xmx1G -jar \"launcher/bootstrap/updater.jar\"",
                UseShellExecute = false,
                RedirectStandardOutput = true
            }};
            updater.Start();
            // Keeps the window visible until the updater prints its first non-empty line or its
            // output ends.
            while (!updater.StandardOutput.EndOfStream)
            {
                if (updater.StandardOutput.ReadLine() != "")
                {
                    break;
                }
            }

            Application.Current.Dispatcher.Invoke(delegate {
                if (Application.Current.MainWindow != null) Application.Current.MainWindow.Hide();
            });
            // Reads the rest of the output before waiting, then calls Environment.Exit. The main
            // window cancels every close, so this is how the process ends.
            while (updater.StandardOutput.ReadLine() != null) { }
            updater.WaitForExit();
            
            Environment.Exit(0);
        }

        /// <summary>
        /// Starts at most one download, then returns. client_DownloadFileCompleted calls this
        /// method again, so files download strictly one after another. When the queue is empty, it
        /// switches to extraction.
        /// </summary>
        static private void DownloadOne()
        {
            while (FilesToDownload.Count > 0)
            {
                var file = (ObnovikFile)FilesToDownload[0];
                FilesToDownload.RemoveAt(0);

                if (file == null)
                {
                    continue;
                }

                _info.Text = "Downloading...";

                var locationName = GameDir.GetGameDir("Obnovik") + @"\launcher\bootstrap\";

                // Archives go to temp\, which is where Unzip reads them from.
                if (file.GetName().Contains(".zip"))
                {
                    locationName += @"temp\";
                }

                Directory.CreateDirectory(locationName);

                Console.Out.WriteLineAsync("Downloading " + file.GetName());

                DownloadFile(file.GetUrl() + file.GetName(), locationName + file.GetName(), _progress);
                return;

            }

            _progressBar.IsIndeterminate = true;
            _info.Text = "Extracting...";
            new Thread(() =>
            {
                Thread.CurrentThread.IsBackground = true;
                Unzip(FilesToUnzip);
            }).Start();
        }

        /// <summary>
        /// After a failure or cancellation, DownloadOne is not called again. The remaining files,
        /// extraction and launch are all skipped.
        /// </summary>
        private static void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                _info.Text = "Download failed";
                return;
            }
            MainWindow.GetInstance().CheckLogo();
            DownloadOne();
        }

        /// <summary>
        /// The task is not awaited. Progress and completion come back later through the attached
        /// event handlers.
        /// </summary>
        static private void DownloadFile(String url, string file, DownloadProgressChangedEventHandler progress)
        {
            using (WebClient client = new WebClient())
            {
                client.DownloadFileCompleted += client_DownloadFileCompleted;
                client.DownloadProgressChanged += progress;
                client.DownloadFileTaskAsync(new Uri(url), file);
            }
        }
    }
}
