/*
 * Holds the settings that AutoUpdateHelper.StartCheck reads and partly rewrites. The public
 * properties come from the caller, while StartCheck sets IsWinFormsApplication and Mandatory and
 * may change AppUpdateXmlUrl and UseAssemblyVersion. It also supplies the environment suffix from
 * the env file and raises the caller's exit event.
 */
using AutoUpdaterDotNET;
using System;
using System.IO;

namespace AutoUpdate2
{
    public class AutoUpdateOptions
    {
        public AutoUpdateOptions(string appTitle, string appUrl)
        {
            this.AppTitle = appTitle;
            this.AppUpdateXmlUrl = appUrl;
        }

        /// <summary>
        /// 是否强制性更新，默认是强制的
        /// </summary>
        public bool IsMandatory { get; set; } = true;

        /// <summary>
        /// 远程更新XML地址
        /// </summary>
        public string AppUpdateXmlUrl { get; set; } = null;

        /// <summary>
        /// 应用程序标题
        /// </summary>
        public string AppTitle { get; set; }

        public bool IsCreateShortcut { get; set; }

        public string ShortcutTargetPath { get; set; }
        public string ShortcutWorkingDirectory { get; set; }
        public string ShortcutIconLocation { get; set; }

        /// <summary>
        /// 是否使用程序集内Version与更新Xml文件Version进行比较，是取程序集内的版本，否则取本地版本文件<br />
        /// （弊端：如果启用此使用程序集内版本进行比较，需要在程序集内.csproj文件中的PropertyGroup标签中添加Version属性<br />
        /// 如果设置为false,会降低升级包的大小,采用本地版本文<br />
        /// </summary>
        public bool UseAssemblyVersion { get; set; }

        /// <summary>
        /// 使用程序集内版本进行比较必须传入的参数，首先是这个参数存在（路径），再判断参数路径文件是否存在，再采用参数路径文件获取程序集版本，否则取入口程序集版本
        /// </summary>
        public string AssemblyVersionName { get; set; }

        /// <summary>
        /// Set by StartCheck from MessageLoop and read by the exit handler to pick WinForms
        /// shutdown.
        /// </summary>
        internal bool IsWinFormsApplication { get; set; } = false;
        /// <summary>
        /// Built by StartCheck from IsMandatory. It is the fallback when the remote XML has no
        /// Mandatory element.
        /// </summary>
        internal Mandatory Mandatory { get; set; }


        /// <summary>
        /// 当前客户端使用的版本文件环境后缀,"sit" "dev" else ""
        /// </summary>
        internal string Env
        { 
            get 
            {
                // Reads the env file in the working directory on every access. A missing file
                // gives an empty string, otherwise the trimmed content is returned, e.g. "sit\r\n"
                // yields "sit".
                if (!File.Exists("env"))
                {
                    return "";
                }
                return File.ReadAllText("env").Trim();
            }
        }

        /// <summary>
        /// 应用程序退出委托事件
        /// </summary>
        public event Action ApplicationExitEvent;

        /// <summary>
        /// Invoked by the helper's exit handler before shutdown. The rethrow lets a subscriber's
        /// exception propagate, ending that handler before it shuts the application down.
        /// </summary>
        internal void CallApplicationExitEvent()
        {
            if (ApplicationExitEvent != null)
            {
                try
                {
                    ApplicationExitEvent();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
