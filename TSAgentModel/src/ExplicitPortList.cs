/*
 * A list of ExplicitPort entries whose XML root element is ExplicitPortList.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TSAgentModel
{
    [XmlRootAttribute("ExplicitPortList")]
    public class ExplicitPortList : List<ExplicitPort>
    {
        public ExplicitPortList()
        {

        }

    }
}
