/*
 * Looks up network adapters by exact name and reports their usable unicast addresses and MAC
 * address. GetIPsByNICName keeps at most one address per address family, skipping loopback, IPv6
 * link-local and addresses that are not in the preferred state. GetNICNamesList runs that lookup
 * for every adapter and keeps only adapters with at least one such address, each with a readable
 * label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using TSAgentModel.util;

namespace TSAgentModel.handler.impl
{
    public class WinNICInfoRequestHandler : IWinNICInfoRequestHandler
    {
        public Dictionary<string, string> GetIPsByNICName(string name, ITSAgentLogger TSAgentLogger = null)
        {
            Dictionary<string, string> IPsList = new Dictionary<string, string>();
            NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in Interfaces)
            {
                // The comparison is case-sensitive. Only the first adapter with this name is used,
                // because the method returns inside this branch.
                if (name.Equals(adapter.Name))
                {
                    foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (!IPAddress.IsLoopback(ip.Address) && !ip.Address.IsIPv6LinkLocal)
                        {
                            if (IsPreferred(ip))
                            {
                                if (!string.IsNullOrEmpty(ip.Address.ToString()))
                                {
                                    // The key is the family name, such as "InterNetwork" or
                                    // "InterNetworkV6", so the first address of each family wins.
                                    // Later ones are only reported, and only when a logger was
                                    // passed.
                                    if (!IPsList.ContainsKey(ip.Address.AddressFamily.ToString()))
                                    {
                                        IPsList.Add(ip.Address.AddressFamily.ToString(), ip.Address.ToString());
                                    }
                                    else if (TSAgentLogger != null)
                                    {
                                        TSAgentLogger.WriteLog(string.Format(TSAConstants.WARN_MSG_MULTIPLE_IPS_DETECTED, adapter.Name, ip.Address.AddressFamily.ToString(), IPsList[ip.Address.AddressFamily.ToString()], ip.Address.ToString()), System.Diagnostics.EventLogEntryType.Warning);
                                    }

                                }
                            }
                        }
                    }
                    return IPsList;
                }
            }
            // Null means no adapter has this name. An empty dictionary means the adapter exists
            // but has no usable address.
            return null;
        }

        /// <summary>
        /// Mono does not implement DuplicateAddressDetectionState and throws; an address is then
        /// taken as usable.
        /// </summary>
        private static bool IsPreferred(UnicastIPAddressInformation ip)
        {
            try
            {
                // Tentative, duplicate and deprecated addresses all fail this test.
                return ip.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred;
            }
            catch (NotImplementedException)
            {
                return true;
            }
        }

        public Dictionary<string, string> GetNICNamesList()
        {
            Dictionary<string, string> NICsList = new Dictionary<string, string>();
            NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface adapter in Interfaces)
            {
                Dictionary<string, string> ips;
                try
                {
                    ips = GetIPsByNICName(adapter.Name);
                }
                catch (Exception)
                {
                    // An adapter whose lookup throws is left out of the list, and the remaining
                    // adapters are still checked.
                    continue;
                }
                if (ips != null && ips.Count != 0)
                {
                    String adapterName = adapter.Name;
                    string adapterIps = string.Join(", ", ips.Select(x => x.Value));
                    adapterName = adapterName + " (" + adapterIps + ")";

                    // The bare name is the key, so it can be passed back to the lookup methods.
                    // The value is for display.
                    NICsList.Add(adapter.Name, adapterName);
                }
            }
            return NICsList;
        }

        public string GetMACByNICName(string name)
        {
            NetworkInterface[] Interfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in Interfaces)
            {
                if (name.Equals(adapter.Name))
                {
                    // PhysicalAddress.ToString gives the hex digits without separators.
                    return adapter.GetPhysicalAddress().ToString();
                }
            }
            return null;
        }
    }
}
