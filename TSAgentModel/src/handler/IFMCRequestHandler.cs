/*
 * Abstracts creating an HTTP request and obtaining its response, so callers can substitute the web
 * calls.
 */
using System.Net;

namespace TSAgentModel.handler
{
    public interface IFMCRequestHandler
    {
        HttpWebRequest GetRequest(string URI);
        HttpWebResponse GetResponse(HttpWebRequest Request, string data = null);
    }
}
