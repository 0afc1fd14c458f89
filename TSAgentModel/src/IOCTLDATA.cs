/*
 * One value-type record holding a security key Guid, a command, a session id, a port range and a
 * return code.
 */
using System;

namespace TSAgentModel
{
    public struct IOCTLDATA
    {
        public Guid securityKey { get; set; }
        public IOCTLcommand command { get; set; }
        public Int32 sessionID { get; set; }
        public Int32 portRangeStart { get; set; }
        public Int32 portRangeEnd { get; set; }
        public Int32 returnCode { get; set; }
    }
}
