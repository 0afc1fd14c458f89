/*
 * Tests the configuration program's Validation rules on plain TextBox and Label controls. Results
 * are read from the return value, from the ErrorProvider message on each box, and, for some
 * methods, from text written back into the controls. The meaning of the return value differs.
 * ValidateFMCPortNumber returns true when the port is valid. RangeValidation, CheckOverLap,
 * ValidateExcludePorts and ValidateFMC3Fields return true when they found an error.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TsAgent.Manager;
using TSAgentModel;
using Xunit;

namespace TSAgent.Tests
{
    /// <summary>
    /// The configuration program's field rules, as Save and the connect buttons rely on them.
    /// </summary>
    public class ValidationTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test case, so error messages from one case never
        /// reach another; within one test the same provider keeps its marks across calls.
        /// </summary>
        private readonly Validation Validation = new Validation();
        private readonly ErrorProvider Errors = new ErrorProvider();

        public ValidationTests() { TestEnv.Init(); }

        /// <summary>
        /// 65535 is the highest accepted port. 65536 parses but is out of range. "443a" is not a
        /// number. 99999999999 is too large for an int and gets the generic "invalid" text, not the
        /// range text.
        /// </summary>
        [Theory]
        [InlineData(" ", false, "Enter the port the system uses for REST API communications.")]
        [InlineData("65535", true, "")]
        [InlineData("65536", false, "The Port must be an integer between 1-65535.")]
        [InlineData("443a", false, "Port is invalid.")]
        [InlineData("99999999999", false, "Port is invalid.")]
        public void PortNumberBoundsAndNonNumbers(string port, bool valid, string error)
        {
            var box = new TextBox { Text = port };
            Assert.Equal(valid, Validation.ValidateFMCPortNumber(box, Errors));
            Assert.Equal(error, Errors.GetError(box));
        }

        /// <summary>
        /// For user ranges, end = start + range × sessions − 1, so 10000 + 4×50 − 1 = 10199. Other
        /// types ignore sessions: 1024 + 100 − 1 = 1123. 49153 + 16384 − 1 = 65536 goes past the
        /// limit, yet the label still shows the computed end.
        /// </summary>
        [Theory]
        [InlineData("user", "10000", "4", "50", false, "10199", "")]
        [InlineData("system", "1024", "100", "50", false, "1123", "")]
        [InlineData("ephemeral", "49152", "16384", "1", false, "65535", "")]
        [InlineData("ephemeral", "49153", "16384", "1", true, "65536", "End value cannot exceed 65535. Adjust your Start and Range values.")]
        [InlineData("user", "64000", "500", "4", true, "65999", "End value cannot exceed 65535. Adjust your Start and Range values.")]
        public void RangeEndIsStartPlusRangeTimesSessionsForUsers(string type, string start, string range, string sessions, bool error, string end, string rangeError)
        {
            var startBox = new TextBox { Text = start };
            var rangeBox = new TextBox { Text = range };
            var endLabel = new Label();
            Assert.Equal(error, Validation.RangeValidation(Errors, startBox, rangeBox, endLabel, type, new TextBox { Text = sessions }));
            Assert.Equal(end, endLabel.Text);
            Assert.Equal(rangeError, Errors.GetError(rangeBox));
        }

        [Fact]
        public void RangeStartBelow1024IsRefused()
        {
            // A start below the minimum system port is marked on the start box, and no end value
            // is written.
            var startBox = new TextBox { Text = "1023" };
            var endLabel = new Label { Text = "" };
            Assert.True(Validation.RangeValidation(Errors, startBox, new TextBox { Text = "10" }, endLabel, TSAConstants.VALIDATION_TYPE_SYS, new TextBox { Text = "1" }));
            Assert.Equal(string.Format(TSAConstants.ERR_MSG_START_RANGE, TSAConstants.MIN_SYSTEM_PORT), Errors.GetError(startBox));
            Assert.Equal("", endLabel.Text);
        }

        /// <summary>
        /// Ends are inclusive: 2047 against 2047 overlaps, 2048 does not. In the third case the
        /// system range also covers the ephemeral one, but only the system/user pair is marked.
        /// </summary>
        [Theory]
        [InlineData(1024, 2047, 2047, 3000, 49152, 65535, "System Port Range and User Port Range cannot overlap.", "sys,user")]
        [InlineData(1024, 2047, 2048, 3000, 49152, 65535, "", "")]
        [InlineData(1024, 60000, 60000, 61000, 49152, 65535, "System Port Range and User Port Range cannot overlap.", "sys,user")]
        [InlineData(30000, 49152, 2048, 3000, 49152, 65535, "System Port Range and Ephemeral Port Range cannot overlap.", "sys,eph")]
        [InlineData(1024, 2047, 2048, 49152, 49152, 65535, "User Port Range and Ephemeral Port Range cannot overlap.", "user,eph")]
        public void OverlapIsCheckedPairByPairWithInclusiveEnds(int sysStart, int sysEnd, int userStart, int userEnd, int ephStart, int ephEnd, string error, string marked)
        {
            var sys = new TextBox { Text = sysStart.ToString() };
            var user = new TextBox { Text = userStart.ToString() };
            var eph = new TextBox { Text = ephStart.ToString() };
            Assert.Equal(error != "", Validation.CheckOverLap(sys, new Label { Text = sysEnd.ToString() }, user, new Label { Text = userEnd.ToString() }, eph, new Label { Text = ephEnd.ToString() }, Errors));
            Assert.Equal(marked.Contains("sys") ? error : "", Errors.GetError(sys));
            Assert.Equal(marked.Contains("user") ? error : "", Errors.GetError(user));
            Assert.Equal(marked.Contains("eph") ? error : "", Errors.GetError(eph));
        }

        /// <summary>
        /// Valid lists are rewritten sorted numerically with leading zeros dropped ("022" becomes
        /// 22); an empty list passes. Duplicates, ports above 65535, empty items and spaces are
        /// refused, and the text is left unchanged.
        /// </summary>
        [Theory]
        [InlineData("8080,022,443", false, "22,443,8080")]
        [InlineData("", false, "")]
        [InlineData("22,443,22", true, "22,443,22")]
        [InlineData("443,65536", true, "443,65536")]
        [InlineData("22,", true, "22,")]
        [InlineData(",22", true, ",22")]
        [InlineData("22,,443", true, "22,,443")]
        [InlineData("22, 443", true, "22, 443")]
        public void ExcludePortsAreSortedOrRefused(string ports, bool error, string after)
        {
            var box = new TextBox { Text = ports };
            Assert.Equal(error, Validation.ValidateExcludePorts(box, Errors));
            Assert.Equal(after, box.Text);
            Assert.Equal(error ? string.Format(TSAConstants.ERR_MSG_EXCLUDE_PORTS_COMMAS, TSAConstants.MAX_SYSTEM_PORT) : "", Errors.GetError(box));
        }

        /// <summary>
        /// All blank or all filled passes. If the address is blank but something else is given,
        /// only the address box is marked. Otherwise each blank port or token box gets its own
        /// message.
        /// </summary>
        [Theory]
        [InlineData("", "", "", false, "", "", "")]
        [InlineData("localhost", "443", "tok", false, "", "", "")]
        [InlineData("localhost", "443", "", true, "", "", "Enter CDO Token")]
        [InlineData("localhost", "", "", true, "", "Enter FMC Port", "Enter CDO Token")]
        [InlineData("localhost", "", "tok", true, "", "Enter FMC Port", "")]
        [InlineData("", "443", "", true, "Enter FMC IP", "", "")]
        [InlineData("", "", "tok", true, "Enter FMC IP", "", "")]
        public void ThirdServerNeedsAllOrNoneOfItsFields(string ip, string port, string token, bool error, string ipError, string portError, string tokenError)
        {
            var ipBox = new TextBox { Text = ip };
            var portBox = new TextBox { Text = port };
            var tokenBox = new TextBox { Text = token };
            Assert.Equal(error, Validation.ValidateFMC3Fields(ipBox, portBox, tokenBox, Errors));
            Assert.Equal(new[] { ipError, portError, tokenError }, new[] { Errors.GetError(ipBox), Errors.GetError(portBox), Errors.GetError(tokenBox) });
        }

        [Fact]
        public void ThirdServerAddressErrorClearsOnceTheAddressIsGivenOrAllIsBlank()
        {
            // The port alone first marks the address box; each fill then either completes the
            // fields or blanks them all, and both must clear that mark.
            var ipBox = new TextBox();
            var portBox = new TextBox { Text = "443" };
            var tokenBox = new TextBox();
            foreach (var fill in new Action[] { () => { ipBox.Text = "localhost"; tokenBox.Text = "tok"; }, () => { ipBox.Text = portBox.Text = tokenBox.Text = ""; } })
            {
                portBox.Text = "443";
                ipBox.Text = tokenBox.Text = "";
                Assert.True(Validation.ValidateFMC3Fields(ipBox, portBox, tokenBox, Errors));
                fill();
                Assert.False(Validation.ValidateFMC3Fields(ipBox, portBox, tokenBox, Errors));
                Assert.Equal("", Errors.GetError(ipBox));
                // The later pass also restores the box's background to white, not just its
                // message.
                Assert.Equal(Color.White, ipBox.BackColor);
            }
        }
    }
}
