/*
 * Serves the configuration program over a named pipe. A listener thread creates a pipe instance,
 * waits for a client and hands the connected pipe to a pool thread, which reads one serialized
 * TSAgentAction, runs refresh, export or restream, and writes back one TSAgentActionResult. Stop
 * ends the loop by setting a flag and disposing of the instance that is waiting. The handlers read
 * and change the service's TSAgentData under its lock, and they call the driver and server
 * managers directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using TSAgentModel;
using TSAgentModel.util;
using TSAgentService.manager.impl;

namespace TSAgentService.util
{
    /// <summary>
    /// Answers the configuration program on the named pipe: one TSAgentAction in and one
    /// TSAgentActionResult out per connection, each connection served on its own pool thread.
    /// </summary>
    class TSAgentPipeServer
    {
        private TSAgentData TSAgentData;
        private KLDManager KLDManager;
        private FMCManager FMCManager;
        private ITSAgentLogger TSAgentLogger;
        private NamedPipeServerStream PipeServer;
        /// <summary>
        /// Set only by Stop; the listener checks it both before and after creating each pipe
        /// instance.
        /// </summary>
        private bool Stopped;

        public TSAgentPipeServer(TSAgentData TSAgentData, KLDManager KLDManager, FMCManager FMCManager)
        {
            this.TSAgentData = TSAgentData;
            this.KLDManager = KLDManager;
            this.FMCManager = FMCManager;
            this.TSAgentLogger = TSAgentData.TSAgentLogger;
        }

        public void Start()
        {
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            // The lock keeps Stop from running while Listen is between the check of Stopped and
            // the creation of a new instance, where an instance made after the dispose would wait
            // forever.
            lock (this)
            {
                Stopped = true;
                // Disposing of the waiting instance makes WaitForConnection throw, and that wakes
                // the listener so it can see Stopped.
                PipeServer?.Dispose();
            }
        }

        private void Listen()
        {
            while (!Stopped)
            {
                NamedPipeServerStream Pipe = null;
                try
                {
                    lock (this)
                    {
                        if (Stopped)
                        {
                            return;
                        }
                        // A new instance for each client, with the maximum instance count, lets
                        // the next client connect while earlier ones are still being served.
                        Pipe = PipeServer = new NamedPipeServerStream(TSAConstants.PIPE_NAME, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    }
                    // Blocks until a client connects. From here on the pool thread owns the pipe
                    // and disposes of it.
                    Pipe.WaitForConnection();
                    ThreadPool.QueueUserWorkItem(Serve, Pipe);
                }
                catch (Exception e)
                {
                    Pipe?.Dispose();
                    // Failures caused by Stop are not logged. Other failures pause the loop for
                    // one second, so a repeating error does not spin.
                    if (!Stopped)
                    {
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_PIPE_DATA_TRANSFER_EXCEPTION, e.ToString()), EventLogEntryType.Error);
                        Thread.Sleep(1000);
                    }
                }
            }
        }

        private void Serve(object State)
        {
            // The using block closes the pipe after the reply or after a failure; the client gets
            // no reply when deserialization or the handler throws.
            using (NamedPipeServerStream Pipe = (NamedPipeServerStream)State)
            {
                try
                {
                    BinaryFormatter Formatter = new BinaryFormatter();
                    TSAgentAction Action = (TSAgentAction)Formatter.Deserialize(Pipe);
                    String Data = "";
                    // An action other than these three is answered with empty Data.
                    if (Action.Action == TSAgentActionEnum.refresh)
                    {
                        Data = Refresh();
                    }
                    else if (Action.Action == TSAgentActionEnum.export)
                    {
                        Data = Export(Action.Data);
                    }
                    else if (Action.Action == TSAgentActionEnum.restream)
                    {
                        Data = Restream(Action.Data);
                    }
                    Formatter.Serialize(Pipe, new TSAgentActionResult(Action.Action, Data));
                    Pipe.Flush();
                }
                catch (Exception e)
                {
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_PIPE_DATA_TRANSFER_EXCEPTION, e.ToString()), EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// The sessions that hold a user, with their open port counts from the driver.
        /// </summary>
        private String Refresh()
        {
            // The driver is asked before the lock is taken; a null answer counts as no sessions
            // known to the driver.
            List<TSAgentUserSessionInfo> KLDSessions = KLDManager.GetAllPortRange() ?? new List<TSAgentUserSessionInfo>();
            lock (TSAgentData)
            {
                // Sessions with a user name are the assigned ones, since a freed slot is replaced
                // by a fresh one. The counts from the driver are written into these live slot
                // objects, so the same values also appear in later exports.
                List<TSAgentUserSessionInfo> Sessions = TSAgentData.TSAgentDataStructure.FindAll(x => !string.IsNullOrEmpty(x.Username));
                foreach (TSAgentUserSessionInfo Session in Sessions)
                {
                    TSAgentUserSessionInfo KLDSession = KLDSessions.Find(x => x.SessionID == Session.SessionID);
                    if (KLDSession != null)
                    {
                        Session.openTCPPorts = KLDSession.openTCPPorts;
                        Session.openUDPPorts = KLDSession.openUDPPorts;
                        Session.isActive = KLDSession.isActive;
                    }
                }
                return TSAUtils.SerializeJSon(new TSAgentDTO(Sessions));
            }
        }

        /// <summary>
        /// Writes the driver dump and the service data, and the outputs of the system commands
        /// beside them, into the folder given.
        /// </summary>
        private String Export(String Folder)
        {
            // The driver dump is fetched outside the lock. The live TSAgentData is what gets
            // serialized, which is why the write is done under the lock.
            TSAgentExportData ExportData = new TSAgentExportData() { Driver = KLDManager.GetTACDataDump(), Service = TSAgentData };
            try
            {
                lock (TSAgentData)
                {
                    // Only a failed dump returns the failure message. Failures of the commands
                    // below are just logged, and success is still returned.
                    if (!TSAUtils.SerializeXML(ExportData, Path.Combine(Folder, TSAConstants.TSAGENT_DUMP_FILE_NAME)))
                    {
                        TSAgentLogger.WriteLog(TSAConstants.TSAGENT_EXPORT_SERIALIZE_UNSUCCESSFUL, EventLogEntryType.Error);
                        return TSAConstants.TSAGENT_DUMP_FAILURE_MESSAGE;
                    }
                }
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.TSAGENT_EXPORT_SERIALIZE_FAILURE, e.ToString()), EventLogEntryType.Error);
                return TSAConstants.TSAGENT_DUMP_FAILURE_MESSAGE;
            }
            ExportCommand(Folder, "netstat", TSAConstants.TSAGENT_EXPORT_NETSTAT_COMMAND, TSAConstants.TSAGENT_EXPORT_NETSTAT_UNSUCCESSFUL);
            ExportCommand(Folder, "tasklist", TSAConstants.TSAGENT_EXPORT_TASKLIST_COMMAND, TSAConstants.TSAGENT_EXPORT_TASKLIST_UNSUCCESSFUL);
            ExportCommand(Folder, "driverquery", TSAConstants.TSAGENT_EXPORT_DRIVERQUERY_COMMAND, TSAConstants.TSAGENT_EXPORT_DQUERY_UNSUCCESSFUL);
            ExportCommand(Folder, "systeminfo", TSAConstants.TSAGENT_EXPORT_SYSTEMINFO_COMMAND, TSAConstants.TSAGENT_EXPORT_SYSTEMINFO_UNSUCCESSFUL);
            // netsh writes its own file.
            String FilterFile = Path.Combine(Folder, TSAConstants.TSAGENT_EXPORT_NETSH_WFP_FILE_NAME);
            String FilterCommand = String.Format(TSAConstants.TSAGENT_EXPORT_NETSH_WFP_COMMAND, FilterFile);
            TSAUtils.RunCommand(true, "cmd", FilterCommand);
            // The command's own success is not checked; the file's absence is what counts as
            // failure.
            if (!File.Exists(FilterFile))
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.TSAGENT_EXPORT_CMD_WRITE_FILE_EXCEPTION, FilterCommand), EventLogEntryType.Error);
                TSAgentLogger.WriteLog(TSAConstants.TSAGENT_EXPORT_NETSH_WFP_UNSUCCESSFUL, EventLogEntryType.Error);
            }
            return TSAConstants.TSAGENT_DUMP_SUCCESS_MESSAGE;
        }

        private void ExportCommand(String Folder, String Name, String Command, String FailureMessage)
        {
            // The output of the command is written to Name.txt in the folder. A non-empty result
            // from writeToFile is taken as the error text.
            String Result = TSAUtils.writeToFile(Path.Combine(Folder, Name + ".txt"), TSAUtils.RunCommand(true, "cmd", Command));
            if (Result != "")
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.TSAGENT_EXPORT_WRITE_FILE_EXCEPTION, Result), EventLogEntryType.Error);
                TSAgentLogger.WriteLog(FailureMessage, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Sends the bindings of the given comma-separated session ids to the servers again.
        /// </summary>
        private String Restream(String SessionIDs)
        {
            // All or nothing: any id that does not parse, or that matches no slot holding a user,
            // returns the mismatch message before any session is sent. Example: "3, 5" is split
            // and trimmed into 3 and 5. An empty or null input returns the no-sessions message,
            // and success returns an empty string.
            List<TSAgentUserSessionInfo> Sessions = new List<TSAgentUserSessionInfo>();
            lock (TSAgentData)
            {
                foreach (String SessionID in (SessionIDs ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int ID;
                    TSAgentUserSessionInfo Session = int.TryParse(SessionID.Trim(), out ID) ? TSAgentData.TSAgentDataStructure.Find(x => x.SessionID == ID && !string.IsNullOrEmpty(x.Username)) : null;
                    if (Session == null)
                    {
                        return TSAConstants.INFO_FMC_RESTREAM_SESSION_MISMATCH;
                    }
                    Sessions.Add(Session);
                }
                if (Sessions.Count == 0)
                {
                    return TSAConstants.INFO_FMC_RESTREAM_NO_SESSIONS;
                }
                // The sends happen while the lock is held, so the slots cannot be freed or reused
                // partway through.
                Sessions.ForEach(x => FMCManager.restreamFMC(x));
            }
            return "";
        }
    }
}
