using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CommunicationLayer_GWPAuth;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The network calls, run against the stand-in server that the README's test command starts on
    /// 127.0.0.1:18080 (HTTP) and 18081 (HTTPS).
    /// </summary>
    public class KCommunicationsLayerTests
    {
        private const string GWP_URL = "http://127.0.0.1:18080/GWPService.asmx";
        /// <summary>
        /// This port is expected to have no listener, so connecting to it is refused. It serves
        /// both as a dead proxy and as an unreachable server.
        /// </summary>
        private const string CLOSED_URL = "http://127.0.0.1:18079";

        private static KCommunicationsLayer fnNewLayer()
        {
            KCommunicationsLayer objLayer = new KCommunicationsLayer();
            objLayer.GWPWebServiceURL = GWP_URL;
            // The secure service uses the same plain HTTP port, because the server answers any
            // path ending in .asmx.
            objLayer.GWPSecureWebServiceURL = "http://127.0.0.1:18080/GWPSecureService.asmx";
            return objLayer;
        }

        [Fact]
        public void SyncGwp_PlainIOSAndSignedRepliesGiveParametersAndAreLogged()
        {
            string strLogPath = Path.GetTempFileName();
            KCommunicationsLayer objLayer = fnNewLayer();
            objLayer.EventLogger = new KSecure.KEventLogger(strLogPath);

            // The server echoes the parameters as data and sets the message to object.command,
            // here "user.login".
            KCommEventArgs objPlain = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.True(objPlain.m_bResult, objPlain.m_strMessage);
            Assert.Equal("user.login", objPlain.m_strMessage);
            Assert.Equal("<p>1</p>", objPlain.m_strResultData);

            // These two calls must stay as they are, because the log assertions below look for the
            // loginIOS start line and the parsing-for-clients line that they produce.
            Assert.Equal("<p>2</p>", objLayer.fnExecuteCommand_Sync_GWP("user", "loginIOS", "<p>2</p>", false, 1).m_strResultData);
            Assert.Equal("<p>3</p>", objLayer.fnExecuteCommand_Sync_GWP("user", "loginSigned", "<p>3</p>", true).m_strResultData);

            // The server rejects parameters that are not XML with a well-formed failure reply. So
            // m_bResult is false but CommunicationError stays false.
            KCommEventArgs objBad = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "not xml");
            Assert.False(objBad.m_bResult);
            Assert.Equal("Invalid parameters", objBad.m_strMessage);
            Assert.False(objLayer.CommunicationError);

            string strLog = File.ReadAllText(strLogPath);
            Assert.Contains("start of communication ***** , object : user command: loginIOS", strLog);
            Assert.Contains("Got result from server,parsing for clients.", strLog);
            Assert.Contains("Done with web call", strLog);
            File.Delete(strLogPath);
        }

        [Fact]
        public void SyncGwp_GivenProxyIsUsedBypassedOrRefused()
        {
            KCommunicationsLayer objLayer = fnNewLayer();
            // With every request routed to the refused port, the call fails at transport level.
            objLayer.ProxyUrl = CLOSED_URL;
            objLayer.ProxyUsername = "proxyuser";
            objLayer.ProxyPassword = "secret";
            KCommEventArgs objArgs = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.False(objArgs.m_bResult);
            Assert.True(objLayer.CommunicationError);

            objLayer.ProxyBypassList = "localhost; 127.0.0.1";
            objArgs = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.True(objArgs.m_bResult, objArgs.m_strMessage);
            Assert.False(objLayer.CommunicationError);

            // A proxy URL that cannot be parsed fails before any request is sent, and gives the
            // fixed message checked below.
            objLayer.ProxyUrl = "not a url";
            objArgs = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.False(objArgs.m_bResult);
            Assert.Equal("Failed to set given proxy and credentials for web service client", objArgs.m_strMessage);
            Assert.True(objLayer.CommunicationError);
        }

        [Fact]
        public void SyncSecure_IsAnsweredAtSecureUrl()
        {
            KCommEventArgs objArgs = fnNewLayer().fnExecuteCommand_Sync_Secure("user", "check", "<p>1</p>");
            Assert.True(objArgs.m_bResult, objArgs.m_strMessage);
            Assert.Equal("<p>1</p>", objArgs.m_strResultData);
        }

        [Fact]
        public void Async_RaisesCallbackUnlessCancelled()
        {
            KCommunicationsLayer objLayer = fnNewLayer();
            KCommEventArgs objReceived = null;
            AutoResetEvent objDone = new AutoResetEvent(false);
            // An AutoResetEvent clears itself after each successful WaitOne, so every wait below
            // is met only by a callback from its own call.
            objLayer.CommunicationCompletionCallbackFunctionName = (objSender, objArgs) =>
            {
                objReceived = (KCommEventArgs)objArgs;
                objDone.Set();
            };

            objLayer.fnExecuteCommand_Async_Secure("user", "secure", "<p>1</p>");
            Assert.True(objDone.WaitOne(10000));
            Assert.Equal("user.secure", objReceived.m_strMessage);

            objLayer.fnExecuteCommand_Async_GWP("user", "gwp", "<p>2</p>");
            Assert.True(objDone.WaitOne(10000));
            Assert.Equal("<p>2</p>", objReceived.m_strResultData);

            // The cancel follows the start at once. The test expects no callback within three
            // seconds afterwards.
            objLayer.fnExecuteCommand_Async_GWP("user", "cancelled", "<p>3</p>");
            objLayer.fnCancelCurrentCommand();
            Assert.False(objDone.WaitOne(3000));
        }

        [Fact]
        public void SyncGms_ReachesFixedUrlThroughSystemProxy()
        {
            // http_proxy is process-wide, so the old value is saved and restored in finally to
            // keep other tests unaffected.
            string strOldProxy = Environment.GetEnvironmentVariable("http_proxy");
            // The layer's default proxy is expected to pick this up and send the GMS call, with an
            // absolute request target, to the local server's plain port. The server answers it by
            // path.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:18080");
            try
            {
                KCommunicationsLayer objLayer = new KCommunicationsLayer();
                // No URL is set here, so the call goes to the layer's own GMS address. The server
                // replies with a gms root for a GMService.asmx path.
                KCommEventArgs objArgs = objLayer.fnExecuteCommand_Sync_GMS("user", "status", "<p>1</p>");
                Assert.True(objArgs.m_bResult, objArgs.m_strMessage);
                Assert.Equal("user.status", objArgs.m_strMessage);
                Assert.Equal("<p>1</p>", objArgs.m_strResultData);

                // A Signed command gets a gwp-rooted reply even on the GMS path, and it is still
                // decrypted back to the parameters.
                objArgs = objLayer.fnExecuteCommand_Sync_GMS("user", "statusSigned", "<p>2</p>", true);
                Assert.Equal("<p>2</p>", objArgs.m_strResultData);
            }
            finally
            {
                Environment.SetEnvironmentVariable("http_proxy", strOldProxy);
            }
        }

        [Fact]
        public void SyncGwp_UntrustedCertificateFailsUntilAllowed()
        {
            KCommunicationsLayer objLayer = fnNewLayer();
            // The HTTPS port presents the server's own certificate, which gives a certificate
            // problem, so the call is rejected and the certificate is captured.
            objLayer.GWPWebServiceURL = "https://127.0.0.1:18081/GWPService.asmx";
            KCommEventArgs objArgs = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.False(objArgs.m_bResult);
            Assert.True(objLayer.CertificateError, objArgs.m_strMessage);
            Assert.Equal("CN=gms.gateway.example", objLayer.ErrorCertificate.strName);
            Assert.False(String.IsNullOrEmpty(objLayer.ErrorCertificate.strSerialNumberString));

            // The captured certificate itself becomes the allowed list, so the retry matches on
            // serial number and issuer and succeeds.
            objLayer.AllowedCertificates = new List<CertData> { objLayer.ErrorCertificate };
            objArgs = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.True(objArgs.m_bResult, objArgs.m_strMessage);
            Assert.False(objLayer.CertificateError);
        }

        [Fact]
        public void SyncGwp_UnreachableServerIsCommunicationError()
        {
            KCommunicationsLayer objLayer = fnNewLayer();
            // An unreachable server gives a message that starts with the WebException type name,
            // and it sets only CommunicationError.
            objLayer.GWPWebServiceURL = CLOSED_URL + "/GWPService.asmx";
            KCommEventArgs objArgs = objLayer.fnExecuteCommand_Sync_GWP("user", "login", "<p>1</p>");
            Assert.False(objArgs.m_bResult);
            Assert.StartsWith("System.Net.WebException", objArgs.m_strMessage);
            Assert.True(objLayer.CommunicationError);
            Assert.False(objLayer.CertificateError);
        }
    }
}
