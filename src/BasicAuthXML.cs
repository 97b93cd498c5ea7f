/*
 * Sets UTF-8 on the client that fetches the update XML.
 */
using AutoUpdaterDotNET;
using System.Text;

namespace AutoUpdate2
{
    internal class BasicAuthXML : IAuthentication
    {
        public void Apply(ref MyWebClient webClient)
        {
            webClient.Encoding = Encoding.UTF8;
        }
    }
}
