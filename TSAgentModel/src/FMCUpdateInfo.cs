/*
 * Links a session to one server through a binding URL, a binding status and message, a source IP
 * and the server entry. DisplayData reads all of these except the URL, and checks FMCInfo for null
 * before reading its IPAddress. The empty constructor leaves every field null.
 */
using System;

namespace TSAgentModel
{
    public class FMCUpdateInfo
    {
        public string UserBindingURL { get; set; }
        public string UserBindingStatus { get; set; }
        public string UserBindingStatusMessage { get; set; }
        public string SourceIp { get; set; }

        public FMCInfo FMCInfo { get; set; }

        public FMCUpdateInfo()
        {

        }
        public FMCUpdateInfo(String UserBindingURL, FMCInfo FMCInfo, String SourceIp, string UserBindingStatus, string UserBindingStatusMessage)
        {

            this.UserBindingURL = UserBindingURL;
            this.FMCInfo = FMCInfo;
            this.SourceIp = SourceIp;
            this.UserBindingStatus = UserBindingStatus;
            this.UserBindingStatusMessage = UserBindingStatusMessage;

        }
    }
}
