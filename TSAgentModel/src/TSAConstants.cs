/*
 * Holds the agent's shared constants: registry key paths and value names, Windows commands and
 * messages for the diagnostic export, user-facing validation and status text, log format strings,
 * REST endpoint fragments and timer intervals. Every member is a public static field set by the
 * type initializer in textual order, so a field built from others (the registry key paths, the
 * dump and backup paths) only gets its parts if they are declared above it. Format strings take
 * positional placeholders that callers fill with string.Format-style arguments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;

namespace TSAgentModel
{
    /// <summary>
    /// The class is static and cannot be instantiated. Its fields are neither const nor readonly,
    /// so an assignment anywhere replaces the value for every user in the process. A composed field
    /// is not recomputed when one of its parts changes later.
    /// </summary>
    public static class TSAConstants
    {
        /// <summary>
        /// Registry value names for the NIC's addresses. The name, MAC and both address families
        /// together match the old and new values logged by INFO_MSG_CHANGE_IN_IP.
        /// </summary>
        public static string REG_IPV4 = "IPv4";
        public static string REG_IPV6 = "IPV6";

        public static string REG_NIC_NAME = "NIC_NAME";

        public static string REG_MAX_USERS = "MAX_USERS";

        /// <summary>
        /// ERR_MSG_EXCLUDE_PORTS_COMMAS describes this entry as a comma-separated list of integers.
        /// The number of excluded ports has its own value name on the next field.
        /// </summary>
        public static string REG_EXCLUDE_PORTS = "EXCLUDE_PORTS";

        public static string REG_EXCLUDE_PORTS_COUNT = "NUMBER_OF_PORTS_EXCLUDED";

        /// <summary>
        /// Start port and range are stored separately. ERR_MSG_END_RANGE asks the user to adjust
        /// both when the resulting end value is too large, so the end depends on the two together.
        /// </summary>
        public static string REG_START_PORT = "START_PORT";

        public static string REG_RANGE = "RANGE";

        public static string REG_IP = "IP";

        public static string REG_PORT = "PORT";

        public static string REG_USERNAME = "USERNAME";

        public static string REG_PASSWORD = "PASSWORD";

        public static string REG_GUID = "GUID";

        public static string REG_MAC = "NIC_MAC";

        public static string REG_CONFIG_SAVED_ON = "CONFIG_SAVED_ON";

        /// <summary>
        /// Action names for the monitor screen. They are compared as plain strings, so the exact
        /// upper-case spelling matters.
        /// </summary>
        public static string MONITOR_ACTION_LOAD = "LOAD";

        public static string MONITOR_ACTION_SEARCH = "SEARCH";

        public static string MONITOR_ACTION_REFRESH = "REFRESH";

        public static string MONITOR_ACTION_DELETE = "DELETE";

        public static string MONITOR_ACTION_DEFAULT = "Filter by Username";

        public static string TSA_NAME = "TSA";

        public static string REG_IS_UPGRADE = "IS_UPGRADE";

        public static string REG_IS_CDO_ENABLED = "IS_CDO_ENABLED";

        public static string REG_CDO_TOKEN = "CDO_TOKEN";

        /// <summary>
        /// Read once when the type initializes. The dump and backup paths below are built from it
        /// at that same moment.
        /// </summary>
        public static string APP_BASE_DIR = AppDomain.CurrentDomain.BaseDirectory;

        
        /// <summary>
        /// No separator is inserted here. The log folder lands inside the base directory only when
        /// BaseDirectory already ends with a separator.
        /// </summary>
        public static string TSAGENT_DUMP_FOLDER_DIRECTORY = TSAConstants.APP_BASE_DIR + @"log";

        public static string TSAGENT_DUMP_FILE_NAME = @"TSAgentDump.xml";

        public static string TSAGENT_DUMP_SUCCESS_MESSAGE = "TSAgent TAC Data Export Successful!";

        public static string TSAGENT_DUMP_FAILURE_MESSAGE = "TSAgent TAC Data Export UnSuccessful!";

        /// <summary>
        /// The {0} and {1} placeholders need matching format arguments. A missing argument makes
        /// string.Format throw FormatException instead of producing the message.
        /// </summary>
        public static string TSAGENT_EXPORT_SERIALIZE_FAILURE = "SerializeXML failed while processing TSAgentTACExport with exception {0}";

        public static string TSAGENT_EXPORT_DRIVER_DATA_FAILURE = "GetTACDataDump failed with exception {0} at {1}";

        public static string TSAGENT_EXPORT_SERIALIZE_UNSUCCESSFUL = "TSAgentTACExport: SerializeXML UnSuccessful!";

        public static string TSAGENT_EXPORT_NETSTAT_UNSUCCESSFUL = "TSAgentTACExport: Writing netstat output to file UnSuccessful!";

        public static string TSAGENT_EXPORT_TASKLIST_UNSUCCESSFUL = "TSAgentTACExport: Writing  tasklist output to file UnSuccessful!";

        public static string TSAGENT_EXPORT_DQUERY_UNSUCCESSFUL = "TSAgentTACExport: Writing  driverquery output to file UnSuccessful!";

        public static string TSAGENT_EXPORT_NETSH_WFP_UNSUCCESSFUL = "TSAgentTACExport: Writing  netsh wfp output to file UnSuccessful!";

        public static string TSAGENT_EXPORT_SYSTEMINFO_UNSUCCESSFUL = "TSAgentTACExport: Writing  systeminfo output to file UnSuccessful!";

        /// <summary>
        /// The flags ask netstat for all connections and listening ports (-a), numeric addresses
        /// and ports (-n) and the owning process id (-o).
        /// </summary>
        public static string TSAGENT_EXPORT_NETSTAT_COMMAND = "netstat -a -n -o";

        public static string TSAGENT_EXPORT_TASKLIST_COMMAND = "tasklist";

        public static string TSAGENT_EXPORT_DRIVERQUERY_COMMAND = "driverquery";

        /// <summary>
        /// The {0} target path is wrapped in escaped quotes so a path containing spaces reaches
        /// netsh as one argument.
        /// </summary>
        public static string TSAGENT_EXPORT_NETSH_WFP_COMMAND = "netsh wfp show filters verbose=on file=\"{0}\"";

        public static string TSAGENT_EXPORT_SYSTEMINFO_COMMAND = "systeminfo";

        public static string TSAGENT_EXPORT_WRITE_FILE_EXCEPTION = "Exception while writing to file: {0}";

        public static string TSAGENT_EXPORT_CMD_WRITE_FILE_EXCEPTION = "Unable to generate the file by the command:{0}";

        /// <summary>
        /// Bare name with no directory or extension. A caller has to add those before it can be
        /// substituted into the netsh command above.
        /// </summary>
        public static string TSAGENT_EXPORT_NETSH_WFP_FILE_NAME = "driver_filter";

        public static string REG_APPNAME = "APP_NAME";

        public static string REG_DRIVER_NAME = "DRIVER_NAME";

        public static string REG_SERVICE_NAME = "SERVICE_NAME";

        /// <summary>
        /// Both ends of the pipe have to use this exact name to connect.
        /// </summary>
        public static string PIPE_NAME = "TSAgentDataPipe";

        public static string RECONNECT_INTERVAL = "RECONNECT_INTERVAL";

        /// <summary>
        /// Value name read or written under REG_CRYPT, the .NET Framework 4 registry key where
        /// SchUseStrongCrypto controls strong cryptography.
        /// </summary>
        public static string REG_CRYPTNAME = "SchUseStrongCrypto";

        /// <summary>
        /// The trailing backslash lets a relative path with no leading separator, such as
        /// REG_TSA_LOCATION, be appended directly.
        /// </summary>
        public static string REG_PARENT_LOCATION = @"HKEY_LOCAL_MACHINE\";

        public static string REG_TSA_LOCATION = @"System\CurrentControlSet\services\TSAgent";

        /// <summary>
        /// Evaluates to HKEY_LOCAL_MACHINE\System\CurrentControlSet\services\TSAgent. Every agent
        /// subkey path below is built on this value.
        /// </summary>
        public static string REG_PARENT_KEY = REG_PARENT_LOCATION + REG_TSA_LOCATION;

        public static string REG_CRYPT_LOCATION = @"SOFTWARE\Microsoft\.NETFramework\v4.0.30319";

        public static string REG_CRYPT = REG_PARENT_LOCATION + REG_CRYPT_LOCATION;

        /// <summary>
        /// The *_LOCATION suffixes start with a backslash so they can be appended to a full key
        /// path. Concatenating one with REG_PARENT_KEY yields, for example,
        /// ...\services\TSAgent\User.
        /// </summary>
        public static string REG_TSA_USER_LOCATION = @"\User";

        public static string REG_USER_KEY = REG_PARENT_KEY + REG_TSA_USER_LOCATION;

        public static string REG_TSA_SYSTEM_LOCATION = @"\System";

        public static string REG_SYSTEM_KEY = REG_PARENT_KEY + REG_TSA_SYSTEM_LOCATION;

        public static string REG_TSA_FMC_LOCATION = @"\FMC";

        public static string REG_FMC_KEY = REG_PARENT_KEY + REG_TSA_FMC_LOCATION;

        public static string REG_TSA_FMC_ZERO_LOCATION = @"\FMC_0";

        /// <summary>
        /// Built from REG_FMC_KEY rather than REG_PARENT_KEY, so the slot sits one level deeper:
        /// ...\services\TSAgent\FMC\FMC_0. FMC_1 and FMC_2 follow the same pattern, giving three
        /// numbered slots.
        /// </summary>
        public static string REG_FMC_ZERO_KEY = REG_FMC_KEY + REG_TSA_FMC_ZERO_LOCATION;

        public static string REG_TSA_FMC_ONE_LOCATION = @"\FMC_1";

        public static string REG_FMC_ONE_KEY = REG_FMC_KEY + REG_TSA_FMC_ONE_LOCATION;

        public static string REG_TSA_FMC_TWO_LOCATION = @"\FMC_2";

        public static string REG_FMC_TWO_KEY = REG_FMC_KEY + REG_TSA_FMC_TWO_LOCATION;

        /// <summary>
        /// Bare subkey names without a separator, for opening a child of an already opened key. The
        /// *_LOCATION fields above are for building full paths.
        /// </summary>
        public static string REG_TSA_USER = "User";

        public static string REG_TSA_SYSTEM = "System";

        public static string REG_TSA_FMC = "FMC";

        public static string REG_TSA_FMC_ZERO = "FMC_0";

        public static string REG_TSA_FMC_ONE = "FMC_1";

        public static string REG_TSA_FMC_TWO = "FMC_2";

        public static string DASH_SEPARATOR = "-";

        /// <summary>
        /// Two spellings of the protocol names exist, upper case here and lower case in PROTO_TCP
        /// and PROTO_UDP. Default C# string equality is case-sensitive, so a comparison must use
        /// the matching one.
        /// </summary>
        public static string PROTOCOL_UDP = "UDP";

        public static string PROTOCOL_TCP = "TCP";

        public static string PROTO_TCP = "tcp";

        public static string PROTO_UDP = "udp";

        public static string CMD_START = "START";

        public static string CMD_RANGE = "RANGE";

        public static string REG_TSA_EPHEMERAL_LOCATION = @"\Ephemeral";

        /// <summary>
        /// Evaluates to ...\services\TSAgent\Ephemeral, a sibling of the User and System subkeys.
        /// </summary>
        public static string REG_EPHEMERAL_KEY = REG_PARENT_KEY + REG_TSA_EPHEMERAL_LOCATION;

        public static string REG_ALLOW_EXHAUSTION = "ALLOW_EXHAUSTION";

        /// <summary>
        /// Validation type tags "ephemeral", "user" and "system". They pair with the Ephemeral,
        /// User and System subkeys.
        /// </summary>
        public static string VALIDATION_TYPE_EPHEMERAL = "ephemeral";

        public static string REG_TSA_EPHEMERAL = "Ephemeral";

        public static string ERR_MSG_NO_NICS = "No valid NICs detected.";

        public static string ERR_MSG_MONITOR_SERVICE_STOPPED = "TS Agent Service is stopped. Start the TS Agent Service to monitor users.";

        public static string INFO_MSG_ITEMS_SELECTED = "The Following items are selected ";

        public static string ERR_MSG_SELECT_ROW = "Please select atleast one row ";

        public static string ERR_MSG_LOAD_DATA_EXCEPTION = "Exception while loading data ";

        public static string INFO_MSG_REBOOT_SYSTEM = "You must reboot your system for your changes to take effect. Do you want to proceed with the system reboot?";

        public static string ERR_MSG_SAVE_DATA_EXCEPTION = "Exception while saving data ";

        public static string MSG_TYPE_ERROR = "Error Message";

        public static string MSG_TYPE_CONFIRM = "Confirmation Message";

        public static string VALIDATION_TYPE_USER = "user";

        public static string VALIDATION_TYPE_SYS = "system";

        /// <summary>
        /// Short form of the mismatch texts. ERR_MSG_SYSTEM_TCP_UDP_EPHEMERALPORTS_MISMATCH and
        /// ERR_MSG_SYSTEM_TSAGENT_EPHEMERALPORTS_MISMATCH are longer wordings of the same two
        /// conditions.
        /// </summary>
        public static string ERR_MSG_TCP_UDP_EPHEMERAL_MISMATCH = "System TCP & UDP EphemeralPortRange mismatch";

        public static string ERR_MSG_SYS_TSA_EPHEMERAL_MISMATCH = "TSAgent & System EphemeralPortRange mismatch";

        public static string MNTR_DGV_TCP_PORTS_USED = "TCPPortsUsage";

        public static string MNTR_DGV_UDP_PORTS_USED = "UDPPortsUsage";

        public static string INFO_FMC_FAILURE_MSG = "FMC Connection Unsuccessful - {0}";

        public static string INFO_FMC_SUCCESS_MSG = "FMC Connection Successful";

        public static string INFO_FMC_CONN_FAILURE = "Connection Failure.";

        public static string INFO_FMC_RESTREAM_SESSION_MISMATCH = "Session Mismatch. Please refresh Monitor to get updated sessions list.";

        public static string INFO_FMC_RESTREAM_NO_SESSIONS = "No Sessions to restream";

        public static string ERR_IP_MISMATCH = "Error: A new system IP Address has been detected. \nYou must save the configuration and reboot the system for the change to take effect.";

        public static string INFO_CLOUD_FMC_FAILURE_MSG = "CDO Connection Unsuccessful - {0}";

        public static string INFO_CLOUD_FMC_SUCCESS_MSG = "CDO Connection Successful";

        /// <summary>
        /// Port bounds are kept as text, so a numeric comparison needs parsing first. 65535 is the
        /// highest 16-bit port, and 1024 is the first port above the well-known range 0-1023.
        /// </summary>
        public static string MAX_SYSTEM_PORT = "65535";

        public static string MIN_SYSTEM_PORT = "1024";

        /// <summary>
        /// The same limit appears as text here and as an int in MAX_USER_SESSION_COUNT. The two
        /// must be changed together or messages and checks will disagree.
        /// </summary>
        public static string MAX_USER_SESSION = "199";

        public static int MAX_USER_SESSION_COUNT = 199;

        public static string MSG_PLEASE_ENTER = "Please enter ";

        public static string MSG_START_PORT_RANGE = " start port range";

        public static string MSG_PORT_RANGE = " port range";

        public static string INFO_MSG_ENTER_PORT_NO = "Enter the port the system uses for REST API communications.";

        /// <summary>
        /// {0} supplies the upper bound, so the text reads "between 1-65535" when MAX_SYSTEM_PORT
        /// is passed in.
        /// </summary>
        public static string ERR_MSG_PORT_NO_LESS_THAN = "The Port must be an integer between 1-{0}.";

        public static string ERR_MSG_VALID_PORT = "Port is invalid.";

        public static string INFO_MSG_ENTER_USERNAME = "Enter a valid username.";

        public static string INFO_MSG_ENTER_PASSWORD = "Enter a valid password.";

        public static string INFO_MSG_ENTER_HOST = "Enter the hostname or IP address.";

        public static string ERR_MSG_INVALID_HOST = "Hostname or IP address is invalid.";

        /// <summary>
        /// The start bound and end bound placeholders are filled separately. A check against
        /// MIN_SYSTEM_PORT and MAX_SYSTEM_PORT would give "at least 1024" and "cannot exceed
        /// 65535".
        /// </summary>
        public static string ERR_MSG_START_RANGE = "Enter a Start value as an integer greater than or equal to {0}.";

        public static string ERR_MSG_END_RANGE = "End value cannot exceed {0}. Adjust your Start and Range values.";

        public static string ERR_MSG_SYS_USER_OVERLAP = "System Port Range and User Port Range cannot overlap.";

        /// <summary>
        /// Unlike the overlap messages, this one limits the combined size. The system range end and
        /// the user range end added together must stay within {0}.
        /// </summary>
        public static string ERR_MSG_SYS_END_USER_END_SUM = "Sum of the System Port Range End value and the User Port Range End value cannot exceed {0}";

        public static string INFO_MSG_MAX_USER_SESSIONS = "Enter a Max User Sessions value.";

        public static string INFO_MSG_MAX_ALLOWED_USER_SESSION = "Enter an integer between 1-{0}.";

        public static string ERR_MSG_EXCLUDE_PORTS_COMMAS = "Enter integers between 1 - {0} in a comma-separated list.";

        public static string REBOOT_MESSAGE = "You must reboot your server for these changes to take effect.";

        public static string MONITOR_SCREEN_MESSAGE = "TSAgent Service is stopped. Start the TSAgent Service to monitor users.";

        public static string MONITOR_UPGRADE_MESSAGE = "Click on Save and Reboot System to complete TSAgent Upgrade.";

        public static string ERR_MSG_SYS_EPHER_OVERLAP = "System Port Range and Ephemeral Port Range cannot overlap.";

        public static string ERR_MSG_USER_EPHER_OVERLAP = "User Port Range and Ephemeral Port Range cannot overlap.";

        public static string IP_MESSAGE = "You must click Save to update the IP address.";

        public static string ERR_FMC3_PORT = "Enter FMC Port";

        public static string ERR_FMC3_CDO_TOKEN = "Enter CDO Token";

        public static string ERR_FMC3_IP = "Enter FMC IP";

       
        public static string TSAgent = "TSAgent";

        public static string LOG_NAME = "Terminal Services Agent Log";

        public static string BACKUP_FILE_PATH = "TSA Backup File Path {0}";

        public static string ERR_MSG_FATAL_EXCEPTION = "FatalTSAException Encountered with Exception {0}";

        public static string ERR_MSG_ON_START_EXCEPTION = "Exception during OnStart {0}";

        /// <summary>
        /// Six placeholders, {0} to {5}: time, session id, username, domain, start port and end
        /// port. INFO_MSG_USER_LOGON_INFO uses the same order.
        /// </summary>
        public static string INFO_MSG_USER_LOGOFF_INFO = "Logged Off at {0} with sessionid {1} and username {2} and domain {3} and StartPort {4} and EndPort {5}";

        public static string ERR_MSG_EXCEPTION_WHILE_TRACING = "Exception while tracing session {0}";

        public static string WARN_TSAGENT_NOT_INITIALIZED_YET = "Session Notification for SessionID {0} State {1} cannot be processed as TSA is not initialized";

        public static string INFO_MSG_TSA_DATA_STRUCTURE_SIZE = "TSA Data Structure with Size {0}";

        public static string INFO_MSG_TSA_BACKUP_TIMER = "Starting TSA Backup Timer at Date {0}";

        /// <summary>
        /// Milliseconds as an int, the unit timer intervals take: 300000 / 1000 / 60 = 5 minutes.
        /// </summary>
        public static int BACKUP_INTERVAL = 300000;//300000ms = 5mins

        public static string INFO_MSG_TSA_BACKEDUP_FILE = "TSA Backed up at Date {0} into File {1}";

        public static string INFO_MSG_RECOVER_CRASH_CONSOLIDATED = "RecoverCrash consolidated TSADS Record with SessionID {0} Username {1} StartPort {2} EndPort {3}";

        public static string ERR_MSG_USER_SESSIONS_RUNNING_OUT = "Running out of User Session Port Range, can't assign for SessionID {0}";

        public static string ERR_MSG_PORT_RANGE_ALLOCATE_SESSION_EXCEPTION = "Got exception while AllocateTSAPortRangeToSession with SessionID {0} and Exception {1}";

        public static string ERR_MSG_PIPE_DATA_TRANSFER_EXCEPTION = "Got exception during data transfer {0}";

        public static string ERR_MSG_GET_DOMAIN_INFO_EXCEPTION = "Got exception while trying to GetDomainInfo for SessionID {0} with DomainName {1}, Port Range is not allocated for this Session";

        public static string ERR_MSG_WTS_ENUMERATE_SESSION_EXCEPTION = "Exception occured in WTSEnumerateSessionsAndSync {0}";

        public static string INFO_MSG_RECOVER_CRASH_START = "Starting TSAgent RecoverCrash at Date {0}";

        public static string INFO_MSG_RECOVER_CRASH_READ_SESSIONS_FAILED = "FAILED reading KLD User Sessions for crash recovery {0}";

        public static string ERR_MSG_TSADS_STATUS_CONFLICT = "TSAgent DS not in right status to mark assigned for SessionID {0} current DS Status {1}";

        public static string ERR_MSG_SYSTEM_TSAGENT_EPHEMERALPORTS_MISMATCH = "There is a mismatch in the TSAgent & Windows EphemeralPorts";

        public static string ERR_MSG_SYSTEM_TCP_UDP_EPHEMERALPORTS_MISMATCH = "There is a mismatch in the System TCP & UDP EphemeralPorts";

        /// <summary>
        /// Seven placeholders: NIC name, then old MAC, IPv4 and IPv6 ({1} to {3}), then new MAC,
        /// IPv4 and IPv6 ({4} to {6}). All seven arguments must be passed in that order.
        /// </summary>
        public static string INFO_MSG_CHANGE_IN_IP = "Change in NIC config detected NIC_NAME:{0} OLD_MAC:{1} OLD_IPv4:{2} OLD_IPv6:{3} NEW_MAC:{4} NEW_IPv4:{5} NEW_IPv6:{6}";

        public static string INFO_MSG_KLD_NOTIFY = "Starting NotifyKLD with action {0} UserSessionID {1} ManagedThreadId {2}";

        public static string ERR_MSG_DRIVER_CONNECT_FAIL = "FAILED to connect to TSAgent Driver, requires System Reboot to recover.";

        public static string ERR_MSG_KLD_DRIVER_UPDATE_FAIL = "FAILED to update to TSAgent Driver, requires System Reboot to recover.";

        public static string INFO_MSG_KLD_NOTIFY_SUCCESS = "Successfully NotifyKLD with action {0} UserSessionID {1} ManagedThreadId {2}";

        public static string ERR_MSG_KLD_NOTIFY_FAIL = "NotifyKLD FAILED for SessionID {0} with ManagedThreadId {1} and Exception {2}";

        public static string INFO_MSG_KLD_DELETE_ALL_SUCCESS = "KLD Delete All performed successfully";

        public static string INFO_MSG_KLD_QUERY_SESSIONS_START = "Start reading KLD QuerySessions";

        public static string INFO_MSG_KLD_QUERY_SESSIONS_END = "Successfully read KLD QuerySessions with count {0}";

        public static string INFO_MSG_KLD_QUERY_SESSIONS_FAILED = "FAILED reading KLD User Sessions {0}";

        public static string INFO_MSG_KLD_QUERY_CHANGE_IN_IP_SUCCESS = "Change in IP notofied to KLD successfully";

        public static string ERR_MSG_KLD_QUERY_CHANGE_IN_IP = "Change in IP notofied to KLD failed: {0}";

        public static string ERR_MSG_FMC_CONNECT_EXCEPTION_HANDLED = "Exception during FMC connect, internally handled {0}";

        public static string ERR_MSG_FMC_CONNECT_EXCEPTION = "Exception during FMC connect {0}";

        public static string ERR_MSG_RECONNECT_FMC_EXCEPTION = "ReconnectFMC IP {0} got exception {1}";

        public static string INFO_MSG_RECONNECT_FMC_SUCCESS = "Successfully ReconnectedFMC IP {0}";

        public static string ERR_MSG_RESYNC_FMC_FAIL = "ReSyncFMC FAILED with Exception {0}";

        public static string ERR_MSG_FMC_REQUEST_RESPONSE = "FMC request FAILED with response {0}";

        /// <summary>
        /// Five placeholders, {0} to {4}. The _NO_STATUS variant drops the status and takes four,
        /// so the caller has to choose the variant that matches the arguments it has.
        /// </summary>
        public static string ERR_MSG_FMC_REQUEST_FAIL = "FMC request FAILED with URL {0} Action {1} Data {2} ExceptonStatus {3} Exception {4}";

        public static string ERR_MSG_FMC_REQUEST_FAIL_NO_STATUS = "FMC request FAILED with URL {0} Action {1} Data {2} Got Exception {3}";

        public static string ERR_MSG_ACCESS_TOKEN_INVALID = "Access token invalid.";

        public static string ERR_MSG_ACCESS_TOKEN_INVALID_SESSION_EXPIRED = "Session expired, please generate a new token.";

        public static string ERR_MSG_FMC_AUTHENTICATION_FAIL = "FMC authentication request FAILED with ExceptonStatus {0} Exception {1}";

        public static string ERR_MSG_FMC_AUTHENTICATION_FAIL_NO_STATUS = "FMC authentication request FAILED with Exception {0}";

        public static string ERR_MSG_FMC_TOKEN_NOT_VALID = "FMC {0} token is not valid current token status {1}";

        public static string INFO_MSG_FMC_DELETE_ALL_SUCCESS = "FMC {0} Delete All performed successfully";

        public static string INFO_MSG_FMC_NOTIFY_START = "Starting NotifyFMC with action {0} UserSessionID {1} ManagedThreadId {2}";

        public static string INFO_MSG_FMC_NOTIFY_SUCCESS = "Successfully NotifyFMC with action {0} UserSessionID {1} ManagedThreadId {2}";

        public static string ERR_MSG_FMC_NOTIFY_FAIL = "NotifyFMC FAILED with SessionID {0} and ManagedThreadId {1} and Exception {2}";

        public static string INFO_MSG_FMC_REVOKE_SUCCESS = "FMC {0} AuthToken revoked successfully";

        public static string INFO_MSG_RECONNECT_IP_START = "Starting ReconnectFMC IP {0}";

        /// <summary>
        /// 10000 ms / 1000 = 10 seconds between resync attempts.
        /// </summary>
        public static int FMC_RESYNC_INTERVAL = 10000;//10000ms = 10sec

        public static string ERR_CREATE_USER_IDENTITY_FAIL = "FMC Create User Identity failed for IP {0} with {1}";

        public static string ERR_DELETE_USER_IDENTITY_FAIL = "FMC Delete User Identity failed for IP {0} with {1}";

        public static string ERR_DELETE_ALL_FAIL = "FMC DeleteAll failed for IP {0} with {1}";

        public static string ERR_REVOKE_TOKEN_FAIL = "FMC Revoke Token failed for IP {0} with {1}";

        public static string ERR_MSG_FMC_CONNECT = "Exception during FMC connect for IP {0} with {1}";

        public static string PENDING_CONNECTION_MESSAGE = "Trying to Connect...";

        public static string ERR_MSG_HANDLE_FMC_UNINSTALL = "Exception during FMC Clean Configuration on Unsintall with {0} ";

        public static string ERR_MSG_RESTREAM_FMC = "ReStreamFMC resulted in Exception {0}";

        public static string ERR_MSG_CHANGE_IN_IP_FMC = "FMC Handle Change in IP encountered an unexcpected exception: {0}";

        /// <summary>
        /// These log prefixes end in a space or colon-space so the appended FMC or header value
        /// reads as separate text.
        /// </summary>
        public static string BYPASS_AUTH_TOKEN_CREATION = "Bypassing Authentication and Token generation for FMC: ";

        public static string BYPASS_AUTH_TOKEN_REVOKE = "Bypassing Revoke Authentication Token for FMC: ";

        /// <summary>
        /// Two header schemes are logged: a Bearer Authorization header and an X-auth-access-token
        /// header.
        /// </summary>
        public static string SET_CDO_FMC_HEADER = "Setting Header Authorization Bearer: ";

        public static string SET_ONPREM_FMC_HEADER = "Setting Header X-auth-access-token: ";

        public static string INFO_MSG_USER_LOGON_INFO = "Logged On at {0} with sessionid {1} and username {2} and domain {3}  and StartPort {4} and EndPort {5}";

        public static string ERR_MSG_FMC_CONFIG_NOT_FOUND = "No FMCs configurations found, configure FMCs using TSAgent configure GUI.";
        public static Dictionary<string, string> FMCConstants = new Dictionary<string, string> {
            { "BaseURL","https://{0}:{1}/api/"},
            { "AuthURL","fmi_platform/v1/identityauth/generatetoken"},
            { "RevokeAuthURL","fmi_platform/v1/identityauth/revokeaccess"},
            { "UserIdentityURL","identity/v1/identity/useridentity"},
            { "DomainURL","fmc_platform/v1/info/domain"},
        };

        public static string ERR_MSG_SERVICE_INITIALIZE_EXCEPTION = "Exception during service initilize {0}";

        public static string INFO_MSG_COMPLETED_ALLOCATION_NOTIFY = "Notify components ALLOCATION completed for user session {0} with ManagedThreadId {1}";

        public static string ERR_MSG_ALLOCATION_FAILED_NOTIFY = "Notify components ALLOCATION failed for user session {0} with ManagedThreadId {1} and Exception {2}";

        public static string INFO_MSG_COMPLETED_RELEASE_NOTIFY = "Notify components RELEASE completed for user session {0} with ManagedThreadId {1}";

        public static string ERR_MSG_RELEASE_FAILED_NOTIFY = "Notify components RELEASE failed for user session {0} with ManagedThreadId {1} and Exception {2}";

        public static string WARN_MSG_MULTIPLE_IPS_DETECTED = "Detected multiple IP Adress scenario for NIC {0}, AddressFamily {1}, KeptIPAddress: {2}, IgnoredIPAddress: {3}";

        /// <summary>
        /// Unlike the dump folder, separators are inserted explicitly around "log", so the file is
        /// placed under the log folder whether or not BaseDirectory ends in one.
        /// </summary>
        public static string TSA_BACKUP_FILE = TSAConstants.APP_BASE_DIR + Path.DirectorySeparatorChar + @"log" + Path.DirectorySeparatorChar + @"TSABackup.xml";

        /// <summary>
        /// Matches the name of the Windows USERDNSDOMAIN environment variable.
        /// </summary>
        public static string USER_DNS_DOMAIN = "USERDNSDOMAIN";

        /// <summary>
        /// Two halves of an HKEY_USERS path. The first ends and the second starts with a backslash,
        /// so a per-user subkey name is placed between them with no further separator.
        /// </summary>
        public static string REG_LOCATION_HKEY_USERS = @"HKEY_USERS\";

        public static string REG_LOCATION_VOLATILE_ENV = @"\Volatile Environment";

        /// <summary>
        /// Status display texts. The ERROR field holds "Failed", so comparisons should use the
        /// field rather than the word it is named after.
        /// </summary>
        public static string ERROR = "Failed";

        public static string PENDING = "Pending";

        public static string SUCCESS = "Success";

        /// <summary>
        /// Retry limit for binding attempts, kept as a plain count of three.
        /// </summary>
        public static int MAX_NUM_BINDING_RETRY = 3;
    }
}
