/*
 * Swaps the library's download client for a MyWebClient2 with long timeouts.
 */
using AutoUpdaterDotNET;
using System.Windows.Forms;

namespace AutoUpdate2
{
    internal class BasicAuthDownload : IAuthentication
    {
        public void Apply(ref MyWebClient webClient)
        {
            webClient = new MyWebClient2();
        }
    }
}
