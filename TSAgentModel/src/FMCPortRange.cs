/*
 * Data-contract port range that FMCUserIdentity carries as srcPatRange: the user's start and end,
 * plus a separate range start value, all set by the constructor.
 */
using System.Runtime.Serialization;

namespace TSAgentModel
{
    [DataContract]
    public class FMCPortRange
    {
        [DataMember]
        public int userPatStart { get; set; }
        [DataMember]
        public int userPatEnd { get; set; }
        [DataMember]
        public int patRangeStart { get; set; }

        public FMCPortRange(int userPatStart, int userPatEnd, int patRangeStart)
        {
            this.userPatStart = userPatStart;
            this.userPatEnd = userPatEnd;
            this.patRangeStart = patRangeStart;
        }

    }
}
