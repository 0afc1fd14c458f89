/*
 * Builds one TSAgentServiceConfiguration from registry values, filling in a default wherever a key
 * or value is missing. Port bounds are derived from each start and range, the user block from the
 * session count, and server entries are read from three fixed keys, keeping only those that have
 * an address.
 */
using System;
using System.Collections.Generic;
using TSAgentModel;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;

namespace TSAgentService.util
{
    /// <summary>
    /// Reads the service settings from the registry values the configuration program stores.
    /// </summary>
    class ServiceConfigData
    {
        private IRegistryRequestHandler RegistryRequestHandler;

        public ServiceConfigData(ITSAgentServiceLocator TSAgentServiceLocator)
        {
            // The locator makes the handler on first request if it was not added before.
            RegistryRequestHandler = TSAgentServiceLocator.GetService<RegistryRequestHandler>();
        }

        public TSAgentServiceConfiguration LoadRegistryData()
        {
            var Config = new TSAgentServiceConfiguration();
            Config.IPv4Address = (string)GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_IPV4, "");
            Config.IPv6Address = (string)GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_IPV6, "");
            // The stored count includes the control session, as the configuration program saves it.
            Config.MaxUsers = Convert.ToInt32(GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_MAX_USERS, TSAConstants.MAX_USER_SESSION_COUNT)) - 1;
            // Traced: with nothing stored, this gives MAX_USER_SESSION_COUNT − 1; a stored 1 gives
            // 0 and is replaced by MAX_USER_SESSION_COUNT itself; a stored 0 gives −1, which is
            // kept.
            if (Config.MaxUsers == 0)
            {
                Config.MaxUsers = TSAConstants.MAX_USER_SESSION_COUNT;
            }
            Config.NicName = (string)GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_NIC_NAME, "");
            Config.MACAddress = (string)GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_MAC, "");
            Config.ExcludePorts = (string)GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_EXCLUDE_PORTS, "");
            Config.ExcludePortsCount = Convert.ToInt32(GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_EXCLUDE_PORTS_COUNT, 0));
            // The default is FMC_RESYNC_INTERVAL divided by 1000.
            Config.ReconnectInterval = Convert.ToInt32(GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.RECONNECT_INTERVAL, TSAConstants.FMC_RESYNC_INTERVAL / 1000));
            // The stored value is appended as it is; with none stored, the name ends with the
            // separator.
            Config.TSAgentName = TSAConstants.TSA_NAME + TSAConstants.DASH_SEPARATOR + GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_GUID, "");

            Config.UserStart = Convert.ToInt32(GetValue(TSAConstants.REG_USER_KEY, TSAConstants.REG_START_PORT, 2024));
            Config.UserRange = Convert.ToInt32(GetValue(TSAConstants.REG_USER_KEY, TSAConstants.REG_RANGE, 200));
            // Inclusive end of the whole user block. Example: 2024 + 200 × 3 − 1 = 2623, the last
            // port of the third slot.
            Config.UserEnd = Config.UserStart + (Config.UserRange * Config.MaxUsers) - 1;
            Config.SystemStart = Convert.ToInt32(GetValue(TSAConstants.REG_SYSTEM_KEY, TSAConstants.REG_START_PORT, 1024));
            Config.SystemRange = Convert.ToInt32(GetValue(TSAConstants.REG_SYSTEM_KEY, TSAConstants.REG_RANGE, 1000));
            // With the defaults: 1024 + 1000 − 1 = 2023, the last port before the user block's
            // default start.
            Config.SystemEnd = Config.SystemStart + Config.SystemRange - 1;
            Config.ephemeralStart = Convert.ToInt32(GetValue(TSAConstants.REG_EPHEMERAL_KEY, TSAConstants.REG_START_PORT, 49152));
            Config.ephemeralRange = Convert.ToInt32(GetValue(TSAConstants.REG_EPHEMERAL_KEY, TSAConstants.REG_RANGE, 16384));
            // With the defaults: 49152 + 16384 − 1 = 65535.
            Config.ephemeralEnd = Config.ephemeralStart + Config.ephemeralRange - 1;
            // Stored as a number: 0 gives false, any other value true.
            Config.exhaustionEnabled = Convert.ToBoolean(Convert.ToInt32(GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_ALLOW_EXHAUSTION, 0)));

            // The third entry holds a cloud token instead of a user name and password.
            Config.FMCs = new List<FMCInfo>();
            // A key whose address is empty or missing is skipped, so FMCs can hold from none to
            // three entries, always in key order.
            foreach (string Key in new[] { TSAConstants.REG_FMC_ZERO_KEY, TSAConstants.REG_FMC_ONE_KEY, TSAConstants.REG_FMC_TWO_KEY })
            {
                var FMC = new FMCInfo();
                FMC.IPAddress = GetValue(Key, TSAConstants.REG_IP, "").ToString();
                if (FMC.IPAddress == "")
                {
                    continue;
                }
                FMC.Port = GetValue(Key, TSAConstants.REG_PORT, "").ToString();
                FMC.Username = GetValue(Key, TSAConstants.REG_USERNAME, "").ToString();
                FMC.Password = Decrypt(GetValue(Key, TSAConstants.REG_PASSWORD, "").ToString());
                FMC.CDOToken = Decrypt(GetValue(Key, TSAConstants.REG_CDO_TOKEN, "").ToString());
                FMC.IsCDOEnalbed = Convert.ToBoolean(Convert.ToInt32(GetValue(Key, TSAConstants.REG_IS_CDO_ENABLED, 0)));
                // The address and port fill the placeholders of the BaseURL format taken from
                // FMCConstants.
                FMC.BaseURL = string.Format(TSAConstants.FMCConstants["BaseURL"], FMC.IPAddress, FMC.Port);
                Config.FMCs.Add(FMC);
            }
            return Config;
        }

        private object GetValue(string KeyName, string ValueName, object DefaultValue)
        {
            // A missing key gives null, a missing value the default.
            return RegistryRequestHandler.GetRegistry(KeyName, ValueName, DefaultValue) ?? DefaultValue;
        }

        private static string Decrypt(string Value)
        {
            // An empty value stays empty and is never passed to TSAUtils.Decrypt.
            return Value == "" ? "" : TSAUtils.Decrypt(Value, true);
        }
    }
}
