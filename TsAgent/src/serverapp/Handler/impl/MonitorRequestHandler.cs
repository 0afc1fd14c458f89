using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TSAgentModel;

namespace serverapp.Handler.impl
{
    /// <summary>
    /// Client of the service's pipe: sends one TSAgentAction and reads one TSAgentActionResult per
    /// connection. Throws when the service cannot be reached.
    /// </summary>
    public class MonitorRequestHandler : IMonitorRequestHandler
    {
        private const int PIPE_CONNECT_TIMEOUT = 3000;

        /// <summary>
        /// One row per session and server binding; a session without bindings gets one row with
        /// an empty FMCUpdateInfo. The action is the user-name filter; MONITOR_ACTION_DEFAULT and
        /// an empty text mean no filter.
        /// </summary>
        public List<DisplayData> GetData(string action)
        {
            var result = SendAction(TSAgentActionEnum.refresh, action);
            var objTSAgentDTO = TSAUtils.DeserializeJSon<TSAgentDTO>(result.Data);
            var filter = action == null || action.Trim() == TSAConstants.MONITOR_ACTION_DEFAULT ? "" : action.Trim();
            var rows = new List<DisplayData>();
            foreach (var session in objTSAgentDTO.TSAgentDataStructure ?? new List<TSAgentUserSessionInfo>())
            {
                if (filter != "" && (session.Username ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }
                var updates = session.FMCURLs != null && session.FMCURLs.Count > 0 ? session.FMCURLs : new List<FMCUpdateInfo> { new FMCUpdateInfo() };
                rows.AddRange(updates.Select(update => new DisplayData(session, update)));
            }
            return rows;
        }

        public string exportTACData(string filePath)
        {
            return SendAction(TSAgentActionEnum.export, filePath).Data;
        }

        public string restreamSessions(string sids)
        {
            return SendAction(TSAgentActionEnum.restream, sids).Data;
        }

        private TSAgentActionResult SendAction(TSAgentActionEnum action, string data)
        {
            using (var pipe = new NamedPipeClientStream(".", TSAConstants.PIPE_NAME, PipeDirection.InOut))
            {
                pipe.Connect(PIPE_CONNECT_TIMEOUT);
                var formatter = new BinaryFormatter();
                formatter.Serialize(pipe, new TSAgentAction(action, data));
                pipe.Flush();
                return (TSAgentActionResult) formatter.Deserialize(pipe);
            }
        }
    }
}
