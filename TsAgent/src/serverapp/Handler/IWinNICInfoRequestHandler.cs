/*
 * Declares name-based queries for network adapters: a label list, their addresses and their
 * hardware address.
 */
using System.Collections.Generic;

namespace serverapp.Handler
{
    public interface IWinNICInfoRequestHandler
    {
        Dictionary<string, string> GetNICNamesList();
        Dictionary<string, string> GetIPsByNICName(string name);
        string GetMACByNICName(string name);
    }
}
