/*
 * Sends commands to three SOAP services, a secure service, a GWP service and a GMS service. Each
 * takes an object name, a command and an XML parameter string and returns an XML reply that
 * KCommEventArgs parses. The synchronous methods build a fresh client per call and return a new
 * KCommEventArgs. The two asynchronous methods store their arguments in fields and run the call on
 * a BackgroundWorker, which reports back through the callback delegate. Before each call the
 * client's proxy is chosen, either the system proxy or a GALVOLINProxy built from the Proxy
 * properties, and process-wide ServicePointManager settings such as the security protocol and
 * Expect100Continue are changed.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace CommunicationLayer_GWPAuth
{
    /// <summary>
    /// This is the class used to communicate with the GWP server. This will be used to make calls to the GWP server by the klayoutview.
    /// On every call, the wholexml string has to be given to put into the web 
    /// service arguments - strQobject, strcommand and qparameters.
    /// </summary>
    public class KCommunicationsLayer
    {
        /// <summary>
        /// There is one worker per instance, and the fields below hold the arguments of its single
        /// pending call. Starting another async command while the worker is busy makes
        /// RunWorkerAsync throw InvalidOperationException.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_objBackgroundWorker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Invoked without a null check when a run finishes uncancelled, so it must be set before
        /// an async command is started.
        /// </summary>
        private EventHandler m_CallbackFunction;

        private string m_strObjectName = "";
        private string m_strCommand = "";
        private string m_strXMLParameters = "";
        private string m_strSecureWebServiceURL = "https://secure.gateway.example/GWPSecureService.asmx";
        private string m_strGWPWebServiceURL = "https://gwp.gateway.example/GWPService.asmx";
        private string m_strGMSWebServiceURL = "https://gms.gateway.example/GMService.asmx";
        /// <summary>
        /// Written by the async methods to choose the endpoint that DoWork calls.
        /// </summary>
        private string m_strServiceURL = "";
        /// <summary>
        /// In milliseconds and copied to each client's Timeout; 30000 is 30 seconds.
        /// </summary>
        private int m_nTimeOut = 30000;
        /// <summary>
        /// Reused by every async run rather than recreated. The callback therefore receives the
        /// same object each time, and a later run overwrites its contents.
        /// </summary>
        KCommEventArgs m_objEventArgs = new KCommEventArgs();


        #region Properties

        private string m_strProxyUrl = "";
        private string m_strProxyUsername = "";
        private string m_strProxyPassword = "";
        private string m_strProxyDomain = "";
        private string m_strProxyBypassList;
        
        // TLD 1.0 is now depricated. to avoid the problems caused by legacy handshake.
        private bool m_bUseTLS12 = true;
        /// <summary>
        /// Read when each call is made, so a change affects the next call only.
        /// </summary>
        public string GWPWebServiceURL
        {
            get { return m_strGWPWebServiceURL; }
            set { m_strGWPWebServiceURL = value; }
        }

        public string GWPSecureWebServiceURL
        {
            get { return m_strSecureWebServiceURL; }
            set { m_strSecureWebServiceURL = value; }
        }

        /// <summary>
        /// The delegate that RunWorkerCompleted invokes with this instance and the shared event
        /// args.
        /// </summary>
        public EventHandler CommunicationCompletionCallbackFunctionName
        {
            get { return m_CallbackFunction; }
            set { m_CallbackFunction = value; }
        }

        public int NTimeOut
        {
            get { return m_nTimeOut; }
            set { m_nTimeOut = value; }
        }

        public string ProxyUrl
        {
            get { return m_strProxyUrl; }
            set { m_strProxyUrl = value; }
        }
        public string ProxyUsername
        {
            get { return m_strProxyUsername; }
            set { m_strProxyUsername = value; }
        }
        public string ProxyPassword
        {
            get { return m_strProxyPassword; }
            set { m_strProxyPassword = value; }
        }

        public string ProxyDomain
        {
            get { return m_strProxyDomain; }
            set { m_strProxyDomain = value; }
        }

        public string ProxyBypassList
        {
            get { return m_strProxyBypassList; }
            set { m_strProxyBypassList = value; }
        }

        public bool UseTLS12
        {
            get { return m_bUseTLS12; }
            set { m_bUseTLS12 = value; }
        }

        private string m_strLogPath;
        public string LogPath
        {
            get {return m_strLogPath;}
            set { m_strLogPath = value; }
        }

        /// <summary>
        /// Optional; the GWP synchronous call guards every use with a null check and also hands the
        /// logger to GALVOLINProxy.
        /// </summary>
        KSecure.KEventLogger eventLogger;
        public KSecure.KEventLogger EventLogger
        {
            get { return eventLogger; }
            set { eventLogger = value; }
        }


        // the server certificate in case of exception
        private CertData errorCert;
        /// <summary>
        /// Filled from the certificate policy's errCert after an SSL/TLS failure in
        /// fnExecuteCommand_Sync_GWP. It is not cleared when a new call starts, so it can still
        /// hold the certificate from an earlier failure.
        /// </summary>
        public CertData ErrorCertificate
        {
            get { return errorCert; }
            set { errorCert = value; }
        }

        // List of certificates allowed in case of exception.
        private List<CertData> lstAllowedCertificates;
        /// <summary>
        /// Handed to the certificate policy on each GWP synchronous call.
        /// </summary>
        public List<CertData> AllowedCertificates
        {
            get { return lstAllowedCertificates; }
            set { lstAllowedCertificates = value; }
        }

        // set to true if we get exception
        bool m_bCertificateError;
        /// <summary>
        /// Reset at the start of each GWP synchronous call and set only by its exception handler.
        /// </summary>
        public bool CertificateError
        {
            get { return m_bCertificateError; }
            set { m_bCertificateError = value; }
        }

        /// <summary>
        /// Reset at the start of fnExecuteCommand_Sync_GWP and set when proxy setup fails or the
        /// call throws; the other methods leave it unchanged.
        /// </summary>
        bool bCommunicationError;
        public bool CommunicationError
        {
            get { return bCommunicationError; }
            set { bCommunicationError = value; }
        }

        #endregion

        public KCommunicationsLayer()
        {
            // Of these features, only cancellation is used; ProgressChanged is wired to an empty
            // handler.
            m_objBackgroundWorker.WorkerReportsProgress = true;
            m_objBackgroundWorker.WorkerSupportsCancellation = true;
            m_objBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(m_objBackgroundWorker_DoWork);
            m_objBackgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(m_objBackgroundWorker_ProgressChanged);
            m_objBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(m_objBackgroundWorker_RunWorkerCompleted);
        }

        void m_objBackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // A new client is built on each run and pointed at the URL the async method stored.
            // The return code of the proxy setup is ignored here.
            CommunicationLayer_GWPAuth.GWPSecureService.GWPSecureService objService = new CommunicationLayer_GWPAuth.GWPSecureService.GWPSecureService();
            objService.Url = m_strServiceURL;
            fnSetCredentialsAndProxy(objService);
            
            // The shared args are reset first so that a failure message from the previous run does
            // not remain.
            m_objEventArgs.m_bResult = true;
            m_objEventArgs.m_strMessage = "";
            m_objEventArgs.m_strResultData = "";

            try
            {
                if (m_bUseTLS12)
                {
                    // This sets the process-wide protocol to TLS 1.2 alone, which affects every
                    // later connection in the process, not just this client.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                objService.Timeout = m_nTimeOut;
                string strResult = objService.fnExecuteCommand(m_strObjectName, m_strCommand, m_strXMLParameters);
                m_objEventArgs.fnParseResult(strResult);
            }
            catch (Exception ex)
            {
                // The exception is turned into a failed result with its message and does not reach
                // RunWorkerCompleted.
                m_objEventArgs.m_strMessage = ex.Message;
                m_objEventArgs.m_strResultData = "";
                m_objEventArgs.m_bResult = false;
            }

            // Cancellation is checked only after the call returns. The request itself is not
            // interrupted, but the callback is skipped.
            e.Cancel = m_objBackgroundWorker.CancellationPending;
        }

        void m_objBackgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        void m_objBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A cancelled run delivers no callback at all.
            if (!e.Cancelled)
            {
                m_CallbackFunction(this, m_objEventArgs);
            }

        }
        /// <summary>
        /// To wrap the web service call, which will receive/return some data - xml, in this case.
        /// The qobj - object name; the qcomm - command name; the qparm - parameter sent to the server.
        /// </summary>
        public void fnExecuteCommand_Async_Secure(string strObjectName, string strCommand, string strXMLParameters)
        {
            try
            {
                m_strObjectName = strObjectName;
                m_strCommand = strCommand;
                m_strXMLParameters = strXMLParameters;
                
                // Selects the secure endpoint; DoWork reads this field on the worker thread.
                m_strServiceURL = m_strSecureWebServiceURL;
                m_objBackgroundWorker.RunWorkerAsync();
            }
            catch
            { 
                throw;
            }
           
        }

        /// <summary>
        /// To wrap the web service call, when using GWP Enterprise.
        /// which will receive/return some data - xml, in this case.
        /// The qobj - object name; the qcomm - command name; the qparm - parameter sent to the server.
        /// </summary>
        public void fnExecuteCommand_Async_GWP(string strObjectName, string strCommand, string strXMLParameters)
        {
            try
            {
                if (m_bUseTLS12)
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                m_strObjectName = strObjectName;
                m_strCommand = strCommand;
                m_strXMLParameters = strXMLParameters;
                
                // Only the URL differs from the secure variant; DoWork still builds the same
                // secure-service client type and points it at this endpoint.
                m_strServiceURL = m_strGWPWebServiceURL;
                m_objBackgroundWorker.RunWorkerAsync();
            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// To wrap the web service call, using secured service to perform action.
        /// which will receive/return some data - xml, in this case.
        /// The qobj - object name; the qcomm - command name; the qparm - parameter sent to the server.
        /// </summary>
        public KCommEventArgs fnExecuteCommand_Sync_Secure(string strObjectName, string strCommand, string strXMLParameters)
        {
            // Runs on the caller's thread with its own args object, so it shares no state with the
            // async worker apart from the process-wide ServicePointManager settings.
            KCommEventArgs objEventArgs = new KCommEventArgs();
            CommunicationLayer_GWPAuth.GWPSecureService.GWPSecureService objService = new CommunicationLayer_GWPAuth.GWPSecureService.GWPSecureService();
            objService.Url = m_strSecureWebServiceURL;
            fnSetCredentialsAndProxy(objService);
            
            objEventArgs.m_bResult = true;
            objEventArgs.m_strMessage = "";
            objEventArgs.m_strResultData = "";

            try
            {
                if (m_bUseTLS12)
                {
                    System.Net.ServicePointManager.SecurityProtocol =  SecurityProtocolType.Tls12;
                }

                objService.Timeout = m_nTimeOut;
                string strResult = objService.fnExecuteCommand(strObjectName, strCommand, strXMLParameters);
                objEventArgs.fnParseResult(strResult);
            }
            catch (Exception ex)
            {
                objEventArgs.m_strMessage = ex.Message;
                objEventArgs.m_strResultData = "";
                objEventArgs.m_bResult = false;
            }

            return objEventArgs;
        }

        /// <summary>
        /// To wrap the web service call, when using GWP Enterprise.
        /// which will receive/return some data - xml, in this case.
        /// The qobj - object name; the qcomm - command name; the qparm - parameter sent to the server.
        /// </summary>
        public KCommEventArgs fnExecuteCommand_Sync_GWP(string strObjectName, string strCommand, string strXMLParameters, bool parseSecured = false, int nParseType = 0)
        {
            // Cleared per call so the property describes only this call.
            bCommunicationError = false;
            KCommEventArgs objEventArgs = new KCommEventArgs();

            // Start of communication
            if (eventLogger != null)
            {
                eventLogger.fnLog("**** start of communication ***** , object : " + strObjectName + " command: " + strCommand, KSecure.KEventLogger.INFORMATION);
            }

            CommunicationLayer_GWPAuth.GWPService.GWPService objService = new CommunicationLayer_GWPAuth.GWPService.GWPService();
            objService.Url = m_strGWPWebServiceURL;

            string strError = "";
            // An empty ProxyUrl means the system proxy is used; otherwise a GALVOLINProxy is built
            // from the Proxy properties.
            if (String.IsNullOrEmpty(m_strProxyUrl))
            {
                if (eventLogger != null)
                {
                    eventLogger.fnLog("Setting default proxy for the web call.", KSecure.KEventLogger.INFORMATION);
                }

                int nRetVal = fnSetCredentialsAndProxyGWP(objService);
                if (nRetVal != 0)
                {
                    // A setup failure does not stop the method here. It is recorded in strError,
                    // and the service call is then skipped below.
                    strError = "Failed to set credentials and proxy for web service client";
                    if (eventLogger != null)
                    {
                        eventLogger.fnLog("Failed to set credentials and proxy for web service client.", KSecure.KEventLogger.ERROR);
                    }
                }
            }
            else
            {
                if (eventLogger != null)
                {
                    eventLogger.fnLog("Setting proxy for the web call, proxy url : " + m_strProxyUrl, KSecure.KEventLogger.INFORMATION);
                }

                int nRetVal = fnSetGivenProxy(objService, eventLogger);
                if (nRetVal != 0)
                {
                    strError = "Failed to set given proxy and credentials for web service client";
                    if (eventLogger != null)
                    {
                        eventLogger.fnLog("Failed to set credentials and proxy for web service client.", KSecure.KEventLogger.ERROR);
                    }
                }
            }


            objEventArgs.m_bResult = true;
            objEventArgs.m_strMessage = "";
            objEventArgs.m_strResultData = "";

            // The policy is installed process-wide before the call and carries the
            // allowed-certificate list. Its errCert is read in the handler below if the secure
            // channel fails.
            m_bCertificateError = false;
            MyPolicy objPolicy = new MyPolicy();
            objPolicy.lstAllowedCertificates = lstAllowedCertificates;
            ServicePointManager.CertificatePolicy = objPolicy;

            try
            {
                // The timeout is set even on the path where the call is skipped.
                objService.Timeout = m_nTimeOut;

                if (String.IsNullOrEmpty(strError))
                {

                    if (m_bUseTLS12)
                    {
                        if (eventLogger != null)
                        {
                            eventLogger.fnLog("TLS 1.2 ability enabled.", KSecure.KEventLogger.INFORMATION);
                        }

                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    }
                    else
                    {
                        if (eventLogger != null)
                        {
                            eventLogger.fnLog("TLS 1.2 ability NOT enabled", KSecure.KEventLogger.INFORMATION);
                        }
                    }


                    if (eventLogger != null)
                    {
                        eventLogger.fnLog("Calling web service with URL : " + objService.Url, KSecure.KEventLogger.INFORMATION);
                    }
                    string strResult = objService.fnExecuteCommand(strObjectName, strCommand, strXMLParameters);

                    // parseSecured takes precedence over nParseType. Only nParseType 1 selects the
                    // iOS parser; any other value uses fnParseResult.
                    if (parseSecured)
                    {
                        if (eventLogger != null)
                        {
                            eventLogger.fnLog("Got result from server,parsing for clients.", KSecure.KEventLogger.INFORMATION);
                        }

                        objEventArgs.fnParseResultForClients(strResult);
                    }
                    else
                    {
                        if (nParseType == 1)
                        {
                            if (eventLogger != null)
                            {
                                eventLogger.fnLog("Got result from server,parsing Parse type 1.", KSecure.KEventLogger.INFORMATION);
                            }

                            objEventArgs.fnParseResultIOS(strResult);
                        }
                        else
                        {   
                            if (eventLogger != null)
                            {
                                eventLogger.fnLog("Got result from server,parsing Parse type " + nParseType, KSecure.KEventLogger.INFORMATION);
                            }

                            objEventArgs.fnParseResult(strResult);
                        }
                    }

                }
                else
                {
                    // Proxy setup failed, so the call is reported as failed without contacting the
                    // server.
                    bCommunicationError = true;

                    objEventArgs.m_strMessage = strError;
                    objEventArgs.m_strResultData = "";
                    objEventArgs.m_bResult = false;
                    if (eventLogger != null)
                    {
                        eventLogger.fnLog("Failed to start communication, error : " + strError, KSecure.KEventLogger.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception type is put before the text, for example "System.Net.WebException"
                // then a line break and then the message.
                objEventArgs.m_strMessage = ex.GetType().ToString() + "\r\n" + ex.Message;
                objEventArgs.m_strResultData = "";
                objEventArgs.m_bResult = false;

                // Only secure channel failures that carry an inner exception are flagged as
                // certificate errors: "SSL/TLS" in .NET Framework's wording, "TrustFailure" in
                // Mono's. In that case objPolicy.errCert is copied into ErrorCertificate.
                if ((ex.Message.Contains("SSL/TLS") || ex.Message.Contains("TrustFailure")) && ex.InnerException != null)
                {
                   ErrorCertificate= objPolicy.errCert;
                   m_bCertificateError = true;
                }

                if (eventLogger != null)
                {
                    eventLogger.fnLog("Exception in Web call, exception :" + ex.Message, KSecure.KEventLogger.ERROR);
                }

                // Every exception counts as a communication error, whether or not it is
                // certificate-related.
                bCommunicationError = true;
            }

            finally
            {
                // Runs on every path, so each call's log ends with this marker.
                if (eventLogger != null)
                {
                    eventLogger.fnLog("---------Done with web call---------, Object :" + strObjectName + ", command: " + strCommand, KSecure.KEventLogger.INFORMATION);
                }
            }

            return objEventArgs;
        }

        /// <summary>
        /// This only requests cancellation. The running web call still finishes, but
        /// RunWorkerCompleted then sees Cancelled and skips the callback.
        /// </summary>
        public void fnCancelCurrentCommand()
        {
            if (m_objBackgroundWorker.IsBusy)
            {
                m_objBackgroundWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Returns 0, or -1 if anything throws, for example when the client's Url is not a valid
        /// absolute URI.
        /// </summary>
        public int fnSetCredentialsAndProxy(CommunicationLayer_GWPAuth.GWPSecureService.GWPSecureService objService)
        {
            int nRetVal = 0;

            try
            {
                //// Proxy patch start
                IWebProxy defaultwebproxy = System.Net.WebRequest.GetSystemWebProxy();
                Uri uriService = new Uri(objService.Url);
                // GetProxy returns the destination itself when no proxy applies, so a result equal
                // to the service URI means a direct connection.
                Uri uriProxy = defaultwebproxy.GetProxy(uriService);
                if (uriService != uriProxy)
                {
                    // The system proxy is given the logged-on user's default network credentials.
                    defaultwebproxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    objService.Proxy = defaultwebproxy;
                    // Expect100Continue is turned off process-wide, so request bodies are sent
                    // without first waiting for a 100-Continue reply. It is set again after the
                    // branch, so the direct path gets it too.
                    ServicePointManager.Expect100Continue = false;
                }
                else
                {
                    objService.Proxy = null;
                }
                //// Proxy patch end

                ServicePointManager.Expect100Continue = false;
            }
            catch
            {
                nRetVal = -1;
            }

            return nRetVal;
        }

        /// <summary>
        /// Same logic as fnSetCredentialsAndProxy, applied to the GWP client type.
        /// </summary>
        public int fnSetCredentialsAndProxyGWP(CommunicationLayer_GWPAuth.GWPService.GWPService objService)
        {
            int nRetVal = 0;

            try
            {
                //// Proxy patch start
                IWebProxy defaultwebproxy = System.Net.WebRequest.GetSystemWebProxy();
                Uri uriService = new Uri(objService.Url);
                Uri uriProxy = defaultwebproxy.GetProxy(uriService);
                if (uriService != uriProxy)
                {
                    defaultwebproxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    objService.Proxy = defaultwebproxy;
                    ServicePointManager.Expect100Continue = false;
                }
                else
                {
                    objService.Proxy = null;
                }
                //// Proxy patch end

                ServicePointManager.Expect100Continue = false;
            }
            catch (Exception)
            {
                nRetVal = -1;
            }

            return nRetVal;
        }

        /// <summary>
        /// Installs an GALVOLINProxy built from ProxyUrl, ProxyBypassList and the proxy credentials.
        /// ProxyUrl is parsed first so that an invalid value returns -1 here instead of failing
        /// later inside the request.
        /// </summary>
        private int fnSetGivenProxy(CommunicationLayer_GWPAuth.GWPService.GWPService objService, KSecure.KEventLogger eventLogger)
        {
            int nRetVal = 0;

            try
            {
                Uri uriProxy = new Uri(m_strProxyUrl);
                GALVOLINProxy objProxy = new GALVOLINProxy();

                objProxy.m_strProxyURI = m_strProxyUrl;
                objProxy.m_objEventLogger = eventLogger;

                // Explicit credentials are used only when both user name and password are
                // non-empty. Otherwise the proxy's user name stays empty, and its Credentials
                // getter returns the default network credentials.
                if (!String.IsNullOrEmpty(m_strProxyUsername) && !String.IsNullOrEmpty(m_strProxyPassword))
                {
                    objProxy.m_strUsername = m_strProxyUsername;
                    objProxy.m_strPassword = m_strProxyPassword;
                }
                else
                {
                    objProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                // May be null, which IsBypassed treats like an empty list, so then every host goes
                // through the proxy.
                objProxy.m_strBypasslist = m_strProxyBypassList;

                objService.Proxy = objProxy;
                ServicePointManager.Expect100Continue = false;
            }
            catch (Exception)
            {
                nRetVal = -1;
            }

            return nRetVal;
        }


        /// <summary>
        /// Works like the secure synchronous call but against the GMS endpoint. parseSecured picks
        /// the two-step decrypting parser; otherwise the gms-rooted parser is used.
        /// CommunicationError, CertificateError and the certificate policy are left untouched.
        /// </summary>
        public KCommEventArgs fnExecuteCommand_Sync_GMS(string strObjectName, string strCommand, string strXMLParameters, bool parseSecured = false)
        {
            KCommEventArgs objEventArgs = new KCommEventArgs();
            CommunicationLayer_GWPAuth.GMSService.GMService objService = new CommunicationLayer_GWPAuth.GMSService.GMService();
            objService.Url = m_strGMSWebServiceURL;
            // The return code is ignored, so a proxy setup failure here does not stop the call.
            fnSetCredentialsAndProxyGMS(objService);

            objEventArgs.m_bResult = true;
            objEventArgs.m_strMessage = "";
            objEventArgs.m_strResultData = "";

            try
            {
                if (m_bUseTLS12)
                {
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                objService.Timeout = m_nTimeOut;
                string strResult = objService.fnExecuteCommand(strObjectName, strCommand, strXMLParameters);

                if (parseSecured)
                {
                    objEventArgs.fnParseResultForClients(strResult);
                }
                else
                {
                    objEventArgs.fnParseResultGMS(strResult);
                }
                
            }
            catch (Exception ex)
            {
                objEventArgs.m_strMessage = ex.Message;
                objEventArgs.m_strResultData = "";
                objEventArgs.m_bResult = false;
            }

            return objEventArgs;
        }

        /// <summary>
        /// Same logic as fnSetCredentialsAndProxy, applied to the GMS client type; it returns -1 if
        /// anything throws.
        /// </summary>
        private int fnSetCredentialsAndProxyGMS(CommunicationLayer_GWPAuth.GMSService.GMService objService)
        {
            int nRetVal = 0;

            try
            {
                //// Proxy patch start
                IWebProxy defaultwebproxy = System.Net.WebRequest.GetSystemWebProxy();
                Uri uriService = new Uri(objService.Url);
                Uri uriProxy = defaultwebproxy.GetProxy(uriService);
                if (uriService != uriProxy)
                {
                    defaultwebproxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    objService.Proxy = defaultwebproxy;
                    ServicePointManager.Expect100Continue = false;
                }
                else
                {
                    objService.Proxy = null;
                }
                //// Proxy patch end

                ServicePointManager.Expect100Continue = false;
            }
            catch (Exception)
            {
                nRetVal = -1;
            }

            return nRetVal;
        }
    }
}
