/*
 * Forwards Windows Terminal Services session, server and memory calls to the TSAWin32 static
 * methods unchanged, so callers can use them through the IWindowsSessionRequestHandler interface.
 * The one method with its own logic resolves a user's DNS domain. It maps the account to its SID,
 * then reads that user's volatile environment from the registry through a registry handler taken
 * from the service locator.
 */
using System;
using System.Security.Principal;

using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;
using TSAgentModel;
using TSAgentService.win32;

using static TSAgentService.win32.TSAWin32;

namespace TSAgentService.manager.impl
{
    class WindowsSessionRequestHandler : IWindowsSessionRequestHandler
    {
        /// <summary>
        /// Set only by the locator constructor, and read only by GetDomainInfoByUsername.
        /// </summary>
        private IRegistryRequestHandler RegistryRequestHandler;
        public WindowsSessionRequestHandler(ITSAgentServiceLocator TSAgentServiceLocator)
        {
            this.RegistryRequestHandler = TSAgentServiceLocator.GetService<RegistryRequestHandler>();
        }
        public WindowsSessionRequestHandler() { }
        public bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned)
        {
            return TSAWin32.WTSQuerySessionInformation(hServer, sessionId, wtsInfoClass, out ppBuffer, out pBytesReturned);
        }

        public string GetDomainInfo(string ShortDomainName)
        {
            return TSAWin32.GetDomainInfo(ShortDomainName);
        }

        public IntPtr WTSOpenServer(string pServerName)
        {
            return TSAWin32.WTSOpenServer(pServerName);
        }

        public void WTSCloseServer(IntPtr hServer)
        {
            TSAWin32.WTSCloseServer(hServer);
        }

        public void WTSFreeMemory(IntPtr pMemory)
        {
            TSAWin32.WTSFreeMemory(pMemory);
        }
        public int WTSEnumerateSessions(IntPtr hServer, ref IntPtr ppSessionInfo, ref int pCount)
        {
            // The second and third arguments are fixed at 0 and 1, so callers supply only the
            // server handle and the two ref outputs.
            return TSAWin32.WTSEnumerateSessions(hServer, 0, 1, ref ppSessionInfo, ref pCount);
        }

        public string GetDomainInfoByUsername(string Username)
        {
            var NTAccount = new NTAccount(Username);
            // Translate throws IdentityNotMappedException when the name cannot be mapped to an
            // account.
            string NTAccountSID = (NTAccount.Translate(typeof(SecurityIdentifier))).ToString();
            // Builds the registry path from the HKEY_USERS prefix, the SID string and the volatile
            // environment suffix, so each user's own hive is read.
            string REGLocation = TSAConstants.REG_LOCATION_HKEY_USERS + NTAccountSID + TSAConstants.REG_LOCATION_VOLATILE_ENV;
            // Reads the USER_DNS_DOMAIN value, with an empty string passed as the default.
            return (string) RegistryRequestHandler.GetRegistry(REGLocation, TSAConstants.USER_DNS_DOMAIN, "");
        }
    }
}
