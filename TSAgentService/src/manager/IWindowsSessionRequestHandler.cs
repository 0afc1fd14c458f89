/*
 * Puts the Windows Terminal Services session calls and domain-name lookups behind one interface,
 * so an implementation can forward them to the native API or supply other behaviour.
 */
using System;
using TSAgentModel;
using TSAgentService.win32;
using static TSAgentService.win32.TSAWin32;

namespace TSAgentService.manager
{
    internal interface IWindowsSessionRequestHandler
    {
        /// <summary>
        /// Under the native API, the buffer returned in ppBuffer must be released with
        /// WTSFreeMemory.
        /// </summary>
        bool WTSQuerySessionInformation(
            IntPtr hServer,
            uint sessionId,
            TSAWin32.WTS_INFO_CLASS wtsInfoClass,
            out IntPtr ppBuffer,
            out uint pBytesReturned);
        string GetDomainInfo(string ShortDomainName);
        string GetDomainInfoByUsername(string Username);

        /// <summary>
        /// Under the native API, the handle this returns is closed with WTSCloseServer.
        /// </summary>
        IntPtr WTSOpenServer(string pServerName);
        void WTSCloseServer(IntPtr hServer);
        void WTSFreeMemory(IntPtr pMemory);
        int WTSEnumerateSessions(IntPtr hServer, ref IntPtr ppSessionInfo, ref int pCount);
    }
}
