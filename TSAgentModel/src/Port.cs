/*
 * Serializable form of one port binding. The constructor converts a BINDING_TABLE, turning byte
 * flags into bools and copying the ports and process id. addIPv4 or addIPv6 then fills in the
 * address, which IPAddressForXml writes as a string. TSAgentUserSessionInfo keeps tcp and udp
 * lists of these. The address unpacking is the same as in ExplicitPort, so a change to the byte
 * order has to be made in both.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using TSAgentModel;

namespace TSAgentModel
{
    public class Port
    {
        public Boolean inUse { get; set; }
        public Boolean isReserved { get; set; }
        public Boolean isReservedTested { get; set; }

        public Boolean isIPv6 { get; set; }

        /// <summary>
        /// ephemeralPort and mappedPort are copied unchanged from the table entry, with no range
        /// check.
        /// </summary>
        public int ephemeralPort { get; set; }

        public int mappedPort { get; set; }

        public ulong processId { get; set; }

        [XmlIgnore]
        public IPAddress ipAddress { get; set; }

        /// <summary>
        /// Serialized in place of ipAddress. No address set gives null, so the element is left
        /// out. An empty value read back gives null.
        /// </summary>
        [XmlElement(ElementName = "IPAddress")]
        public String IPAddressForXml
        {
            get => ipAddress?.ToString();
            set => ipAddress = String.IsNullOrEmpty(value) ? null : IPAddress.Parse(value);
        }

        /// <summary>
        /// Needed by XmlSerializer to deserialize; all flags are false, the ports are 0 and the
        /// address is null.
        /// </summary>
        public Port()
        {
        }

        /// <summary>
        /// Copies everything except weight, transportEndpointHandle and ipAddress from the entry;
        /// the address stays null until addIPv4 or addIPv6 runs.
        /// </summary>
        public Port(BINDING_TABLE portInfoNode)
        {
            this.ephemeralPort = portInfoNode.ephemeralPort;
            // Any nonzero byte counts as true: 1 and 255 both give true, and only 0 gives false.
            this.inUse = portInfoNode.inUse == 0 ? false : true;
            this.isReserved = portInfoNode.isReserved == 0 ? false : true;
            this.isReservedTested = portInfoNode.isReservedTested == 0 ? false : true;
            // isIPv6 is copied but not acted on here; the caller must still choose addIPv4 or
            // addIPv6 to match it.
            this.isIPv6 = portInfoNode.isIPv6 == 0 ? false : true;
            this.mappedPort = portInfoNode.mappedPort;
            this.processId = portInfoNode.processId;
        }

        /// <summary>
        /// Most significant byte first: the address 0x0A000001 becomes 10.0.0.1.
        /// </summary>
        public void addIPv4(IPV4_PROXY rawIP)
        { 
            uint rawAddress = rawIP.address;
            this.ipAddress = new IPAddress(new byte[4] { (byte)((rawAddress & 0xFF000000) >> 24),
                                                                        (byte)((rawAddress & 0xFF0000) >> 16),
                                                                        (byte)((rawAddress & 0xFF00) >> 8),
                                                                        (byte)((rawAddress & 0xFF)) });
        }

        /// <summary>
        /// Each 32-bit word goes least significant byte first, from addr1 through addr4. For
        /// example, addr1 = 0x78563412 gives the leading bytes 12 34 56 78, so the address is
        /// 1234:5678:: when the other words are zero. The 16-byte array makes IPAddress build an
        /// IPv6 address.
        /// </summary>
        public void addIPv6(IPV6_PROXY rawIP)
        {
            this.ipAddress = new IPAddress(new byte[16] {
                                                                        (byte)(rawIP.addr1 & 0xFF),
                                                                        (byte)((rawIP.addr1 & 0xFF00) >> 8),
                                                                        (byte)((rawIP.addr1 & 0xFF0000) >> 16),
                                                                        (byte)((rawIP.addr1 & 0xFF000000) >> 24),

                                                                        (byte)((rawIP.addr2) & 0xFF),
                                                                        (byte)((rawIP.addr2 & 0xFF00) >> 8),
                                                                        (byte)((rawIP.addr2 & 0xFF0000) >> 16),
                                                                        (byte)((rawIP.addr2 & 0xFF000000) >> 24),


                                                                        (byte)((rawIP.addr3) & 0xFF), 
                                                                        (byte)((rawIP.addr3 & 0xFF00) >> 8), 
                                                                        (byte)((rawIP.addr3 & 0xFF0000) >> 16), 
                                                                        (byte)((rawIP.addr3 & 0xFF000000) >> 24), 

                                                                        (byte)((rawIP.addr4 & 0xFF)),
                                                                        (byte)((rawIP.addr4 & 0xFF00) >> 8),
                                                                        (byte)((rawIP.addr4 & 0xFF0000) >> 16),
                                                                        (byte)((rawIP.addr4 & 0xFF000000) >> 24),

            });
        }

        

    }
}
