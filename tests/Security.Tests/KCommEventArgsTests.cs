/*
 * Each test reuses one KCommEventArgs across several parses, so it also shows which fields a later
 * parse overwrites and which it leaves alone. Encrypted replies come from
 * GwpServer.Program.fnGetReply called in process, with no socket involved. The assembly-wide
 * attribute turns off parallel test runs for the whole test assembly. This matters because one
 * test elsewhere in the assembly changes the process-wide http_proxy variable.
 */
using CommunicationLayer_GWPAuth;
using GwpServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The reply parsers and the certificate XML, which need no server. Encrypted replies are made
    /// with the stand-in's encryption, the inverse of KSecure.SymmIOS.Decrypt.
    /// </summary>
    public class KCommEventArgsTests
    {
        [Fact]
        public void fnParseResult_ReadsSuccessFailureMalformedAndCdata()
        {
            KCommEventArgs objArgs = new KCommEventArgs();
            // The data element's inner markup is returned as text ("<p>1</p>"), not its inner text
            // ("1").
            objArgs.fnParseResult("<gwp><result>true</result><message>ok</message><data><p>1</p></data></gwp>");
            Assert.True(objArgs.m_bResult);
            Assert.Equal("ok", objArgs.m_strMessage);
            Assert.Equal("<p>1</p>", objArgs.m_strResultData);

            objArgs.fnParseResult("<gwp><result>FALSE</result><message>denied</message><data/></gwp>");
            Assert.False(objArgs.m_bResult);
            Assert.Equal("denied", objArgs.m_strMessage);

            // A reply cut off after result is malformed, so m_bResult drops to false. m_strMessage
            // still holds "denied" from the previous parse, which shows that a failed parse leaves
            // that field untouched.
            objArgs.fnParseResult("<gwp><result>true</result>");
            Assert.False(objArgs.m_bResult);
            Assert.Equal("denied", objArgs.m_strMessage);

            // CDATA content comes back unescaped ("a<b"), and an empty message element is
            // accepted.
            objArgs.fnParseResult("<gwp><result>true</result><message/><data><![CDATA[a<b]]></data></gwp>");
            Assert.True(objArgs.m_bResult);
            Assert.Equal("a<b", objArgs.m_strResultData);
        }

        [Fact]
        public void fnParseResultIOS_DecryptsResponseWithExchangeKey()
        {
            KCommEventArgs objArgs = new KCommEventArgs();
            // A command ending in IOS makes the reply wrap the parameters, encrypted under
            // Constants.IOSEXCHANGE, in data/gwp/response.
            string strReply = Program.fnGetReply("/GWPService.asmx", "user", "loginIOS", "<p>1</p>");
            objArgs.fnParseResultIOS(strReply);
            Assert.True(objArgs.m_bResult);
            Assert.Equal("<p>1</p>", objArgs.m_strResultData);

            // This response is Base64 that does not decrypt under the exchange key. The outer
            // result stays true, but the data becomes "".
            objArgs.fnParseResultIOS("<gwp><result>true</result><message/><data><gwp><response>bm90IHRoaXM=</response></gwp></data></gwp>");
            Assert.True(objArgs.m_bResult);
            Assert.Equal("", objArgs.m_strResultData);
        }

        [Fact]
        public void fnParseResultForClients_DecryptsTokenThenResponse()
        {
            KCommEventArgs objArgs = new KCommEventArgs();
            // A Signed reply carries a random key encrypted under the object name (token) and the
            // parameters encrypted under that key (response). The parser needs the name to recover
            // the key before it can read the response.
            string strReply = Program.fnGetReply("/GWPService.asmx", "user", "loginSigned", "<p>1</p>");
            Assert.True(objArgs.fnParseResultForClients(strReply));
            Assert.Equal("<p>1</p>", objArgs.m_strResultData);

            // A token made for another name gives no key, so nothing is decrypted.
            KCommEventArgs objOther = new KCommEventArgs();
            Assert.False(objOther.fnParseResultForClients(strReply.Replace("<name>user</name>", "<name>other</name>")));
            Assert.True(objOther.m_bResult);
            Assert.Equal("", objOther.m_strResultData);

            // A plain data element with no token yields false.
            Assert.False(objOther.fnParseResultForClients("<gwp><result>true</result><message/><data>plain</data></gwp>"));
        }

        [Fact]
        public void CertData_XmlRoundTrip()
        {
            CertData objCert = new CertData();
            objCert.strSerialNumberString = "0A1B";
            // The ampersand and angle brackets check that GetXML escapes the issuer, so setXML
            // reads back the exact text.
            objCert.strIssuedBy = "CN=Issuer & <Co>";
            objCert.strName = "CN=gms.gateway.example";
            objCert.strDateTime = "12/13/2036 17:00:00";

            CertData objRead = new CertData();
            Assert.True(objRead.setXML(objCert.GetXML()));
            Assert.Equal(objCert.strSerialNumberString, objRead.strSerialNumberString);
            Assert.Equal(objCert.strIssuedBy, objRead.strIssuedBy);
            Assert.Equal(objCert.strName, objRead.strName);
            Assert.Equal(objCert.strDateTime, objRead.strDateTime);
        }
    }
}
