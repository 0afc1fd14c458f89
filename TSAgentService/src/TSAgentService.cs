/*
 * Runs as a Windows service that splits a configured block of ports into fixed per-session slots
 * and tells the driver and server managers which logged-on user holds which slot. OnStart reads
 * the settings and builds the slot list, then Initialize, on a background thread, connects the
 * managers, assigns slots to sessions already logged on and starts the pipe server. After that,
 * logon and logoff events fill and free slots, and address changes on the configured adapter
 * update the settings and resync the managers. TSAgentData is the lock shared with the pipe
 * server, and its TSAgentInitialized flag holds session events back until Initialize has synced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using TSAgentModel;
using TSAgentModel.handler.impl;
using TSAgentModel.util;
using TSAgentService.manager;
using TSAgentService.manager.impl;
using TSAgentService.notifier;
using TSAgentService.util;
using TSAgentService.win32;

namespace TSAgentService
{
    /// <summary>
    /// The agent service: gives each user session its own port range and tells the driver and the
    /// management servers about it.
    /// </summary>
    class TSAgentService : ServiceBase
    {
        /// <summary>
        /// Set in OnStart and null until then; every change to the slot list or the settings
        /// happens while holding a lock on this object.
        /// </summary>
        internal TSAgentData TSAgentData;
        private ITSAgentLogger TSAgentLogger;
        private TSAgentServiceLocator TSAgentServiceLocator;
        private IDeviceNotifier DeviceNotifier;
        private IWindowsSessionRequestHandler WindowsSessionRequestHandler;
        private WinNICInfoRequestHandler WinNICInfoRequestHandler;
        private TSAgentPipeServer TSAgentPipeServer;

        public TSAgentService()
        {
            ServiceName = TSAConstants.TSAgent;
            // Without this flag the service control manager would not call OnSessionChange.
            CanHandleSessionChangeEvent = true;
            // Automatic start and stop entries are turned off; the service writes its own entries
            // through TSAgentLogger.
            AutoLog = false;
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                // The event source must exist before the logger's EventLog can write under it.
                if (!EventLog.SourceExists(TSAConstants.TSAgent))
                {
                    EventLog.CreateEventSource(TSAConstants.TSAgent, TSAConstants.LOG_NAME);
                }
                TSAgentLogger Logger = new TSAgentLogger(new EventLog(TSAConstants.LOG_NAME) { Source = TSAConstants.TSAgent });
                TSAgentLogger = Logger;
                TSAgentServiceLocator = new TSAgentServiceLocator();
                // AddService takes its key from the declared type, so the logger is stored under
                // TSAgentLogger and not under the interface.
                TSAgentServiceLocator.AddService(Logger);

                TSAgentServiceConfiguration Config = new ServiceConfigData(TSAgentServiceLocator).LoadRegistryData();
                // One slot a user session, each holding the next UserRange ports after UserStart.
                List<TSAgentUserSessionInfo> Slots = new List<TSAgentUserSessionInfo>();
                // Example: with UserStart 2024, UserRange 200 and MaxUsers 3 the slots are
                // 2024–2223, 2224–2423 and 2424–2623. If MaxUsers is not positive, the list stays
                // empty and every logon later logs that the ranges ran out.
                for (int i = 0; i < Config.MaxUsers; i++)
                {
                    int StartPort = Config.UserStart + i * Config.UserRange;
                    Slots.Add(new TSAgentUserSessionInfo(StartPort, StartPort + Config.UserRange - 1));
                }
                TSAgentData = new TSAgentData() { TSAgentServiceConfiguration = Config, TSAgentDataStructure = Slots, TSAgentLogger = Logger };
                TSAgentServiceLocator.AddService(TSAgentData);
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_TSA_DATA_STRUCTURE_SIZE, Slots.Count), EventLogEntryType.Information);
                // Connecting to the servers may take long, so it runs beside the service control manager.
                new Thread(Initialize) { IsBackground = true }.Start();
            }
            catch (Exception e)
            {
                // The logger may not exist yet if the failure came before it was made. OnStart
                // swallows the error, so the service still reports as started, but Initialize
                // never runs.
                TSAgentLogger?.WriteLog(String.Format(TSAConstants.ERR_MSG_ON_START_EXCEPTION, e.ToString()), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// The order matters: the managers connect before any range is sent. The sync and the flag
        /// are set under one lock, so a session event cannot slip in between them. If anything here
        /// throws, the flag stays false and every later session event is only logged as a warning.
        /// </summary>
        private void Initialize()
        {
            try
            {
                KLDManager KLDManager = new KLDManager(TSAgentServiceLocator);
                FMCManager FMCManager = new FMCManager(TSAgentServiceLocator);
                DeviceNotifier = new DeviceNotifier(TSAgentLogger, new List<IDeviceManager> { KLDManager, FMCManager });
                WindowsSessionRequestHandler = new WindowsSessionRequestHandler(TSAgentServiceLocator);
                // The locator makes this handler on first request if none was added.
                WinNICInfoRequestHandler = TSAgentServiceLocator.GetService<WinNICInfoRequestHandler>();
                DeviceNotifier.Initialize();
                lock (TSAgentData)
                {
                    SyncSessions();
                    TSAgentData.TSAgentInitialized = true;
                }
                // Subscribed only after DeviceNotifier exists and the first sync is done, so the
                // handler never runs against a half-built state.
                NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                TSAgentPipeServer = new TSAgentPipeServer(TSAgentData, KLDManager, FMCManager);
                TSAgentPipeServer.Start();
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_SERVICE_INITIALIZE_EXCEPTION, e.ToString()), EventLogEntryType.Error);
            }
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            // TSAgentData is null before OnStart has set it or when OnStart failed before that
            // point, and locking on null would throw.
            if (TSAgentData == null)
            {
                return;
            }
            lock (TSAgentData)
            {
                if (!TSAgentData.TSAgentInitialized)
                {
                    // An event dropped here is not replayed. A session that logs on before the
                    // sync is still caught by SyncSessions, but one that logs off is not seen.
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.WARN_TSAGENT_NOT_INITIALIZED_YET, changeDescription.SessionId, changeDescription.Reason), EventLogEntryType.Warning);
                    return;
                }
                if (changeDescription.Reason == SessionChangeReason.SessionLogon)
                {
                    // The WTS server handle lives only for this one logon and is closed in the
                    // finally block even if SessionLogon throws.
                    IntPtr Server = WindowsSessionRequestHandler.WTSOpenServer(Environment.MachineName);
                    try
                    {
                        SessionLogon(Server, changeDescription.SessionId);
                    }
                    finally
                    {
                        WindowsSessionRequestHandler.WTSCloseServer(Server);
                    }
                }
                else if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
                {
                    // All other reasons, such as lock, unlock, connect and disconnect, are
                    // ignored, so a slot stays held until logoff.
                    SessionLogoff(changeDescription.SessionId);
                }
            }
        }

        protected override void OnStop()
        {
            // The handlers go first, then the flag is cleared under the lock, so a session event
            // waiting on that lock returns with a warning instead of reaching managers that are
            // being cleaned.
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            TSAgentPipeServer?.Stop();
            // If Initialize failed before DeviceNotifier was set, there is nothing to clean.
            if (TSAgentData != null && DeviceNotifier != null)
            {
                lock (TSAgentData)
                {
                    TSAgentData.TSAgentInitialized = false;
                    DeviceNotifier.Clean();
                }
            }
        }

        /// <summary>
        /// Gives a range to each session already logged on.
        /// </summary>
        private void SyncSessions()
        {
            // Runs under the TSAgentData lock taken by Initialize. A failed enumeration is logged,
            // and initialization goes on with no session assigned.
            IntPtr Server = IntPtr.Zero;
            IntPtr SessionInfo = IntPtr.Zero;
            int Count = 0;
            try
            {
                Server = WindowsSessionRequestHandler.WTSOpenServer(Environment.MachineName);
                if (WindowsSessionRequestHandler.WTSEnumerateSessions(Server, ref SessionInfo, ref Count) == 0)
                {
                    // The parameterless Win32Exception takes its message from the last Win32 error
                    // code.
                    throw new Win32Exception();
                }
                // The enumeration fills one native array, so element i is read at SessionInfo + i
                // × Size.
                int Size = Marshal.SizeOf(typeof(TSAWin32.WTS_SESSION_INFO));
                for (int i = 0; i < Count; i++)
                {
                    TSAWin32.WTS_SESSION_INFO Info = (TSAWin32.WTS_SESSION_INFO)Marshal.PtrToStructure(SessionInfo + i * Size, typeof(TSAWin32.WTS_SESSION_INFO));
                    // Every enumerated session is passed on; SessionLogon itself skips those with
                    // no user name.
                    SessionLogon(Server, Info.SessionID);
                }
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_WTS_ENUMERATE_SESSION_EXCEPTION, e.ToString()), EventLogEntryType.Error);
            }
            finally
            {
                // Only what was actually obtained is freed or closed, because either call before
                // it may have failed.
                if (SessionInfo != IntPtr.Zero)
                {
                    WindowsSessionRequestHandler.WTSFreeMemory(SessionInfo);
                }
                if (Server != IntPtr.Zero)
                {
                    WindowsSessionRequestHandler.WTSCloseServer(Server);
                }
            }
        }

        /// <summary>
        /// Gives the first free range to a session that holds a user and is not served yet.
        /// </summary>
        private void SessionLogon(IntPtr Server, int SessionID)
        {
            try
            {
                // An empty name, including the empty string QuerySessionInformation returns on
                // failure, means no user. A session that already holds a slot is skipped, so the
                // sync and a logon event for the same session never give it two ranges.
                String Username = QuerySessionInformation(Server, SessionID, TSAWin32.WTS_INFO_CLASS.WTSUserName);
                if (string.IsNullOrEmpty(Username) || TSAgentData.TSAgentDataStructure.Exists(x => x.SessionID == SessionID && x.Status != TSADataStructureStatus.STATUS_NOT_ASSIGNED))
                {
                    return;
                }
                String DomainName = QuerySessionInformation(Server, SessionID, TSAWin32.WTS_INFO_CLASS.WTSDomainName);
                String DNSDomainName;
                try
                {
                    // If the domain lookup fails, the session gets no slot and is not retried
                    // until its next logon.
                    DNSDomainName = WindowsSessionRequestHandler.GetDomainInfo(DomainName);
                }
                catch (Exception)
                {
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_GET_DOMAIN_INFO_EXCEPTION, SessionID, DomainName), EventLogEntryType.Error);
                    return;
                }
                // Takes the first free slot in list order, which is the lowest free range.
                // Example: if the 2024–2223 slot was freed by a logoff, the next user gets it
                // back.
                TSAgentUserSessionInfo Session = TSAgentData.TSAgentDataStructure.Find(x => x.Status == TSADataStructureStatus.STATUS_NOT_ASSIGNED);
                if (Session == null)
                {
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_USER_SESSIONS_RUNNING_OUT, SessionID), EventLogEntryType.Error);
                    return;
                }
                Session.SessionID = SessionID;
                Session.Username = Username;
                Session.UserDomainName = DNSDomainName;
                Session.LogOnDateTime = DateTime.Now;
                // The slot is marked assigned before the managers are told.
                // AllocatePortRangeNotify only logs manager failures, so the slot stays assigned
                // even if the driver or a server refused it.
                Session.Status = TSADataStructureStatus.CREATE_SUCCESS;
                DeviceNotifier.AllocatePortRangeNotify(Session);
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_USER_LOGON_INFO, Session.LogOnDateTime, SessionID, Username, DNSDomainName, Session.StartPort, Session.EndPort), EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_PORT_RANGE_ALLOCATE_SESSION_EXCEPTION, SessionID, e.ToString()), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Releases the session's range; its slot is free again.
        /// </summary>
        private void SessionLogoff(int SessionID)
        {
            // A logoff for a session that holds no slot, for example one that was never assigned,
            // is ignored.
            int Index = TSAgentData.TSAgentDataStructure.FindIndex(x => x.SessionID == SessionID && x.Status != TSADataStructureStatus.STATUS_NOT_ASSIGNED);
            if (Index < 0)
            {
                return;
            }
            TSAgentUserSessionInfo Session = TSAgentData.TSAgentDataStructure[Index];
            // The managers are told while the slot still carries the user's data; only then is it
            // reset.
            DeviceNotifier.ReleasePortRangeNotify(Session);
            TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_USER_LOGOFF_INFO, DateTime.Now, SessionID, Session.Username, Session.UserDomainName, Session.StartPort, Session.EndPort), EventLogEntryType.Information);
            // The slot is replaced by a fresh one with the same bounds, built like those in
            // OnStart, so no session data carries over to the next user.
            TSAgentData.TSAgentDataStructure[Index] = new TSAgentUserSessionInfo(Session.StartPort, Session.EndPort);
        }

        /// <summary>
        /// Returns an empty string when the query fails. Otherwise it copies the native string and
        /// frees the WTS buffer before returning.
        /// </summary>
        private String QuerySessionInformation(IntPtr Server, int SessionID, TSAWin32.WTS_INFO_CLASS InfoClass)
        {
            IntPtr Buffer;
            uint BytesReturned;
            if (!WindowsSessionRequestHandler.WTSQuerySessionInformation(Server, (uint)SessionID, InfoClass, out Buffer, out BytesReturned))
            {
                return "";
            }
            try
            {
                return Marshal.PtrToStringAuto(Buffer);
            }
            finally
            {
                WindowsSessionRequestHandler.WTSFreeMemory(Buffer);
            }
        }

        /// <summary>
        /// When the configured adapter's addresses or MAC change, the settings take the new values
        /// and the managers resync.
        /// </summary>
        private void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            // Raised on a thread owned by NetworkChange and possibly many times for one change.
            // The comparison below lets only a real change through, and the catch keeps any
            // exception from going back into the event source.
            try
            {
                TSAgentServiceConfiguration Config = TSAgentData.TSAgentServiceConfiguration;
                Dictionary<string, string> IPs = WinNICInfoRequestHandler.GetIPsByNICName(Config.NicName, TSAgentLogger);
                // A null result is taken as no information for the adapter, and the settings are
                // left as they are.
                if (IPs == null)
                {
                    return;
                }
                String IPv4, IPv6;
                // The dictionary is keyed by AddressFamily names; a missing family leaves the
                // value null.
                IPs.TryGetValue(AddressFamily.InterNetwork.ToString(), out IPv4);
                IPs.TryGetValue(AddressFamily.InterNetworkV6.ToString(), out IPv6);
                String MACAddress = WinNICInfoRequestHandler.GetMACByNICName(Config.NicName);
                // Null and empty count as equal, so an adapter with no IPv6 address does not look
                // changed against an empty stored value.
                if ((IPv4 ?? "") == (Config.IPv4Address ?? "") && (IPv6 ?? "") == (Config.IPv6Address ?? "") && (MACAddress ?? "") == (Config.MACAddress ?? ""))
                {
                    return;
                }
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_CHANGE_IN_IP, Config.NicName, Config.MACAddress, Config.IPv4Address, Config.IPv6Address, MACAddress, IPv4, IPv6), EventLogEntryType.Information);
                lock (TSAgentData)
                {
                    // Only the settings held in memory change; nothing here writes them back to
                    // the registry. Holding the lock keeps session events from running in the
                    // middle of the resync.
                    Config.IPv4Address = IPv4;
                    Config.IPv6Address = IPv6;
                    Config.MACAddress = MACAddress;
                    DeviceNotifier.ReSync();
                }
            }
            catch (Exception ex)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FATAL_EXCEPTION, ex.ToString()), EventLogEntryType.Error);
            }
        }
    }
}
