/*
 * List of ProcessInfo entries written under the XML root name ProcessTable.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TSAgentModel
{
    [XmlRootAttribute("ProcessTable")]
    public class Processes : List<ProcessInfo>
    {
        public Processes()
        {

        }

    }
}
