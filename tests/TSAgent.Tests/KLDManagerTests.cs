using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TSAgentModel;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;
using TSAgentModel.win32;
using TSAgentService;
using TSAgentService.manager.impl;
using TSAgentService.util;
using Xunit;

namespace TSAgent.Tests
{
    /// <summary>
    /// KLDManager joined as the service joins it, against the driver stand-in
    /// (stubs/win32/kernel32.c). The driver's table lives once in the process, so every test
    /// class that uses it belongs to the Driver collection and none run side by side.
    /// </summary>
    [Collection("Driver")]
    public class KLDManagerTests : IDisposable
    {
        /// <summary>
        /// The service data the manager works on: its MaxUsers, its session list and its resync
        /// flag.
        /// </summary>
        private readonly TSAgentData TSAgentData;
        private readonly KLDManager KLDManager;

        public KLDManagerTests()
        {
            TestEnv.Init();
            string SessionsFile = Path.Combine(TestEnv.Temp, "kld-sessions.txt");
            File.WriteAllText(SessionsFile,
                "3 alice CORP corp.example.com 2 1 4242 10.0.0.5\n" +
                "5 bob CORP corp.example.com 1 0 77 fe80::1\n" +
                "explicit tcp 4242 8080 127.0.0.1\n" +
                "explicit udp 77 9090 ::1\n");
            Environment.SetEnvironmentVariable("TSA_SESSIONS_FILE", SessionsFile);
            // The stored MAX_USERS: the service's MaxUsers + 1.
            Environment.SetEnvironmentVariable("TSA_MAX_USERS", "3");
            // The logger writes through an EventLog with this source, so the source is registered
            // first if it is missing.
            if (!EventLog.SourceExists(TSAConstants.TSAgent))
            {
                EventLog.CreateEventSource(TSAConstants.TSAgent, TSAConstants.LOG_NAME);
            }
            TSAgentData = new TSAgentData
            {
                TSAgentLogger = new TSAgentLogger(new EventLog(TSAConstants.LOG_NAME) { Source = TSAConstants.TSAgent }),
                TSAgentServiceConfiguration = new TSAgentServiceConfiguration { MaxUsers = 2 },
                TSAgentDataStructure = new List<TSAgentUserSessionInfo>()
            };
            // The manager takes its logger and data from the locator, so both must be added before
            // it is built.
            var Locator = new TSAgentServiceLocator();
            Locator.AddService((TSAgentLogger)TSAgentData.TSAgentLogger);
            Locator.AddService(TSAgentData);
            KLDManager = new KLDManager(Locator);
            KLDManager.Connect();
        }

        public void Dispose()
        {
            // Clears the process-wide driver table, so the next test starts with no rows.
            KLDManager.CleanConfigurations();
        }

        private string[] DriverRows()
        {
            // Each driver row as "session start-end openTCP/openUDP", easy to compare as plain
            // strings.
            return KLDManager.GetAllPortRange().Select(x => $"{x.SessionID} {x.StartPort}-{x.EndPort} {x.openTCPPorts}/{x.openUDPPorts}").ToArray();
        }

        [Fact]
        public void LogonAndLogoffRangesReachTheDriver()
        {
            var Alice = new TSAgentUserSessionInfo(3, 5000, 5004);
            var Bob = new TSAgentUserSessionInfo(5, 5005, 5009);
            KLDManager.CreatePortRange(Alice);
            KLDManager.CreatePortRange(Bob);

            Assert.Equal(TSADataStructureStatus.SYNC_SUCCESS, Alice.KLDStatus);
            // The open counts 2/1 and 1/0 come from the sessions file, not from anything the test
            // passed in.
            Assert.Equal(new[] { "3 5000-5004 2/1", "5 5005-5009 1/0" }, DriverRows());

            KLDManager.DeletePortRange(Alice);

            // A removed session goes back to SERVICE_READY and its row leaves the driver.
            Assert.Equal(TSADataStructureStatus.SERVICE_READY, Alice.KLDStatus);
            Assert.Equal(new[] { "5 5005-5009 1/0" }, DriverRows());
        }

        [Fact]
        public void DriverRefusalMarksTheSessionFailedAndLeavesTheTableAlone()
        {
            KLDManager.CreatePortRange(new TSAgentUserSessionInfo(3, 5000, 5004));
            var Duplicate = new TSAgentUserSessionInfo(3, 5005, 5009);
            var Unknown = new TSAgentUserSessionInfo(9, 5010, 5014);

            // A second range for session 3, which is already in the table, and a delete for
            // session 9, which never was, are both refused.
            KLDManager.CreatePortRange(Duplicate);
            KLDManager.DeletePortRange(Unknown);

            Assert.Equal(TSADataStructureStatus.SYNC_FAILED, Duplicate.KLDStatus);
            Assert.Equal(TSADataStructureStatus.SYNC_FAILED, Unknown.KLDStatus);
            Assert.Equal(new[] { "3 5000-5004 2/1" }, DriverRows());
        }

        [Fact]
        public void ResyncClearsTheDriverAndAddsBackOnlyNewAndStaleEntries()
        {
            // Session 7 goes straight into the driver; it is not in the service data, so the
            // resync must drop it.
            KLDManager.CreatePortRange(new TSAgentUserSessionInfo(7, 6000, 6004));
            TSAgentData.TSAgentDataStructure.AddRange(new[]
            {
                new TSAgentUserSessionInfo(3, 5000, 5004) { Status = TSADataStructureStatus.NEW_ENTRY },
                new TSAgentUserSessionInfo(5, 5005, 5009) { Status = TSADataStructureStatus.STALE_ENTRY },
                new TSAgentUserSessionInfo(0, 5010, 5014) { Status = TSADataStructureStatus.STATUS_NOT_ASSIGNED }
            });
            TSAgentData.IsReSyncRequired = true;

            // With IsReSyncRequired set, Connect empties the driver and adds back only the
            // NEW_ENTRY and STALE_ENTRY sessions, so 7 and the unassigned session 0 do not come
            // back.
            KLDManager.Connect();

            Assert.Equal(new[] { "3 5000-5004 2/1", "5 5005-5009 1/0" }, DriverRows());
        }

        [Fact]
        public void DumpReadsEveryTable()
        {
            KLDManager.CreatePortRange(new TSAgentUserSessionInfo(3, 5000, 5004));
            KLDManager.CreatePortRange(new TSAgentUserSessionInfo(5, 5005, 5009));

            // With MaxUsers 2 the dump has three session rows.
            DriverDump Dump = KLDManager.GetTACDataDump();

            // MaxUsers + 1 rows, the free one included; each live one with a binding per port.
            Assert.Equal(new[] { 3, 5, 0 }, Dump.Sessions.Select(x => x.SessionID));
            TSAgentUserSessionInfo Alice = Dump.Sessions[0], Bob = Dump.Sessions[1];
            // The session's 2 open TCP ports show as its first two TCP bindings in use and its 1
            // open UDP port as its first UDP binding; each binding maps one port of 5000..5004 in
            // order.
            Assert.Equal(new[] { true, true, false, false, false }, Alice.tcp.Select(x => x.inUse));
            Assert.Equal(new[] { true, false, false, false, false }, Alice.udp.Select(x => x.inUse));
            Assert.Equal(new[] { 5000, 5001, 5002, 5003, 5004 }, Alice.tcp.Select(x => x.mappedPort));
            Assert.Equal("10.0.0.5", Alice.udp[0].ipAddress.ToString());
            Assert.Equal("fe80::1", Bob.tcp[0].ipAddress.ToString());
            Assert.Equal(4242UL, Alice.tcp[1].processId);
            Assert.Equal(new[] { "4242 3 2/1", "77 5 1/0" }, Dump.Processes.Select(x => $"{x.processId} {x.sessionId} {x.openTcpPortCount}/{x.openUdpPortCount}"));
            // The explicit ports are split by protocol and address family, so each list holds only
            // matching rows and two stay empty.
            Assert.Equal("8080 127.0.0.1", $"{Dump.ExplicitPorts.TCPIPv4.Single().portNumber} {Dump.ExplicitPorts.TCPIPv4[0].ipAddress}");
            Assert.Equal("9090 ::1", $"{Dump.ExplicitPorts.UDPIPv6.Single().portNumber} {Dump.ExplicitPorts.UDPIPv6[0].ipAddress}");
            Assert.Empty(Dump.ExplicitPorts.TCPIPv6);
            Assert.Empty(Dump.ExplicitPorts.UDPIPv4);
        }

        [Fact]
        public void AFailedDriverOpenIsTriedAgainOnTheNextCall()
        {
            // This manager has its own handler, whose first open fails; the test's shared manager
            // is only used below to read the table back.
            var Manager = new KLDManager(TSAgentData, new DriverHandler { FailedOpens = 1 });
            var Alice = new TSAgentUserSessionInfo(3, 5000, 5004);

            // The failed open throws FatalTSAException and marks the session SYNC_FAILED, but the
            // next call opens the driver again instead of giving up.
            Assert.Throws<FatalTSAException>(() => Manager.CreatePortRange(Alice));
            Assert.Equal(TSADataStructureStatus.SYNC_FAILED, Alice.KLDStatus);
            Manager.CreatePortRange(Alice);

            Assert.Equal(TSADataStructureStatus.SYNC_SUCCESS, Alice.KLDStatus);
            // The row is read through the other manager, so the write reached the driver's shared
            // table.
            Assert.Equal(new[] { "3 5000-5004 2/1" }, DriverRows());
        }

        /// <summary>The driver handler as the service has it, with its first opens failing as
        /// while the driver is not loaded yet.</summary>
        private class DriverHandler : IKLDRequestHandler
        {
            /// <summary>
            /// Every call is passed on to the service's own handler, apart from the opens that are
            /// made to fail.
            /// </summary>
            private readonly KLDRequestHandler Driver = new KLDRequestHandler();
            /// <summary>
            /// The number of CreateFile calls that fail before the real open is used.
            /// </summary>
            public int FailedOpens;

            public IntPtr CreateFile(string filename)
            {
                // Post-decrement: with 1 the first call sees 1 > 0 and fails, leaving 0; the
                // second sees 0 > 0 false and opens, leaving -1, so every later call opens too.
                return FailedOpens-- > 0 ? TSADriverWin32.INVALID_HANDLE_VALUE : Driver.CreateFile(filename);
            }

            public bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, out IOCTLDATA outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped)
            {
                return Driver.DeviceIoControl(device, ctlcode, ref inbuffer, inbuffersize, out outbuffer, outbufferSize, out pBytesReturned, overlapped);
            }

            public bool DeviceIoControl(IntPtr device, uint ctlcode, ref IOCTLDATA inbuffer, int inbuffersize, IntPtr outbuffer, int outbufferSize, out int pBytesReturned, IntPtr overlapped)
            {
                return Driver.DeviceIoControl(device, ctlcode, ref inbuffer, inbuffersize, outbuffer, outbufferSize, out pBytesReturned, overlapped);
            }

            public int CTL_CODE(int DeviceType, int Function, int Method, int Access)
            {
                return Driver.CTL_CODE(DeviceType, Function, Method, Access);
            }

            public void CloseHandle(IntPtr hdl)
            {
                Driver.CloseHandle(hdl);
            }
        }
    }
}
