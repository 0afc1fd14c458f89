using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using TSAgentModel;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;
using TSAgentModel.win32;

namespace TSAgentService.manager.impl
{
    /// <summary>
    /// KLD driver manager
    /// </summary>
    class KLDManager : IDeviceManager
    {
        /// <summary>
        /// tsagent data stats
        /// </summary>
        private TSAgentData TSAgentData;
        /// <summary>
        /// driver access instance
        /// </summary>
        private IKLDRequestHandler KLDRequestHandler;

        /// <summary>
        /// tsagent logger 
        /// </summary>
        private ITSAgentLogger TSAgentLogger;

        /// <summary>
        /// I/O handle for KLD
        /// </summary>
        IntPtr hdl = System.IntPtr.Zero;
   
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="TSAgentData"></param>
        public KLDManager(TSAgentData TSAgentData)
        {
            this.TSAgentData = TSAgentData;
            KLDRequestHandler = new KLDRequestHandler();
            TSAgentLogger = TSAgentData.TSAgentLogger;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="TSAgentData"></param>
        /// <param name="KLDRequestHandler"></param>
        public KLDManager(TSAgentData TSAgentData, IKLDRequestHandler KLDRequestHandler)
        {
            this.TSAgentData = TSAgentData;
            this.KLDRequestHandler = KLDRequestHandler;
            TSAgentLogger = TSAgentData.TSAgentLogger;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="TSAgentServiceLocator"></param>
        public KLDManager(ITSAgentServiceLocator TSAgentServiceLocator)
        {
            TSAgentData = TSAgentServiceLocator.GetService<TSAgentData>();
            KLDRequestHandler = TSAgentServiceLocator.GetService<KLDRequestHandler>();
            TSAgentLogger = TSAgentServiceLocator.GetService<TSAgentLogger>();
        }
            
        /// <summary>
        /// handle connection initialization
        /// </summary>
        public void Connect()
        {
            // When a resync is needed, ReSyncKLD clears the driver and then rebuilds it from the
            // service's data. Otherwise the driver tables are only cleared.
            if (TSAgentData.IsReSyncRequired)
            {
                ReSyncKLD();
                return;
            }
            CleanKLD();
        }

        /// <summary>
        /// handle create port range
        /// </summary>
        /// <param name="AvailableUserSession"></param>
        public void CreatePortRange(TSAgentUserSessionInfo AvailableUserSession)
        {
            NotifyKLD(AvailableUserSession, TSADataStructureStatus.CREATE);
        }

        /// <summary>
        /// handle delete all port range
        /// </summary>
        public void DeleteAllPortRange()
        {            
        }

        /// <summary>
        /// handle delete port range
        /// </summary>
        /// <param name="AvailableUserSession"></param>
        public void DeletePortRange(TSAgentUserSessionInfo AvailableUserSession)
        {
            NotifyKLD(AvailableUserSession, TSADataStructureStatus.DELETE);
        }

        /// <summary>
        /// handle get all port range
        /// </summary>
        /// <returns></returns>
        public List<TSAgentUserSessionInfo> GetAllPortRange()
        {
           return GetKLDData();
        }

        /// <summary>
        /// handle reconnect
        /// </summary>
        public void ReConnect()
        {

        }

        /// <summary>
        /// notify driver on port mgmt event
        /// </summary>
        /// <param name="AvailableUserSession"></param>
        /// <param name="Action"></param>
        private void NotifyKLD(TSAgentUserSessionInfo AvailableUserSession, TSADataStructureStatus Action)
        {            
            try
            {             
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_KLD_NOTIFY,
                     Action, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId), EventLogEntryType.Information);

                //if no handle {Lazy initialize otherwise}
                if (hdl == System.IntPtr.Zero || hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                {
                    hdl = KLDRequestHandler.CreateFile(TSADriverWin32.SVDDPROXY_PATH);

                    // A failed open leaves the field holding INVALID_HANDLE_VALUE, so the next
                    // call opens the driver again.
                    if (hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                        throw new FatalTSAException(TSAConstants.ERR_MSG_DRIVER_CONNECT_FAIL);
                }
              
            //configure IOCTL for the required command
            UInt32 IOCTL_DRIVER_QUERY = 0;

                // Every command to the driver goes through this one control code. The command
                // field in the buffer is what selects the operation.
                IOCTL_DRIVER_QUERY = (UInt32)KLDRequestHandler.CTL_CODE(40001,
                    2306, TSADriverWin32.METHOD_BUFFERED,
                    TSADriverWin32.FILE_SPECIAL_ACCESS);  


            IOCTLDATA inBuffer = new IOCTLDATA();
            inBuffer.securityKey = TSADriverWin32.KLD_SECURITY_KEY;
            inBuffer.returnCode = 0;
            // Any action other than DELETE, including CREATE, is sent as ADDRANGE.
            inBuffer.command = Action == TSADataStructureStatus.DELETE ? IOCTLcommand.REMOVERANGE : IOCTLcommand.ADDRANGE;
            inBuffer.sessionID = AvailableUserSession.SessionID;
            inBuffer.portRangeStart = AvailableUserSession.StartPort;
            inBuffer.portRangeEnd = AvailableUserSession.EndPort;
            
            IOCTLDATA outBuffer = new IOCTLDATA();
            // The same structure size is used for the input and the output buffer, because the
            // driver answers in the same IOCTLDATA layout.
            int requiredBufflen = Marshal.SizeOf(inBuffer);
            int returnBufflen = 0;
                
                //call kld driver with command to update session port binding table
                if (!KLDRequestHandler.DeviceIoControl(
                    hdl,                        //device handle
                    IOCTL_DRIVER_QUERY,         //port,new or del
                    ref inBuffer,               //data buffer pointer
                    requiredBufflen,            //input buffer length
                    out outBuffer,              //output buffer pointer
                    requiredBufflen,
                    out returnBufflen,          //size of bytes returned
                    System.IntPtr.Zero          //not overlapped
                ))
                    throw new FatalTSAException(TSAConstants.ERR_MSG_KLD_DRIVER_UPDATE_FAIL);

                int returnCode = outBuffer.returnCode;
                // A nonzero return code from the driver is not fatal. The general catch below only
                // marks the session as failed and does not throw.
                if (returnCode != 0)
                {
                    throw new Exception(string.Format("FAILED to notify KLD, got return code {0}", returnCode));
                }

                // A successful CREATE marks the session as synced. A successful DELETE puts it
                // back to SERVICE_READY, so it can be created again.
                if (Action == TSADataStructureStatus.CREATE )
                {
                    AvailableUserSession.KLDStatus = TSADataStructureStatus.SYNC_SUCCESS;
                }
                else if (Action == TSADataStructureStatus.DELETE )
                {
                    AvailableUserSession.KLDStatus = TSADataStructureStatus.SERVICE_READY;
                }

                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_KLD_NOTIFY_SUCCESS,
                    Action, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId), EventLogEntryType.Information);
            }
            catch(FatalTSAException e)
            {
                //set status appropriately so that if possible some action could be taken to recover the same
                AvailableUserSession.KLDStatus = TSADataStructureStatus.SYNC_FAILED;

                TSAgentLogger.WriteLog(string.Format(TSAConstants.ERR_MSG_FATAL_EXCEPTION, e.ToString()), EventLogEntryType.Error);
                throw e;
            }
            catch(Exception e)
            {
                //set status appropriately so that if possible some action could be taken to recover the same
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_KLD_NOTIFY_FAIL,
                    AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId, e.ToString()), EventLogEntryType.Error);
                // Non-fatal errors are absorbed here. The caller sees only the SYNC_FAILED status
                // on the session.
                AvailableUserSession.KLDStatus = TSADataStructureStatus.SYNC_FAILED;
            }
        } //end NotifyKLD

        /// <summary>
        /// process kld sync logic
        /// </summary>
        private void ReSyncKLD()
        {
            // The driver is cleared first, so only entries marked new or stale are added back.
            // This avoids duplicate ranges in the driver.
            CleanKLD();
            List<TSAgentUserSessionInfo> TSAgentDataStructureReady = TSAgentData.TSAgentDataStructure.FindAll(x => (x.Status.Equals(TSADataStructureStatus.NEW_ENTRY) || x.Status.Equals(TSADataStructureStatus.STALE_ENTRY)));
            foreach(TSAgentUserSessionInfo userSessionInfo in TSAgentDataStructureReady)
            {
                CreatePortRange(userSessionInfo);
            }
        }

        /// <summary>
        /// perform cleanup before service exit
        /// </summary>
        public void CleanConfigurations()
        {
            // This closes the shared handle only. The dump and query methods open and close their
            // own handles.
            KLDRequestHandler.CloseHandle(hdl);
        }

        /// <summary>
        /// export driver data for dump capturing
        /// </summary>
        /// <returns></returns>
        public DriverDump GetTACDataDump()
        {
            // This local handle hides the field of the same name. The dump opens its own driver
            // handle and closes it in the finally block, and the shared lazy handle is left alone.
            IntPtr hdl = IntPtr.Zero;
            IntPtr ptr_outputBufferpacked = IntPtr.Zero;
            IntPtr outputBufferPacked = IntPtr.Zero;

            try
            {
                /***** call the driver for updates ******/
                hdl = KLDRequestHandler.CreateFile(TSADriverWin32.SVDDPROXY_PATH);
                if (hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                    throw new Win32Exception();

                UInt32 IOCTL_PORT_BIND_REQUEST = 0;

                IOCTL_PORT_BIND_REQUEST = (UInt32)KLDRequestHandler.CTL_CODE(40001,
                    2306, TSADriverWin32.METHOD_BUFFERED,
                    TSADriverWin32.FILE_SPECIAL_ACCESS);

                IOCTLDATA inBuffer = new IOCTLDATA();
                inBuffer.securityKey = TSADriverWin32.KLD_SECURITY_KEY;
                inBuffer.returnCode = 0;
                inBuffer.command = IOCTLcommand.EXPORT;
                inBuffer.sessionID = 0;
                inBuffer.portRangeStart = 0;
                inBuffer.portRangeEnd = 0;

                int requiredBufflen = Marshal.SizeOf(inBuffer);
                int returnBufflen = 0;

                int TABLE_SESSION_SIZE = Marshal.SizeOf(typeof(SESSION_TABLE));
                int TABLE_BINDING_SIZE = Marshal.SizeOf(typeof(BINDING_TABLE)); /* Size of each binding table entry */
                int PROXY_IPV4_SIZE = Marshal.SizeOf(typeof(IPV4_PROXY));   /* Size of each IPv4_Proxy entry */
                int PROXY_IPV6_SIZE = Marshal.SizeOf(typeof(IPV6_PROXY));   /* Size of each IPv6_Proxy entry */

                // Get the number of bytes needed by the output buff
                int ret_len = 200;                                      /* Initialize the first length to something along the size of the non-variable structures. */
                ulong totalPorts = 0;
                // The counts between the trailing tables are 64-bit, so the cursor steps 8 bytes
                // past each count.
                int ULONG_SIZE = 8;
                bool res = false;

                outputBufferPacked = Marshal.AllocHGlobal(ret_len);
                TSADriverWin32.RtlZeroMemory(outputBufferPacked, ret_len);

                // DeviceIoControl
                res = TSADriverWin32.DeviceIoControl(
                   hdl,                            //device handle
                   IOCTL_PORT_BIND_REQUEST,            //port,new or del
                   ref inBuffer,                       //data buffer pointer
                   requiredBufflen,                    //input buffer length
                   outputBufferPacked,                        //output buffer pointer
                   ret_len,
                   out returnBufflen,                  //size of bytes returned
                   System.IntPtr.Zero                  //not overlapped
                );
                if (!res)
                {
                    // Try it again
                    do
                    {
                        // After a failed call the driver is expected to have written the size it
                        // needs as a 64-bit value at the start of the output buffer. That value is
                        // read back, and grown by half so the table can grow a little between
                        // calls. For example, a reported 4000 bytes gives a new buffer of 6000
                        // bytes. The loop repeats until DeviceIoControl succeeds; a failure that
                        // asks for no more than the buffer it had is not a too-small buffer and
                        // ends the dump.
                        int needed_len = (int)((ulong)Marshal.PtrToStructure(outputBufferPacked, typeof(UInt64)));
                        if (needed_len <= ret_len)
                            throw new Win32Exception();
                        ret_len = (int)(needed_len * 1.5);
                        // The old buffer is freed before a new one is allocated. The field is set
                        // to zero first, so the finally block never frees the same pointer twice
                        // if the new allocation throws.
                        Marshal.FreeHGlobal(outputBufferPacked);
                        outputBufferPacked = IntPtr.Zero;
                        outputBufferPacked = Marshal.AllocHGlobal(ret_len);
                        TSADriverWin32.RtlZeroMemory(outputBufferPacked, ret_len);

                        res = TSADriverWin32.DeviceIoControl(
                            hdl,                            // device handle
                            IOCTL_PORT_BIND_REQUEST,            // port,new or del
                            ref inBuffer,                       // data buffer pointer
                            requiredBufflen,                    // input buffer length
                            outputBufferPacked,                 // output buffer pointer
                            ret_len,
                            out returnBufflen,                  // size of bytes returned
                            System.IntPtr.Zero                  // not overlapped
                        );
                    } while (!res);
                }
                /***************************/

                /***** Process the returning buffer *****/
                // First SESSION_TABLEs

                // Get the first session table entry
                ptr_outputBufferpacked = outputBufferPacked;

                // Calculate the maximum amount of sessions available
                int maxNumSessions = TSAgentData.TSAgentServiceConfiguration.MaxUsers + 1;

                // Sessions
                Sessions sessions = new Sessions();
                // The export layout starts with a fixed block of MaxUsers + 1 session entries, in
                // slot order. For example, with MaxUsers of 10 the first 11 *
                // sizeof(SESSION_TABLE) bytes are session rows. The later tables start only after
                // this block.
                for (int i = 0; i < maxNumSessions; ++i)
                {
                    SESSION_TABLE currentSession = (SESSION_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(SESSION_TABLE));
                    ptr_outputBufferpacked += TABLE_SESSION_SIZE;

                    // The port count is inclusive of both ends. For example, a range of 5000 to
                    // 5099 gives 100 ports. The loops below use this count to know how many
                    // binding entries follow for the session, so every later offset depends on it.
                    sessions.Add(new TSAgentUserSessionInfo(
                        currentSession.sessionId,
                        currentSession.isSessionActivated,
                        currentSession.portRangeEnd - currentSession.portRangeStart + 1,
                        currentSession.portRangeStart,
                        currentSession.portRangeEnd));
                }

                // For each active session the layout is strictly ordered: first portsCount TCP
                // binding entries, then portsCount UDP binding entries, then one proxy entry per
                // port. Inactive sessions add no bytes. Reading these blocks in any other order
                // shifts every later table.
                foreach (TSAgentUserSessionInfo currentSession in sessions)
                {
                    if (currentSession.isActive)
                    {
                        for (int j = 0; j < currentSession.portsCount; ++j)
                        {
                            BINDING_TABLE currentPort = (BINDING_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(BINDING_TABLE));
                            ptr_outputBufferpacked += TABLE_BINDING_SIZE;
                            currentSession.tcp.Add(new Port(currentPort));
                        }

                        for (int j = 0; j < currentSession.portsCount; ++j)
                        {
                            BINDING_TABLE currentPort = (BINDING_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(BINDING_TABLE));
                            ptr_outputBufferpacked += TABLE_BINDING_SIZE;
                            currentSession.udp.Add(new Port(currentPort));
                        }

                        // The proxy entries interleave TCP and UDP for each port index: the TCP
                        // proxy for port j, then the UDP proxy for port j. Each entry's size
                        // depends on that binding's isIPv6 flag, so the cursor moves by the IPv6
                        // or the IPv4 proxy size one entry at a time.
                        for (int j = 0; j < currentSession.portsCount; ++j)
                        {
                            // TCP
                            if (currentSession.tcp[j].isIPv6)
                            {
                                currentSession.tcp[j].addIPv6((IPV6_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV6_PROXY)));
                                ptr_outputBufferpacked += PROXY_IPV6_SIZE;
                            }
                            else
                            {
                                currentSession.tcp[j].addIPv4((IPV4_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV4_PROXY)));
                                ptr_outputBufferpacked += PROXY_IPV4_SIZE;
                            }

                            // UDP
                            if (currentSession.udp[j].isIPv6)
                            {
                                currentSession.udp[j].addIPv6((IPV6_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV6_PROXY)));
                                ptr_outputBufferpacked += PROXY_IPV6_SIZE;
                            }
                            else
                            {
                                currentSession.udp[j].addIPv4((IPV4_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV4_PROXY)));
                                ptr_outputBufferpacked += PROXY_IPV4_SIZE;
                            }
                        }
                    }
                }

                /******** Now do the Process Sessions ********/
                // Find how many processes are found
                totalPorts = (ulong)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UInt64));
                // Each of the trailing tables begins with a 64-bit count followed by that many
                // entries, in this order: processes, IPv4 port table, IPv6 port table, IPv4 port
                // pool, IPv6 port pool. A count of zero adds no entries, and the cursor then moves
                // straight to the next count.
                int TABLE_PROCESS_SIZE = Marshal.SizeOf(typeof(PROCESS_TABLE));   /* Size of each ptoc entry */
                ptr_outputBufferpacked += ULONG_SIZE;

                // Process Sessions

                Processes processes = new Processes();

                // explicitProcesses
                ExplicitPortList portEntriesIPv4 = new ExplicitPortList();
                ExplicitPortList portEntriesIPv6 = new ExplicitPortList();
                ExplicitPortList portPoolEntriesIPv4 = new ExplicitPortList();
                ExplicitPortList portPoolEntriesIPv6 = new ExplicitPortList();

                for (ulong i = 0; i < totalPorts; ++i)
                {
                    /* Parse in each session */
                    PROCESS_TABLE currentProcess = (PROCESS_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(PROCESS_TABLE));
                    ptr_outputBufferpacked += TABLE_PROCESS_SIZE;

                    processes.Add(new ProcessInfo(currentProcess));
                }

                // Find how many ports are there in the Port Table IPv4
                totalPorts = (ulong)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UInt64));
                ptr_outputBufferpacked += ULONG_SIZE;

                // Port Table IPv4s
                #region
                int SOURCE_PORT_SIZE = Marshal.SizeOf(typeof(UINT16_TABLE));
                UINT16_TABLE ports_out;
                // Each port table entry is a UINT16_TABLE record followed directly by its proxy
                // record. The cursor has to step past both before the next entry is read.
                for (ulong i = 0; i < totalPorts; ++i)
                {
                    // Parse in each port
                    ports_out = (UINT16_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UINT16_TABLE));
                    ptr_outputBufferpacked += SOURCE_PORT_SIZE;

                    ExplicitPort currentPort = new ExplicitPort(ports_out);
                    portEntriesIPv4.Add(currentPort);

                    currentPort.addIPv4((IPV4_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV4_PROXY)));
                    ptr_outputBufferpacked += PROXY_IPV4_SIZE;
                }
                #endregion

                // Find how many ports are there in the Port Table IPv6
                totalPorts = (ulong)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UInt64));
                ptr_outputBufferpacked += ULONG_SIZE;

                // Port Table IPv6s
                #region
                for (ulong i = 0; i < totalPorts; i++)
                {
                    // Parse in each port
                    ports_out = (UINT16_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UINT16_TABLE));
                    ptr_outputBufferpacked += SOURCE_PORT_SIZE;

                    ExplicitPort currentPort = new ExplicitPort(ports_out);
                    portEntriesIPv6.Add(currentPort);

                    currentPort.addIPv6((IPV6_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV6_PROXY)));
                    ptr_outputBufferpacked += PROXY_IPV6_SIZE;
                }
                #endregion

                // Find how many ports are there in the Port Pool IPv4
                totalPorts = (ulong)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UInt64));
                ptr_outputBufferpacked += ULONG_SIZE;

                // Port Pool IPv4s
                #region
                for (ulong i = 0; i < totalPorts; ++i)
                {
                    // Parse in each port
                    ports_out = (UINT16_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UINT16_TABLE));
                    ptr_outputBufferpacked += SOURCE_PORT_SIZE;

                    ExplicitPort currentPort = new ExplicitPort(ports_out);
                    portPoolEntriesIPv4.Add(currentPort);

                    currentPort.addIPv4((IPV4_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV4_PROXY)));
                    ptr_outputBufferpacked += PROXY_IPV4_SIZE;
                }
                #endregion

                // Find how many ports are there in the Port Pool IPv6
                totalPorts = (ulong)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UInt64));
                ptr_outputBufferpacked += ULONG_SIZE;

                // Port Pool IPv6s
                for (ulong i = 0; i < totalPorts; ++i)
                {
                    // Parse in each port
                    ports_out = (UINT16_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(UINT16_TABLE));
                    ptr_outputBufferpacked += SOURCE_PORT_SIZE;

                    ExplicitPort currentPort = new ExplicitPort(ports_out);
                    portPoolEntriesIPv6.Add(currentPort);

                    currentPort.addIPv6((IPV6_PROXY)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(IPV6_PROXY)));
                    ptr_outputBufferpacked += PROXY_IPV6_SIZE;
                }

                // Add each entry list to the explicitEntries "container" object
                ExplicitPorts explicitPorts = new ExplicitPorts(portEntriesIPv4, portEntriesIPv6, portPoolEntriesIPv4, portPoolEntriesIPv6);

                return new DriverDump(sessions, processes, explicitPorts);
            }
            catch (Exception ex)
            {
                // Any failure while reading the dump is logged and turned into a null return, so
                // callers have to check for null.
                TSAgentLogger.WriteLog(string.Format(TSAConstants.TSAGENT_EXPORT_DRIVER_DATA_FAILURE, ex.Message, DateTime.Now),
                    EventLogEntryType.Information);

                return null;
            }
            finally
            {
                // Try to free the memory allocated
                Marshal.FreeHGlobal(outputBufferPacked);
                KLDRequestHandler.CloseHandle(hdl);
            }
        }

        /// <summary>
        /// clean kld
        /// </summary>
        private void CleanKLD()
        {
            try
            {
                //if no handle {Lazy initialize otherwise}
                if (hdl == System.IntPtr.Zero || hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                {
                    hdl = KLDRequestHandler.CreateFile(TSADriverWin32.SVDDPROXY_PATH);

                    if (hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                        throw new FatalTSAException(TSAConstants.ERR_MSG_DRIVER_CONNECT_FAIL);
                }

                //configure IOCTL for the required command
                UInt32 IOCTL_DRIVER_QUERY = 0;
                IOCTL_DRIVER_QUERY = (UInt32)KLDRequestHandler.CTL_CODE(40001,
                    2306, TSADriverWin32.METHOD_BUFFERED,
                    TSADriverWin32.FILE_SPECIAL_ACCESS);


                //build input request data
                IOCTLDATA inBuffer = new IOCTLDATA();
                inBuffer.securityKey = TSADriverWin32.KLD_SECURITY_KEY;
                inBuffer.returnCode = 0;
                // CLEANALL carries no session or range, so those fields are zero.
                inBuffer.command = IOCTLcommand.CLEANALL;
                inBuffer.sessionID = 0;
                inBuffer.portRangeStart = 0;
                inBuffer.portRangeEnd = 0;

                //to store output data from any call
                IOCTLDATA outBuffer = new IOCTLDATA();
                int requiredBufflen = Marshal.SizeOf(inBuffer);
                int returnBufflen = 0;

                //call kld driver with command to update session port binding table
                if (!KLDRequestHandler.DeviceIoControl(
                    hdl,                        //device handle
                    IOCTL_DRIVER_QUERY,         //port,new or del
                    ref inBuffer,               //data buffer pointer
                    requiredBufflen,            //input buffer length
                    out outBuffer,              //output buffer pointer
                    requiredBufflen,
                    out returnBufflen,          //size of bytes returned
                    System.IntPtr.Zero          //not overlapped
                ))
                    throw new FatalTSAException(TSAConstants.ERR_MSG_KLD_DRIVER_UPDATE_FAIL);

                TSAgentLogger.WriteLog(TSAConstants.INFO_MSG_KLD_DELETE_ALL_SUCCESS, EventLogEntryType.Information);
            }
            catch (FatalTSAException e)
            {
                TSAgentLogger.WriteLog(string.Format(TSAConstants.ERR_MSG_FATAL_EXCEPTION, e.ToString()), EventLogEntryType.Error);
                // Handle and DeviceIoControl failures are rethrown. Any other error during the
                // clean is ignored on purpose.
                throw e;
            }
            catch (Exception)
            {
                //ignore this exception
            }
        }

        /// <summary>
        /// get kld data
        /// </summary>
        /// <returns></returns>
        private List<TSAgentUserSessionInfo> GetKLDData()
        {
            IntPtr hdl = IntPtr.Zero;
            IntPtr outputBufferPacked = IntPtr.Zero;
            List<TSAgentUserSessionInfo> kldDataStructure = null;
            try
            {
                TSAgentLogger.WriteLog(TSAConstants.INFO_MSG_KLD_QUERY_SESSIONS_START, EventLogEntryType.Information);

                /* Call the driver to query the sessions */
                hdl = KLDRequestHandler.CreateFile(TSADriverWin32.SVDDPROXY_PATH);
                if (hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                    throw new FatalTSAException(TSAConstants.ERR_MSG_DRIVER_CONNECT_FAIL);

                UInt32 IOCTL_PORT_BIND_REQUEST = 0;

                IOCTL_PORT_BIND_REQUEST = (UInt32)KLDRequestHandler.CTL_CODE(40001,
                    2306, TSADriverWin32.METHOD_BUFFERED,
                    TSADriverWin32.FILE_SPECIAL_ACCESS);

                IOCTLDATA inBuffer = new IOCTLDATA();
                inBuffer.securityKey = TSADriverWin32.KLD_SECURITY_KEY;
                inBuffer.returnCode = 0;
                inBuffer.command = IOCTLcommand.QUERYSESSIONS;
                inBuffer.sessionID = 0;
                inBuffer.portRangeStart = 0;
                inBuffer.portRangeEnd = 0;

                int requiredBufflen = Marshal.SizeOf(inBuffer);
                int returnBufflen = 0;

                /* Get the cumulative size required to store the session table entries for the maximum number of users */
                int TABLE_SESSION_SIZE = Marshal.SizeOf(typeof(SESSION_TABLE));
                // The buffer holds exactly MaxUsers + 1 session rows, which matches the parse loop
                // below. For example, with MaxUsers of 10 and a 40-byte row the buffer is 440
                // bytes. Unlike the dump, this call is not retried with a larger buffer.
                int outputBufferSize = TABLE_SESSION_SIZE * (TSAgentData.TSAgentServiceConfiguration.MaxUsers + 1);
                outputBufferPacked = Marshal.AllocHGlobal(outputBufferSize);

                // Call the driver to query for the information.
                if (!KLDRequestHandler.DeviceIoControl(
                    hdl,                        //device handle
                    IOCTL_PORT_BIND_REQUEST,    //port,new or del
                    ref inBuffer,               //data buffer pointer
                    requiredBufflen,            //input buffer length
                    outputBufferPacked,         //output buffer pointer
                    outputBufferSize,
                    out returnBufflen,          //size of bytes returned
                    System.IntPtr.Zero          //not overlapped
                ))
                    throw new FatalTSAException(TSAConstants.ERR_MSG_KLD_DRIVER_UPDATE_FAIL);

                IntPtr ptr_outputBufferpacked = outputBufferPacked;
                kldDataStructure = new List<TSAgentUserSessionInfo>();

                /* Parse in each session */
                for (int i = 0; i <= TSAgentData.TSAgentServiceConfiguration.MaxUsers; ++i)
                {
                    SESSION_TABLE currentSession = (SESSION_TABLE)Marshal.PtrToStructure(ptr_outputBufferpacked, typeof(SESSION_TABLE));
                    ptr_outputBufferpacked += TABLE_SESSION_SIZE;

                    // A session id of zero marks an empty slot, so it is skipped.
                    if (currentSession.sessionId != 0)
                    {
                        kldDataStructure.Add(new TSAgentUserSessionInfo(
                            currentSession.sessionId, currentSession.portRangeStart, currentSession.portRangeEnd,
                            currentSession.openTcpPortCount, currentSession.openUdpPortCount, currentSession.isSessionActivated)
                        );
                    }
                }

                TSAgentLogger.WriteLog(string.Format(TSAConstants.INFO_MSG_KLD_QUERY_SESSIONS_END, kldDataStructure.Count), EventLogEntryType.Information);
            }
            catch (Exception)
            {
                TSAgentLogger.WriteLog(string.Format(TSAConstants.INFO_MSG_KLD_QUERY_SESSIONS_FAILED, DateTime.Now),
                    EventLogEntryType.Information);
                // On any failure the method returns null instead of a partial list, so callers
                // have to check for null.
                kldDataStructure = null;
            }
            finally
            {
                Marshal.FreeHGlobal(outputBufferPacked);
                KLDRequestHandler.CloseHandle(hdl);
            }

            return kldDataStructure;
        }

        /// <summary>
        /// handle configuration changes to KLD 
        /// </summary>
        public void HandleConfigChange()
        {
            try
            {
                //if no handle {Lazy initialize otherwise}
                if (hdl == System.IntPtr.Zero || hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                {
                    hdl = KLDRequestHandler.CreateFile(TSADriverWin32.SVDDPROXY_PATH);

                    if (hdl == TSADriverWin32.INVALID_HANDLE_VALUE)
                        throw new FatalTSAException(TSAConstants.ERR_MSG_DRIVER_CONNECT_FAIL);
                }

                UInt32 IOCTL_DRIVER_QUERY = 0;

                IOCTL_DRIVER_QUERY = (UInt32)KLDRequestHandler.CTL_CODE(40001,
                    2306, TSADriverWin32.METHOD_BUFFERED,
                    TSADriverWin32.FILE_SPECIAL_ACCESS);

                IOCTLDATA inBuffer = new IOCTLDATA();
                inBuffer.securityKey = TSADriverWin32.KLD_SECURITY_KEY;
                inBuffer.returnCode = 0;
                // SYNCIP tells the driver that the address setup has changed. It carries no
                // session or range.
                inBuffer.command = IOCTLcommand.SYNCIP;
                inBuffer.sessionID = 0;
                inBuffer.portRangeStart = 0;
                inBuffer.portRangeEnd = 0;

                IOCTLDATA outBuffer = new IOCTLDATA();
                int requiredBufflen = Marshal.SizeOf(inBuffer);
                int returnBufflen = 0;

                // call driver with command to update session port binding table
                if (!KLDRequestHandler.DeviceIoControl(
                    hdl,                            //device handle
                    IOCTL_DRIVER_QUERY,             //port,new or del
                    ref inBuffer,                   //data buffer pointer
                    requiredBufflen,                //input buffer length
                    out outBuffer,                  //output buffer pointer
                    requiredBufflen,
                    out returnBufflen,              //size of bytes returned
                    System.IntPtr.Zero              //not overlapped
                ))
                    throw new FatalTSAException(TSAConstants.ERR_MSG_KLD_DRIVER_UPDATE_FAIL);

                TSAgentLogger.WriteLog(TSAConstants.INFO_MSG_KLD_QUERY_CHANGE_IN_IP_SUCCESS,
                   EventLogEntryType.Information);

            }
            catch (FatalTSAException e)
            {
                TSAgentLogger.WriteLog(string.Format(TSAConstants.ERR_MSG_KLD_QUERY_CHANGE_IN_IP, e.ToString()), EventLogEntryType.Error);
                throw e;
            }
            catch (Exception e)
            {
                // Non-fatal errors are logged only and are not passed on to the caller.
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_KLD_QUERY_CHANGE_IN_IP,
                   e.ToString()), EventLogEntryType.Error);
            }

        }

    } //end class KLDManager
} //end namespace TSAgentService.manager.impl
