/*
 * Answers adapter queries by scanning the operating system's interface list anew on every call and
 * matching adapters by exact, case-sensitive name. The label list looks each adapter up again
 * through the address lookup, so it inherits that lookup's filtering. A name that no adapter has
 * gives null rather than an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net;

namespace serverapp.Handler.impl
{
    class WinNICInfoRequestHandler : IWinNICInfoRequestHandler
    {
        public Dictionary<string, string> GetIPsByNICName(string name)
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (name.Equals(nic.Name))
                {
                    foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
                    {
                        // Loopback and IPv6 link-local addresses are skipped, so an adapter with
                        // only those yields an empty dictionary, not null.
                        if (!IPAddress.IsLoopback(ip.Address) && !ip.Address.IsIPv6LinkLocal)
                        {
                            // Keyed by address family; of two IPv4 or two IPv6 addresses the first
                            // is kept.
                            if (!names.ContainsKey(ip.Address.AddressFamily.ToString()))
                                names.Add(ip.Address.AddressFamily.ToString(), ip.Address.ToString());
                        }
                    }
                    // Only the first adapter with a matching name is examined.
                    return names;
                }                    
            }

            return null;
        }


        public Dictionary<string, string> GetNICNamesList()
        {
            Dictionary<string, string> ifs = new Dictionary<string, string>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                Dictionary<string, string> ips;
                // An adapter whose lookup throws is left out instead of ending the whole list.
                try {

                    ips = GetIPsByNICName(ni.Name);
                }catch(Exception) { continue; }
                if (ips == null || ips.Count == 0)
                {
                    continue;
                }
                string ifname = ni.Name;
                string ipStr = string.Join(", ", ips.Select(x => x.Value));
                ifname += " (" + ipStr + ")";
                // Dictionary.Add throws if two adapters report the same name.
                ifs.Add(ni.Name, ifname);
            }
            return ifs;
        }

        public string GetMACByNICName(string name)
        {
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (name.Equals(nic.Name))
                {
                    // PhysicalAddress.ToString gives uppercase hex digits without separators, such
                    // as 001122334455.
                    return nic.GetPhysicalAddress().ToString();
                }
            }
            return null;
        }
    }
}
