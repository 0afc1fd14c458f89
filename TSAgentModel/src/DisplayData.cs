/*
 * Builds a flat display row from one session record and one server update record. It copies the
 * session fields, the server address, the source IP and the binding status. It then turns the open
 * TCP and UDP port counts into whole-number percentages of the session's port range. The
 * constructor reads both arguments directly, so either being null throws NullReferenceException.
 */
using Microsoft.Win32;
using System;

namespace TSAgentModel
{
    public class DisplayData
    {
        public int SessionID { get; set; }
        public string Username { get; set; }
        public string UserDomainName { get; set; }
        public int StartPort { get; set; }
        public int EndPort { get; set; }
        public TSADataStructureStatus Status { get; set; }

        public TSADataStructureStatus FMCStatus { get; set; } = TSADataStructureStatus.STATUS_NOT_UPDATED;
        public TSADataStructureStatus KLDStatus { get; set; } = TSADataStructureStatus.STATUS_NOT_UPDATED;

        public DateTime LogOnDateTime { get; set; }
        public string PortRange { get; set; }

        public string RESTAPIServerID { get; set; }
        public string SourceIpAddress { get; set; }
        public string ConnectionStatus { get; set; }
        public string StatusMessage { get; set; }

        public string TCPPortsUsage { get; set; }
        public string UDPPortsUsage { get; set; }
        public bool restreamFMC { get; set; }



        public DisplayData(TSAgentUserSessionInfo TSAgentUserSessionInfo, FMCUpdateInfo FMCUpdateInfo)
        {
            restreamFMC = false;
            this.SessionID = TSAgentUserSessionInfo.SessionID;
            this.Username = TSAgentUserSessionInfo.Username;
            this.UserDomainName = TSAgentUserSessionInfo.UserDomainName;
            this.StartPort = TSAgentUserSessionInfo.StartPort;
            this.EndPort = TSAgentUserSessionInfo.EndPort;
            this.Status = TSAgentUserSessionInfo.Status;

            this.FMCStatus = TSAgentUserSessionInfo.FMCStatus;
            this.KLDStatus = TSAgentUserSessionInfo.KLDStatus;

            this.LogOnDateTime = TSAgentUserSessionInfo.LogOnDateTime;
            this.PortRange = TSAgentUserSessionInfo.PortRange;

            // RESTAPIServerID stays null when the update has no server entry; the other update
            // fields are copied even when they are null.
            if(FMCUpdateInfo.FMCInfo != null)
                this.RESTAPIServerID = FMCUpdateInfo.FMCInfo.IPAddress;
            this.SourceIpAddress = FMCUpdateInfo.SourceIp;
            this.ConnectionStatus = FMCUpdateInfo.UserBindingStatus;
            this.StatusMessage = FMCUpdateInfo.UserBindingStatusMessage;

            // The range counts both ends: StartPort 1000 and EndPort 1999 give 1000 ports.
            var totalports = EndPort - StartPort + 1;
            // The division is done in decimal, so Math.Round rounds the percentage: 7 open of 1000
            // gives 0.7, shown as 1. A zero range throws DivideByZeroException.
            var TCPPortsUsageValue = (int)Math.Round((decimal)(100 * TSAgentUserSessionInfo.openTCPPorts) / totalports);
            // Math.Round on decimal rounds halves to even, so 5 open ports of 1000 (0.5) show as 0
            // and 15 of 1000 (1.5) show as 2.
            var UDPPortsUsageValue = (int)Math.Round((decimal)(100 * TSAgentUserSessionInfo.openUDPPorts) / totalports);

            // Stored as plain number strings with no percent sign.
            this.TCPPortsUsage = TCPPortsUsageValue.ToString();
            this.UDPPortsUsage = UDPPortsUsageValue.ToString();
        }
    
    }
    
}
