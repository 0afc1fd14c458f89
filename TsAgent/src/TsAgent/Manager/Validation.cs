/*
 * Validates values typed into Windows Forms controls for agent settings: login fields, host, port
 * numbers, port ranges and exclusion lists, a max-user count, and an optional group of three
 * fields. Each check reads the control text and reports through SetMessage, which sets or clears
 * the ErrorProvider message and turns the box red or white. The return value does not mean the
 * same thing everywhere: the single-field checks return true when input is acceptable, while
 * RangeValidation, ComboBoxValidation, CheckOverLap, ValidateExcludePorts and ValidateFMC3Fields
 * return true when they found an error. CheckOverLap reads back the end-range labels that
 * RangeValidation writes, so those labels hold whatever range was last computed.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using TSAgentModel;


namespace TsAgent.Manager
{
    /// <summary>
    /// This class contains implementation for validations
    /// </summary>
    public class Validation
    {

        /// <summary>
        /// This methodis use to validate FMC port number
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidateFMCPortNumber(TextBox objTextBox, ErrorProvider errorProvider)
        {
            // Starts as true and ends true only when the text parses to a port from 1 to 65535;
            // whitespace-only text takes the empty branch instead.
            bool validated = true;
            if (objTextBox.Text.Trim() == "")
            {
                SetMessage(errorProvider, objTextBox, TSAConstants.INFO_MSG_ENTER_PORT_NO);
                validated = false;
            }
            else if (objTextBox.Text != "")
            {
                // Non-numeric text and values beyond Int32 throw and land in the catch. Values from
                // 1 to 65535 pass.
                try
                {
                    int port = Convert.ToInt32(objTextBox.Text);
                    // The upper test is written as >= 65536, so 65535 is the largest accepted port
                    // and 0 or any negative value is rejected.
                    if (port < 1 || port >= 65536)
                    {
                        SetMessage(errorProvider, objTextBox, string.Format(TSAConstants.ERR_MSG_PORT_NO_LESS_THAN, TSAConstants.MAX_SYSTEM_PORT));
                        validated = false;
                    }
                    else
                    {
                        // An empty message clears any earlier error and turns the box back to
                        // white.
                        SetMessage(errorProvider, objTextBox, "");
                        validated = true;
                    }
                }
                catch
                {
                    SetMessage(errorProvider, objTextBox, TSAConstants.ERR_MSG_VALID_PORT);
                    validated = false;
                }
            }
            return validated;
        }

        /// <summary>
        /// This method is use to validate user name
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidateUserName(TextBox objTextBox, ErrorProvider errorProvider)
        {
            // Returns true for any text that is not blank after trimming. The content is never
            // checked further.
            bool validated = true;
            if (objTextBox.Text.Trim() == "")
            {
                SetMessage(errorProvider, objTextBox, TSAConstants.INFO_MSG_ENTER_USERNAME);
                validated = false;
            }
            else
            {
                SetMessage(errorProvider, objTextBox, "");
            }
            return validated;
        }

        /// <summary>
        /// This method is use to validate password
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidatePassword(TextBox objTextBox, ErrorProvider errorProvider)
        {
            // Same rule as the user name: any non-blank text is accepted and whitespace-only text
            // is treated as missing.
            bool validated = true;
            if (objTextBox.Text.Trim() == "")
            {
                SetMessage(errorProvider, objTextBox, TSAConstants.INFO_MSG_ENTER_PASSWORD);
                validated = false;
            }
            else
            {
                SetMessage(errorProvider, objTextBox, "");
            }
            return validated;
        }

        /// <summary>
        /// This method is use to validate host address
        /// </summary>
        /// <param name="textBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidateHostAddress(TextBox objTextBox, ErrorProvider errorProvider)
        {
            // Only checks that something was entered. No address or host-name format is checked.
            bool validated = false;
            if (objTextBox.Text.Trim() == "")
            {
                SetMessage(errorProvider, objTextBox, TSAConstants.INFO_MSG_ENTER_HOST);
                validated = false;
            }
            else
            {
                SetMessage(errorProvider, objTextBox, "");
                validated = true;
            }
            return validated;
        }

        /// <summary>
        /// This method is use to validate start range
        /// </summary>
        /// <param name="errorProvider"></param>
        /// <param name="txtStartRange"></param>
        /// <param name="txtRange"></param>
        /// <param name="txtEndRange"></param>
        /// <param name="validationType"></param>
        /// <param name="maxUser"></param>
        /// <returns></returns>
        public bool RangeValidation(ErrorProvider errorProvider, TextBox txtStartRange, TextBox txtRange, Label txtEndRange, string validationType, TextBox maxUser)
        {
            // This is parsed before any check and outside any try, so a blank or non-numeric
            // max-user box throws here.
            int maxSession = Convert.ToInt32(maxUser.Text);
            // Validation for start port range
            if (txtStartRange.Text.Trim() == "")
            {
                // Returns true to signal an error, the opposite of the single-field validators
                // above. The message is built by concatenating the two constants around
                // validationType.
                SetMessage(errorProvider, txtStartRange, TSAConstants.MSG_PLEASE_ENTER + validationType + TSAConstants.MSG_START_PORT_RANGE);
                return true;
            }

            // Validation for port range
            if (txtRange.Text.Trim() == "")
            {
                // Clears the start box's error before flagging the range box, so only the field
                // that is still missing stays red.
                SetMessage(errorProvider, txtStartRange, "");
                SetMessage(errorProvider, txtRange, TSAConstants.MSG_PLEASE_ENTER + validationType + TSAConstants.MSG_PORT_RANGE);
                return true;
            }

            SetMessage(errorProvider, txtRange, "");

            int startRange = 0;
            int range = 0;
            // Both values are converted without a try, so letters in either box throw instead of
            // producing an error message.
            startRange = Convert.ToInt32(txtStartRange.Text);
            range = Convert.ToInt32(txtRange.Text);

            // Validation for start port range
            if (startRange < 1024)
            {
                // Any start below 1024 is rejected here, before an end range is computed.
                SetMessage(errorProvider, txtStartRange, string.Format(TSAConstants.ERR_MSG_START_RANGE, TSAConstants.MIN_SYSTEM_PORT));
                return true;
            }

            SetMessage(errorProvider, txtStartRange, "");

            // calculate end range
            int endRange = 0;

            // The "USER" comparison ignores case because the type is upper-cased first. In this
            // case each of the maxSession sessions gets range ports, so the block is range times
            // maxSession long.
            if (validationType.ToUpper() == "USER")
            {
                // Example: start 20000, range 10, max sessions 5 gives 20000 + 50 - 1 = 20049. The
                // minus one makes the end inclusive.
                endRange = startRange + (range * maxSession) - 1;
            }
            else
            {
                // Example: start 1024, range 100 gives an inclusive end of 1123.
                endRange = startRange + range - 1;
            }

            // Set end range textbox
            txtEndRange.Text = endRange.ToString();

            // Validation for end port range
            if (endRange > 65535)
            {
                // The end label has already been updated above, so an out-of-range end is still
                // shown while the range box is flagged.
                SetMessage(errorProvider, txtRange, string.Format(TSAConstants.ERR_MSG_END_RANGE, TSAConstants.MAX_SYSTEM_PORT));
                return true;
            }

            SetMessage(errorProvider, txtRange, "");
			// False means the start, the range and the computed end all passed.
			return false;
        }

        /// <summary>
        /// This method is use to validate that a combo box has items
        /// </summary>
        /// <param name="comboBox"></param>
        /// <param name="message"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ComboBoxValidation(ComboBox comboBox, string message, ErrorProvider errorProvider)
        {
            // Returns true when the combo box has no items. Selection and text are not examined.
            bool comboEmpty = false;
            if (comboBox.Items.Count == 0)
            {
                // Calls ErrorProvider directly because SetMessage only accepts a TextBox. It also
                // moves focus to the empty combo box.
                errorProvider.SetError(comboBox, message);
                comboBox.Focus();
                comboBox.BackColor = Color.Red;
                comboEmpty = true;
            }
            else
            {
                errorProvider.SetError(comboBox, "");
                comboBox.BackColor = Color.White;
            }
            return comboEmpty;
        }

        /// <summary>
        /// This method is use to check Overlaps
        /// </summary>
        /// <param name="tSystemStartRange"></param>
        /// <param name="tSystemEndRange"></param>
        /// <param name="tUserStartRange"></param>
        /// <param name="tUserEndRange"></param>
        /// <param name="ephemeralStart"></param>
        /// <param name="ephemeralEnd"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool CheckOverLap(TextBox tSystemStartRange, Label tSystemEndRange, TextBox tUserStartRange, Label tUserEndRange, TextBox ephemeralStart, Label ephemeralEnd, ErrorProvider errorProvider)
        {
            // A blank box counts as 0. Any other non-numeric text throws.
            int sysStartRange = tSystemStartRange.Text != "" ? Convert.ToInt32(tSystemStartRange.Text) : 0;
            int userStartRange = tUserStartRange.Text != "" ? Convert.ToInt32(tUserStartRange.Text) : 0;
            int ephemeralstartRange = ephemeralStart.Text != "" ? Convert.ToInt32(ephemeralStart.Text) : 0;

            // End values come from the labels that RangeValidation fills in.
            int sysEndRange = tSystemEndRange.Text != "" ? Convert.ToInt32(tSystemEndRange.Text) : 0;
            int userEndRange = tUserEndRange.Text != "" ? Convert.ToInt32(tUserEndRange.Text) : 0;
            int ephemeralEndRange = ephemeralEnd.Text != "" ? Convert.ToInt32(ephemeralEnd.Text) : 0;

            // Closed ranges [a,b] and [c,d] intersect when b >= c and d >= a. Example: system
            // 1024–1123 and user 1100–1199 gives 1123 >= 1100 and 1199 >= 1024, so this counts as
            // an overlap.
            if (sysEndRange >= userStartRange && userEndRange >= sysStartRange)
            {
                SetMessage(errorProvider, tUserStartRange, TSAConstants.ERR_MSG_SYS_USER_OVERLAP);
                SetMessage(errorProvider, tSystemStartRange, TSAConstants.ERR_MSG_SYS_USER_OVERLAP);
                // Returns on the first overlap found, in the order system/user, system/ephemeral,
                // user/ephemeral. Boxes flagged by an earlier call keep their error until a run
                // finds no overlap at all.
                return true;
            }

            if (sysEndRange >= ephemeralstartRange && ephemeralEndRange >= sysStartRange)
            {
                SetMessage(errorProvider, tSystemStartRange, TSAConstants.ERR_MSG_SYS_EPHER_OVERLAP);
                SetMessage(errorProvider, ephemeralStart, TSAConstants.ERR_MSG_SYS_EPHER_OVERLAP);
                return true;
            }

            if (userEndRange >= ephemeralstartRange && ephemeralEndRange >= userStartRange)
            {
                SetMessage(errorProvider, tUserStartRange, TSAConstants.ERR_MSG_USER_EPHER_OVERLAP);
                SetMessage(errorProvider, ephemeralStart, TSAConstants.ERR_MSG_USER_EPHER_OVERLAP);
                return true;
            }
            else
            {
                // Errors on all three start boxes are cleared only when none of the three pairs
                // overlap.
                SetMessage(errorProvider, tUserStartRange, "");
                SetMessage(errorProvider, tSystemStartRange, "");
                SetMessage(errorProvider, ephemeralStart, "");
            }
            return false;
           
        }

        /// <summary>
        /// This method is use to check number
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public bool CheckNumber(string values)
        {
            // True when the string converts to an Int32. Empty text, letters, decimals and values
            // beyond the Int32 range all return false.
            bool result = true;
            try
            {
               Convert.ToInt32(values);
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// This method is use to check valid max user value
        /// </summary>
        /// <param name="errorProvider"></param>
        /// <param name="txtMaxUser"></param>
        /// <returns></returns>
        public bool ValidationForMaxUsers(ErrorProvider errorProvider, TextBox txtMaxUser)
        {
            if (txtMaxUser.Text.Trim() == "")
            {
                // Returns false here and on every other failure below, so true means the text is a
                // whole number from 1 to MAX_USER_SESSION_COUNT.
                SetMessage(errorProvider, txtMaxUser, TSAConstants.INFO_MSG_MAX_USER_SESSIONS);
                return false;
            }
            if (CheckNumber(txtMaxUser.Text))
            {
                // CheckNumber has already confirmed that the text converts, so these conversions
                // cannot throw.
                if (Convert.ToInt32(txtMaxUser.Text) < 1 || Convert.ToInt32(txtMaxUser.Text) > TSAConstants.MAX_USER_SESSION_COUNT)
                {
                    SetMessage(errorProvider, txtMaxUser, string.Format(TSAConstants.INFO_MSG_MAX_ALLOWED_USER_SESSION, TSAConstants.MAX_USER_SESSION_COUNT));
                    return false;
                }
            }
            else
            {
                // Non-numeric text gets the same message as an out-of-range number.
                SetMessage(errorProvider, txtMaxUser, string.Format(TSAConstants.INFO_MSG_MAX_ALLOWED_USER_SESSION, TSAConstants.MAX_USER_SESSION_COUNT));
                return false;
            }
            SetMessage(errorProvider, txtMaxUser, "");
            return true;
        }

        /// <summary>
        /// This method is use to set error
        /// </summary>
        /// <param name="errorProvider"></param>
        /// <param name="txtStartRange"></param>
        /// <param name="message"></param>
        public void SetMessage(ErrorProvider errorProvider, TextBox txtStartRange, string message)
        {
            // Used for every text box in this class, not only start ranges. Any non-empty message
            // marks the box red, and an empty one clears the error and restores white.
            errorProvider.SetError(txtStartRange, message);
            if (message != "")
                txtStartRange.BackColor = Color.Red;
            else
                txtStartRange.BackColor = Color.White;
        }

        /// <summary>
        /// This method is use to Validate Exclude ports
        /// </summary>
        /// <param name="objTextBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidateExcludePorts(TextBox objTextBox, ErrorProvider errorProvider)
        {
            // Returns true when there is an error. A blank box is accepted and left unchanged.
            bool validated = false; 
            if (objTextBox.Text.Trim() != "")
            {
                string values = objTextBox.Text;
                // Accepts one or more numbers of 1 to 5 digits separated by single commas, with no
                // spaces and no leading or trailing comma. Example: "80,443" matches, "80, 443"
                // and "80," do not.
                Regex regex = new Regex("^([0-9]{1,5})(,[0-9]{1,5})*$");
                if (regex.IsMatch(values))
                {
                    // The regex guarantees each piece is 1–5 digits, so the conversion cannot
                    // fail.
                    int[] excludeValues = values.Split(',').Select(n => Convert.ToInt32(n)).ToArray();
                    // After sorting, the last element is the maximum, so one comparison bounds
                    // every value.
                    Array.Sort(excludeValues);
                    // Rejects any value above 65535 and any repeated value. Example: "70000"
                    // passes the regex but fails here, and so does "80,80".
                    if (excludeValues[excludeValues.Length - 1] <= 65535 && excludeValues.Distinct().Count() == excludeValues.Count())
                    {
                        // Writes the sorted list back into the box. Example: "8080,080,443"
                        // becomes "80,443,8080", because leading zeros disappear through the
                        // integer conversion.
                        values = string.Join(",", excludeValues);
                        objTextBox.Text = values;
                        SetMessage(errorProvider, objTextBox, "");
                        validated = false;
                    }
                    else
                    {
                        // The same message is used for an out-of-range value, a duplicate and a
                        // pattern mismatch.
                        SetMessage(errorProvider, objTextBox, string.Format(TSAConstants.ERR_MSG_EXCLUDE_PORTS_COMMAS, TSAConstants.MAX_SYSTEM_PORT));
                        validated = true;
                    }

                }
                else
                {
                    SetMessage(errorProvider, objTextBox, string.Format(TSAConstants.ERR_MSG_EXCLUDE_PORTS_COMMAS, TSAConstants.MAX_SYSTEM_PORT));
                    validated = true;
                }
            }
            return validated;
        }

        /// <summary>
        /// This method is use to validate FMC3 fields
        /// </summary>
        /// <param name="IPTextBox"></param>
        /// <param name="PortTextBox"></param>
        /// <param name="CDOTokenTextBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidateFMC3Fields(TextBox IPTextBox, TextBox PortTextBox, TextBox CDOTokenTextBox, ErrorProvider errorProvider)
        {
            // Returns true when there is an error. The three fields are optional as a group: they
            // may all be blank, but once any is filled the IP, port and token are all required.
            bool validated = false;

            // All blank is accepted, and stale errors on all three boxes are cleared.
            if (IPTextBox.Text.Trim() == "" && PortTextBox.Text.Trim() == "" && CDOTokenTextBox.Text.Trim() == "")
            {
                SetMessage(errorProvider, IPTextBox, "");
                SetMessage(errorProvider, PortTextBox, "");
                SetMessage(errorProvider, CDOTokenTextBox, "");
                validated = false;
                return validated;
            }

            // Only checks whether each field is present. The port text is not checked as a number
            // here.
            if (IPTextBox.Text.Trim() != "")
            {
                SetMessage(errorProvider, IPTextBox, "");
                if (PortTextBox.Text.Trim() != "")
                {
                    SetMessage(errorProvider, PortTextBox, "");
                    validated = false;
                    if (CDOTokenTextBox.Text.Trim() != "")
                    {
                        SetMessage(errorProvider, CDOTokenTextBox, "");
                        validated = false;
                    }
                    else
                    {
                        SetMessage(errorProvider, CDOTokenTextBox, TSAConstants.ERR_FMC3_CDO_TOKEN);
                        validated = true;
                    }
                }
                else
                {
                    // When the port is missing, the token is still checked so that both missing
                    // fields are flagged together.
                    SetMessage(errorProvider, PortTextBox, TSAConstants.ERR_FMC3_PORT);
                    if (CDOTokenTextBox.Text.Trim() == "")
                    {
                        SetMessage(errorProvider, CDOTokenTextBox, TSAConstants.ERR_FMC3_CDO_TOKEN);
                    }
                    else
                    {
                        SetMessage(errorProvider, CDOTokenTextBox, "");
                    }

                    validated = true;
                }
            }
            else if (PortTextBox.Text.Trim() != "" || CDOTokenTextBox.Text.Trim() != "")
            {
                // Only the IP box gets an error in this branch. The port and token boxes keep
                // whatever state an earlier call left them in.
                SetMessage(errorProvider, IPTextBox, TSAConstants.ERR_FMC3_IP);
                validated = true;
            }
            else
            {
                SetMessage(errorProvider, IPTextBox, "");
                validated = false;
            }
            return validated;

        }

        /// <summary>
        /// This method is use to validate CDO token.
        /// </summary>
        /// <param name="objTextBox"></param>
        /// <param name="errorProvider"></param>
        /// <returns></returns>
        public bool ValidateCDOToken(TextBox objTextBox, ErrorProvider errorProvider)
        {
            // Returns true when the token is present, the opposite of ValidateFMC3Fields, and it
            // uses the same missing-token message.
            bool validated = true;

            if (objTextBox.Text.Trim() == "")
            {
                SetMessage(errorProvider, objTextBox, TSAConstants.ERR_FMC3_CDO_TOKEN);
                validated = false;
            }
            else
            {
                SetMessage(errorProvider, objTextBox, "");
            }

            return validated;

        }
    }
}
