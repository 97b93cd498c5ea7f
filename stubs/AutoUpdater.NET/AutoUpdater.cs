// Stand-in for the AutoUpdater.NET package, which the registry here does not serve:
// the update check that AutoUpdate2 starts, written from its callers.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace AutoUpdaterDotNET
{
    public delegate void ParseUpdateInfoHandler(ParseUpdateInfoEventArgs args);

    public delegate void ApplicationExitEventHandler();

    public static class AutoUpdater
    {
        /// <summary>
        /// Never read in this stub, so no remind-later choice is offered.
        /// </summary>
        public static RemindLaterFormat RemindLaterTimeSpan { get; set; }

        public static string AppTitle { get; set; }

        public static IAuthentication BasicAuthXML { get; set; }

        public static IAuthentication BasicAuthDownload { get; set; }

        public static Version InstalledVersion { get; set; }

        public static event ParseUpdateInfoHandler ParseUpdateInfoEvent;

        public static event ApplicationExitEventHandler ApplicationExitEvent;

        /// <summary>
        /// Fetches the update XML, asks, downloads the package, checks it, starts it and raises ApplicationExitEvent.
        /// </summary>
        public static void Start(string appCast, Assembly assembly = null)
        {
            // Unlike AutoUpdater.NET, which by default checks in the background and shows its own
            // update form, this stub fetches the XML on the calling thread and asks through a
            // plain MessageBox.
            var client = new MyWebClient();
            BasicAuthXML?.Apply(ref client);
            var args = new ParseUpdateInfoEventArgs(client.DownloadString(appCast));
            ParseUpdateInfoEvent?.Invoke(args);
            var info = args.UpdateInfo;
            if (info == null)
            {
                return;
            }

            var installed = InstalledVersion ?? (assembly ?? Assembly.GetEntryAssembly()).GetName().Version;
            var current = new Version(info.CurrentVersion);
            if (current <= installed)
            {
                return;
            }

            var mandatory = info.Mandatory != null && info.Mandatory.Value;
            var text = $"Version {current} is available, version {installed} is installed.";
            if (!string.IsNullOrEmpty(info.ChangelogURL))
            {
                text += Environment.NewLine + "Changes: " + info.ChangelogURL;
            }
            var answer = MessageBox.Show(text, AppTitle, mandatory ? MessageBoxButtons.OK : MessageBoxButtons.YesNo);
            if (!mandatory && answer != DialogResult.Yes)
            {
                return;
            }

            var downloader = new MyWebClient();
            BasicAuthDownload?.Apply(ref downloader);
            var uri = new Uri(info.DownloadURL);
            var file = Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
            downloader.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error == null && !e.Cancelled)
                {
                    Install(file, info.CheckSum);
                }
            };
            downloader.DownloadFileAsync(uri, file);
        }

        private static void Install(string file, CheckSum checkSum)
        {
            if (checkSum != null)
            {
                string hash;
                using (var algorithm = HashAlgorithm.Create(checkSum.HashingAlgorithm))
                using (var stream = File.OpenRead(file))
                {
                    hash = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", "");
                }
                if (!string.Equals(hash, checkSum.Value, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("The downloaded file does not match its checksum.", AppTitle);
                    return;
                }
            }

            Process.Start(file);
            ApplicationExitEvent?.Invoke();
        }
    }
}
