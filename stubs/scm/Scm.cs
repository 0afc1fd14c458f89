// Stands in for the Windows service control manager as far as the agent's service needs it: it
// loads TSAgentService.exe, starts its service (OnStart), and on typed lines delivers session
// changes (`logon N`, `logoff N` call OnSessionChange) and stops it (`stop`, or the end of input,
// calls OnStop). mono-service can start and stop a service but never delivers session changes.
// Usage: mono scm.exe path/to/TSAgentService.exe
using System;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

static class Scm
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: mono scm.exe path/to/TSAgentService.exe");
            return 2;
        }
        Type ServiceType = Assembly.LoadFrom(args[0]).GetTypes().First(x => x.IsSubclassOf(typeof(ServiceBase)));
        ServiceBase Service = (ServiceBase)Activator.CreateInstance(ServiceType, true);
        Call(Service, "OnStart", new object[] { new string[0] });
        Console.WriteLine("started " + Service.ServiceName + "; type logon N, logoff N or stop");
        string Line;
        while ((Line = Console.ReadLine()) != null && Line.Trim() != "stop")
        {
            string[] Words = Line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int SessionID;
            if (Words.Length == 2 && (Words[0] == "logon" || Words[0] == "logoff") && int.TryParse(Words[1], out SessionID))
            {
                SessionChangeReason Reason = Words[0] == "logon" ? SessionChangeReason.SessionLogon : SessionChangeReason.SessionLogoff;
                // The description's constructor is internal, as only the real manager makes one.
                object Change = Activator.CreateInstance(typeof(SessionChangeDescription), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Reason, SessionID }, null);
                Call(Service, "OnSessionChange", Change);
                Console.WriteLine(Words[0] + " " + SessionID + " delivered");
            }
            else if (Words.Length > 0)
            {
                Console.WriteLine("type logon N, logoff N or stop");
            }
        }
        Call(Service, "OnStop");
        Console.WriteLine("stopped");
        return 0;
    }

    private static void Call(ServiceBase Service, string Name, params object[] Args)
    {
        typeof(ServiceBase).GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, Args);
    }
}
