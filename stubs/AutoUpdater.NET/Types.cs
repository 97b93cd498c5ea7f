// Stand-in for the AutoUpdater.NET package, which the registry here does not serve:
// only the types and members that AutoUpdate2 calls, written from those callers.
using System;
using System.Net;
using System.Xml.Serialization;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        Normal
    }

    public enum RemindLaterFormat
    {
        Hours
    }

    /// <summary>
    /// Read from &lt;Mandatory&gt;true&lt;/Mandatory&gt; of the update XML.
    /// </summary>
    public class Mandatory
    {
        [XmlText]
        public bool Value { get; set; }

        [XmlAttribute]
        public Mode UpdateMode { get; set; }
    }

    public class CheckSum
    {
        public string Value { get; set; }

        public string HashingAlgorithm { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public string DownloadURL { get; set; }

        public string CurrentVersion { get; set; }

        public Mandatory Mandatory { get; set; }

        public string ChangelogURL { get; set; }

        public CheckSum CheckSum { get; set; }
    }

    public class ParseUpdateInfoEventArgs : EventArgs
    {
        public ParseUpdateInfoEventArgs(string remoteData)
        {
            RemoteData = remoteData;
        }

        public string RemoteData { get; }

        public UpdateInfoEventArgs UpdateInfo { get; set; }
    }

    public interface IAuthentication
    {
        void Apply(ref MyWebClient webClient);
    }

    public class MyWebClient : WebClient
    {
    }
}
