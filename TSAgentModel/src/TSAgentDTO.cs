/*
 * Wraps a session list for transfer; the constructor stores the list reference itself, not a copy.
 */
using System.Collections.Generic;

namespace TSAgentModel
{
    public class TSAgentDTO
    {
        public List<TSAgentUserSessionInfo> TSAgentDataStructure { get; set; }

        public TSAgentDTO()
        {
            
        }

        public TSAgentDTO(List<TSAgentUserSessionInfo> TSAgentDataStructure)
        {
            this.TSAgentDataStructure = TSAgentDataStructure;
        }

    }
}
