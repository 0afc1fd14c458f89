/*
 * Forwards each service event to every device manager in the list's order. For allocation and
 * release, the first manager that throws stops the rest: the failure is logged, not rethrown, and
 * the same session object is returned. Initialize, ReSync and Clean catch nothing, so a throwing
 * manager stops the remaining ones, and the exception goes back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using TSAgentModel;
using TSAgentModel.util;
using TSAgentService.manager;

namespace TSAgentService.notifier
{
    /// <summary>
    /// Passes each session and settings event to the device managers, in the order given (the
    /// driver first, then the servers).
    /// </summary>
    class DeviceNotifier : IDeviceNotifier
    {
        private List<IDeviceManager> DeviceManagers;
        private ITSAgentLogger TSAgentLogger;

        public DeviceNotifier(ITSAgentLogger TSAgentLogger, List<IDeviceManager> DeviceManagers)
        {
            this.TSAgentLogger = TSAgentLogger;
            this.DeviceManagers = DeviceManagers;
        }

        public void Initialize()
        {
            // Exceptions reach TSAgentService.Initialize, which logs them and leaves the agent
            // uninitialized.
            DeviceManagers.ForEach(x => x.Connect());
        }

        public TSAgentUserSessionInfo AllocatePortRangeNotify(TSAgentUserSessionInfo AvailableUserSession)
        {
            try
            {
                // If the driver manager throws, the servers after it in the list are never told
                // about this session.
                DeviceManagers.ForEach(x => x.CreatePortRange(AvailableUserSession));
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_COMPLETED_ALLOCATION_NOTIFY, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId), EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_ALLOCATION_FAILED_NOTIFY, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId, e.ToString()), EventLogEntryType.Error);
            }
            return AvailableUserSession;
        }

        public TSAgentUserSessionInfo ReleasePortRangeNotify(TSAgentUserSessionInfo AvailableUserSession)
        {
            try
            {
                // As with allocation, a failure at one manager means the ones after it are not
                // told of the release, and the caller still goes on to free the slot.
                DeviceManagers.ForEach(x => x.DeletePortRange(AvailableUserSession));
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_COMPLETED_RELEASE_NOTIFY, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId), EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_RELEASE_FAILED_NOTIFY, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId, e.ToString()), EventLogEntryType.Error);
            }
            return AvailableUserSession;
        }

        public void ReSync()
        {
            DeviceManagers.ForEach(x => x.HandleConfigChange());
        }

        public void Clean()
        {
            DeviceManagers.ForEach(x => x.CleanConfigurations());
        }
    }
}
