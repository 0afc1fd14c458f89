/*
 * Declares notifications for allocating and releasing a port range for a user session, each
 * returning a session info, plus initialize, resync and clean operations.
 */
using TSAgentModel;
using TSAgentService.util;

namespace TSAgentService.notifier
{
    internal interface IDeviceNotifier
    {
        void Initialize();
        TSAgentUserSessionInfo AllocatePortRangeNotify(TSAgentUserSessionInfo AvailableUserSession);
        TSAgentUserSessionInfo ReleasePortRangeNotify(TSAgentUserSessionInfo AvailableUserSession);
        void ReSync();
        void Clean();
    }
}
