/*
 * Serializable record for one explicit port entry. The constructor copies the port number,
 * endpoint handle and process id from a UINT16_TABLE. addIPv4 or addIPv6 then sets the address,
 * which reaches XML as a string through IPAddressForXml. Property names double as XML element
 * names, so renaming transportEndpoingHandle or proccessId changes the XML format and breaks
 * reading files that were already written.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using TSAgentModel;

namespace TSAgentModel
{
    public class ExplicitPort
    {
        /// <summary>
        /// Unsigned 16-bit, so port numbers run from 0 to 65535.
        /// </summary>
        public UInt16 portNumber { get; set; }
        public UInt64 transportEndpoingHandle { get; set; }
        public UInt64 proccessId { get; set; }

        [XmlIgnore]
        public IPAddress ipAddress { get; set; }
        /// <summary>
        /// Serialized in place of ipAddress. No address set gives null, so the element is left
        /// out until addIPv4 or addIPv6 has run. An empty value read back gives null.
        /// </summary>
        [XmlElement(ElementName = "IPAddress")]
        public String IPAddressForXml
        {
            get => ipAddress?.ToString();
            set => ipAddress = String.IsNullOrEmpty(value) ? null : IPAddress.Parse(value);
        }




        /// <summary>
        /// Needed by XmlSerializer to deserialize; it leaves every field at its default and the
        /// address null.
        /// </summary>
        public ExplicitPort() { }

        /// <summary>
        /// Leaves ipAddress null; call addIPv4 or addIPv6 afterwards, or the IPAddress element is
        /// left out.
        /// </summary>
        public ExplicitPort(UINT16_TABLE portInfoNode)
        {
            this.portNumber = portInfoNode.portNumber;
            this.transportEndpoingHandle = portInfoNode.transportEndpointHandle;
            this.proccessId = portInfoNode.processId;
        }

        /// <summary>
        /// Unpacks the 32-bit value most significant byte first: 0xC0A80001 becomes 192.168.0.1.
        /// </summary>
        public void addIPv4(IPV4_PROXY rawIP)
        {
            uint rawAddress = rawIP.address;
            this.ipAddress = new IPAddress(new byte[4] { (byte)((rawAddress & 0xFF000000) >> 24),
                                                                        (byte)((rawAddress & 0xFF0000) >> 16),
                                                                        (byte)((rawAddress & 0xFF00) >> 8),
                                                                        (byte)(rawAddress & 0xFF)});
        }

        /// <summary>
        /// Each of the four 32-bit words is unpacked least significant byte first, the reverse of
        /// addIPv4, so addr1 = 0x04030201 yields the leading bytes 01 02 03 04. The words are taken
        /// in order from addr1 to addr4, giving the 16 bytes that make IPAddress build an IPv6
        /// address.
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
