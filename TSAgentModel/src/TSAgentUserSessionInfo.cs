/*
 * One user session record: identity, port range, status values, open port counts and per-protocol
 * Port lists. XmlSerializer saves it inside lists such as Sessions and TSAgentData, and
 * DisplayData turns it into a display row. FMCURLs is skipped by XmlSerializer. FMCStatus,
 * KLDStatus and PortRange carry IgnoreDataMember, which affects only data-contract serializers,
 * not XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TSAgentModel
{
    public class TSAgentUserSessionInfo
    {
        public int SessionID { get; set; }
        public String Username { get; set; }
        public String UserDomainName { get; set; }
        public int StartPort { get; set; }
        public int EndPort { get; set; }
        public TSADataStructureStatus Status { get; set; }
        [XmlIgnore]
        public List<FMCUpdateInfo> FMCURLs { get; set; }
        [IgnoreDataMember]
        public TSADataStructureStatus FMCStatus { get; set; } = TSADataStructureStatus.STATUS_NOT_UPDATED;
        [IgnoreDataMember]
        public TSADataStructureStatus KLDStatus { get; set; } = TSADataStructureStatus.STATUS_NOT_UPDATED;
        public DateTime LogOnDateTime { get; set; }
        [IgnoreDataMember]
        public String PortRange { get; set; }
        public Boolean isActive { get; set; }
        public int portsCount { get; set; }
        public List<Port> tcp { get; set; }
        public List<Port> udp { get; set; }
        public int openTCPPorts { get; set; }
        public int openUDPPorts { get; set; }

        /// <summary>
        /// Leaves every field at its default: ports are 0, lists are null and statuses are
        /// STATUS_NOT_UPDATED.
        /// </summary>
        public TSAgentUserSessionInfo()
        {
        }

        /// <summary>
        /// DisplayData divides by EndPort - StartPort + 1, so an EndPort one below StartPort makes
        /// that zero and throws.
        /// </summary>
        public TSAgentUserSessionInfo(int StartPort, int EndPort)
        {
            this.StartPort = StartPort;
            this.EndPort = EndPort;
        }

        public TSAgentUserSessionInfo(int SessionID, int StartPort, int EndPort)
        {
            this.SessionID = SessionID;
            this.StartPort = StartPort;
            this.EndPort = EndPort;
        }

        public TSAgentUserSessionInfo(int SessionID, int StartPort, int EndPort, int openTCPPorts, int openUDPPorts, Boolean isActive)
        {
            this.SessionID = SessionID;
            this.StartPort = StartPort;
            this.EndPort = EndPort;
            this.openTCPPorts = openTCPPorts;
            this.openUDPPorts = openUDPPorts;
            this.isActive = isActive;

        }

        /// <summary>
        /// The only constructor that creates the tcp and udp lists, both empty; every other
        /// constructor leaves them null.
        /// </summary>
        public TSAgentUserSessionInfo(int SessionID, Boolean isActive, int portsCount, int StartPort, int EndPort)
        {
            this.SessionID = SessionID;
            this.isActive = isActive;
            this.portsCount = portsCount;
            this.StartPort = StartPort;
            this.EndPort = EndPort;

            this.tcp = new List<Port>();
            this.udp = new List<Port>();
        }

    }
}
