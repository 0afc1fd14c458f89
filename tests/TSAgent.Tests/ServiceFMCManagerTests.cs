/*
 * Drives FMCManager's request, token renewal and reconnect paths against an HTTP listener that
 * runs on a background thread inside the test class. The constructor reserves a free loopback port
 * and points an FMCInfo at it with a session ID the listener never issues. It also builds a
 * TSAgentData holding one logged-on session and one empty slot. Each test then starts the listener
 * (or leaves the port closed), calls FMCManager, and compares the exact order of the "METHOD route
 * token" lines the listener recorded. ErrorPage is the only switch a test flips on the listener's
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TSAgentModel;
using TSAgentModel.util;
using TSAgentService.manager.impl;
using Xunit;

namespace TSAgent.Tests
{
    /// <summary>
    /// FMCManager's paths against a small management server in the test: one user and password,
    /// tokens T1, T2 … from each login, bindings B1, B2 … for requests with the latest token (or a
    /// proxy's error page while ErrorPage is set), and "Access token invalid." for any other token.
    /// </summary>
    public class ServiceFMCManagerTests : IDisposable
    {
        /// <summary>
        /// Taken by binding port 0 and stopping again, so BaseURL can be built before any listener
        /// exists; until StartServer binds it, connections to it are refused.
        /// </summary>
        private readonly int Port;
        /// <summary>
        /// Filled by the listener thread; the tests that wait on it take the same lock before
        /// counting.
        /// </summary>
        private readonly List<string> Requests = new List<string>();
        private readonly FMCInfo FMC;
        private readonly TSAgentData TSAgentData;
        private readonly FMCManager FMCManager;
        private TcpListener Listener;
        /// <summary>
        /// The only token accepted is "T" + Tokens, so every successful login makes the previous
        /// token invalid; Bindings numbers the ids returned for created bindings.
        /// </summary>
        private int Tokens, Bindings;
        private bool ErrorPage;

        public ServiceFMCManagerTests()
        {
            TestEnv.Init();
            // Port 0 lets the system choose a free port.
            var Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            Port = ((IPEndPoint)Free.LocalEndpoint).Port;
            Free.Stop();
            // The logger below writes through an EventLog with this source, so the source must
            // exist before the manager logs anything.
            if (!EventLog.SourceExists(TSAConstants.TSAgent))
            {
                EventLog.CreateEventSource(TSAConstants.TSAgent, TSAConstants.LOG_NAME);
            }
            // "stale" is never issued by the listener, so the first request carrying it always
            // gets a 401 and forces a token renewal.
            FMC = new FMCInfo { IPAddress = "localhost", Username = "admin", Password = "pw", SessionID = "stale", BaseURL = $"http://localhost:{Port}/api/" };
            FMC.SetStatus(TSADataStructureStatus.CONNECTED);
            TSAgentData = new TSAgentData
            {
                TSAgentLogger = new TSAgentLogger(new EventLog(TSAConstants.LOG_NAME) { Source = TSAConstants.TSAgent }),
                TSAgentServiceConfiguration = new TSAgentServiceConfiguration { IPv4Address = "10.0.0.5", TSAgentName = "TSA-test", UserStart = 5000, ReconnectInterval = 1, FMCs = new List<FMCInfo> { FMC } },
                TSAgentDataStructure = new List<TSAgentUserSessionInfo>
                {
                    new TSAgentUserSessionInfo(3, 5000, 5099) { Username = "alice", UserDomainName = "corp.example.com", Status = TSADataStructureStatus.CREATE_SUCCESS },
                    new TSAgentUserSessionInfo(5100, 5199)
                }
            };
            // Only the first entry has a user; the reconnect test shows it is the only one
            // re-sent, as a single useridentity request.
            FMCManager = new FMCManager(TSAgentData);
        }

        /// <summary>
        /// Stopping the listener makes AcceptTcpClient throw, which ends the accept loop through
        /// its catch; tests that never start it leave Listener null.
        /// </summary>
        public void Dispose()
        {
            Listener?.Stop();
        }

        /// <summary>
        /// Each connection carries one request and is closed afterwards (the response says
        /// Connection: close), so the client opens a fresh connection for every call.
        /// </summary>
        private void StartServer()
        {
            Listener = new TcpListener(IPAddress.Loopback, Port);
            Listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient Client = Listener.AcceptTcpClient())
                        using (NetworkStream Stream = Client.GetStream())
                        {
                            var Reader = new StreamReader(Stream, Encoding.ASCII);
                            // The request line is "METHOD path version"; index 1 is the path.
                            string[] Request = Reader.ReadLine().Split(' ');
                            var Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            for (string Line; (Line = Reader.ReadLine()) != "";)
                            {
                                Headers[Line.Substring(0, Line.IndexOf(':'))] = Line.Substring(Line.IndexOf(':') + 1).Trim();
                            }
                            // Route keeps only the last path segment without the query, so
                            // "/a/b/deleteby?x=1" gives "deleteby".
                            string Value, Route = Request[1].Split('?')[0].Split('/').Last(), Extra = "", Body = "";
                            // A client that sends Expect waits for this interim 100 Continue
                            // before sending its body.
                            if (Headers.ContainsKey("Expect"))
                            {
                                Send(Stream, "HTTP/1.1 100 Continue\r\n\r\n");
                            }
                            // Reads and discards the body; Read may return fewer characters than
                            // asked, so the loop subtracts what it actually got. With ASCII,
                            // characters equal bytes.
                            for (int Length = Headers.TryGetValue("Content-Length", out Value) ? int.Parse(Value) : 0; Length > 0; Length -= Reader.Read(new char[Length], 0, Length)) { }
                            // Login requests carry no token, so they are recorded as "POST
                            // generatetoken" once the trailing space is trimmed.
                            string Token = Headers.TryGetValue("X-auth-access-token", out Value) ? Value : "", Status = "200 OK";
                            lock (Requests) { Requests.Add($"{Request[0]} {Route} {Token}".Trim()); }
                            // Only Basic credentials for admin:pw succeed; the new token comes
                            // back in a header with an empty 204 body.
                            if (Route == "generatetoken" && Headers["Authorization"] == "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:pw")))
                            {
                                Extra = "X-auth-access-token: T" + ++Tokens + "\r\n";
                                Status = "204 No Content";
                            }
                            else if (Token != "T" + Tokens || Route == "generatetoken")
                            {
                                Status = "401 Unauthorized";
                                Body = "{\"error\":{\"category\":\"FRAMEWORK\",\"messages\":[{\"description\":\"Access token invalid.\"}],\"severity\":\"ERROR\"}}";
                            }
                            else if (ErrorPage)
                            {
                                Status = "502 Bad Gateway";
                                Body = "<html><body>Bad Gateway</body></html>";
                            }
                            else
                            {
                                Status = Request[0] == "POST" ? "201 Created" : Status;
                                // deleteby answers an empty JSON array; every other accepted
                                // request gets the next id, B1 then B2.
                                Body = Route == "deleteby" ? "[]" : "{\"id\":\"B" + ++Bindings + "\"}";
                            }
                            // Body.Length is the byte count only because every body here is ASCII.
                            Send(Stream, $"HTTP/1.1 {Status}\r\n{Extra}Content-Length: {Body.Length}\r\nConnection: close\r\n\r\n{Body}");
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        private static void Send(Stream Stream, string Text)
        {
            byte[] Bytes = Encoding.ASCII.GetBytes(Text);
            Stream.Write(Bytes, 0, Bytes.Length);
        }

        [Fact]
        public void InvalidTokenIsRenewedAndTheRequestSentAgain()
        {
            StartServer();
            TSAgentUserSessionInfo Session = TSAgentData.TSAgentDataStructure[0];

            FMCManager.CreatePortRange(Session);

            // Stale token refused, one login, one resend with T1: no extra logins or retries.
            Assert.Equal(new[] { "POST useridentity stale", "POST generatetoken", "POST useridentity T1" }, Requests);
            Assert.Equal("B1 " + TSAConstants.SUCCESS, $"{Session.FMCURLs.Single().UserBindingURL} {Session.FMCURLs[0].UserBindingStatus}");
        }

        [Fact]
        public void RefusedConnectionStartsOneReconnectThatResyncsTheLiveSessions()
        {
            TSAgentUserSessionInfo Session = TSAgentData.TSAgentDataStructure[0];

            FMCManager.CreatePortRange(Session);
            Assert.Equal(TSADataStructureStatus.CONNECTION_FAILED, FMC.GetStatus());
            // A second failure while reconnecting starts no second reconnect.
            FMCManager.restreamFMC(Session);
            // Any reconnect attempts made while the port is still closed fail too; only the single
            // reconnect loop should survive to reach the listener.
            Thread.Sleep(1500);
            StartServer();

            Assert.True(SpinWait.SpinUntil(() => { lock (Requests) { return Requests.Count >= 3; } }, 15000));
            // Lets any surplus requests arrive, so the exact-list check below also catches
            // duplicates from a second reconnect.
            Thread.Sleep(1500);
            // The reconnect logs in first, clears the old bindings with deleteby and then
            // re-creates the one live session, all with T1.
            Assert.Equal(new[] { "POST generatetoken", "DELETE deleteby T1", "POST useridentity T1" }, Requests);
            Assert.Equal(TSADataStructureStatus.CONNECTED, FMC.GetStatus());
            Assert.Equal("B1", Session.FMCURLs.Single().UserBindingURL);
        }

        [Fact]
        public void AFailedTokenRenewalEndsTheRequestAndStartsAReconnect()
        {
            StartServer();
            FMC.Password = "wrong";
            TSAgentUserSessionInfo Session = TSAgentData.TSAgentDataStructure[0];

            // The wrong password makes every login fail with 401; the call must still return
            // within ten seconds.
            Assert.True(System.Threading.Tasks.Task.Run(() => FMCManager.CreatePortRange(Session)).Wait(10000));
            Assert.Equal(TSAConstants.PENDING, Session.FMCURLs.Single().UserBindingStatus);
            // Restored so the background reconnect's next login succeeds and issues T1.
            FMC.Password = "pw";

            Assert.True(SpinWait.SpinUntil(() => { lock (Requests) { return Requests.Contains("POST useridentity T1"); } }, 15000));
            Assert.Equal(TSADataStructureStatus.CONNECTED, FMC.GetStatus());
            // The request is sent again once after the renewal, beside the reconnect's logins.
            lock (Requests) { Assert.Equal(2, Requests.Count(x => x == "POST useridentity stale")); }
        }

        [Fact]
        public void AnErrorPageFromTheServerIsARequestError()
        {
            StartServer();
            ErrorPage = true;

            FMCManager.Connect();

            // The 502 page after the renewal ends the call: no further login and no further resend
            // follow.
            Assert.Equal(new[] { "DELETE deleteby stale", "POST generatetoken", "DELETE deleteby T1" }, Requests);
        }
    }
}
