using System.ServiceProcess;

namespace TSAgentService
{
    static class Program
    {
        /// <summary>
        /// Entry point: hands the service to the service control manager.
        /// </summary>
        static void Main()
        {
            ServiceBase.Run(new TSAgentService());
        }
    }
}
