/*
 * Timestamped snapshot of the session list. The constructor keeps the passed list reference, so
 * later changes to that list also show up in the backup.
 */
using System;
using System.Collections.Generic;

namespace TSAgentModel
{
    public class TSAgentBackup
    {
        public DateTime BackupDateTime { get; set; }
        public List<TSAgentUserSessionInfo> TSAgentDataStructure { get; set; }

        public TSAgentBackup()
        {
            
        }

        public TSAgentBackup(DateTime BackupDateTime, List<TSAgentUserSessionInfo> TSAgentDataStructure)
        {
            this.BackupDateTime = BackupDateTime;
            this.TSAgentDataStructure = TSAgentDataStructure;
        }

    }
}
