/*
 * Drives the agent's main window: it loads stored settings into the form, checks and saves edited
 * settings, tests server connections, and queries the running service for session data. Loading
 * runs once on form load, in this order: set the GUID, fill the adapter list, show the stored
 * configuration, then collect upgrade and reboot notices. Save first runs ValidateConfiguration,
 * which fills the range end labels; it then builds a TSAgentServiceConfiguration from the
 * controls, stores it through ConfigData and offers a reboot. The monitor buttons route every
 * service request through ShowMonitorMessage, which turns the result or failure into the text of
 * lblMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using TsAgent.Manager;
using TSAgentModel;
using TSAgentModel.util;

namespace serverapp
{
    /// <summary>
    /// Main window: the configuration part (adapter, port ranges, servers, Save) on the left and
    /// the monitor of the service's sessions on the right. Handlers only pass controls to the
    /// managers.
    /// </summary>
    public partial class TsAgentForm : Form
    {
        /// <summary>
        /// Kept so that each FMCManager built per click gets the same locator that the data helpers
        /// below were built with.
        /// </summary>
        private ITSAgentServiceLocator TSAgentAppServiceLocator;
        private ConfigData objConfigData;
        private IPAddressInfo objIPAddressInfo;
        private MonitorData objMonitorData;
        private TsAgentAssemblyInfo objTsAgentAssemblyInfo;
        /// <summary>
        /// Built at field initialisation because, unlike the helpers below, it takes no locator.
        /// </summary>
        private Validation objValidation = new Validation();

        public TsAgentForm(ITSAgentServiceLocator TSAgentAppServiceLocator)
        {
            InitializeComponent();
            this.TSAgentAppServiceLocator = TSAgentAppServiceLocator;
            objConfigData = new ConfigData(TSAgentAppServiceLocator);
            objIPAddressInfo = new IPAddressInfo(TSAgentAppServiceLocator);
            objMonitorData = new MonitorData(TSAgentAppServiceLocator);
            objTsAgentAssemblyInfo = new TsAgentAssemblyInfo(TSAgentAppServiceLocator);
            // Binds the port-usage grid columns to the DisplayData property names held in the
            // constants, so the grid fills them when DataSource is set.
            TCPPortsUsage.DataPropertyName = TSAConstants.MNTR_DGV_TCP_PORTS_USED;
            UDPPortsUsage.DataPropertyName = TSAConstants.MNTR_DGV_UDP_PORTS_USED;
            // Starts the filter box with the placeholder text that txtFilter_Enter and
            // txtFilter_Leave swap in and out.
            txtFilter.Text = TSAConstants.MONITOR_ACTION_DEFAULT;
        }

        private void TsAgentForm_Load(object sender, EventArgs e)
        {
            objTsAgentAssemblyInfo.SetGuid();
            // The adapter list must be filled before LoadConfiguration, which selects the stored
            // adapter from these items.
            objIPAddressInfo.GetIpAddressInComboBox(cmbNICs);
            LoadConfiguration();
            var notices = new List<string>();
            if (objTsAgentAssemblyInfo.isUpgrade())
            {
                notices.Add(TSAConstants.MONITOR_UPGRADE_MESSAGE);
            }
            if (objTsAgentAssemblyInfo.CheckInstallationDate())
            {
                notices.Add(TSAConstants.REBOOT_MESSAGE);
            }
            // Each notice goes on its own line; with no notices the label is emptied.
            lblMessage.Text = string.Join(Environment.NewLine, notices);
        }

        /// <summary>
        /// Shows the stored settings; a stored adapter that is still present is chosen again.
        /// </summary>
        private void LoadConfiguration()
        {
            TSAgentServiceConfiguration objConfig;
            try
            {
                objConfig = objConfigData.LoadRegistryData();
            }
            catch (Exception ex)
            {
                // On a load failure the fields keep their designer values, and the adapter and
                // address checks below are skipped.
                MessageBox.Show(TSAConstants.ERR_MSG_LOAD_DATA_EXCEPTION + ex.Message, TSAConstants.MSG_TYPE_ERROR);
                return;
            }
            if (cmbNICs.Items.Count > 0 && objConfig.NicName != "")
            {
                // If the stored name is not among the items, SelectedIndex stays below zero, so
                // the first adapter is chosen instead.
                cmbNICs.SelectedValue = objConfig.NicName;
                if (cmbNICs.SelectedIndex < 0)
                {
                    cmbNICs.SelectedIndex = 0;
                }
            }
            txtMaxUsers.Text = objConfig.MaxUsers.ToString();
            txtSystemStart.Text = objConfig.SystemStart.ToString();
            txtSystemRange.Text = objConfig.SystemRange.ToString();
            lblSystemEnd.Text = objConfig.SystemEnd.ToString();
            txtUserStart.Text = objConfig.UserStart.ToString();
            txtUserRange.Text = objConfig.UserRange.ToString();
            lblUserEnd.Text = objConfig.UserEnd.ToString();
            txtEphemeralStart.Text = objConfig.ephemeralStart.ToString();
            txtEphemeralRange.Text = objConfig.ephemeralRange.ToString();
            lblEphemeralEnd.Text = objConfig.ephemeralEnd.ToString();
            chkExhaustion.Checked = objConfig.exhaustionEnabled;
            txtExcludePorts.Text = objConfig.ExcludePorts;
            // The stored configuration must hold at least three FMCs entries; indexes 0 to 2 are
            // read without a check. Entries 0 and 1 use user name and password, and entry 2 uses a
            // token and a CDO flag.
            SetServerFields(objConfig.FMCs[0], txtFMC0IP, txtFMC0Port, txtFMC0UserName, txtFMC0Password);
            SetServerFields(objConfig.FMCs[1], txtFMC1IP, txtFMC1Port, txtFMC1UserName, txtFMC1Password);
            txtFMC2IP.Text = objConfig.FMCs[2].IPAddress;
            txtFMC2Port.Text = objConfig.FMCs[2].Port;
            txtFMC2Token.Text = objConfig.FMCs[2].CDOToken;
            chkFMC2CDO.Checked = objConfig.FMCs[2].IsCDOEnalbed;

            // Saved addresses that the chosen adapter no longer has need a save and a reboot.
            if (cmbNICs.SelectedIndex >= 0 && (objConfig.IPv4Address != "" || objConfig.IPv6Address != ""))
            {
                // The stored addresses are compared with what the selected adapter reports now.
                // For example, a stored IPv6 address on an adapter that no longer has one gets ""
                // from GetAddress, so the two differ and the adapter is marked.
                var ips = objIPAddressInfo.GetIPsByNICName((string) cmbNICs.SelectedValue);
                if (objConfig.IPv4Address != GetAddress(ips, AddressFamily.InterNetwork) || objConfig.IPv6Address != GetAddress(ips, AddressFamily.InterNetworkV6))
                {
                    errorProvider.SetError(cmbNICs, TSAConstants.IP_MESSAGE);
                    MessageBox.Show(TSAConstants.ERR_IP_MISMATCH, TSAConstants.MSG_TYPE_ERROR);
                }
            }
        }

        private void SetServerFields(FMCInfo objFMC, TextBox txtIP, TextBox txtPort, TextBox txtUserName, TextBox txtPassword)
        {
            txtIP.Text = objFMC.IPAddress;
            txtPort.Text = objFMC.Port;
            txtUserName.Text = objFMC.Username;
            txtPassword.Text = objFMC.Password;
        }

        /// <summary>
        /// Looks up an address by the enum name of the family ("InterNetwork" for IPv4,
        /// "InterNetworkV6" for IPv6). A null dictionary or a missing key gives "".
        /// </summary>
        private static string GetAddress(Dictionary<string, string> ips, AddressFamily family)
        {
            string address;
            return ips != null && ips.TryGetValue(family.ToString(), out address) ? address : "";
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Validation must come first because it fills the end labels that are read below as
            // SystemEnd, UserEnd and ephemeralEnd.
            if (!ValidateConfiguration())
            {
                return;
            }
            var nicName = (string) cmbNICs.SelectedValue;
            var ips = objIPAddressInfo.GetIPsByNICName(nicName);
            var excludePorts = txtExcludePorts.Text.Trim();
            // Addresses and MAC are read from the adapter at save time, so a later load can detect
            // that they changed.
            var objConfig = new TSAgentServiceConfiguration
            {
                NicName = nicName,
                IPv4Address = GetAddress(ips, AddressFamily.InterNetwork),
                IPv6Address = GetAddress(ips, AddressFamily.InterNetworkV6),
                MACAddress = objIPAddressInfo.GetMACByNICName(nicName),
                MaxUsers = Convert.ToInt32(txtMaxUsers.Text),
                SystemStart = Convert.ToInt32(txtSystemStart.Text),
                SystemRange = Convert.ToInt32(txtSystemRange.Text),
                SystemEnd = Convert.ToInt32(lblSystemEnd.Text),
                UserStart = Convert.ToInt32(txtUserStart.Text),
                UserRange = Convert.ToInt32(txtUserRange.Text),
                UserEnd = Convert.ToInt32(lblUserEnd.Text),
                ephemeralStart = Convert.ToInt32(txtEphemeralStart.Text),
                ephemeralRange = Convert.ToInt32(txtEphemeralRange.Text),
                ephemeralEnd = Convert.ToInt32(lblEphemeralEnd.Text),
                exhaustionEnabled = chkExhaustion.Checked,
                ExcludePorts = excludePorts,
                ExcludePortsCount = excludePorts == "" ? 0 : excludePorts.Split(',').Length,
                FMCs = new List<FMCInfo>
                {
                    new FMCInfo { IPAddress = txtFMC0IP.Text.Trim(), Port = txtFMC0Port.Text.Trim(), Username = txtFMC0UserName.Text, Password = txtFMC0Password.Text },
                    new FMCInfo { IPAddress = txtFMC1IP.Text.Trim(), Port = txtFMC1Port.Text.Trim(), Username = txtFMC1UserName.Text, Password = txtFMC1Password.Text },
                    new FMCInfo { IPAddress = txtFMC2IP.Text.Trim(), Port = txtFMC2Port.Text.Trim(), CDOToken = txtFMC2Token.Text, IsCDOEnalbed = chkFMC2CDO.Checked }
                }
            };
            // An empty string from SaveConfigData means success; any other text is shown as the
            // error.
            var error = objConfigData.SaveConfigData(objConfig);
            if (error != "")
            {
                MessageBox.Show(TSAConstants.ERR_MSG_SAVE_DATA_EXCEPTION + error, TSAConstants.MSG_TYPE_ERROR);
                return;
            }
            // Clears the address-mismatch mark that LoadConfiguration may have set on the adapter
            // list.
            errorProvider.SetError(cmbNICs, "");
            objTsAgentAssemblyInfo.SetInstallationDate();
            // The reboot runs only on Yes; on No the settings stay saved without a reboot.
            if (MessageBox.Show(TSAConstants.INFO_MSG_REBOOT_SYSTEM, TSAConstants.MSG_TYPE_CONFIRM, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                objTsAgentAssemblyInfo.ProcessRebootAction();
            }
        }

        /// <summary>
        /// Runs every check so all bad fields are marked at once. The range checks need a valid
        /// session count and numbers, and the overlap check needs the end labels they fill.
        /// </summary>
        private bool ValidateConfiguration()
        {
            // ComboBoxValidation, RangeValidation, CheckOverLap, ValidateExcludePorts and
            // ValidateFMC3Fields are negated, so a true result from them counts as a failure. The
            // other checks count true as success.
            var valid = !objValidation.ComboBoxValidation(cmbNICs, TSAConstants.ERR_MSG_NO_NICS, errorProvider);
            // Non-short-circuit & makes every number check run and mark its own field, even after
            // one fails.
            var rangesValid = objValidation.ValidationForMaxUsers(errorProvider, txtMaxUsers)
                & IsNumber(txtSystemStart) & IsNumber(txtSystemRange) & IsNumber(txtUserStart)
                & IsNumber(txtUserRange) & IsNumber(txtEphemeralStart) & IsNumber(txtEphemeralRange);
            if (rangesValid)
            {
                rangesValid = !objValidation.RangeValidation(errorProvider, txtSystemStart, txtSystemRange, lblSystemEnd, TSAConstants.VALIDATION_TYPE_SYS, txtMaxUsers)
                    & !objValidation.RangeValidation(errorProvider, txtUserStart, txtUserRange, lblUserEnd, TSAConstants.VALIDATION_TYPE_USER, txtMaxUsers)
                    & !objValidation.RangeValidation(errorProvider, txtEphemeralStart, txtEphemeralRange, lblEphemeralEnd, TSAConstants.VALIDATION_TYPE_EPHEMERAL, txtMaxUsers);
                // && skips the overlap check when any range failed, since the end labels may not
                // hold valid ends then.
                rangesValid = rangesValid && !objValidation.CheckOverLap(txtSystemStart, lblSystemEnd, txtUserStart, lblUserEnd, txtEphemeralStart, lblEphemeralEnd, errorProvider);
            }
            valid &= rangesValid;
            valid &= !objValidation.ValidateExcludePorts(txtExcludePorts, errorProvider);
            valid &= ValidateServer(txtFMC0IP, txtFMC0Port, txtFMC0UserName, txtFMC0Password);
            valid &= ValidateServer(txtFMC1IP, txtFMC1Port, txtFMC1UserName, txtFMC1Password);
            // The port check on the third server runs only when ValidateFMC3Fields passes and the
            // port is not blank.
            valid &= !objValidation.ValidateFMC3Fields(txtFMC2IP, txtFMC2Port, txtFMC2Token, errorProvider)
                && (txtFMC2Port.Text.Trim() == "" || objValidation.ValidateFMCPortNumber(txtFMC2Port, errorProvider));
            return valid;
        }

        private bool IsNumber(TextBox objTextBox)
        {
            // A blank box passes this check; only non-blank text that CheckNumber rejects gets the
            // port error.
            if (objTextBox.Text.Trim() == "" || objValidation.CheckNumber(objTextBox.Text))
            {
                return true;
            }
            objValidation.SetMessage(errorProvider, objTextBox, TSAConstants.ERR_MSG_VALID_PORT);
            return false;
        }

        /// <summary>
        /// An entry left wholly blank is not used; a filled one needs all four fields.
        /// </summary>
        private bool ValidateServer(TextBox txtIP, TextBox txtPort, TextBox txtUserName, TextBox txtPassword)
        {
            var fields = new[] { txtIP, txtPort, txtUserName, txtPassword };
            if (fields.All(field => field.Text.Trim() == ""))
            {
                // Clears marks left from an earlier failed check, so a server that has been
                // blanked no longer shows errors.
                foreach (var field in fields)
                {
                    objValidation.SetMessage(errorProvider, field, "");
                }
                return true;
            }
            // & runs all four checks so every bad field is marked, not just the first.
            return objValidation.ValidateHostAddress(txtIP, errorProvider) & objValidation.ValidateFMCPortNumber(txtPort, errorProvider)
                & objValidation.ValidateUserName(txtUserName, errorProvider) & objValidation.ValidatePassword(txtPassword, errorProvider);
        }

        private void btnFMC0Connect_Click(object sender, EventArgs e)
        {
            // The token box is null for the user-name servers; the third server passes null user
            // name and password and connects through CDOFMCConnect.
            GetFMCManager(txtFMC0IP, txtFMC0Port, btnFMC0Connect, btnFMC0Status, txtFMC0UserName, txtFMC0Password, null).FMCConnect(toolTip);
        }

        private void btnFMC1Connect_Click(object sender, EventArgs e)
        {
            GetFMCManager(txtFMC1IP, txtFMC1Port, btnFMC1Connect, btnFMC1Status, txtFMC1UserName, txtFMC1Password, null).FMCConnect(toolTip);
        }

        private void btnFMC2Connect_Click(object sender, EventArgs e)
        {
            GetFMCManager(txtFMC2IP, txtFMC2Port, btnFMC2Connect, btnFMC2Status, null, null, txtFMC2Token).CDOFMCConnect(toolTip);
        }

        private FMCManager GetFMCManager(TextBox txtIP, TextBox txtPort, Button btnConnect, Button btnStatus, TextBox txtUserName, TextBox txtPassword, TextBox txtToken)
        {
            // A new manager is built on each click, so it keeps no state between connection
            // attempts; it reads and marks the passed controls directly.
            return new FMCManager(TSAgentAppServiceLocator)
            {
                txtIPAddress = txtIP,
                txtPort = txtPort,
                txtUserName = txtUserName,
                txtPassword = txtPassword,
                txtCDOToken = txtToken,
                btnConnect = btnConnect,
                btnShowConnect = btnStatus,
                errorProvider = errorProvider
            };
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // The grid is emptied first, so it stays empty if GetData throws. The request returns
            // "", which clears the message label on success.
            dgvMonitor.DataSource = null;
            ShowMonitorMessage(() =>
            {
                dgvMonitor.DataSource = objMonitorData.GetData(txtFilter.Text);
                return "";
            });
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                ShowMonitorMessage(() => objMonitorData.exportTACData(folderBrowserDialog.SelectedPath));
            }
        }

        private void btnRestream_Click(object sender, EventArgs e)
        {
            // Commits a pending checkbox edit so restreamFMC reflects the box the user just
            // clicked.
            dgvMonitor.EndEdit();
            // If DataSource is not a List<DisplayData>, such as null after a failed refresh, an
            // empty list is used and the select-row message is shown.
            var rows = dgvMonitor.DataSource as List<DisplayData> ?? new List<DisplayData>();
            // Checked session IDs are joined without repeats; checked rows with IDs 5, 5 and 7
            // give "5,7".
            var sids = string.Join(",", rows.Where(row => row.restreamFMC).Select(row => row.SessionID).Distinct());
            if (sids == "")
            {
                lblMessage.Text = TSAConstants.ERR_MSG_SELECT_ROW;
                return;
            }
            ShowMonitorMessage(() => objMonitorData.restreamSessions(sids));
        }

        /// <summary>
        /// Shows the service's answer; a pipe that cannot be reached means the service is not
        /// running.
        /// </summary>
        private void ShowMonitorMessage(Func<string> request)
        {
            try
            {
                lblMessage.Text = request();
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is SocketException)
            {
                // Timeout, IO and socket failures all show the service-not-running message. Any
                // other exception shows its own text after the load-data prefix.
                lblMessage.Text = TSAConstants.MONITOR_SCREEN_MESSAGE;
            }
            catch (Exception ex)
            {
                lblMessage.Text = TSAConstants.ERR_MSG_LOAD_DATA_EXCEPTION + ex.Message;
            }
        }

        private void txtFilter_Enter(object sender, EventArgs e)
        {
            // Clears the placeholder on focus so the user types into an empty box.
            if (txtFilter.Text == TSAConstants.MONITOR_ACTION_DEFAULT)
            {
                txtFilter.Text = "";
            }
        }

        private void txtFilter_Leave(object sender, EventArgs e)
        {
            // Restores the placeholder when the box is left blank or holds only spaces.
            // btnRefresh_Click then passes the placeholder text itself to GetData.
            if (txtFilter.Text.Trim() == "")
            {
                txtFilter.Text = TSAConstants.MONITOR_ACTION_DEFAULT;
            }
        }
    }
}
