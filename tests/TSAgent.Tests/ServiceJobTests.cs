/*
 * Runs TSAgentService in-process through its protected ServiceBase methods, called by reflection.
 * Configuration comes from registry values and logged-on sessions from a text file whose path is
 * in TSA_SESSIONS_FILE. The test starts the service, then sends logon and logoff events. It checks
 * the resulting port ranges through KLDManager, messages in the event log files, and the
 * named-pipe answers to refresh, export and restream. OnStop runs in finally so the service ends
 * even when an assertion fails.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using TSAgentModel;
using TSAgentService.manager.impl;
using Xunit;

namespace TSAgent.Tests
{
    /// <summary>
    /// The service as Main hands it to the service control manager, driven as stubs/scm drives it
    /// (OnStart, OnSessionChange, OnStop through reflection), with the Windows stand-ins. It shares
    /// the driver stand-in's table, so it belongs to the Driver collection.
    /// </summary>
    [Collection("Driver")]
    public class ServiceJobTests
    {
        /// <summary>
        /// Each line holds session ID, user, short domain and DNS domain, optionally followed by
        /// two counts that come back as open TCP/UDP ports.
        /// </summary>
        private readonly string SessionsFile = Path.Combine(TestEnv.Temp, "service-sessions.txt");

        public ServiceJobTests()
        {
            TestEnv.Init();
            Environment.SetEnvironmentVariable("TSA_SESSIONS_FILE", SessionsFile);
            // The user limit is three, both in the environment and in the registry.
            Environment.SetEnvironmentVariable("TSA_MAX_USERS", "3");
            RegistryKey Root = Registry.LocalMachine.CreateSubKey(TSAConstants.REG_TSA_LOCATION);
            Root.SetValue(TSAConstants.REG_MAX_USERS, 3);
            Root.SetValue(TSAConstants.REG_IPV4, "10.0.0.5");
            // With start 3000 and range 100, the first slot is 3000-3099 and the second 3100-3199,
            // as the assertions below expect.
            Root.CreateSubKey(TSAConstants.REG_TSA_USER).SetValue(TSAConstants.REG_START_PORT, 3000);
            Root.CreateSubKey(TSAConstants.REG_TSA_USER).SetValue(TSAConstants.REG_RANGE, 100);
            foreach (string Server in new[] { TSAConstants.REG_TSA_FMC_ZERO, TSAConstants.REG_TSA_FMC_ONE, TSAConstants.REG_TSA_FMC_TWO })
            {
                Root.CreateSubKey(TSAConstants.REG_TSA_FMC).CreateSubKey(Server).SetValue(TSAConstants.REG_IP, "");
            }
        }

        [Fact]
        public void SessionsGetRangesTheDriverHoldsAndThePipeAnswers()
        {
            File.WriteAllText(SessionsFile, "71 alice CORP corp.example.com 2 1\n");
            var Service = new TSAgentService.TSAgentService();
            Call(Service, "OnStart", new object[] { new string[0] });
            try
            {
                // Session 71 was logged on before the start: it holds the first slot.
                Assert.True(SpinWait.SpinUntil(() => Service.TSAgentData?.TSAgentInitialized == true, 20000));
                // These sessions are appended after the start, so they only appear through the
                // logon events; dave's DNS domain is "-".
                File.AppendAllText(SessionsFile, "72 bob CORP corp.example.com\n73 carol CORP corp.example.com\n74 dave LOCALPC -\n");
                // Logons arrive in the order 74, 72, 73; only 72 gets a range, while 74 logs a
                // domain-lookup error and 73 logs that sessions are running out.
                Change(Service, SessionChangeReason.SessionLogon, 74);
                Change(Service, SessionChangeReason.SessionLogon, 72);
                Change(Service, SessionChangeReason.SessionLogon, 73);
                var KLD = new KLDManager(Service.TSAgentData);
                // KLDManager reads the ranges held in the driver's table.
                Assert.Equal(new[] { "71 3000-3099", "72 3100-3199" }, KLD.GetAllPortRange().Select(x => $"{x.SessionID} {x.StartPort}-{x.EndPort}"));
                Assert.True(Logged(string.Format(TSAConstants.ERR_MSG_USER_SESSIONS_RUNNING_OUT, 73)));
                Assert.True(Logged(string.Format(TSAConstants.ERR_MSG_GET_DOMAIN_INFO_EXCEPTION, 74, "LOCALPC")));

                TSAgentDTO Live = TSAUtils.DeserializeJSon<TSAgentDTO>(Ask(TSAgentActionEnum.refresh, ""));
                Assert.Equal(new[] { "71 alice corp.example.com 3000 2/1", "72 bob corp.example.com 3100 0/0" },
                    Live.TSAgentDataStructure.Select(x => $"{x.SessionID} {x.Username} {x.UserDomainName} {x.StartPort} {x.openTCPPorts}/{x.openUDPPorts}"));

                string Folder = Directory.CreateDirectory(Path.Combine(TestEnv.Temp, "export")).FullName;
                Assert.Equal(TSAConstants.TSAGENT_DUMP_SUCCESS_MESSAGE, Ask(TSAgentActionEnum.export, Folder));
                XElement Dump = XElement.Load(Path.Combine(Folder, TSAConstants.TSAGENT_DUMP_FILE_NAME));
                // The dump lists three slots in order; the unused one shows session 0.
                Assert.Equal(new[] { "71", "72", "0" }, Dump.Element("Driver").Element("Sessions").Elements().Select(x => x.Element("SessionID").Value));

                // 99 is not a known session, so the restream request is answered with the mismatch
                // message.
                Assert.Equal(TSAConstants.INFO_FMC_RESTREAM_SESSION_MISMATCH, Ask(TSAgentActionEnum.restream, "71,99"));

                // Logoff frees the first slot in the driver and the table; the next logon takes it.
                Change(Service, SessionChangeReason.SessionLogoff, 71);
                Assert.Equal(new[] { "72 3100-3199" }, KLD.GetAllPortRange().Select(x => $"{x.SessionID} {x.StartPort}-{x.EndPort}"));
                Change(Service, SessionChangeReason.SessionLogon, 73);
                // 73 takes the freed first slot and is listed ahead of 72, so the listing follows
                // slot order, not logon order.
                Assert.Equal(new[] { "73 3000-3099", "72 3100-3199" }, KLD.GetAllPortRange().Select(x => $"{x.SessionID} {x.StartPort}-{x.EndPort}"));
            }
            finally
            {
                Call(Service, "OnStop");
            }
        }

        private static void Call(ServiceBase Service, string Name, params object[] Args)
        {
            // OnStart, OnStop and OnSessionChange are protected members of ServiceBase, so they
            // are looked up as non-public instance methods.
            typeof(ServiceBase).GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, Args);
        }

        private static void Change(ServiceBase Service, SessionChangeReason Reason, int SessionID)
        {
            // SessionChangeDescription has no public constructor, so it is built through its
            // non-public (reason, session ID) constructor.
            Call(Service, "OnSessionChange", Activator.CreateInstance(typeof(SessionChangeDescription), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Reason, SessionID }, null));
        }

        private static bool Logged(string Message)
        {
            // Any .log file under this run's event-log folder counts, in any subfolder.
            return Directory.GetFiles(Path.Combine(TestEnv.Temp, "eventlog"), "*.log", SearchOption.AllDirectories).Any(x => File.ReadAllText(x).Contains(Message));
        }

        private static string Ask(TSAgentActionEnum Action, string Data)
        {
            // One action per connection: a binary-serialized TSAgentAction goes in and a
            // TSAgentActionResult comes back; Connect gives the service twenty seconds to open the
            // pipe.
            using (var Pipe = new NamedPipeClientStream(".", TSAConstants.PIPE_NAME, PipeDirection.InOut))
            {
                Pipe.Connect(20000);
                var Formatter = new BinaryFormatter();
                Formatter.Serialize(Pipe, new TSAgentAction(Action, Data));
                return ((TSAgentActionResult)Formatter.Deserialize(Pipe)).Data;
            }
        }
    }
}
