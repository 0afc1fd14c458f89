/*
 * Writes messages to the EventLog given to the constructor; the untyped overload records them as
 * Information entries. A null log makes every call throw.
 */
using System.Diagnostics;

namespace TSAgentModel.util
{
    public class TSAgentLogger : ITSAgentLogger
    {
        private EventLog Log;
        public TSAgentLogger(EventLog Log)
        {
            this.Log = Log;
        }

        public void WriteLog(string message, EventLogEntryType type)
        {
            this.Log.WriteEntry(message, type);
        }

        public void WriteLog(string message)
        {
            this.Log.WriteEntry(message);
        }
    }
}
