/*
 * Holds four text fields describing an X.509 certificate (serial number, issuer, common name and a
 * date-time string) and converts them to and from a small XML fragment. GetXML wraps each field in
 * a CDATA section inside its own child of a cert element. setXML reads a fragment of that shape
 * back into the fields, so one instance can restore what another wrote.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace CommunicationLayer_GWPAuth
{
    /// <summary>
    /// This class holds an X.509 certificate information.
    /// </summary>
    public class CertData
    {
        X509Certificate cert;
        public string strSerialNumberString;
        public string strIssuedBy;
        public string strName;
        public string strDateTime;

        /// <summary>
        /// return XML for this object.
        /// </summary>
        public string GetXML()
        {
            // Null fields concatenate as empty text and give empty sections such as
            // <sn><![CDATA[]]></sn>, which setXML later skips.
            string strRetVal = "<cert>";
            try
            {
                // Add each property in a nested node.
                strRetVal += "<sn><![CDATA[" + strSerialNumberString + "]]></sn>";
                strRetVal += "<issuer><![CDATA[" + strIssuedBy + "]]></issuer>";
                strRetVal += "<cn><![CDATA[" + strName + "]]></cn>";
                strRetVal += "<dt><![CDATA[" + strDateTime + "]]></dt>";
                strRetVal += "</cert>";
            }
            catch (Exception ex)
            {

            }
            return strRetVal;
        }

        /// <summary>
        /// Set this object from given XML string.
        /// </summary>
        /// <param name="strXML">the xml string to set from.</param>
        public bool setXML(string strXML)
        {
            // Stays true unless an exception is thrown, for example when LoadXml rejects malformed
            // text.
            bool bRetVal = true;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strXML);

                // The root element's name is not checked, so any root whose children are named sn,
                // issuer, cn or dt is accepted.
                if (xmlDoc.DocumentElement.ChildNodes != null)
                {
                    for (int i=0; i< xmlDoc.DocumentElement.ChildNodes.Count; i++)
                    {
                        // Get each child node.
                        XmlNode xmlNode = xmlDoc.DocumentElement.ChildNodes[i];
                        string strValue = xmlNode.InnerText;
                        // Empty or missing text leaves the current field value in place, so
                        // <dt></dt> does not clear strDateTime.
                        if (!String.IsNullOrEmpty(strValue))
                        {
                            // Names are matched case-sensitively and unknown children are ignored;
                            // if a name repeats, the last non-empty one wins.
                            switch (xmlNode.Name)
                            {
                                case "sn":
                                    strSerialNumberString = xmlNode.InnerText;
                                    break;
                                case "issuer":
                                    strIssuedBy = xmlNode.InnerText;
                                    break;
                                case "cn":
                                    strName = xmlNode.InnerText;
                                    break;
                                case "dt":
                                    strDateTime = xmlNode.InnerText;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                bRetVal = false;
            }
            return bRetVal;
        }


    }
}
