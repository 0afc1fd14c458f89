/*
 * Data-contract types for the result of a role check: a flag saying whether the caller
 * authenticated, and a userAuthentication that holds a name and a details object with tenant id,
 * tenant name and roles. TenantUserRoles is one string, not a list. The constructor stores both
 * arguments as given, so userAuthentication may be null.
 */
using System;
using System.Runtime.Serialization;

namespace TSAgentModel
{
    [DataContract]
    public class CDORoleValidationResponse
    {
        [DataMember]
        public Boolean authenticated { set; get; }
        [DataMember]
        public userAuthentication userAuthentication { set; get; }

        public CDORoleValidationResponse(Boolean authenticated, userAuthentication userAuthentication)
        {
            this.authenticated = authenticated;
            this.userAuthentication = userAuthentication;
        }
        
    }

    [DataContract]
    public class userAuthentication
    {
        [DataMember]
        public details details { set; get; }
        [DataMember]
        public String name { set; get; }
    }

    [DataContract]
    public class details
    {
        [DataMember]
        public String TenantUid { set; get; }
        [DataMember]
        public String TenantName { set; get; }
        [DataMember]
        public String TenantUserRoles { set; get; }

    }
}
