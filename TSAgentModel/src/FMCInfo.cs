/*
 * Connection settings and state for one server entry. Password is marked XmlIgnore and Status is
 * private, so XmlSerializer writes neither of them. After loading, the password is null and Status
 * is back to FMC_STATUS_TO_BE_CONNECT. Status is read and changed only through GetStatus and
 * SetStatus.
 */
using System;
using System.Xml.Serialization;

namespace TSAgentModel
{
    public class FMCInfo
    {
        public String IPAddress { get; set; }
        public String Port { get; set; }
        public String Username { get; set; }
        [XmlIgnore]
        public String Password { get; set; }
        public String Type { get; set; }
        public String SessionID { get; set; }
        public string BaseURL { get; set; }
        public bool IsConnectionFailureLogged { get; set; }
        public bool IsCDOEnalbed { get; set; }
        public string CDOToken { get; set; }

        private TSADataStructureStatus Status { get; set; } = TSADataStructureStatus.FMC_STATUS_TO_BE_CONNECT;

        public FMCInfo()
        {
            
        }

        public void SetStatus(TSADataStructureStatus Value)
        {
            this.Status = Value;
        }
        public TSADataStructureStatus GetStatus()
        {
            return this.Status;
        }

    }
}
