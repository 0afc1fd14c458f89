/*
 * Implements the HTTP abstraction with WebRequest.Create cast to HttpWebRequest, so a URI with a
 * non-HTTP scheme throws InvalidCastException.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace TSAgentModel.handler.impl
{
    public class FMCRequestHandler : IFMCRequestHandler
    {
        public HttpWebRequest GetRequest(string URI)
        {
            return (HttpWebRequest)WebRequest.Create(URI);
        }

        /// <summary>
        /// HttpWebRequest.GetResponse throws WebException for error status codes instead of
        /// returning them.
        /// </summary>
        public HttpWebResponse GetResponse(HttpWebRequest Request, string data)
        {
            return Request.GetResponse() as HttpWebResponse;
        }
    }
}
