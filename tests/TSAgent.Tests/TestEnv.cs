using System;
using System.IO;
using System.Net.NetworkInformation;

namespace TSAgent.Tests
{
    /// <summary>
    /// Points the programs' outside world at this run's own folders before any test touches it:
    /// the stand-ins in stubs/ first on PATH, the registry and the event log in a temporary folder.
    /// </summary>
    public static class TestEnv
    {
        public static readonly string Root = FindRoot();
        public static readonly string Stubs = Path.Combine(Root, "stubs");
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "tsagent-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnv()
        {
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("PATH", Stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Temp, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Temp, "eventlog"));
            Environment.SetEnvironmentVariable("TSA_CMD_STATE", Path.Combine(Temp, "cmd"));
            // Mono closes its address-change socket when the last handler is removed (the service's
            // OnStop), and its finalizer later closes the same descriptor number again, by then
            // another test's socket or file. A handler held for the whole run keeps the socket open.
            NetworkChange.NetworkAddressChanged += (sender, e) => { };
        }

        /// <summary>Runs the static set-up once; every test class calls it first.</summary>
        public static void Init() { }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "TSAgent.slnx")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
