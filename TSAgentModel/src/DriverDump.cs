/*
 * XML root DriverDump, grouping the session, process and explicit-port tables. The parameterless
 * constructor exists for XmlSerializer, which needs one to deserialize, and it leaves all three
 * tables null.
 */
using System.Xml.Serialization;

namespace TSAgentModel
{
    [XmlRootAttribute("DriverDump")]
    public class DriverDump
    {
        public Sessions Sessions { get; set; }
        public Processes Processes { get; set; }
        public ExplicitPorts ExplicitPorts { get; set; }

        public DriverDump(Sessions Sessions, Processes Processes, ExplicitPorts ExplicitPorts)
        {
            this.Sessions = Sessions;
            this.Processes = Processes;
            this.ExplicitPorts = ExplicitPorts;
        }

        public DriverDump()
        {
        }
    }
}
