/*
 * Service settings saved under the XML root ServiceConfig: machine and IP addresses, user and
 * system port ranges, the server list, port exclusions, the network adapter, the reconnect
 * interval and the exhaustion settings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TSAgentModel
{
    [XmlRootAttribute("ServiceConfig")]
    public class TSAgentServiceConfiguration
    {
        public String MachineIPAddress { get; set; }
        public String IPv4Address { get; set; }
        public String IPv6Address { get; set; }
        public int MaxUsers { get; set; }
        public int UserStart { get; set; }
        public int UserEnd { get; set; }
        public int UserRange { get; set; }
        public int SystemStart { get; set; }
        public int SystemEnd { get; set; }
        public int SystemRange { get; set; }

        /// <summary>
        /// Null by default, so XmlSerializer leaves the LogLevel element out until a value is set.
        /// </summary>
        public String LogLevel { get; set; } = null;
        
        /// <summary>
        /// FMCInfo entries are saved without Password and Status, which FMCInfo keeps out of XML.
        /// </summary>
        public List<FMCInfo> FMCs { get; set; }

        public String TSAgentName { get; set; }
        public String ExcludePorts { get; set; }
        public int ExcludePortsCount { get; set; }

        public String NicName { get; set; }
        public String MACAddress { get; set; }

        public Int32 ReconnectInterval { get; set; }

        //ephemeral exhaustion variables
        public int ephemeralStart { get; set; }
        public int ephemeralEnd { get; set; }
        public int ephemeralRange { get; set; }
        public Boolean exhaustionEnabled { get; set; }
    }
}
