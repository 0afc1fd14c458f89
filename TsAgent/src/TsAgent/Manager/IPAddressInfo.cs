/*
 * Links the form to the network-interface handler. It fills a combo box with the interface list,
 * widens the drop-down to fit the longest entry, and passes address and MAC lookups by interface
 * name through to the handler.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;

namespace TsAgent.Manager
{
    public class IPAddressInfo
    {
        /// <summary>
        /// Resolved from the locator as the concrete WinNICInfoRequestHandler. Every lookup goes
        /// through it.
        /// </summary>
        private IWinNICInfoRequestHandler WinNICInfoRequestHandler;

        public IPAddressInfo(ITSAgentServiceLocator TSAgentAppServiceLocator) {
            WinNICInfoRequestHandler = TSAgentAppServiceLocator.GetService<WinNICInfoRequestHandler>();
        }

        /// <summary>
        /// An empty interface list leaves the combo box untouched, with no data source and no
        /// selection.
        /// </summary>
        public void GetIpAddressInComboBox(ComboBox objComboBox)
        {
            var interfaceList = WinNICInfoRequestHandler.GetNICNamesList();

            if (interfaceList.Count > 0)
            {
                objComboBox.DataSource = new BindingSource(interfaceList, null);
                // Each item is shown by its Value and identified by its Key. Callers read
                // SelectedValue as the Key.
                objComboBox.DisplayMember = "Value";
                objComboBox.ValueMember = "Key";
                objComboBox.SelectedIndex = 0;
                // This runs after binding, because only then does Items hold the bound entries to
                // measure.
                objComboBox.DropDownWidth = DropDownWidth(objComboBox);
            }
        }

        /// <summary>
        /// Measures each item's display text with a temporary Label's PreferredWidth and returns
        /// the largest. It returns 0 when there are no items.
        /// </summary>
        private int DropDownWidth(ComboBox myCombo)
        {
            int maxWidth = 0;
            int width = 0;
            var label = new Label();
            foreach (var obj in myCombo.Items)
            {
                label.Text = myCombo.GetItemText(obj);
                width = label.PreferredWidth;
                if (width > maxWidth)
                {
                    maxWidth = width;
                }

            }
            label.Dispose();
            return maxWidth;
        }

        /// <summary>
        /// Passes the name straight to the handler and returns its dictionary unchanged.
        /// </summary>
        public Dictionary<string, string> GetIPsByNICName(string name)
        {
            return WinNICInfoRequestHandler.GetIPsByNICName(name);
        }

        public string GetMACByNICName(string name)
        {
            return WinNICInfoRequestHandler.GetMACByNICName(name);
        }
    }
}
