using System;
using System.Globalization;
using Microsoft.Win32;
using TSAgentModel;
using TSAgentModel.handler;

namespace serverapp.Handler.impl
{
    /// <summary>
    /// Keeps the installation facts as values of the agent's registry key.
    /// </summary>
    public class AssemblyInfoRequestHandler : IAssemblyInfoRequestHandler
    {
        private IRegistryRequestHandler RegistryRequestHandler;

        public AssemblyInfoRequestHandler(IRegistryRequestHandler RegistryRequestHandler)
        {
            this.RegistryRequestHandler = RegistryRequestHandler;
        }

        /// <summary>
        /// Stores a new GUID when none is stored yet and returns the stored one.
        /// </summary>
        public string SetGuid()
        {
            var guid = (string) RegistryRequestHandler.GetRegistry(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_GUID, "");
            if (string.IsNullOrEmpty(guid))
            {
                guid = Guid.NewGuid().ToString();
                SetValue(TSAConstants.REG_GUID, guid);
            }
            return guid;
        }

        /// <summary>
        /// True while the settings were saved after the system started, so a reboot is pending.
        /// </summary>
        public bool CheckInstallationDate()
        {
            var savedOn = (string) RegistryRequestHandler.GetRegistry(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_CONFIG_SAVED_ON, "");
            DateTime savedOnDate;
            if (!DateTime.TryParse(savedOn, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out savedOnDate))
            {
                return false;
            }
            return savedOnDate > TSAUtils.getSystemBootTime();
        }

        public void SetInstallationDate()
        {
            SetValue(TSAConstants.REG_CONFIG_SAVED_ON, DateTime.Now.ToString("o", CultureInfo.InvariantCulture));
        }

        public void ProcessRebootAction()
        {
            TSAUtils.RunCommand(true, "cmd", "shutdown /r /t 0");
        }

        public bool isUpgrade()
        {
            return Convert.ToInt32(RegistryRequestHandler.GetRegistry(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_IS_UPGRADE, 0)) != 0;
        }

        private void SetValue(string name, object value)
        {
            using (RegistryKey rootKey = Registry.LocalMachine.CreateSubKey(TSAConstants.REG_TSA_LOCATION))
            {
                RegistryRequestHandler.SetRegistry(rootKey, name, value);
            }
        }
    }
}
