/*
 * Drives the configuration form, TsAgentForm, by finding its controls by name and setting or
 * clicking them, then checks what it stores and shows. Whatever the form reaches outside itself is
 * played by the test. Answer wraps each click that may open message boxes: a timer closes each box
 * and keeps its text. AnswerOnce acts as the HTTPS server for one request on a loopback listener,
 * run on a background task while the form's thread clicks. ServePipe acts as the service on the
 * named pipe, one connection per request. The class shares the Driver collection, so it never runs
 * beside the other driver tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using serverapp;
using TSAgentModel;
using Xunit;

namespace TSAgent.Tests
{
    /// <summary>
    /// The configuration program's jobs through its own window (run under Xvfb): message boxes are
    /// answered as they open and their texts kept.
    /// </summary>
    [Collection("Driver")]
    public class GuiTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the environment is set up again before
        /// each one.
        /// </summary>
        public GuiTests() { TestEnv.Init(); }

        [Fact]
        public void SaveMarksABadFieldThenSavesAndLoadsTheSameSettings()
        {
            var form = Open();
            // These values are typed into the form and later serve as the expected read-back; the
            // FMC1 fields stay empty and the exclude list is given unsorted and with a leading
            // zero.
            var settings = new Dictionary<string, string>
            {
                { "txtMaxUsers", "4" }, { "txtSystemStart", "1024" }, { "txtSystemRange", "1000" },
                { "txtUserStart", "64000" }, { "txtUserRange", "500" }, { "txtEphemeralStart", "50000" }, { "txtEphemeralRange", "15536" },
                { "txtExcludePorts", "8080,022,443" }, { "txtFMC0IP", "localhost" }, { "txtFMC0Port", "8443" },
                { "txtFMC0UserName", "admin" }, { "txtFMC0Password", "secret" }, { "txtFMC1IP", "" }, { "txtFMC1Port", "" },
                { "txtFMC1UserName", "" }, { "txtFMC1Password", "" }, { "txtFMC2IP", "localhost" }, { "txtFMC2Port", "9443" }, { "txtFMC2Token", "tok123" }
            };
            foreach (var setting in settings)
            {
                Find<TextBox>(form, setting.Key).Text = setting.Value;
            }
            Find<CheckBox>(form, "chkExhaustion").Checked = true;
            Find<CheckBox>(form, "chkFMC2CDO").Checked = true;

            // 64000 + 4 * 500 - 1 passes 65535: the user range is marked and nothing is asked.
            Assert.Empty(Answer(DialogResult.No, Find<Button>(form, "btnSave").PerformClick));
            // The error sits on txtUserRange through the form's private ErrorProvider, not in a
            // message box, so Answer returned no texts.
            Assert.Equal(string.Format(TSAConstants.ERR_MSG_END_RANGE, TSAConstants.MAX_SYSTEM_PORT), Field<ErrorProvider>(form, "errorProvider").GetError(Find<TextBox>(form, "txtUserRange")));

            // The chained assignment also updates the expected value; the user end becomes 2024 +
            // 4 * 500 - 1 = 4023, inside the port limit, so this save goes through.
            Find<TextBox>(form, "txtUserStart").Text = settings["txtUserStart"] = "2024";
            // Answering Yes to the reboot question is what makes the save write the shutdown
            // command checked below.
            Assert.Equal(new[] { TSAConstants.INFO_MSG_REBOOT_SYSTEM }, Answer(DialogResult.Yes, Find<Button>(form, "btnSave").PerformClick));
            // Kept before closing so the reopened form can be checked to select the same network
            // card.
            var nic = Find<ComboBox>(form, "cmbNICs").SelectedValue;
            form.Close();
            Assert.Contains("shutdown /r /t 0", File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TSA_CMD_STATE"), "shutdown.log")));
            // The form's 4 users are stored as 5 under the registry key.
            Assert.Equal(5, Registry.GetValue(TSAConstants.REG_PARENT_KEY, TSAConstants.REG_MAX_USERS, 0));

            // A fresh form has only the stored settings to load from, so every field below proves
            // a round trip.
            form = Open();
            // The exclude list reads back sorted and with 022 as 22.
            settings["txtExcludePorts"] = "22,443,8080";
            foreach (var setting in settings)
            {
                Assert.Equal(setting.Value, Find<TextBox>(form, setting.Key).Text);
            }
            Assert.Equal("4023", Find<Label>(form, "lblUserEnd").Text);
            Assert.True(Find<CheckBox>(form, "chkExhaustion").Checked && Find<CheckBox>(form, "chkFMC2CDO").Checked);
            Assert.Equal(nic, Find<ComboBox>(form, "cmbNICs").SelectedValue);
            Assert.Contains(TSAConstants.REBOOT_MESSAGE, Find<Label>(form, "lblMessage").Text);
            form.Close();
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, which the form is then given as the server's
        /// port.
        /// </summary>
        [Fact]
        public void LoginShowsTheServersErrorDescription()
        {
            const string description = "Invalid credentials for admin on this server.";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // AnswerOnce blocks in AcceptTcpClient, so it runs on another task while this thread
            // clicks Connect.
            var request = Task.Run(() => AnswerOnce(listener, "HTTP/1.1 401 Unauthorized", "{\"error\":{\"category\":\"FRAMEWORK\",\"messages\":[{\"description\":\"" + description + "\"}],\"severity\":\"ERROR\"}}"));
            var form = Open();
            Find<TextBox>(form, "txtFMC0IP").Text = "localhost";
            Find<TextBox>(form, "txtFMC0Port").Text = ((IPEndPoint) listener.LocalEndpoint).Port.ToString();
            Find<TextBox>(form, "txtFMC0UserName").Text = "admin";
            Find<TextBox>(form, "txtFMC0Password").Text = "wrong";

            var expected = string.Format(TSAConstants.INFO_FMC_FAILURE_MSG, description);
            // The server's description is set into INFO_FMC_FAILURE_MSG; that same text must
            // appear both in the box and in the status button's tooltip.
            Assert.Equal(new[] { expected }, Answer(DialogResult.OK, Find<Button>(form, "btnFMC0Connect").PerformClick));
            Assert.Equal(expected, Field<ToolTip>(form, "toolTip").GetToolTip(Find<Button>(form, "btnFMC0Status")));
            // Result waits for the server task; the head it returns starts with the request line.
            Assert.StartsWith("POST /api/" + TSAConstants.FMCConstants["AuthURL"], request.Result);
            // Basic authentication carries the base64 of "user:password", here "admin:wrong".
            Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:wrong")), request.Result);
            form.Close();
            listener.Stop();
        }

        [Fact]
        public void LoginTokenIsRevokedAndAFailedRevokeLeavesTheLoginsOutcome()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Both answers run in order on one task, so the first connection gets the login answer
            // carrying token T1 and the second, the revoke, gets a 500.
            var requests = Task.Run(() => new[] { AnswerOnce(listener, "HTTP/1.1 204 No Content\r\nX-auth-access-token: T1", ""), AnswerOnce(listener, "HTTP/1.1 500 Internal Server Error", "") });
            var form = Open();
            Find<TextBox>(form, "txtFMC0IP").Text = "localhost";
            Find<TextBox>(form, "txtFMC0Port").Text = ((IPEndPoint) listener.LocalEndpoint).Port.ToString();
            Find<TextBox>(form, "txtFMC0UserName").Text = "admin";
            Find<TextBox>(form, "txtFMC0Password").Text = "secret";

            // Despite the failed revoke, the only box shown is the success message.
            Assert.Equal(new[] { TSAConstants.INFO_FMC_SUCCESS_MSG }, Answer(DialogResult.OK, Find<Button>(form, "btnFMC0Connect").PerformClick));
            // The second request is the revoke, and it carries the token the login returned.
            Assert.StartsWith("POST /api/" + TSAConstants.FMCConstants["RevokeAuthURL"], requests.Result[1]);
            Assert.Contains("X-auth-access-token: T1", requests.Result[1]);
            form.Close();
            listener.Stop();
        }

        [Fact]
        public void RefreshShowsTheServiceSessionsAndRestreamSendsTheTickedOnes()
        {
            // Alice's range 5000..5099 holds 100 ports, so 25 and 10 open ports show as 25 and 10
            // percent; her one update names the FMC at localhost, which becomes the row's server
            // ID.
            var alice = new TSAgentUserSessionInfo(3, 5000, 5099) { Username = "alice", UserDomainName = "corp", Status = TSADataStructureStatus.CREATE_SUCCESS, openTCPPorts = 25, openUDPPorts = 10,
                FMCURLs = new List<FMCUpdateInfo> { new FMCUpdateInfo("url", new FMCInfo { IPAddress = "localhost" }, "192.0.2.2", TSAConstants.SUCCESS, "") } };
            var bob = new TSAgentUserSessionInfo(4, 5100, 5199) { Username = "bob", Status = TSADataStructureStatus.CREATE_SUCCESS };
            var sessions = TSAUtils.SerializeJSon(new TSAgentDTO(new List<TSAgentUserSessionInfo> { alice, bob }));
            // Three requests are expected in order: two refreshes, then one restream.
            var requests = Task.Run(() => ServePipe(new TSAgentActionResult(TSAgentActionEnum.refresh, sessions),
                new TSAgentActionResult(TSAgentActionEnum.refresh, sessions), new TSAgentActionResult(TSAgentActionEnum.restream, "")));
            var form = Open();
            var grid = Find<DataGridView>(form, "dgvMonitor");
            var message = Find<Label>(form, "lblMessage");

            Find<Button>(form, "btnRefresh").PerformClick();
            var rows = (List<DisplayData>) grid.DataSource;
            // Bob has no FMC updates and no open ports, so his row gives an empty server ID and
            // 0:0.
            Assert.Equal(new[] { "alice:localhost:25:10", "bob::0:0" }, rows.Select(row => row.Username + ":" + row.RESTAPIServerID + ":" + row.TCPPortsUsage + ":" + row.UDPPortsUsage));
            Assert.Equal(2, grid.Rows.Count);

            // The served answer still holds both sessions, so the single row below shows that the
            // form narrows the list itself; "BO" matches "bob" despite the case.
            Find<TextBox>(form, "txtFilter").Text = "BO";
            Find<Button>(form, "btnRefresh").PerformClick();
            Assert.Equal(new[] { 4 }, ((List<DisplayData>) grid.DataSource).Select(row => row.SessionID));

            // With no row ticked the form only shows ERR_MSG_SELECT_ROW and sends nothing; the
            // three requests seen at the end prove it.
            Find<Button>(form, "btnRestream").PerformClick();
            Assert.Equal(TSAConstants.ERR_MSG_SELECT_ROW, message.Text);
            // The only row left is Bob's, so the restream sends his session ID, 4.
            grid.Rows[0].Cells["colRestream"].Value = true;
            Find<Button>(form, "btnRestream").PerformClick();
            Assert.Equal("", message.Text);
            Assert.Equal(new[] { "refresh:" + TSAConstants.MONITOR_ACTION_DEFAULT, "refresh:BO", "restream:4" }, requests.Result.Select(action => action.Action + ":" + action.Data));
            form.Close();
        }

        /// <summary>
        /// Show runs inside Answer, so any box the form opens while loading is closed with OK.
        /// </summary>
        private static TsAgentForm Open()
        {
            var form = new TsAgentForm(new TSAgentAppServiceLocator());
            Answer(DialogResult.OK, form.Show);
            return form;
        }

        /// <summary>
        /// The search covers nested controls; Single throws if the name is missing or occurs twice.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T) form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Reads a private instance field of the form, such as its ErrorProvider or ToolTip.
        /// </summary>
        private static T Field<T>(Form form, string name)
        {
            return (T) form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>Runs the action, answering each message box it opens; returns their texts.</summary>
        private static List<string> Answer(DialogResult answer, Action action)
        {
            var texts = new List<string>();
            // A modal box runs its own message loop, which still fires this timer's Tick; setting
            // the box's DialogResult closes it and lets the action go on.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Boxes are found by the type name of the form that shows them; the list is copied
                // so the open forms may change while they are answered.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToList())
                {
                    texts.Add((string) box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = answer;
                }
            };
            timer.Start();
            try
            {
                action();
                // Gives queued messages one more pass before the timer is disposed.
                Application.DoEvents();
            }
            finally
            {
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>Answers one HTTPS request with the stand-in server's certificate; returns the request head.</summary>
        private static string AnswerOnce(TcpListener listener, string status, string body)
        {
            var tls = Path.Combine(TestEnv.Stubs, "state", "tls");
            var pfx = Path.Combine(TestEnv.Temp, "localhost.pfx");
            Process.Start(new ProcessStartInfo("openssl", "pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -passout pass:x -in " + tls + "/localhost.crt -inkey " + tls + "/localhost.key -out " + pfx) { UseShellExecute = false }).WaitForExit();
            using (var client = listener.AcceptTcpClient())
            using (var stream = new SslStream(client.GetStream()))
            {
                stream.AuthenticateAsServer(new X509Certificate2(pfx, "x"));
                var reader = new StreamReader(stream);
                var head = new StringBuilder();
                // Only the request head is read, up to its blank line; any request body is left
                // unread.
                for (var line = reader.ReadLine(); line != ""; line = reader.ReadLine())
                {
                    head.AppendLine(line);
                }
                // Content-Length counts the body's UTF-8 bytes, and Connection: close matches the
                // socket being closed when the using block ends.
                var answer = Encoding.UTF8.GetBytes(status + "\r\nContent-Type: application/json\r\nContent-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\nConnection: close\r\n\r\n" + body);
                stream.Write(answer, 0, answer.Length);
                stream.Flush();
                return head.ToString();
            }
        }

        /// <summary>Serves the pipe as the service does, one request a connection; returns the requests.</summary>
        private static List<TSAgentAction> ServePipe(params TSAgentActionResult[] results)
        {
            var requests = new List<TSAgentAction>();
            var formatter = new BinaryFormatter();
            foreach (var result in results)
            {
                // A new server stream for each result lets each client connection get exactly one
                // request and one reply, in the order the results are given.
                using (var pipe = new NamedPipeServerStream(TSAConstants.PIPE_NAME, PipeDirection.InOut))
                {
                    pipe.WaitForConnection();
                    requests.Add((TSAgentAction) formatter.Deserialize(pipe));
                    formatter.Serialize(pipe, result);
                    pipe.Flush();
                }
            }
            return requests;
        }
    }
}
