/*
 * Declares the wtsapi32 and netapi32 entry points, with the enums and structs they marshal, that
 * list terminal sessions, read facts about each one and look up a domain controller. GetDomainInfo
 * is the only method with a body. It calls DsGetDcName, turns a nonzero result into a
 * Win32Exception, copies the returned structure into managed memory and then frees the native
 * buffer with NetApiBufferFree.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace TSAgentService.win32
{
    /// <summary>
    /// Terminal services (wtsapi32) and domain (netapi32) calls the service uses to find the
    /// sessions and their users.
    /// </summary>
    public class TSAWin32
    {
        /// <summary>
        /// DsGetDcName flag that asks for names in DNS form, so DomainName comes back as a DNS name
        /// rather than a flat name.
        /// </summary>
        public const uint DS_RETURN_DNS_NAME = 0x40000000;

        /// <summary>
        /// The members have no explicit values, so each one's position is the number passed to
        /// WTSQuerySessionInformation, starting at 0. Inserting or reordering members changes which
        /// fact is queried.
        /// </summary>
        public enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }

        /// <summary>
        /// Position again sets the value: WTSActive is 0 and WTSInit is 9, matching the native
        /// connect states.
        /// </summary>
        public enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        /// <summary>
        /// Field order must match the native layout. With CharSet.Auto and LPTStr, the strings
        /// marshal as wide characters on Windows NT.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WTS_SESSION_INFO
        {
            public int SessionID;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// Field order must match the native structure. The Guid is held inline as 16 bytes, not as
        /// a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DOMAIN_CONTROLLER_INFO
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DomainControllerName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DomainControllerAddress;
            public uint DomainControllerAddressType;
            public Guid DomainGuid;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DomainName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DnsForestName;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DcSiteName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string ClientSiteName;
        }

        /// <summary>
        /// On success the buffer in ppBuffer belongs to the caller and is released with
        /// WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr WTSOpenServer(string pServerName);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSCloseServer(IntPtr hServer);

        [DllImport("wtsapi32.dll")]
        public static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// Returns nonzero on success. ppSessionInfo then points to pCount WTS_SESSION_INFO
        /// entries, which are released with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version, ref IntPtr ppSessionInfo, ref int pCount);

        /// <summary>
        /// Returns 0 on success and otherwise a Win32 error code directly, so SetLastError is not
        /// needed.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Auto)]
        public static extern int DsGetDcName(string ComputerName, string DomainName, IntPtr DomainGuid, string SiteName, uint Flags, out IntPtr pDOMAIN_CONTROLLER_INFO);

        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr Buffer);

        /// <summary>
        /// Returns the DNS name of the domain known by its short (NetBIOS) name; throws a
        /// Win32Exception when no domain controller answers for it.
        /// </summary>
        public static string GetDomainInfo(string ShortDomainName)
        {
            IntPtr pDCI = IntPtr.Zero;
            // A null computer name and a null site name make the lookup run from the local
            // computer and its site.
            int Result = DsGetDcName(null, ShortDomainName, IntPtr.Zero, null, DS_RETURN_DNS_NAME, out pDCI);
            if (Result != 0)
            {
                throw new Win32Exception(Result);
            }
            try
            {
                // PtrToStructure copies the strings into managed memory, so DomainName stays valid
                // after the buffer is freed below.
                DOMAIN_CONTROLLER_INFO DCI = (DOMAIN_CONTROLLER_INFO)Marshal.PtrToStructure(pDCI, typeof(DOMAIN_CONTROLLER_INFO));
                return DCI.DomainName;
            }
            finally
            {
                // The finally block frees the buffer even when marshalling throws.
                NetApiBufferFree(pDCI);
            }
        }
    }
}
