/*
 * Tests the connection from the form to an FMC server, either with a username and password or with
 * a CDO bearer token. The form first assigns the text box, button and error provider properties,
 * then calls FMCConnect or CDOFMCConnect. Each validates its fields, shows a loader icon, calls
 * ConnectFMC or ValidateCDOFMC, and then sets result icons, a message box and a tooltip. Both
 * network methods return an empty string on success. On failure they return the server's JSON
 * error descriptions or a generic failure text.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Security;
using System.Text;
using System.Windows.Forms;
using serverapp.Properties;
using TSAgentModel;
using TSAgentModel.handler;
using TSAgentModel.handler.impl;
using TSAgentModel.util;

namespace TsAgent.Manager
{

    internal class FMCManager
    {

        /// <summary>
        /// These controls must be assigned before either connect method runs, because those methods
        /// read and update them without null checks.
        /// </summary>
        public TextBox txtIPAddress { get; set; }

        public TextBox txtPort { get; set; }

        public TextBox txtUserName { get; set; }

        public TextBox txtPassword { get; set; }

        public ErrorProvider errorProvider { get; set; }

        public Button btnConnect { get; set; }

        public Button btnShowConnect { get; set; }

        public TextBox txtCDOToken { get; set; }

        /// <summary>
        /// Resolved as the concrete FMCRequestHandler type. It builds every request and sends it.
        /// </summary>
        private IFMCRequestHandler FMCRequestHandler;

        public FMCManager(ITSAgentServiceLocator TSAgentAppServiceLocator)
        {
            FMCRequestHandler = TSAgentAppServiceLocator.GetService<FMCRequestHandler>();
        }

        /// <summary>
        /// All four validators run even after one fails, so every invalid field gets its own error
        /// marker.
        /// </summary>
        public void FMCConnect(ToolTip toolTip)
        {
            var validation = true;
            var validationObj = new Validation();

            if (validationObj.ValidateHostAddress(txtIPAddress, errorProvider) == false)
            {
                validation = false;
            }
            if (validationObj.ValidateFMCPortNumber(txtPort, errorProvider) == false)
            {
                validation = false;
            }
            if (validationObj.ValidateUserName(txtUserName, errorProvider) == false)
            {
                validation = false;
            }
            if (validationObj.ValidatePassword(txtPassword, errorProvider) == false)
            {
                validation = false;
            }

            if (validation)
            {
                btnShowConnect.Visible = true;
                btnShowConnect.Image = Resources.Loader;
                // The call runs synchronously, so the caller waits for the full login and revoke
                // round trip.
                var result = ConnectFMC(txtIPAddress.Text, txtPort.Text, txtUserName.Text, txtPassword.Text);
                // A non-empty result means failure. The same text goes into both the message box
                // and the tooltip.
                if (!result.Equals(""))
                {
                    btnShowConnect.Image = Resources.Error_Icon;
                    btnConnect.Image = Resources.Connect_Button;
                    MessageBox.Show(string.Format(TSAgentModel.TSAConstants.INFO_FMC_FAILURE_MSG, result), TSAgentModel.TSAConstants.MSG_TYPE_CONFIRM);
                    toolTip.SetToolTip(btnShowConnect, string.Format(TSAgentModel.TSAConstants.INFO_FMC_FAILURE_MSG, result));
                }
                else
                {
                    btnShowConnect.Image = Resources.Success_Icon;
                    btnConnect.Image = Resources.Connect_Button;
                    MessageBox.Show(TSAgentModel.TSAConstants.INFO_FMC_SUCCESS_MSG, TSAgentModel.TSAConstants.MSG_TYPE_CONFIRM);
                    toolTip.SetToolTip(btnShowConnect, TSAgentModel.TSAConstants.INFO_FMC_SUCCESS_MSG);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when login succeeds. Otherwise it returns the concatenated
        /// server error descriptions or INFO_FMC_CONN_FAILURE.
        /// </summary>
        public string ConnectFMC(string IP, string Port, string Username, string Password)
        {
            var result = "";
            var validate = false;
            string X_auth_access_token = null;
            var FMCBaseURL = string.Format(TSAgentModel.TSAConstants.FMCConstants["BaseURL"], IP, Port);
            HttpWebResponse response = null;
            try
            {
                var serviceUrl = FMCBaseURL + TSAgentModel.TSAConstants.FMCConstants["AuthURL"];
                var request = FMCRequestHandler.GetRequest(serviceUrl);
                
                request.Method = "POST";
                SetBasicAuthHeader(request, Username, Password);
                response = FMCRequestHandler.GetResponse(request);
                // validate becomes true only when GetResponse returned without throwing. Together
                // with a non-empty token, it decides whether a revoke is sent.
                X_auth_access_token = response.Headers.Get("X-auth-access-token");
                validate = true;
            }
            catch (WebException e)
            {
                var exceptionMessage = "";
                // Only a protocol error carries a response body. For other failures the message
                // stays empty, and parsing below is expected to fall through to the generic text.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var err = (HttpWebResponse) e.Response;
                    exceptionMessage = new System.IO.StreamReader(err.GetResponseStream()).ReadToEnd();
                    err.Close();
                }
                try
                {
                    var error = TSAUtils.DeserializeJSon<FMCError>(exceptionMessage);
                    foreach (var message in error.error.messages)
                    {
                        // Descriptions are joined with no separator: "A" and "B" become "AB". If
                        // parsing throws partway through, the generic text replaces whatever was
                        // collected.
                        result += message.description;
                    }
                }
                catch (Exception)
                {
                    result = TSAgentModel.TSAConstants.INFO_FMC_CONN_FAILURE;
                }
            }
            catch (Exception)
            {
                result = TSAgentModel.TSAConstants.INFO_FMC_CONN_FAILURE;
            }
            finally
            {
                // The session is revoked whenever a token was issued, so repeated tests do not
                // leave server sessions open.
                // The login response is closed before the revoke response takes its place.
                response?.Close();
                if (validate && !string.IsNullOrEmpty(X_auth_access_token))
                {
                    var serviceUrl = FMCBaseURL + TSAgentModel.TSAConstants.FMCConstants["RevokeAuthURL"];
                    var request = FMCRequestHandler.GetRequest(serviceUrl);
                    
                    // The revoke request sends back the token received at login, in the same
                    // header.
                    request.Headers.Set("X-auth-access-token", X_auth_access_token);
                    request.Method = "POST";
                    try
                    {
                        response = FMCRequestHandler.GetResponse(request);
                    }
                    catch (WebException e)
                    {
                        // A failed revoke does not change the outcome of the login test.
                        e.Response?.Close();
                    }
                }
                response?.Close();
            }
            return result;
        }

        /// <summary>
        /// Builds the header from "user:password" encoded as Base64. For example, "a:b" becomes
        /// "Basic YTpi". Encoding.Default makes the bytes for non-ASCII characters depend on the
        /// machine's code page.
        /// </summary>
        private static void SetBasicAuthHeader(HttpWebRequest request,string userName,string userPassword)
        {
            string authInfo = userName + ":" + userPassword;
            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
            request.Headers["Authorization"] = "Basic " + authInfo;
        }


        /// <summary>
        /// Follows the same flow as FMCConnect, but it checks and sends the CDO token instead of a
        /// username and password.
        /// </summary>
        public void CDOFMCConnect(ToolTip toolTip)
        {
            var validation = true;
            var validationObj = new Validation();

            if (validationObj.ValidateHostAddress(txtIPAddress, errorProvider) == false)
            {
                validation = false;
            }
            if (validationObj.ValidateFMCPortNumber(txtPort, errorProvider) == false)
            {
                validation = false;
            }
            if (validationObj.ValidateCDOToken(txtCDOToken, errorProvider) == false)
            {
                validation = false;
            }

            if (validation)
            {
                btnShowConnect.Visible = true;
                btnShowConnect.Image = Resources.Loader;
                var result = ValidateCDOFMC(txtIPAddress.Text, txtPort.Text, txtCDOToken.Text);
                if (!result.Equals(""))
                {
                    btnShowConnect.Image = Resources.Error_Icon;
                    btnConnect.Image = Resources.Connect_Button;
                    MessageBox.Show(string.Format(TSAgentModel.TSAConstants.INFO_CLOUD_FMC_FAILURE_MSG, result), TSAgentModel.TSAConstants.MSG_TYPE_CONFIRM);
                    toolTip.SetToolTip(btnShowConnect, string.Format(TSAgentModel.TSAConstants.INFO_CLOUD_FMC_FAILURE_MSG, result));
                }
                else
                {
                    btnShowConnect.Image = Resources.Success_Icon;
                    btnConnect.Image = Resources.Connect_Button;
                    MessageBox.Show(TSAgentModel.TSAConstants.INFO_CLOUD_FMC_SUCCESS_MSG, TSAgentModel.TSAConstants.MSG_TYPE_CONFIRM);
                    toolTip.SetToolTip(btnShowConnect, TSAgentModel.TSAConstants.INFO_CLOUD_FMC_SUCCESS_MSG);
                }
            }
        }

        /// <summary>
        /// A GET to the domain URL with a bearer token. No session is created, so nothing is
        /// revoked afterwards.
        /// </summary>
        public string ValidateCDOFMC(string IP, string Port, string Token)
        {
            var result = "";
            var bearerToken = "Bearer " + Token;
            var FMCBaseURL = string.Format(TSAgentModel.TSAConstants.FMCConstants["BaseURL"], IP, Port);
            HttpWebResponse response = null;
            try
            {
                var serviceUrl = FMCBaseURL + TSAgentModel.TSAConstants.FMCConstants["DomainURL"];
                var request = FMCRequestHandler.GetRequest(serviceUrl);
                
                request.Method = "GET";
                request.Headers.Set("Authorization", bearerToken);
                response = FMCRequestHandler.GetResponse(request);
            }
            catch (WebException e)
            {
                // The socket error name is set first, for example ConnectionRefused. The JSON step
                // below then either appends descriptions to it or replaces it with the generic
                // text when parsing fails.
                System.Net.Sockets.SocketException socketException = e.InnerException as System.Net.Sockets.SocketException;
                if (socketException != null)
                {
                    result = socketException.SocketErrorCode.ToString();
                }
                var exceptionMessage = "";
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    var err = (HttpWebResponse) e.Response;

                    exceptionMessage = new System.IO.StreamReader(err.GetResponseStream()).ReadToEnd();
                    err.Close();
                }
                try
                {
                    var error = TSAUtils.DeserializeJSon<FMCError>(exceptionMessage);
                    foreach (var message in error.error.messages)
                    {
                        result += message.description;
                    }
                }
                catch (Exception)
                {
                    result = TSAgentModel.TSAConstants.INFO_FMC_CONN_FAILURE;
                }
            }
            catch (Exception)
            {
                result = TSAgentModel.TSAConstants.INFO_FMC_CONN_FAILURE;
            }
            finally
            {
                // Only a successful response is closed here. Error responses are closed in the
                // catch block above.
                response?.Close();
            }

            return result;
        }
    }
}
