/*
 * Configures the AutoUpdater.NET static updater from an AutoUpdateOptions instance and starts a
 * check against a remote XML file. StartCheck stores the options in static fields, subscribes the
 * parse and exit handlers, then calls AutoUpdater.Start. The parse handler later reads the remote
 * XML into UpdateInfo and, unless assembly versions are used, sets the installed version from a
 * local version file. When the updater asks the application to exit, the exit handler writes the
 * remote XML to that version file, so the next check compares against the version just installed.
 * The handlers depend on the static fields that StartCheck fills, so StartCheck must run before
 * either handler fires.
 */
using AutoUpdate2;
using AutoUpdaterDotNET;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

public static class AutoUpdateHelper
{
    /// <summary>
    /// Relative name of the local version file. StartCheck changes it to "&lt;env&gt;.version" when
    /// an environment suffix is set, and both handlers read it afterward.
    /// </summary>
    private static string _versionFileName = "version";
    /// <summary>
    /// Raw remote XML from the latest parse, kept so the exit handler can save it as the new local
    /// version.
    /// </summary>
    private static string _remoteData;
    private static AutoUpdateOptions _autoUpdateOptions;

    /// <summary>
    /// 用StartCheck(AutoUpdateOptions options)替代
    /// </summary>
    /// <param name="appName"></param>
    /// <param name="updateUrl"></param>
    /// <param name="IsCreateShortcut"></param>
    /// <param name="addTimeToUrl"></param>
    /// <param name="useAssemblyVersion"></param>
    [Obsolete("StartCheck(AutoUpdateOptions options)")]
    public static void StartCheck(string appName, string updateUrl, bool IsCreateShortcut = true, bool addTimeToUrl = false, bool useAssemblyVersion = false)
    {
        if (string.IsNullOrEmpty(updateUrl))
        {
            throw new ArgumentException($"“{nameof(updateUrl)}”不能为 null 或空。", nameof(updateUrl));
        }
        if (addTimeToUrl)
        {
            if (string.IsNullOrWhiteSpace(new Uri(updateUrl).Query))
            {
                updateUrl += string.Format("?t={0}", DateTime.Now.Ticks);
            }
            else
            {
                updateUrl += string.Format("&t={0}", DateTime.Now.Ticks);
            }
        }
        StartCheck(new AutoUpdateOptions(appName, updateUrl)
        {
            IsCreateShortcut = IsCreateShortcut,
            UseAssemblyVersion = useAssemblyVersion,
        });
    }

    public static void StartCheck(AutoUpdateOptions options)
    {
        if (!string.IsNullOrEmpty(options.Env))
        {
            //修改自动升级配置xml路径,用文件名增加后缀的方式
            var index = options.AppUpdateXmlUrl.LastIndexOf('/');
            options.AppUpdateXmlUrl = options.AppUpdateXmlUrl.Insert(index, "_" + options.Env);

            _versionFileName = options.Env + ".version";
            // With an environment set, the version file is used instead of the assembly version.
            options.UseAssemblyVersion = false;
        }

        _autoUpdateOptions = options;

        // MessageLoop is true only on a thread that runs a WinForms message loop. The exit handler
        // uses this value to choose how to shut down.
        options.IsWinFormsApplication = System.Windows.Forms.Application.MessageLoop;
        options.Mandatory = new AutoUpdaterDotNET.Mandatory
        {
            UpdateMode = Mode.Normal,
            Value = options.IsMandatory
        };

        AutoUpdaterDotNET.AutoUpdater.RemindLaterTimeSpan = RemindLaterFormat.Hours;
        AutoUpdaterDotNET.AutoUpdater.AppTitle = options.AppTitle;

        AutoUpdaterDotNET.AutoUpdater.BasicAuthXML = new BasicAuthXML();
        AutoUpdaterDotNET.AutoUpdater.BasicAuthDownload = new BasicAuthDownload();

        // Handlers are added on each call, so calling StartCheck twice subscribes them twice.
        AutoUpdaterDotNET.AutoUpdater.ParseUpdateInfoEvent += AutoUpdater_ParseUpdateInfoEvent;
        AutoUpdaterDotNET.AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent;

        Assembly assembly = null;

        if (options.UseAssemblyVersion)
        {
            // Takes the version from the assembly file at AssemblyVersionName when that path is
            // set and exists, and from the entry assembly otherwise.
            assembly = (string.IsNullOrEmpty(options.AssemblyVersionName) || !File.Exists(options.AssemblyVersionName)) ?
                Assembly.GetEntryAssembly() : Assembly.Load(File.ReadAllBytes(options.AssemblyVersionName));

            AutoUpdater.InstalledVersion = assembly.GetName().Version;
        }
        // assembly stays null when UseAssemblyVersion is false. In that case the parse handler
        // sets InstalledVersion later.
        AutoUpdater.Start(options.AppUpdateXmlUrl, assembly);

        if (options.IsCreateShortcut)
        {
            CreateDesktopShortcut(options);
        }
    }

    private static void CreateDesktopShortcut(AutoUpdateOptions options)
    {
        // Any exception while reading or creating the shortcut is swallowed.
        try
        {
            var deskPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var fileName = Path.Combine(deskPath, options.AppTitle + ".lnk");

            var targetPath = options.ShortcutTargetPath ?? System.Windows.Forms.Application.ExecutablePath;
            var workingDirectory = options.ShortcutWorkingDirectory ?? Path.GetDirectoryName(targetPath);
            var iconLocation = options.ShortcutIconLocation ?? targetPath;

            //check shortcut exists and points to a different target
            if (File.Exists(fileName) && ShortcutHelper.GetTargetPath(fileName) != targetPath)
            {
                // Clears attributes such as read-only so the stale shortcut can be deleted and
                // then recreated below.
                File.SetAttributes(fileName, System.IO.FileAttributes.Normal);
                File.Delete(fileName);
            }

            if (!File.Exists(fileName))
            {
                ShortcutHelper.CreateShortcut(fileName, targetPath, workingDirectory, iconLocation);
            }
        }
        catch (Exception)
        {
        }
    }

    private static void AutoUpdater_ApplicationExitEvent()
    {
        // Saves only when the file-based version is in use and a remote file has been parsed. The
        // steps are Unicode bytes, then Base64, then written as Unicode text, which is the reverse
        // of the decoding in the parse handler.
        if (!_autoUpdateOptions.UseAssemblyVersion && !string.IsNullOrEmpty(_remoteData))
        {
            //更新完成后,写入当前版本
            var content = Convert.ToBase64String(Encoding.Unicode.GetBytes(_remoteData));
            File.WriteAllText(_versionFileName, content, Encoding.Unicode);
        }

        // The caller's exit subscribers run before shutdown. If one of them throws, shutdown is
        // skipped.
        _autoUpdateOptions.CallApplicationExitEvent();

        if (_autoUpdateOptions.IsWinFormsApplication)
        {
            System.Windows.Forms.Application.Exit();
            return;
        }
        if (System.Windows.Application.Current != null)
        {
            // BeginInvoke queues Shutdown on the WPF dispatcher instead of running it inside the
            // updater's call.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() => System.Windows.Application.Current.Shutdown()));
            return;
        }
        // Neither WinForms nor WPF is running, so the process is ended directly.
        Environment.Exit(0);
    }

    private static void AutoUpdater_ParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
    {
        try
        {
            _remoteData = args.RemoteData;

            var updateInfo = Deserialize<UpdateInfo>(args.RemoteData);

            //判断版本文件version是否存在,如果存在拿此值为本地值
            //不存在version文件,用默认的已安装版本
            if (!_autoUpdateOptions.UseAssemblyVersion)
            {
                // The plain version file takes precedence over version.xml. If neither exists,
                // InstalledVersion keeps whatever value it already had.
                if (File.Exists(_versionFileName))
                {
                    var content = File.ReadAllText(_versionFileName, Encoding.Unicode);
                    var unicode = Encoding.Unicode.GetString(Convert.FromBase64String(content));
                    var info = Deserialize<UpdateInfo>(unicode);
                    AutoUpdater.InstalledVersion = new Version(info.Version);
                }
                //判断是不是加密版本文件version.xml
                else if (File.Exists(_versionFileName + ".xml"))
                {
                    string content = File.ReadAllText(_versionFileName + ".xml");
                    // DesDecrypt returns an empty string on failure, and deserializing that
                    // throws, which lands in the catch below.
                    var xml = Encrypt.DesDecrypt(content);
                    var info = Deserialize<VersionInfo>(xml);
                    AutoUpdater.InstalledVersion = new Version(info.Version);
                }
            }

            args.UpdateInfo = new UpdateInfoEventArgs
            {
                DownloadURL = updateInfo.Url,
                CurrentVersion = updateInfo.Version,
                Mandatory = updateInfo.Mandatory ?? _autoUpdateOptions.Mandatory,
                ChangelogURL = updateInfo.ChangelogURL,
            };

            // A checksum is attached only when present, and it is always treated as MD5.
            if (!string.IsNullOrWhiteSpace(updateInfo.Checksum))
            {
                args.UpdateInfo.CheckSum = new CheckSum()
                {
                    Value = updateInfo.Checksum,
                    HashingAlgorithm = "md5"
                };
            }
        }
        catch (Exception ex)
        {
            // On any failure the user sees this message and args.UpdateInfo stays unset.
            System.Windows.Forms.MessageBox.Show("获取更新文件异常," + ex.Message);
        }
    }

    /// <summary>
    /// 反序列化
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    private static T Deserialize<T>(string xml)
    {
        using (StringReader sr = new StringReader(xml))
        {
            XmlSerializer xmldes = new XmlSerializer(typeof(T));
            return (T)xmldes.Deserialize(sr);
        }
    }
}
