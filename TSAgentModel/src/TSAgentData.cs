/*
 * XML document with the root SessionInfo, holding the service configuration, the session list and
 * two flags. The resync flag, the logger and the session queue are marked XmlIgnore, so they are
 * not saved. After loading they come back at their defaults, which is null for the logger and the
 * queue.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TSAgentModel.util;

namespace TSAgentModel
{
    [XmlRootAttribute("SessionInfo")]
    public class TSAgentData
    {
        public TSAgentServiceConfiguration TSAgentServiceConfiguration { get; set; }
        public List<TSAgentUserSessionInfo> TSAgentDataStructure { get; set; }
        [XmlIgnore]
        public Boolean IsReSyncRequired { get; set; }
        [XmlIgnore]
        public ITSAgentLogger TSAgentLogger { get; set; }
        [XmlIgnore]
        public Queue<TSAgentUserSessionInfo> TSAgentDataStructureQueue { get; set; }
        public Boolean IgnoreFMCExceptionHandling { get; set; }
        public Boolean TSAgentInitialized { get; set; }

        public TSAgentData()
        {
        }
    }
}
