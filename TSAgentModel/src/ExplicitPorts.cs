/*
 * Groups explicit ports into four lists, split by TCP or UDP and by IPv4 or IPv6. The constructor
 * stores the given list references as they are, nulls included. The empty constructor is there for
 * XmlSerializer.
 */
using System.Xml.Serialization;

namespace TSAgentModel
{
    [XmlRootAttribute("ExplicitPorts")]
    public class ExplicitPorts
    {
        public ExplicitPortList TCPIPv4 { get; set; }
        public ExplicitPortList TCPIPv6 { get; set; }
        public ExplicitPortList UDPIPv4 { get; set; }
        public ExplicitPortList UDPIPv6 { get; set; }

        public ExplicitPorts(ExplicitPortList TCPIPv4, ExplicitPortList TCPIPv6, ExplicitPortList UDPIPv4, ExplicitPortList UDPIPv6)
        {
            this.TCPIPv4 = TCPIPv4;
            this.TCPIPv6 = TCPIPv6;
            this.UDPIPv4 = UDPIPv4;
            this.UDPIPv6 = UDPIPv6;
        }

        public ExplicitPorts()
        {
            
        }
    }
}
