/*
 * List of session records written under the XML root name Sessions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TSAgentModel
{
    [XmlRootAttribute("Sessions")]
    public class Sessions : List<TSAgentUserSessionInfo>
    {
        public Sessions()
        {
        }

    }
}
