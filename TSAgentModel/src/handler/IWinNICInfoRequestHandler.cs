/*
 * Declares network adapter lookups: the adapter list, IP addresses by adapter name with optional
 * logging, and the MAC address.
 */
using System.Collections.Generic;
using TSAgentModel.util;

namespace TSAgentModel.handler
{
    public interface IWinNICInfoRequestHandler
    {
        Dictionary<string, string> GetNICNamesList();
        Dictionary<string, string> GetIPsByNICName(string name, ITSAgentLogger TSAgentLogger = null);
        string GetMACByNICName(string name);
    }
}
