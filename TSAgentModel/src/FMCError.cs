/*
 * Data-contract shape of an error reply: an error object carrying a category, a severity and a
 * list of messages. Each message holds only a description text, and all values are plain strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TSAgentModel
{
    [DataContract]
    public class FMCError
    {
        [DataMember]
        public FMCErrorInfo error { get; set; }              
    }

    [DataContract]
    public class FMCErrorInfo
    {
        [DataMember]
        public string category { get; set; }

        [DataMember]
        public List<FMCErrorMessage> messages { get; set; }

        [DataMember]
        public string severity { get; set; }
    }

    [DataContract]
    public class FMCErrorMessage
    {
        [DataMember]
        public string description { get; set; }
    }
}
