/*
 * Download client used by BasicAuthDownload. Each request gets a sixty-minute timeout and no
 * proxy, and a failed download shows a warning dialog.
 */
using AutoUpdaterDotNET;
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace AutoUpdate2
{
    public class MyWebClient2 : MyWebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            // Subscribes again on every request, so a client that issues several requests shows
            // the dialog once per subscription.
            this.DownloadFileCompleted += MyWebClient2_DownloadFileCompleted;
            var request = base.GetWebRequest(address) as HttpWebRequest;
            // Sixty minutes is 3,600,000 ms, and the same limit applies to both connecting and
            // each read or write.
            request.Timeout = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
            request.ReadWriteTimeout = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
            request.Proxy = null;
            return request;
        }

        private void MyWebClient2_DownloadFileCompleted(object sender, AsyncCompletedEventArgs asyncCompletedEventArgs)
        {
            if (asyncCompletedEventArgs.Error != null)
            {
                MessageBox.Show(asyncCompletedEventArgs.Error.ToString(), "网络繁忙,请稍后重试", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
