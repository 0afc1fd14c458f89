/*
 * Declares logging a message, with or without an explicit event entry type.
 */
using System.Diagnostics;

namespace TSAgentModel.util
{
    public interface ITSAgentLogger
    {
        void WriteLog(string message, EventLogEntryType type);
        void WriteLog(string message);
    }
}
