/*
 * Carries the outcome of one web-service call as a success flag, a message and a result-data
 * string, and offers parsers that fill these from the server's XML reply. Each parser first clears
 * the flag, then reads result, message and data nodes under a gwp or gms root. A result text of
 * "false", in any letter case, keeps the flag false; any other text sets it true. The parsers
 * differ in how the data node becomes m_strResultData: it is kept as it is, decrypted with a fixed
 * exchange key, or decrypted with a key recovered from a token. Parse errors are swallowed and
 * leave the flag false.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;


namespace CommunicationLayer_GWPAuth
{
    public class KCommEventArgs : EventArgs
    {
        public KCommEventArgs()
        {

        }

        /// <summary>
        /// These defaults describe a successful, empty result until a parser or the caller
        /// overwrites them.
        /// </summary>
        public string m_strResultData = "";
        public bool m_bResult = true;
        public string m_strMessage = "";

        public void fnParseResult(string strResult)
        {
            // Cleared before parsing, so any exception below leaves the result marked failed; for
            // example, a missing node makes InnerText throw a null reference. The message and data
            // keep their earlier values in that case.
            this.m_bResult = false;
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(strResult);
                
                string strResultValue = "";
                string strMessage = "";
                string strResultData = "";

                strResultValue = xmlDocument.SelectSingleNode("/gwp/result").InnerText;
                strMessage = xmlDocument.SelectSingleNode("/gwp/message").InnerText;
                strResultData = xmlDocument.SelectSingleNode("/gwp/data").InnerXml;
                // When the data element wraps a CDATA section, InnerXml returns the raw
                // "<![CDATA[...]]>" markup, so InnerText is read instead to get the unwrapped
                // text. Any other content is kept as XML.
                if (strResultData.StartsWith("<![CDATA[", StringComparison.OrdinalIgnoreCase))
                {
                    strResultData = xmlDocument.SelectSingleNode("/gwp/data").InnerText;
                }

                // Only "false" counts as failure, so "0", "no" or an empty result all count as
                // success.
                if (strResultValue.ToLower() == "false")
                {
                    this.m_bResult = false;
                }
                else
                {
                    this.m_bResult = true;
                }

                this.m_strMessage = strMessage;
                this.m_strResultData = strResultData;
            }
            catch
            {
               
            }
        }

        public void fnParseResultIOS(string strResult)
        {
            this.m_bResult = false;
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(strResult);

                string strResultValue = "";
                string strMessage = "";
                string strResultData = "";

                strResultValue = xmlDocument.SelectSingleNode("/gwp/result").InnerText;
                strMessage = xmlDocument.SelectSingleNode("/gwp/message").InnerText;
                // This path has no leading slash but still resolves from the document node. When
                // the nested response element is absent, the data stays empty and no decryption is
                // attempted.
                if (xmlDocument.SelectSingleNode("gwp/data/gwp/response") != null)
                {
                    strResultData = xmlDocument.SelectSingleNode("gwp/data/gwp/response").InnerXml;
                }


                if (strResultValue.ToLower() == "false")
                {
                    this.m_bResult = false;
                }
                else
                {
                    this.m_bResult = true;
                }

                this.m_strMessage = strMessage;

                string strParsedData = "";
                if (!String.IsNullOrEmpty(strResultData))
                {
                    // The response is decrypted with the constant exchange key. The output becomes
                    // m_strResultData, which is set to empty when there was nothing to decrypt.
                    KSecure.SymmIOS.Decrypt(strResultData, KSecure.Constants.IOSEXCHANGE, out strParsedData);
                }
                
                
                this.m_strResultData = strParsedData;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the other parsers, this one returns whether decrypted data was produced.
        /// m_bResult reflects only the server's result flag, so a call can leave m_bResult true yet
        /// return false.
        /// </summary>
        public bool fnParseResultForClients(string strResult)
        {
            bool bRetVal = false;

            this.m_bResult = false;
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(strResult);

                string strResultValue = "";
                string strMessage = "";
                string strResultData = "";

                strResultValue = xmlDocument.SelectSingleNode("/gwp/result").InnerText;
                strMessage = xmlDocument.SelectSingleNode("/gwp/message").InnerText;
                strResultData = xmlDocument.SelectSingleNode("/gwp/data").InnerXml;
                if (strResultValue.ToLower() == "false")
                {
                    this.m_bResult = false;
                }
                else
                {
                    this.m_bResult = true;
                }

                this.m_strMessage = strMessage;
                
                if (this.m_bResult)
                {
                    
                    System.Xml.XmlDocument xmlData= new System.Xml.XmlDocument();
                    // The data element's inner XML must itself be a gwp document with name, token
                    // and response children; if it cannot be parsed, the catch returns false.
                    xmlData.LoadXml(strResultData);

                    XmlNode nmName = xmlData.SelectSingleNode("/gwp/name");
                    string strClientKey = "";
                    if (nmName != null)
                    {
                        strClientKey = nmName.InnerText;
                    }

                    string strToken = "";
                    XmlNode nmToken = xmlData.SelectSingleNode("/gwp/token");
                    if (nmToken != null)
                    {
                        strToken = nmToken.InnerText;
                    }

                    string strSignedData = "";
                    XmlNode nmResponse = xmlData.SelectSingleNode("/gwp/response");
                    if (nmResponse != null)
                    {
                        strSignedData = nmResponse.InnerText;
                    }
                    
                    string strSymmKey = "";

                    // All three values are required for a two-step chain. The name is passed as
                    // the second argument when decrypting the token, and the token's output is
                    // passed the same way when decrypting the response.
                    if (!String.IsNullOrEmpty(strClientKey) && !String.IsNullOrEmpty(strSignedData) && !String.IsNullOrEmpty(strToken))
                    {
                        KSecure.SymmIOS.Decrypt(strToken, strClientKey, out strSymmKey);
                        if (strSymmKey != null && strSymmKey.Length > 0)
                        {
                            string strDecryptedData = "";
                            KSecure.SymmIOS.Decrypt(strSignedData, strSymmKey, out strDecryptedData);
                            
                            if (strDecryptedData != null && strDecryptedData.Length > 0)
                            {
                                // m_strResultData changes only on this path; every other path
                                // keeps its previous value.
                                this.m_strResultData = strDecryptedData;
                                bRetVal = true;
                            }
                            else
                            {
                                bRetVal = false;  
                            }
                        }
                        else
                        {
                            bRetVal = false;
                        }
                    }
                    else
                    {
                        bRetVal = false;
                    }
                }

            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }

        /// <summary>
        /// Works like fnParseResult under a gms root but without the CDATA unwrapping, so wrapped
        /// content comes back as raw markup.
        /// </summary>
        public void fnParseResultGMS(string strResult)
        {
            this.m_bResult = false;
            try
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(strResult);

                string strResultValue = "";
                string strMessage = "";
                string strResultData = "";

                strResultValue = xmlDocument.SelectSingleNode("/gms/result").InnerText;
                strMessage = xmlDocument.SelectSingleNode("/gms/message").InnerText;
                strResultData = xmlDocument.SelectSingleNode("/gms/data").InnerXml;
                if (strResultValue.ToLower() == "false")
                {
                    this.m_bResult = false;
                }
                else
                {
                    this.m_bResult = true;
                }

                this.m_strMessage = strMessage;
                this.m_strResultData = strResultData;
            }
            catch
            {
               
            }
        }

    
    }
}
