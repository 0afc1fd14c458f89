/*
 * Declares the operations a device manager exposes: connecting and reconnecting, creating,
 * deleting and listing port ranges keyed by user session, taking a driver data dump, and clearing
 * or reapplying configuration.
 */
using System.Collections.Generic;
using TSAgentModel;
using TSAgentService.util;
using TSAgentService.win32;

namespace TSAgentService.manager
{
    internal interface IDeviceManager
    {
        void Connect();
        void ReConnect();

        void CreatePortRange(TSAgentUserSessionInfo AvailableUserSession);
        void DeletePortRange(TSAgentUserSessionInfo AvailableUserSession);
        void DeleteAllPortRange();
        List<TSAgentUserSessionInfo> GetAllPortRange();

        DriverDump GetTACDataDump();

        void CleanConfigurations();

        void HandleConfigChange();
    }
}
