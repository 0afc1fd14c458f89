/*
 * Forwards each monitoring call, such as fetching display data, exporting a TAC data file or
 * re-streaming sessions, to a monitor handler resolved from the service locator. Arguments and
 * results pass through unchanged.
 */
using System.Collections.Generic;
using serverapp.Handler;
using serverapp.Handler.impl;
using TSAgentModel;
using TSAgentModel.util;

namespace TsAgent.Manager
{

    public class MonitorData
    {
        private IMonitorRequestHandler MonitorRequestHandler;

        public MonitorData(ITSAgentServiceLocator TSAgentAppServiceLocator)
        {
            MonitorRequestHandler = TSAgentAppServiceLocator.GetService<MonitorRequestHandler>();
        }

        public List<DisplayData> GetData(string action)
        {
            return MonitorRequestHandler.GetData(action);
        }

        public string exportTACData(string filePath) {
            return MonitorRequestHandler.exportTACData(filePath);
        }

        public string restreamSessions(string sids)
        {
            return MonitorRequestHandler.restreamSessions(sids);
        }
    }
}
