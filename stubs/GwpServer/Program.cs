// Stand-in for the GWP, GWP secure and GMS web services, which can't be had here. It is not the
// product's server: it answers fnExecuteCommand SOAP calls on 127.0.0.1 with a reply computed
// from the request, over plain HTTP on the given port and HTTPS on the next one, and it serves as
// an HTTP proxy for CONNECT tunnels and absolute request targets.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;

namespace GwpServer
{
    /// <summary>
    /// The stand-in server. Run as: GwpServer.exe port certificate.pfx
    /// </summary>
    public class Program
    {
        private static X509Certificate2 m_objCertificate;

        public static void Main(string[] args)
        {
            int nPort = int.Parse(args[0]);
            m_objCertificate = new X509Certificate2(args[1], "gwp");

            TcpListener objHttpListener = new TcpListener(IPAddress.Loopback, nPort);
            TcpListener objHttpsListener = new TcpListener(IPAddress.Loopback, nPort + 1);
            objHttpListener.Start();
            objHttpsListener.Start();
            Console.WriteLine("GWP stand-in on http://127.0.0.1:" + nPort + " and https://127.0.0.1:" + (nPort + 1));

            new Thread(() => fnAccept(objHttpsListener, true)).Start();
            fnAccept(objHttpListener, false);
        }

        /// <summary>
        /// Serves each connection of the listener on a thread-pool thread.
        /// </summary>
        private static void fnAccept(TcpListener objListener, bool bTls)
        {
            while (true)
            {
                TcpClient objClient = objListener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(objState => fnServe(objClient, bTls));
            }
        }

        /// <summary>
        /// Answers one request on the connection, first opening a CONNECT tunnel when asked.
        /// </summary>
        private static void fnServe(TcpClient objClient, bool bTls)
        {
            try
            {
                using (objClient)
                {
                    Stream objStream = objClient.GetStream();
                    if (bTls)
                    {
                        objStream = fnStartTls(objStream);
                    }

                    string strMethod, strTarget, strBody;
                    fnReadRequest(objStream, out strMethod, out strTarget, out strBody);
                    if (strMethod == "CONNECT")
                    {
                        byte[] arrEstablished = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        objStream.Write(arrEstablished, 0, arrEstablished.Length);
                        objStream = fnStartTls(objStream);
                        fnReadRequest(objStream, out strMethod, out strTarget, out strBody);
                    }

                    fnAnswer(objStream, strMethod, strTarget, strBody);
                    objStream.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Connection failed: " + ex.Message);
            }
        }

        private static Stream fnStartTls(Stream objStream)
        {
            SslStream objSslStream = new SslStream(objStream, false);
            objSslStream.AuthenticateAsServer(m_objCertificate, false, SslProtocols.Tls12, false);
            return objSslStream;
        }

        /// <summary>
        /// Reads the request line, the headers and a body of Content-Length bytes.
        /// </summary>
        private static void fnReadRequest(Stream objStream, out string strMethod, out string strTarget, out string strBody)
        {
            StringBuilder objHead = new StringBuilder();
            while (!objHead.ToString().EndsWith("\r\n\r\n"))
            {
                int nByte = objStream.ReadByte();
                if (nByte < 0)
                {
                    throw new IOException("Connection closed before the end of the request head");
                }
                objHead.Append((char)nByte);
            }

            string[] arrLines = objHead.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            string[] arrRequestLine = arrLines[0].Split(' ');
            strMethod = arrRequestLine[0];
            strTarget = arrRequestLine[1];

            int nLength = 0;
            foreach (string strLine in arrLines)
            {
                if (strLine.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                {
                    nLength = int.Parse(strLine.Substring("Content-Length:".Length).Trim());
                }
            }

            byte[] arrBody = new byte[nLength];
            int nRead = 0;
            while (nRead < nLength)
            {
                int nCount = objStream.Read(arrBody, nRead, nLength - nRead);
                if (nCount <= 0)
                {
                    throw new IOException("Connection closed before the end of the request body");
                }
                nRead += nCount;
            }
            strBody = Encoding.UTF8.GetString(arrBody);
        }

        /// <summary>
        /// Answers a SOAP fnExecuteCommand call POSTed to an .asmx path, and anything else with 404.
        /// </summary>
        private static void fnAnswer(Stream objStream, string strMethod, string strTarget, string strBody)
        {
            string strPath = strTarget.StartsWith("/") ? strTarget : new Uri(strTarget).AbsolutePath;
            string strStatus = "404 Not Found";
            string strContent = "";

            if (strMethod == "POST" && strPath.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
            {
                XmlDocument xmlRequest = new XmlDocument();
                xmlRequest.LoadXml(strBody);
                string strObject = fnGetArgument(xmlRequest, "strQobject");
                string strCommand = fnGetArgument(xmlRequest, "strCommand");
                string strParameters = fnGetArgument(xmlRequest, "strQparameters");
                Console.WriteLine(strMethod + " " + strPath + " " + strObject + " " + strCommand);

                strStatus = "200 OK";
                strContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                    + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                    + "<fnExecuteCommandResponse xmlns=\"http://tempuri.org/\"><fnExecuteCommandResult>"
                    + SecurityElement.Escape(fnGetReply(strPath, strObject, strCommand, strParameters))
                    + "</fnExecuteCommandResult></fnExecuteCommandResponse></soap:Body></soap:Envelope>";
            }
            else
            {
                Console.WriteLine(strMethod + " " + strPath);
            }

            byte[] arrContent = Encoding.UTF8.GetBytes(strContent);
            byte[] arrHead = Encoding.ASCII.GetBytes("HTTP/1.1 " + strStatus + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: "
                + arrContent.Length + "\r\nConnection: close\r\n\r\n");
            objStream.Write(arrHead, 0, arrHead.Length);
            objStream.Write(arrContent, 0, arrContent.Length);
        }

        private static string fnGetArgument(XmlDocument xmlRequest, string strName)
        {
            XmlNode xmlNode = xmlRequest.GetElementsByTagName(strName, "http://tempuri.org/")[0];
            return (xmlNode == null) ? "" : xmlNode.InnerText;
        }

        /// <summary>
        /// The reply XML: the parameters sent back as data, encrypted for commands ending in IOS
        /// or Signed, or a failure when they are not well-formed XML.
        /// </summary>
        public static string fnGetReply(string strPath, string strObject, string strCommand, string strParameters)
        {
            bool bIOS = strCommand.EndsWith("IOS", StringComparison.OrdinalIgnoreCase);
            bool bSigned = strCommand.EndsWith("Signed", StringComparison.OrdinalIgnoreCase);
            string strRoot = (bIOS || bSigned || !strPath.EndsWith("GMService.asmx", StringComparison.OrdinalIgnoreCase)) ? "gwp" : "gms";

            try
            {
                new XmlDocument().LoadXml(strParameters);
            }
            catch (XmlException)
            {
                return "<" + strRoot + "><result>false</result><message>Invalid parameters</message><data/></" + strRoot + ">";
            }

            string strData = strParameters;
            if (bIOS)
            {
                strData = "<gwp><response>" + fnEncrypt(strParameters, KSecure.Constants.IOSEXCHANGE) + "</response></gwp>";
            }
            else if (bSigned)
            {
                byte[] arrKey = new byte[24];
                RandomNumberGenerator.Create().GetBytes(arrKey);
                string strKey = Convert.ToBase64String(arrKey);
                strData = "<gwp><name>" + SecurityElement.Escape(strObject) + "</name><token>" + fnEncrypt(strKey, strObject)
                    + "</token><response>" + fnEncrypt(strParameters, strKey) + "</response></gwp>";
            }

            return "<" + strRoot + "><result>true</result><message>" + SecurityElement.Escape(strObject + "." + strCommand)
                + "</message><data>" + strData + "</data></" + strRoot + ">";
        }

        /// <summary>
        /// The inverse of KSecure.SymmIOS.Decrypt: AES-256-CBC, PKCS7, the UTF-8 key zero-padded
        /// or cut to 32 bytes, a zero IV, as Base64 text.
        /// </summary>
        public static string fnEncrypt(string strPlain, string strKey)
        {
            byte[] arrKey = new byte[32];
            byte[] arrKeyText = Encoding.UTF8.GetBytes(strKey);
            Array.Copy(arrKeyText, arrKey, Math.Min(arrKeyText.Length, arrKey.Length));
            byte[] arrPlain = Encoding.UTF8.GetBytes(strPlain);

            using (Aes objAes = Aes.Create())
            {
                objAes.Mode = CipherMode.CBC;
                objAes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform objEncryptor = objAes.CreateEncryptor(arrKey, new byte[16]))
                {
                    return Convert.ToBase64String(objEncryptor.TransformFinalBlock(arrPlain, 0, arrPlain.Length));
                }
            }
        }
    }
}
