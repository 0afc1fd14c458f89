using serverapp.Handler;
using serverapp.Handler.impl;
using TSAgentModel.util;

namespace TsAgent.Manager
{

    public class TsAgentAssemblyInfo
    {
        private IAssemblyInfoRequestHandler AssemblyInfoRequestHandler;

        public TsAgentAssemblyInfo(ITSAgentServiceLocator TSAgentAppServiceLocator)
        { 
            AssemblyInfoRequestHandler = TSAgentAppServiceLocator.GetService<AssemblyInfoRequestHandler>();
        }

        public TsAgentAssemblyInfo(IAssemblyInfoRequestHandler AssemblyInfoRequestHandler)
        {
            this.AssemblyInfoRequestHandler = AssemblyInfoRequestHandler;
        }

        public string SetGuid() {
            return AssemblyInfoRequestHandler.SetGuid();
        }

        public bool CheckInstallationDate() {
            return AssemblyInfoRequestHandler.CheckInstallationDate();
        }

        public void SetInstallationDate() {
            AssemblyInfoRequestHandler.SetInstallationDate();
        }

        public void ProcessRebootAction() {
            AssemblyInfoRequestHandler.ProcessRebootAction();
        }

        public bool isUpgrade() {
            return AssemblyInfoRequestHandler.isUpgrade();
        }


    }
}
