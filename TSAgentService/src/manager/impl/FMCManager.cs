/*
 * Keeps user-session port-range bindings on one or more FMCs in step with the agent's session
 * table over HTTPS. Connect authenticates the configured FMCs, then either clears all of this
 * agent's bindings or, when a resync is flagged, clears them and posts one binding per active
 * session. CreatePortRange and DeletePortRange post or delete one session's bindings through
 * NotifyFMC. Every call goes through ExecuteRequest, which turns transport and HTTP failures into
 * RetryException or DeviceException and renews a refused token once. ChangeStatus moves an FMC to
 * CONNECTION_FAILED and queues a single ReconnectFMC loop, which reauthenticates the FMC and then
 * resyncs it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using TSAgentModel;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;

namespace TSAgentService.manager.impl
{
    /// <summary>
    /// Per-FMC state such as status, SessionID and IsConnectionFailureLogged lives on the shared
    /// FMCInfo objects in the configuration, not in this class, so every thread that uses this
    /// manager sees the same status.
    /// </summary>
    class FMCManager : IDeviceManager
    {
        /// <summary>
        /// Shared agent state: the configuration with its FMC list, the session table, and the
        /// IsReSyncRequired and IgnoreFMCExceptionHandling flags that change how Connect and
        /// ExecuteRequest behave.
        /// </summary>
        private TSAgentData TSAgentData;
        /// <summary>
        /// Builds each HttpWebRequest and sends it. Every HTTP call in this class goes through it,
        /// so passing a different handler changes the transport for all of them.
        /// </summary>
        private IFMCRequestHandler FMCRequestHandler;
        /// <summary>
        /// Log sink for every status change, retry and failure in this class.
        /// </summary>
        private ITSAgentLogger TSAgentLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="FMCManager"/> class.
        /// </summary>
        /// <param name="TSAgentData">The tsa data.</param>
        public FMCManager(TSAgentData TSAgentData)
        {
            this.TSAgentData = TSAgentData;
            // This constructor always uses the concrete FMCRequestHandler, while the logger comes
            // from the shared data.
            this.FMCRequestHandler = new TSAgentModel.handler.impl.FMCRequestHandler();
            this.TSAgentLogger = TSAgentData.TSAgentLogger;
        }


        /// <summary>
        /// Same as the first constructor, except that the caller supplies the request handler.
        /// </summary>
        public FMCManager(TSAgentData TSAgentData, IFMCRequestHandler FMCRequestHandler)
        {
            this.TSAgentData = TSAgentData;
            this.FMCRequestHandler = FMCRequestHandler;
            this.TSAgentLogger = TSAgentData.TSAgentLogger;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FMCManager"/> class.
        /// </summary>
        /// <param name="TSAgentServiceLocator">The tsa service locator.</param>
        public FMCManager(ITSAgentServiceLocator TSAgentServiceLocator)
        {
            // All three dependencies come from the locator. The handler and logger are looked up
            // by their concrete types, not by their interfaces.
            this.TSAgentData = TSAgentServiceLocator.GetService<TSAgentModel.TSAgentData>();
            this.FMCRequestHandler = TSAgentServiceLocator.GetService<TSAgentModel.handler.impl.FMCRequestHandler>();
            this.TSAgentLogger = TSAgentServiceLocator.GetService<TSAgentModel.util.TSAgentLogger>();
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        public void Connect()
        {
            
            // Authentication has to come first: the delete and resync requests that follow are
            // sent only to FMCs whose status is CONNECTED.
            try
            {
                // Only FMCs that are not yet CONNECTED are authenticated here. A failure leaves
                // that FMC in a failed status and does not throw, so the remaining FMCs are still
                // handled.
                ExecuteAuthenticateRequest(TSAgentData.TSAgentServiceConfiguration.FMCs);
                // IsReSyncRequired is set only while HandleConfigChange runs. In that case, stale
                // bindings are removed and the active sessions are posted again.
                if (TSAgentData.IsReSyncRequired) {
                    ReSyncFMC(TSAgentData.TSAgentServiceConfiguration.FMCs);
                }
                else
                {
                    // On a normal start this only clears the bindings left on each connected FMC
                    // under this agent's name. Bindings for sessions are added later, through
                    // CreatePortRange.
                    ExecuteDeleteAllUserBindingRequest(TSAgentData.TSAgentServiceConfiguration.FMCs);
                }
            }
            catch (DeviceException e)
            {
                // Device errors are logged as failure audits and swallowed, so the service can
                // start while an FMC is unreachable.
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_CONNECT_EXCEPTION_HANDLED, e.ToString()),EventLogEntryType.FailureAudit);
            }
            catch (Exception e)
            {
                // Any other exception is logged and passed back to the caller.
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_CONNECT_EXCEPTION, e.ToString()), EventLogEntryType.Error);
                throw e;
            }
        }

        /// <summary>
        /// Creates the port range.
        /// </summary>
        /// <param name="AvailableUserSession">The available user session.</param>
        public void CreatePortRange(TSAgentUserSessionInfo AvailableUserSession)
        {
                // The binding is posted to every configured FMC. Its outcome per FMC and address
                // is stored in the session's FMCURLs, and DeletePortRange later uses that list.
                NotifyFMC(TSAgentData.TSAgentServiceConfiguration.FMCs, AvailableUserSession, TSADataStructureStatus.NOTIFY_START_CREATE);
        }

        /// <summary>
        /// Deletes all port range.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public void DeleteAllPortRange()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Gets the tac data dump.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public DriverDump GetTACDataDump()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Deletes the port range.
        /// </summary>
        /// <param name="AvailableUserSession">The available user session.</param>
        public void DeletePortRange(TSAgentUserSessionInfo AvailableUserSession)
        {
                // Only the bindings recorded in the session's FMCURLs are deleted, and only on
                // FMCs that are CONNECTED at this moment.
                NotifyFMC(TSAgentData.TSAgentServiceConfiguration.FMCs, AvailableUserSession, TSADataStructureStatus.NOTIFY_START_DELETE);
        }

        /// <summary>
        /// Gets all port range.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.NotImplementedException"></exception>
        public List<TSAgentUserSessionInfo> GetAllPortRange()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Reconnects this instance.
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public void ReConnect()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// Reconnects the fmc.
        /// </summary>
        /// <param name="input">The fmc.</param>
        private void ReconnectFMC(object input)
        {
            // ReconnectInterval is configured in seconds, and Thread.Sleep takes milliseconds. For
            // example, 30 becomes 30000.
            int ReconnectInterval = TSAgentData.TSAgentServiceConfiguration.ReconnectInterval * 1000;
            // The thread pool passes the FMC as an object, so it has to be cast back to FMCInfo.
            FMCInfo FMC = (FMCInfo)input;
            // Log Message
            TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_RECONNECT_IP_START, FMC.IPAddress), EventLogEntryType.Information);
            // This runs on a pool thread that ChangeStatus queued. It keeps retrying until the
            // FMC's status reads CONNECTED, with no upper limit on attempts.
            while (!FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED))
            {
                try
                {
                    // Authentication failures are handled inside ExecuteAuthenticateRequest. A
                    // failure there sets CONNECTION_FAILED again, and because the FMC is already
                    // CONNECTION_FAILED, no second reconnect thread is queued.
                    ExecuteAuthenticateRequest(new List<FMCInfo>() { FMC });
                    if (!FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED))
                    {
                        // The sleep happens only after a failed attempt, so a successful attempt
                        // leaves the loop without waiting.
                        Thread.Sleep(ReconnectInterval);
                    }
                }
                catch (DeviceException e)
                {
                    // Log Error Message
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_RECONNECT_FMC_EXCEPTION, FMC.IPAddress, e.ToString()), EventLogEntryType.FailureAudit);
                    // The loop waits the same interval after a thrown exception as after a failed
                    // attempt.
                    Thread.Sleep(ReconnectInterval);
                }
                catch (Exception e)
                {
                    // Log Error Message
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_RECONNECT_FMC_EXCEPTION, FMC.IPAddress, e.ToString()), EventLogEntryType.FailureAudit);
                    // Unexpected exceptions are logged and retried exactly like device errors.
                    // Nothing is thrown out of the pool thread.
                    Thread.Sleep(ReconnectInterval);
                }
            }
            // Log Message
            TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_RECONNECT_FMC_SUCCESS, FMC.IPAddress), EventLogEntryType.Information);
            // Reset ConnectionFailureLogged to false
            FMC.IsConnectionFailureLogged = false;
            //Latest Session table should be synchronized once FMC is connected after connection failure
            ReSyncFMC(new List<FMCInfo>() { FMC });
        }

        /// <summary>
        /// Resync FMC with agent when the FMC is restored from connection failure and Controller and AgentConfig file change
        /// </summary>
        /// <param name="FMCs">List of FMCs</param>
        private void ReSyncFMC(List<FMCInfo> FMCs)
        {
            try
            {
                // All of this agent's bindings are cleared before any session is posted, so
                // bindings from before the outage are not left next to the new ones.
                ExecuteDeleteAllUserBindingRequest(FMCs);
                // Active sessions are those whose status is CREATE_SUCCESS or
                // NOTIFIED_SUCCESS_CREATE. Sessions that are being deleted or that failed are not
                // posted again.
                List<TSAgentUserSessionInfo> activeSessions = TSAgentData.TSAgentDataStructure.FindAll(x => x.Status.Equals(TSADataStructureStatus.CREATE_SUCCESS) || x.Status.Equals(TSADataStructureStatus.NOTIFIED_SUCCESS_CREATE));
                foreach (TSAgentUserSessionInfo activeSession in activeSessions)
                {
                    // The FMCs list only decides which FMCs were cleared above.
                    // ExecuteCreateUserBindingRequest posts to every configured FMC and replaces
                    // the session's FMCURLs.
                    NotifyFMC(FMCs, activeSession, TSADataStructureStatus.NOTIFY_START_CREATE);
                }
            }
            catch (Exception e)
            {
                // A resync failure is logged and goes no further, so ReconnectFMC finishes even if
                // the resync fails.
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_RESYNC_FMC_FAIL, e.ToString()), EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Executes the request.
        /// </summary>
        /// <param name="URI">The URI.</param>
        /// <param name="FMC">The fmc.</param>
        /// <param name="Action">The action.</param>
        /// <param name="data">The data.</param>
        /// <param name="TokenRenewed">True when the request is sent again after a token renewal.</param>
        private HttpWebResponse ExecuteRequest(String URI, FMCInfo FMC, String Action, String data, bool TokenRenewed = false)
        {
            // Stays null until a response arrives. On the token-renewal path, it receives the
            // response of the repeated request.
            HttpWebResponse httpWebResponse = null;
            try
            {
                // For on-prem FMCs, SessionID comes from the auth response header. For CDO FMCs,
                // it is a copy of CDOToken.
                String AuthToken = FMC.SessionID;
                HttpWebRequest request = FMCRequestHandler.GetRequest(URI);
                // Certificates are accepted only when the platform reports no SSL policy errors.
                request.ServerCertificateValidationCallback += (sender, certificate
                                                             , chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                // CDO FMCs expect the token as a Bearer Authorization header. On-prem FMCs take it
                // in X-auth-access-token.
                if (FMC.IsCDOEnalbed)
                {
                    TSAgentLogger.WriteLog(TSAConstants.SET_CDO_FMC_HEADER);
                    request.Headers.Set("Authorization", "Bearer " + AuthToken);
                }
                else
                {
                    TSAgentLogger.WriteLog(TSAConstants.SET_ONPREM_FMC_HEADER);
                    request.Headers.Set("X-auth-access-token", AuthToken);
                }

                request.Method = Action;

                // The JSON body is labelled as plain UTF-8 text, which matches the encoding used
                // below.
                request.ContentType = "text/plain;charset=utf-8";

                // DELETE and revoke calls pass null and send no body.
                if (data != null)
                {
                    var byteData = new UTF8Encoding().GetBytes(data);
                    // ContentLength is a byte count, not a character count. For example, a body
                    // containing "é" is 2 bytes for that one character.
                    request.ContentLength = byteData.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(byteData, 0, byteData.Length);
                    }
                }

                // Sends the request and waits for the response. A WebException from here or from
                // the body write is classified by the catch below.
                httpWebResponse = FMCRequestHandler.GetResponse(request, data);
            }
            catch (WebException e)
            {
                // This flag is set only during uninstall cleanup. The failure is rethrown as a
                // DeviceException without changing the FMC status, so no reconnect thread or resync
                // starts while entries are being removed, and cleanup goes on with the next FMC.
                if (TSAgentData.IgnoreFMCExceptionHandling)
                {
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_CONNECT, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);
                    throw new DeviceException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status, e.ToString()));
                }
                else
                if (e.Status == WebExceptionStatus.ConnectFailure)
                {
                    ChangeStatus(FMC, TSADataStructureStatus.CONNECTION_FAILED, String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status.ToString(), e.ToString()));
                    throw new RetryException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status, e.ToString()));
                }
                else if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse errorResponse = (HttpWebResponse)e.Response;

                    // Cannot close the stream until all the data is read from the response. 
                    // Before closing the stream store it into string 
                    string responseFromServer = new StreamReader(errorResponse.GetResponseStream()).ReadToEnd();
                    errorResponse.Close();

                    HttpStatusCode status = errorResponse.StatusCode;
                    // HTTP 503 is treated as an outage, the same way as a refused connection.
                    if (status.Equals(HttpStatusCode.ServiceUnavailable))
                    {
                        ChangeStatus(FMC, TSADataStructureStatus.CONNECTION_FAILED, String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status.ToString(), e.ToString()));
                        throw new RetryException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status, e.ToString()));
                    }
                    else
                    {
                        FMCError TokenError = null;
                        try
                        {
                            // The error body is expected to be JSON with an error.messages list,
                            // and the first message's description is what gets compared.
                            TokenError = TSAUtils.DeserializeJSon<FMCError>(responseFromServer);
                        }
                        catch (Exception)
                        {
                            // A body that is no FMC error, such as a proxy's error page, is a
                            // request error like any other.
                            throw new DeviceException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status, e.ToString()));
                        }
                        // An invalid or expired token sets DISCONNECTED_AUTH_ERROR rather than
                        // CONNECTION_FAILED, so no reconnect thread is queued unless the renewal
                        // fails. The token is renewed inline and the same request is sent again
                        // once through a recursive call; a token refused again is a request error.
                        if (!TokenRenewed && (TokenError.error.messages[0].description.Equals(TSAConstants.ERR_MSG_ACCESS_TOKEN_INVALID) || TokenError.error.messages[0].description.Equals(TSAConstants.ERR_MSG_ACCESS_TOKEN_INVALID_SESSION_EXPIRED)))
                        {
                            ChangeStatus(FMC, TSADataStructureStatus.DISCONNECTED_AUTH_ERROR, null);
                            ExecuteAuthenticateRequest(new List<FMCInfo> { FMC });
                            // The second call's response becomes this call's result. If it fails,
                            // its exception leaves this method directly, because an exception
                            // thrown inside a catch block is not caught by the sibling catch
                            // clauses.
                            httpWebResponse = ExecuteRequest(URI, FMC, Action, data, true);
                        }
                        else
                        {
                            // Any other FMC error, or a token refused again after renewal, is
                            // reported using the description the FMC returned.
                            throw new DeviceException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_RESPONSE, TokenError.error.messages[0].description));
                        }
                    }
                }
                else
                {
                    // Other transport failures, such as timeouts, raise a DeviceException and
                    // leave the FMC status unchanged.
                    throw new DeviceException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL, URI, Action, data, e.Status, e.ToString()));
                }
            }
            catch (RetryException e)
            {
                // This catches only a RetryException thrown in the try body, for example by the
                // handler, and wraps it again with its full text.
                throw new RetryException(e.ToString());
            }
            catch (Exception e)
            {
                // Any other exception from the try body, including a DeviceException the handler
                // throws, is wrapped as a DeviceException that carries no web status.
                throw new DeviceException(String.Format(TSAConstants.ERR_MSG_FMC_REQUEST_FAIL_NO_STATUS, URI, Action, data, e.ToString()));
            }
            // Reached only on success. The caller owns the response and has to close it.
            return httpWebResponse;
        }

        private static void SetBasicAuthHeader(HttpWebRequest request, String userName, String userPassword)
        {
            // The header is built from "user:password" in Base64. For example, admin and pw give
            // "Basic YWRtaW46cHc=". The bytes come from Encoding.Default, so non-ASCII characters
            // depend on the platform's default encoding.
            string authInfo = userName + ":" + userPassword;
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            request.Headers["Authorization"] = "Basic " + authInfo;
        }

        /// <summary>
        /// Executes the authenticate request.
        /// </summary>
        /// <param name="FMCs">The FMCs.</param>
        /// <returns>List of FMCs</returns>
        private List<FMCInfo> ExecuteAuthenticateRequest(List<FMCInfo> FMCs, bool force = false)
        {
            List<FMCInfo> authenticatedFMCs = new List<FMCInfo>();
            HttpWebResponse httpWebResponse = null;
            // Each FMC is handled on its own. A failure changes only that FMC's status and does
            // not stop the loop.
            foreach (FMCInfo FMC in FMCs)
            {
                // force is set only by HandleConfigChange, which reauthenticates even FMCs that
                // are already CONNECTED, so that changed credentials or addresses take effect.
                if (!FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED) || force)
                {
                    try
                    {
                        if (FMC.IsCDOEnalbed)
                        {
                            // CDO FMCs make no auth call. Their configured token becomes the
                            // session token, and they count as connected straight away.
                            FMC.SessionID = FMC.CDOToken;
                            ChangeStatus(FMC, TSADataStructureStatus.CONNECTED, null);
                            TSAgentLogger.WriteLog(TSAConstants.BYPASS_AUTH_TOKEN_CREATION + FMC.IPAddress);
                            // A continue inside try still runs the finally block below.
                            continue;
                        }

                        String URI = FMC.BaseURL + TSAConstants.FMCConstants["AuthURL"];
                        HttpWebRequest request = FMCRequestHandler.GetRequest(URI);

                        request.ServerCertificateValidationCallback += (sender, certificate
                                                             , chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                        request.Method = "POST";
                        // pass the credentials
                        SetBasicAuthHeader(request, FMC.Username, FMC.Password);
                        // A POST with Basic credentials. The FMC returns the access token in a
                        // response header, not in the body.
                        httpWebResponse = FMCRequestHandler.GetResponse(request, null);
                        // Headers.Get returns null when the header is missing. In that case
                        // SessionID becomes null, and the FMC is still marked CONNECTED.
                        FMC.SessionID = httpWebResponse.Headers.Get("X-auth-access-token");
                        ChangeStatus(FMC, TSADataStructureStatus.CONNECTED, null);
                    }
                    catch (WebException e)
                    {
                        // CONNECTION_FAILED queues a reconnect only when the FMC was CONNECTED,
                        // EXCEPTION_RECEIVED or DISCONNECTED_AUTH_ERROR. From any other status,
                        // ChangeStatus only sets the value.
                        if (e.Status == WebExceptionStatus.ConnectFailure) 
                        {
                            ChangeStatus(FMC, TSADataStructureStatus.CONNECTION_FAILED, String.Format(TSAConstants.ERR_MSG_FMC_AUTHENTICATION_FAIL, e.Status, e.ToString()));
                        }
                        else if (e.Status == WebExceptionStatus.ProtocolError)
                        {
                            HttpWebResponse errorResponse = (HttpWebResponse)e.Response;

                            // Cannot close the stream until all the data is read from the response. 
                            // Before closing the stream store it into string 
                            string responseFromServer = new StreamReader(errorResponse.GetResponseStream()).ReadToEnd();
                            errorResponse.Close();

                            // 503, 401 and 500 are all treated as connection failures. This
                            // includes rejected credentials, so they are retried by the reconnect
                            // loop.
                            if (errorResponse.StatusCode.Equals(HttpStatusCode.ServiceUnavailable) || errorResponse.StatusCode.Equals(HttpStatusCode.Unauthorized) || errorResponse.StatusCode.Equals(HttpStatusCode.InternalServerError))
                            { 
                                TSAgentLogger.WriteLog(String.Format("Token generation error: {0}. Retrying token generation...", errorResponse.StatusCode));
                                ChangeStatus(FMC, TSADataStructureStatus.CONNECTION_FAILED, String.Format(TSAConstants.ERR_MSG_FMC_AUTHENTICATION_FAIL, e.Status, e.ToString()));
                            }
                            else
                            {
                                // Other HTTP errors are only logged. The FMC keeps its current
                                // status, and no reconnect is queued from here.
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_CONNECT, FMC.IPAddress, e.ToString()),EventLogEntryType.Error);
                            }
                        }
                        else
                        {
                            TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_CONNECT, FMC.IPAddress, e.Status));
                            // Other transport failures, such as a timeout or a name-resolution
                            // error, are handled like a refused connection.
                            ChangeStatus(FMC, TSADataStructureStatus.CONNECTION_FAILED, String.Format(TSAConstants.ERR_MSG_FMC_AUTHENTICATION_FAIL, e.Status, e.ToString()));
                        }
                    }
                    catch (Exception e)
                    {
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_AUTHENTICATION_FAIL_NO_STATUS, e.ToString()),EventLogEntryType.Error);
                        // Non-web exceptions also count as connection failures, so they can start
                        // the reconnect loop.
                        ChangeStatus(FMC, TSADataStructureStatus.CONNECTION_FAILED, String.Format(TSAConstants.ERR_MSG_FMC_AUTHENTICATION_FAIL, e.ToString()));
                    }
                    finally
                    {
                        // The response variable is shared by every iteration of the loop, and it
                        // is closed in each iteration's finally.
                        if (httpWebResponse != null)
                        {
                            httpWebResponse.Close();
                        }
                    }
                }
            }
            return authenticatedFMCs;
        }

    /// <summary>
    /// Sends this session's bindings even to FMCs that are not CONNECTED, and replaces its FMCURLs.
    /// Errors are logged and not thrown.
    /// </summary>
    public void restreamFMC(TSAgentUserSessionInfo sessionToRestream)
        {
            try
            {
                // The true flag skips the per-FMC status check in the retry loop, so the request
                // is attempted regardless of status.
                ExecuteCreateUserBindingRequest(null, sessionToRestream, true);
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_RESTREAM_FMC, e.ToString()));
            }
        }

        /// <summary>
        /// Handles the user session login.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="AvailableUserSession">The available user session.</param>
        /// <param name="ManualFMCRestreamEnabled"> manual flag </param>
        private void ExecuteCreateUserBindingRequest(Uri uri, TSAgentUserSessionInfo AvailableUserSession, bool ManualFMCRestreamEnabled = false)
        {
            // One binding is created per configured agent address. If both addresses are empty,
            // nothing is posted and FMCURLs becomes an empty list.
            List<string> ipList = new List<string>();
            if (!string.IsNullOrEmpty(TSAgentData.TSAgentServiceConfiguration.IPv4Address))
            { 
                ipList.Add(TSAgentData.TSAgentServiceConfiguration.IPv4Address); 
            }
            if (!string.IsNullOrEmpty(TSAgentData.TSAgentServiceConfiguration.IPv6Address))
            { 
                ipList.Add(TSAgentData.TSAgentServiceConfiguration.IPv6Address); 
            }
            List<FMCUpdateInfo> FMCInfoList = new List<FMCUpdateInfo>();
            // The result has one entry per address per FMC. For example, both IPv4 and IPv6 with
            // two FMCs give four FMCUpdateInfo entries.
            foreach (string ip in ipList)
            {
                FMCUserIdentity FMCUserIdentityInfo = new FMCUserIdentity()
                {
                    agentInfo = TSAgentData.TSAgentServiceConfiguration.TSAgentName,
                    user = AvailableUserSession.Username,
                    domain = AvailableUserSession.UserDomainName,
                    srcIpAddress = ip,
                    timestamp = AvailableUserSession.LogOnDateTime.ToString("o")
                };
                FMCUserIdentityInfo.srcPatRange = new FMCPortRange(AvailableUserSession.StartPort, AvailableUserSession.EndPort, TSAgentData.TSAgentServiceConfiguration.UserStart);

                // The same JSON body is sent to every FMC for this address.
                String data = TSAUtils.SerializeJSon<FMCUserIdentity>(FMCUserIdentityInfo);

                foreach (FMCInfo FMC in TSAgentData.TSAgentServiceConfiguration.FMCs)
                {
                    String status = TSAConstants.PENDING;
                    String statusMessage = TSAConstants.PENDING_CONNECTION_MESSAGE;
                    String userBindingURL = null;
                    int connectionFailCount = 0;
                    // The loop runs at most MAX_NUM_BINDING_RETRY times, with no pause between
                    // attempts. For example, with a limit of 3, three DeviceExceptions in a row
                    // mark the entry ERROR.
                    while (status.Equals(TSAConstants.PENDING) && connectionFailCount < TSAConstants.MAX_NUM_BINDING_RETRY)
                    {
                        connectionFailCount++;
                        // An FMC that is not connected is skipped, unless this is a manual
                        // restream.
                        if (FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED) || ManualFMCRestreamEnabled)
                        {
                            HttpWebResponse httpWebResponse = null;
                            try
                            {
                                String URI = FMC.BaseURL + TSAConstants.FMCConstants["UserIdentityURL"];
                                httpWebResponse = ExecuteRequest(URI, FMC, "POST", data);
                                FMCUserIdentity FMCUserIdentityResponse = TSAUtils.DeserializeJSon<FMCUserIdentity>(new StreamReader(httpWebResponse.GetResponseStream()).ReadToEnd());
                                // The id the FMC returns is stored as the binding's URL fragment.
                                // ExecuteDeleteUserBindingRequest later adds it to the DELETE URI.
                                userBindingURL = FMCUserIdentityResponse.id;
                                status = TSAConstants.SUCCESS;
                                statusMessage = httpWebResponse.StatusDescription;
                            }
                            catch (RetryException e)
                            {
                                // A RetryException ends the loop immediately. The status stays
                                // PENDING with the pending message, and the URL stays null.
                                connectionFailCount = TSAConstants.MAX_NUM_BINDING_RETRY;
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_CREATE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);
                            }
                            catch (DeviceException e)
                            {
                                // A device error is retried until the limit is reached. Only the
                                // last attempt turns the entry into an ERROR.
                                if (connectionFailCount >= TSAConstants.MAX_NUM_BINDING_RETRY)
                                {
                                    statusMessage = String.Format(TSAConstants.ERR_CREATE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString());
                                    status = TSAConstants.ERROR;
                                }
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_CREATE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);

                            }
                            catch (Exception e)
                            {
                                if (connectionFailCount >= TSAConstants.MAX_NUM_BINDING_RETRY)
                                {
                                    statusMessage = String.Format(TSAConstants.ERR_CREATE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString());
                                    status = TSAConstants.ERROR;
                                }
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_CREATE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);
                            }
                            finally
                            {
                                if (httpWebResponse != null)
                                {
                                    httpWebResponse.Close();
                                }
                            }
                        }
                        else
                        {
                            // An FMC that is disconnected for any reason other than a connection
                            // failure is marked ERROR on the last attempt. A CONNECTION_FAILED FMC
                            // is left as PENDING.
                            if ((!FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTION_FAILED)) && connectionFailCount >= TSAConstants.MAX_NUM_BINDING_RETRY)
                            {
                                statusMessage = String.Format(TSAConstants.ERR_MSG_FMC_TOKEN_NOT_VALID, FMC.IPAddress, FMC.GetStatus().ToString());
                                status = TSAConstants.ERROR;
                            }
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_TOKEN_NOT_VALID, FMC.IPAddress, FMC.GetStatus().ToString()), EventLogEntryType.Information);
                        }
                    }
                    // Every FMC gets an entry, whatever the outcome. The URL is null unless the
                    // post succeeded.
                    FMCInfoList.Add(new FMCUpdateInfo(userBindingURL, FMC, ip, status, statusMessage));
                }
            }
            // The whole list is replaced, so bindings recorded by an earlier call are no longer
            // tracked for deletion.
            AvailableUserSession.FMCURLs = FMCInfoList;
        }

        /// <summary>
        /// Handles the user session logout.
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <param name="AvailableUserSession">The available user session.</param>
        private void ExecuteDeleteUserBindingRequest(Uri uri, TSAgentUserSessionInfo AvailableUserSession)
        {
            {
                // This works only from what ExecuteCreateUserBindingRequest recorded. A session
                // with no entries sends nothing.
                List<FMCUpdateInfo> FMCInfoList = AvailableUserSession.FMCURLs;

                if (FMCInfoList != null && FMCInfoList.Count > 0)
                {
                    foreach (FMCUpdateInfo info in FMCInfoList)
                    {
                        // A binding that the FMC never created has no id and nothing to delete.
                        if (string.IsNullOrEmpty(info.UserBindingURL))
                        {
                            continue;
                        }
                        FMCInfo FMC = info.FMCInfo;
                        // On an FMC that is not connected, the binding is skipped and only logged.
                        // The FMCURLs list is not changed.
                        if (FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED))
                        {
                            HttpWebResponse httpWebResponse = null;
                            try
                            {
                                // The binding is addressed by the id the FMC returned when it was
                                // created.
                                String URI = FMC.BaseURL + TSAConstants.FMCConstants["UserIdentityURL"] + "/" + info.UserBindingURL;
                                httpWebResponse = ExecuteRequest(URI, FMC, "DELETE", null);
                                // The body is read to the end and discarded before the response is
                                // closed.
                                new StreamReader(httpWebResponse.GetResponseStream()).ReadToEnd();
                            }
                            catch (RetryException e)
                            {
                                // Failures are logged per binding, so the remaining bindings are
                                // still deleted.
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_DELETE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);
                            }
                            catch (DeviceException e)
                            {
                                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_DELETE_USER_IDENTITY_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);

                            }
                            finally
                            {
                                if (httpWebResponse != null)
                                {
                                    httpWebResponse.Close();
                                }
                            }
                        }
                        else
                        {
                            TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_TOKEN_NOT_VALID, FMC.IPAddress, FMC.GetStatus().ToString()), EventLogEntryType.Information);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Executes the delete all user binding request.
        /// </summary>
        private void ExecuteDeleteAllUserBindingRequest(List<FMCInfo> FMCs)
        {
            foreach (FMCInfo FMC in FMCs)
            {
                if (FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED))
                {
                    HttpWebResponse httpWebResponse = null;
                    try
                    {
                        // Deletes every binding the FMC holds under this agent's name in one call,
                        // whatever sessions the agent currently knows about.
                        String URI = FMC.BaseURL + TSAConstants.FMCConstants["UserIdentityURL"] + "/deleteby?agent_id=" + TSAgentData.TSAgentServiceConfiguration.TSAgentName;
                        // During uninstall cleanup, a failure here raises a DeviceException. It is
                        // caught below, and cleanup goes on with the next FMC.
                        httpWebResponse = ExecuteRequest(URI, FMC, "DELETE", null);
                        new StreamReader(httpWebResponse.GetResponseStream()).ReadToEnd();
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_FMC_DELETE_ALL_SUCCESS, FMC.IPAddress), EventLogEntryType.Information);
                    }
                    catch (RetryException e)
                    {
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_DELETE_ALL_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);
                    }
                    catch (DeviceException e)
                    {
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_DELETE_ALL_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);

                    }
                    finally
                    {
                        if (httpWebResponse != null)
                        {
                            httpWebResponse.Close();
                        }
                    }
                }
                else
                {
                    // FMCs that are not connected are skipped, so their old bindings stay until a
                    // later clear or resync.
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_TOKEN_NOT_VALID, FMC.IPAddress, FMC.GetStatus().ToString()), EventLogEntryType.Information);
                }
            }
        }

        /// <summary>
        /// Changes the status.
        /// </summary>
        /// <param name="FMC">The fmc.</param>
        /// <param name="Value">The value.</param>
        /// <param name="ErrorMsg">The error message.</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ChangeStatus(FMCInfo FMC, TSADataStructureStatus Value, String ErrorMsg)
        {
            // Store the original state for evaluation to know if reconnection is already under going
            TSADataStructureStatus originalState = FMC.GetStatus();
            // A reconnect thread is queued only on the move from CONNECTED, EXCEPTION_RECEIVED or
            // DISCONNECTED_AUTH_ERROR (a failed token renewal) to CONNECTION_FAILED. Further
            // failures while already CONNECTION_FAILED only set the status again, so each outage
            // starts one ReconnectFMC loop per FMC.
            if ((originalState.Equals(TSADataStructureStatus.CONNECTED) || originalState.Equals(TSADataStructureStatus.EXCEPTION_RECEIVED) || originalState.Equals(TSADataStructureStatus.DISCONNECTED_AUTH_ERROR)) && Value.Equals(TSADataStructureStatus.CONNECTION_FAILED))
            {
                // The connection failure is logged only once per outage. ReconnectFMC resets the
                // flag after it reconnects.
                if (!FMC.IsConnectionFailureLogged && !string.IsNullOrEmpty(ErrorMsg))
                {
                    TSAgentLogger.WriteLog(ErrorMsg, EventLogEntryType.FailureAudit);
                    FMC.IsConnectionFailureLogged = true;
                }
                FMC.SetStatus(TSADataStructureStatus.CONNECTION_FAILED);
                // The reconnect loop runs on a thread-pool thread. This method returns at once and
                // does not wait for it.
                ThreadPool.QueueUserWorkItem(ReconnectFMC, FMC);
            }
            else
            {
                // Every other change, including a successful CONNECTED, only sets the value. A
                // repeated CONNECTION_FAILED therefore queues nothing.
                FMC.SetStatus(Value);
            }
        }



        /// <summary>
        /// Notifies the fmc.
        /// </summary>
        /// <param name="FMCs">The FMCs.</param>
        /// <param name="AvailableUserSession">The available user session.</param>
        /// <param name="Action">The action.</param>
        private void NotifyFMC(List<FMCInfo> FMCs, TSAgentUserSessionInfo AvailableUserSession, TSADataStructureStatus Action)
        {
            // Exceptions from the binding calls are logged here and not passed on, so a session
            // event never fails its caller.
            try
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_FMC_NOTIFY_START, Action, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId), EventLogEntryType.Information);
                // Any other action value sends nothing, but the start and success messages are
                // still logged.
                if (Action == TSADataStructureStatus.NOTIFY_START_CREATE)
                {
                        ExecuteCreateUserBindingRequest(null, AvailableUserSession, false);
                }
                else if (Action == TSADataStructureStatus.NOTIFY_START_DELETE)
                {
                    ExecuteDeleteUserBindingRequest(null, AvailableUserSession);
                }
                TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_FMC_NOTIFY_SUCCESS, Action, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId), EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_NOTIFY_FAIL, AvailableUserSession.SessionID, Thread.CurrentThread.ManagedThreadId, e.ToString()),EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Clean configurations present on FMC as part of TSAgentService uninstallation
        /// </summary>
        public void CleanConfigurations()
        {
            try
            {
                // While this flag is set, ExecuteRequest throws without touching any FMC status.
                // No reconnect or resync can then start during uninstall.
                TSAgentData.IgnoreFMCExceptionHandling = true;

                // Bindings have to be removed before the token is revoked, because the delete call
                // uses that token.
                ExecuteDeleteAllUserBindingRequest(TSAgentData.TSAgentServiceConfiguration.FMCs);

                ExecuteRevokeAuthTokenRequest(TSAgentData.TSAgentServiceConfiguration.FMCs);
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_HANDLE_FMC_UNINSTALL, e.ToString()), EventLogEntryType.Error);
            }
            finally 
            { 
                // The flag is cleared even if cleanup fails, so normal failure handling returns
                // afterwards.
                TSAgentData.IgnoreFMCExceptionHandling = false; 
            }
        }

        /// <summary>
        /// Executes the revoke auth token request.
        /// </summary>
        private void ExecuteRevokeAuthTokenRequest(List<FMCInfo> FMCs)
        {
            foreach (FMCInfo FMC in FMCs)
            {
                if (FMC.GetStatus().Equals(TSADataStructureStatus.CONNECTED))
                {
                    HttpWebResponse response = null;
                    try
                    {
                        // CDO tokens were copied from configuration, not issued by the auth
                        // endpoint, so there is nothing to revoke. The finally block still runs
                        // after continue.
                        if (FMC.IsCDOEnalbed)
                        {
                            TSAgentLogger.WriteLog(TSAConstants.BYPASS_AUTH_TOKEN_REVOKE + FMC.IPAddress);
                            continue;
                        }

                        String URI = FMC.BaseURL + TSAConstants.FMCConstants["RevokeAuthURL"];
                        // Revocation sends no body. The session token goes in the on-prem header.
                        response = ExecuteRequest(URI, FMC, "POST", null);
                        new StreamReader(response.GetResponseStream()).ReadToEnd();
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.INFO_MSG_FMC_REVOKE_SUCCESS, FMC.IPAddress), EventLogEntryType.Information);

                    }
                    catch (RetryException e)
                    {
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_REVOKE_TOKEN_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);
                    }
                    catch (DeviceException e)
                    {
                        TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_REVOKE_TOKEN_FAIL, FMC.IPAddress, e.ToString()), EventLogEntryType.Error);

                    }
                    finally
                    {
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
                else
                {
                    TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_FMC_TOKEN_NOT_VALID, FMC.IPAddress, FMC.GetStatus().ToString()), EventLogEntryType.Information);
                }
            }
        }

        /// <summary>
        /// Handles the agentservice configuration change
        /// </summary>
        public void HandleConfigChange()
        {
            try
            {
                // Forcing authentication first refreshes the tokens of FMCs that are already
                // CONNECTED, using the changed configuration.
                ExecuteAuthenticateRequest(TSAgentData.TSAgentServiceConfiguration.FMCs,true);
                // Connect sees this flag and resyncs active sessions instead of only clearing
                // bindings.
                TSAgentData.IsReSyncRequired = true;
                Connect();
            }
            catch (Exception e)
            {
                TSAgentLogger.WriteLog(String.Format(TSAConstants.ERR_MSG_CHANGE_IN_IP_FMC, e.ToString()), EventLogEntryType.Error);
            }
            finally
            {
                // The flag is cleared after every run, so a later plain Connect clears bindings
                // again instead of resyncing.
                TSAgentData.IsReSyncRequired = false; 
            }
        }
    }
}
