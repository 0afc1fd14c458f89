/*
 * Reads the agent's settings from the registry into a TSAgentServiceConfiguration and writes them
 * back. LoadRegistryData reads each value through the registry handler, falling back to defaults,
 * and works out the end of each port range. It checks the ephemeral range against the system's TCP
 * and UDP ranges, showing a message box on a mismatch, and decrypts stored FMC secrets.
 * SaveConfigData creates keys under HKEY_LOCAL_MACHINE, applies the ephemeral range to the system
 * before storing it, and encrypts the secrets. MaxUsers is stored one higher than it is shown:
 * save adds one and load takes it away.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using TSAgentModel;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;

namespace TsAgent.Manager
{
    /// <summary>
    /// The same registry handler serves both loading and saving. The constructor that was used
    /// decides which handler that is.
    /// </summary>
    public class ConfigData
    {
        /// <summary>
        /// Set once by a constructor and never reassigned. A null handler passed in only fails at
        /// the first read or write.
        /// </summary>
        private IRegistryRequestHandler RegistryRequestHandler;
        /// <summary>
        /// Builds a concrete RegistryRequestHandler directly instead of taking one from outside.
        /// </summary>
        public ConfigData() {
            RegistryRequestHandler = new RegistryRequestHandler();
        }

        public ConfigData(IRegistryRequestHandler objRegistryRequestHandler) {
            RegistryRequestHandler = objRegistryRequestHandler;
        }

        /// <summary>
        /// Asks the locator for the concrete RegistryRequestHandler type, not the interface.
        /// </summary>
        public ConfigData(ITSAgentServiceLocator TSAgentAppServiceLocator) {
            RegistryRequestHandler = TSAgentAppServiceLocator.GetService<RegistryRequestHandler>();
        }

        /// <summary>
        /// Builds a new configuration object on every call. It can show modal message boxes partway
        /// through, so it must run where UI is allowed, and a dialog blocks the load until it is
        /// dismissed.
        /// </summary>
        public TSAgentServiceConfiguration LoadRegistryData()
        {

            var objTSAgentServiceConfiguration = new TSAgentServiceConfiguration();

            // The (string) cast needs the stored value to be a string; any other type throws
            // InvalidCastException. The empty string passed in is the default argument.
            objTSAgentServiceConfiguration.IPv4Address = (string) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_PARENT_KEY,TSAgentModel.TSAConstants.REG_IPV4,"");
           
            // Convert.ToInt32 accepts any convertible stored type. The stored count includes the
            // control session that SaveConfigData adds.
            objTSAgentServiceConfiguration.MaxUsers = Convert.ToInt32(RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_PARENT_KEY, TSAgentModel.TSAConstants.REG_MAX_USERS, TSAgentModel.TSAConstants.MAX_USER_SESSION_COUNT));
            // Takes the control session back off, so the form shows user sessions only. For
            // example, a stored 51 becomes 50.
            objTSAgentServiceConfiguration.MaxUsers = objTSAgentServiceConfiguration.MaxUsers - 1;
            // Only a result of exactly zero is replaced. A stored 1 gives 0 and becomes
            // MAX_USER_SESSION_COUNT, while negative results pass through unchanged.
            if(objTSAgentServiceConfiguration.MaxUsers == 0)
            {
                objTSAgentServiceConfiguration.MaxUsers = TSAgentModel.TSAConstants.MAX_USER_SESSION_COUNT;
            }

            objTSAgentServiceConfiguration.IPv6Address = (string) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_PARENT_KEY, TSAgentModel.TSAConstants.REG_IPV6, "");

            objTSAgentServiceConfiguration.NicName = (string) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_PARENT_KEY, TSAgentModel.TSAConstants.REG_NIC_NAME, "");

            objTSAgentServiceConfiguration.ExcludePorts = (string) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_PARENT_KEY, TSAgentModel.TSAConstants.REG_EXCLUDE_PORTS, "");

            // These (int) casts unbox, so the stored values must be ints (DWORD). The literal
            // defaults apply when the value is absent.
            objTSAgentServiceConfiguration.UserStart = (int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_USER_KEY,TSAgentModel.TSAConstants.REG_START_PORT, 2024);
            objTSAgentServiceConfiguration.UserRange = (int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_USER_KEY,TSAgentModel.TSAConstants.REG_RANGE, 200);
            // Each user session gets its own block of UserRange ports, and the end is inclusive.
            // With the defaults and 50 users: 2024 + 200*50 - 1 = 12023.
            objTSAgentServiceConfiguration.UserEnd = objTSAgentServiceConfiguration.UserStart + (objTSAgentServiceConfiguration.UserRange * (objTSAgentServiceConfiguration.MaxUsers)) - 1;

            objTSAgentServiceConfiguration.SystemStart = (int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_SYSTEM_KEY,TSAgentModel.TSAConstants.REG_START_PORT, 1024);
            objTSAgentServiceConfiguration.SystemRange = (int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_SYSTEM_KEY,TSAgentModel.TSAConstants.REG_RANGE, 1000);
            // The default range is 1024 + 1000 - 1 = 2023, which ends right before the default
            // user start of 2024.
            objTSAgentServiceConfiguration.SystemEnd = objTSAgentServiceConfiguration.SystemStart + objTSAgentServiceConfiguration.SystemRange - 1;

            objTSAgentServiceConfiguration.ephemeralStart = (int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_EPHEMERAL_KEY, TSAgentModel.TSAConstants.REG_START_PORT, 49152);
            objTSAgentServiceConfiguration.ephemeralRange = (int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_EPHEMERAL_KEY, TSAgentModel.TSAConstants.REG_RANGE, 16384);
            // The default range is 49152 + 16384 - 1 = 65535, the top port number.
            objTSAgentServiceConfiguration.ephemeralEnd = objTSAgentServiceConfiguration.ephemeralStart + objTSAgentServiceConfiguration.ephemeralRange - 1;
            // Reads the system's current dynamic port settings for both protocols, so they can be
            // compared with the stored ones.
            var sysEphemeralTCPStart = TSAUtils.getEphemeralPorts(TSAConstants.CMD_START, TSAConstants.PROTO_TCP);
            var sysEphemeralTCPRange = TSAUtils.getEphemeralPorts(TSAConstants.CMD_RANGE, TSAConstants.PROTO_TCP);
            var sysEphemeralUDPStart = TSAUtils.getEphemeralPorts(TSAConstants.CMD_START, TSAConstants.PROTO_UDP);
            var sysEphemeralUDPRange = TSAUtils.getEphemeralPorts(TSAConstants.CMD_RANGE, TSAConstants.PROTO_UDP);
            // Warns when the operating system's TCP and UDP ranges differ. Loading still
            // continues.
            if(sysEphemeralTCPStart != sysEphemeralUDPStart || sysEphemeralTCPRange!=sysEphemeralUDPRange)
            {
                MessageBox.Show(TSAConstants.ERR_MSG_TCP_UDP_EPHEMERAL_MISMATCH);
            }
            // Only the TCP values are compared against the registry. The configuration keeps the
            // registry values whatever the system reports.
            if(sysEphemeralTCPStart!=objTSAgentServiceConfiguration.ephemeralStart || sysEphemeralTCPRange != objTSAgentServiceConfiguration.ephemeralRange)
            {
                MessageBox.Show(TSAConstants.ERR_MSG_SYS_TSA_EPHEMERAL_MISMATCH);
            }

            // The flag is stored as an int, and any non-zero value reads as true.
            objTSAgentServiceConfiguration.exhaustionEnabled = Convert.ToBoolean((int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_PARENT_KEY, TSAgentModel.TSAConstants.REG_ALLOW_EXHAUSTION,0));

            // These fields use ToString instead of a cast, so any stored type is accepted, and the
            // port is kept as text.
            var objFMCZero = new FMCInfo();
            objFMCZero.IPAddress = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ZERO_KEY, TSAgentModel.TSAConstants.REG_IP, "").ToString();
            objFMCZero.Port = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ZERO_KEY, TSAgentModel.TSAConstants.REG_PORT, "").ToString();
            objFMCZero.Username = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ZERO_KEY, TSAgentModel.TSAConstants.REG_USERNAME, "").ToString();
            objFMCZero.Password = (string) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ZERO_KEY, TSAgentModel.TSAConstants.REG_PASSWORD, "");
            // Only a non-empty stored password is decrypted. The true flag matches the one
            // SaveConfigData passes to TSAUtils.Encrypt.
            if (objFMCZero.Password != "")
            {
                objFMCZero.Password = TSAUtils.Decrypt(objFMCZero.Password, true);
            }
            else
            {
                objFMCZero.Password = "";
            }

            // The second slot is read the same way as the first, from its own key.
            var objFMCOne = new FMCInfo();
            objFMCOne.IPAddress = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ONE_KEY, TSAgentModel.TSAConstants.REG_IP, "").ToString();
            objFMCOne.Port = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ONE_KEY, TSAgentModel.TSAConstants.REG_PORT, "").ToString();
            objFMCOne.Username = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ONE_KEY, TSAgentModel.TSAConstants.REG_USERNAME, "").ToString();
            objFMCOne.Password = (string) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_ONE_KEY, TSAgentModel.TSAConstants.REG_PASSWORD, "");
            if (objFMCOne.Password != "")
            {
                objFMCOne.Password = TSAUtils.Decrypt(objFMCOne.Password, true);
            }
            else
            {
                objFMCOne.Password = "";
            }

            // The third slot holds a CDO token and an enabled flag in place of a username and
            // password.
            var objFMCTwo = new FMCInfo();
            objFMCTwo.IPAddress = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_TWO_KEY, TSAgentModel.TSAConstants.REG_IP, "").ToString();
            objFMCTwo.Port = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_TWO_KEY, TSAgentModel.TSAConstants.REG_PORT, "").ToString();
            objFMCTwo.CDOToken = RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_TWO_KEY, TSAgentModel.TSAConstants.REG_CDO_TOKEN, "").ToString();
            // The token is decrypted only when present, just like the passwords above.
            if (objFMCTwo.CDOToken != "")
            {
                objFMCTwo.CDOToken = TSAUtils.Decrypt(objFMCTwo.CDOToken, true);
            }
            else
            {
                objFMCTwo.CDOToken = "";
            }
            objFMCTwo.IsCDOEnalbed = Convert.ToBoolean((int) RegistryRequestHandler.GetRegistry(TSAgentModel.TSAConstants.REG_FMC_TWO_KEY, TSAgentModel.TSAConstants.REG_IS_CDO_ENABLED,0));

            // Order matters here: SaveConfigData picks what to write by position, and it treats
            // the entry at index 2 as the CDO slot.
            List<FMCInfo> objFmcs = new List<FMCInfo> { objFMCZero, objFMCOne, objFMCTwo };

            objTSAgentServiceConfiguration.FMCs = objFmcs;

            return objTSAgentServiceConfiguration;
        }

        /// <summary>
        /// Returns an empty string on success, the mismatch message when the system did not take the
        /// dynamic port range, or the exception message on any failure; writes made before the
        /// failure are not rolled back.
        /// </summary>
        public string SaveConfigData(TSAgentServiceConfiguration objTSAgentServiceConfiguration)
        {
            // Stays empty on full success. It may be set to the ephemeral mismatch message and
            // later overwritten by an exception message.
            var error = "";
            try
            {
                // CreateSubKey opens the key, or creates it if missing, for writing. Without write
                // rights to HKEY_LOCAL_MACHINE it throws, and the catch below turns that into the
                // returned text.
                RegistryKey rootKey = Registry.LocalMachine.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_LOCATION);
                RegistryKey userKey = rootKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_USER);
                RegistryKey systemKey = rootKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_SYSTEM);
                RegistryKey ephemeralKey = rootKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_EPHEMERAL);
                RegistryKey fmcKey = rootKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_FMC);
                // All three FMC subkeys are created up front. The third is closed at once because
                // the loop below opens per-entry keys by name.
                RegistryKey fmc0 = fmcKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_FMC_ZERO);
                RegistryKey fmc1 = fmcKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_FMC_ONE);
                fmcKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_FMC_TWO).Close();

                //reserving port for control session
                int controlUsers = objTSAgentServiceConfiguration.MaxUsers + 1;
                // For example, 50 user sessions are stored as 51. LoadRegistryData takes the extra
                // one back off.
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_MAX_USERS, controlUsers);
                // Both addresses are cleared first and rewritten only when non-empty. An empty
                // address in the configuration therefore wipes out a previously stored one.
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_IPV4, "");
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_IPV6, "");
                if (!string.IsNullOrEmpty(objTSAgentServiceConfiguration.IPv4Address))
                {
                    RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_IPV4, objTSAgentServiceConfiguration.IPv4Address);
                }
                if (!string.IsNullOrEmpty(objTSAgentServiceConfiguration.IPv6Address))
                {
                    RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_IPV6, objTSAgentServiceConfiguration.IPv6Address);
                }

                // These values are written as given, without checks.
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_NIC_NAME, objTSAgentServiceConfiguration.NicName);
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_MAC, objTSAgentServiceConfiguration.MACAddress);
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_EXCLUDE_PORTS, objTSAgentServiceConfiguration.ExcludePorts);
                RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_EXCLUDE_PORTS_COUNT, objTSAgentServiceConfiguration.ExcludePortsCount);

                // Only the start and range are stored for each block. LoadRegistryData works out
                // the range ends again.
                RegistryRequestHandler.SetRegistry(userKey, TSAgentModel.TSAConstants.REG_START_PORT, objTSAgentServiceConfiguration.UserStart);
                RegistryRequestHandler.SetRegistry(userKey,  TSAgentModel.TSAConstants.REG_RANGE, objTSAgentServiceConfiguration.UserRange);
                RegistryRequestHandler.SetRegistry(systemKey,  TSAgentModel.TSAConstants.REG_START_PORT, objTSAgentServiceConfiguration.SystemStart);
                RegistryRequestHandler.SetRegistry(systemKey,  TSAgentModel.TSAConstants.REG_RANGE, objTSAgentServiceConfiguration.SystemRange);

                // The range is applied to the operating system for both protocols. The UDP attempt
                // runs even if the TCP one failed.
                bool tcpSuccess = TSAUtils.setEphemeralPorts(objTSAgentServiceConfiguration.ephemeralStart, objTSAgentServiceConfiguration.ephemeralRange, TSAConstants.PROTO_TCP);
                bool udpSuccess = TSAUtils.setEphemeralPorts(objTSAgentServiceConfiguration.ephemeralStart, objTSAgentServiceConfiguration.ephemeralRange, TSAConstants.PROTO_UDP);

                // The registry is updated only when both protocols accepted the range, so the
                // stored values match what the load-time check compares. Writes that follow still
                // go ahead either way.
                if(tcpSuccess && udpSuccess)
                {
                    RegistryRequestHandler.SetRegistry(ephemeralKey,  TSAgentModel.TSAConstants.REG_START_PORT, objTSAgentServiceConfiguration.ephemeralStart);
                    RegistryRequestHandler.SetRegistry(ephemeralKey,  TSAgentModel.TSAConstants.REG_RANGE, objTSAgentServiceConfiguration.ephemeralRange);
                }
                else
                {
                    error = TSAgentModel.TSAConstants.ERR_MSG_SYSTEM_TSAGENT_EPHEMERALPORTS_MISMATCH;
                }

                // Stored as DWORD 1 or 0, matching how LoadRegistryData reads it with
                // Convert.ToBoolean.
                if (objTSAgentServiceConfiguration.exhaustionEnabled)
                {
                    RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_ALLOW_EXHAUSTION, 1);
                }
                else
                {
                    RegistryRequestHandler.SetRegistry(rootKey, TSAgentModel.TSAConstants.REG_ALLOW_EXHAUSTION, 0);
                }

                // Selects both the per-entry key name and which branch writes it. Positions 0 and
                // 1 get credentials and position 2 gets CDO data, matching the list order built in
                // LoadRegistryData.
                var i = 0;
                foreach (FMCInfo objFMC in objTSAgentServiceConfiguration.FMCs)
                {
                    var objKey = fmcKey.CreateSubKey(TSAgentModel.TSAConstants.REG_TSA_FMC + "_" + i);

                        // The CDO slot stores no username or password.
                        if (i==2){
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_IP, objFMC.IPAddress);
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_PORT, objFMC.Port);
                            
                            // Encrypts with the same flag that LoadRegistryData passes to
                            // TSAUtils.Decrypt.
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_CDO_TOKEN, TSAUtils.Encrypt(objFMC.CDOToken, true));
                            if (objFMC.IsCDOEnalbed)
                            {
                                RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_IS_CDO_ENABLED, 1);
                            }
                            else
                            {
                                RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_IS_CDO_ENABLED, 0);
                            }
                        }
                        else{
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_IP, objFMC.IPAddress);
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_PORT, objFMC.Port);
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_USERNAME, objFMC.Username);
                            // The password is encrypted before it is stored; LoadRegistryData
                            // decrypts it when non-empty.
                            RegistryRequestHandler.SetRegistry(objKey, TSAgentModel.TSAConstants.REG_PASSWORD, TSAUtils.Encrypt(objFMC.Password, true));
                            i++;
                        }
                        // Each per-entry key is closed before the next one is opened.
                        objKey.Close();
                }

                rootKey.Close();
                userKey.Close();
                systemKey.Close();
                ephemeralKey.Close();
                fmcKey.Close();
                fmc0.Close();
                fmc1.Close();
            }
            catch (Exception ex)
            {
                // Any failure, such as a registry permission error, returns the exception text.
                // This replaces an earlier ephemeral mismatch message, and values already written
                // stay in place.
                error = ex.Message;
            }
            return error;
        }
    }
}
