/*
 * Data-contract user identity record holding the user, domain, source IP, timestamp text and a
 * port range. agentInfo defaults to "TSAgent". id is written only when it is set, because
 * EmitDefaultValue = false drops it while it is null.
 */
using System;
using System.Runtime.Serialization;

namespace TSAgentModel
{
    [DataContract]
    public class FMCUserIdentity
    {
        [DataMember]
        public String user { get; set; }
        [DataMember]
        public String domain { get; set; }
        [DataMember]
        public String srcIpAddress { get; set; }
        [DataMember]
        public String timestamp { get; set; }
        [DataMember]
        public String agentInfo { get; set; } = "TSAgent";
        [DataMember]
        public FMCPortRange srcPatRange { get; set; }
        [DataMember(EmitDefaultValue = false)]
        public String id { get; set; }
        
        public FMCUserIdentity()
        {
        }
        
    }
}
