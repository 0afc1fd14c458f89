using System.Collections.Generic;
using TSAgentModel;

namespace serverapp.Handler
{
    /// <summary>
    /// The configuration program's side of the service pipe: one request, one answer.
    /// </summary>
    public interface IMonitorRequestHandler
    {
        List<DisplayData> GetData(string action);
        string exportTACData(string filePath);
        string restreamSessions(string sids);
    }
}
