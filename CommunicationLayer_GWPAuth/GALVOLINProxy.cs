/*
 * Implements IWebProxy from fields the caller fills in: one proxy address, an optional user name
 * and password, and a list of hosts that skip the proxy. For each destination the networking stack
 * asks IsBypassed. When that returns false, the stack calls GetProxy, which returns the same
 * address whatever the destination, and reads Credentials to authenticate with the proxy. Each
 * step is logged when an event logger is assigned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace CommunicationLayer_GWPAuth
{
    /// <summary>
    /// This class provides the functionality to handle
    /// proxy based authentication.
    /// </summary>
    public class GALVOLINProxy : IWebProxy
    {

        /// <summary>
        /// Optional; every logging call checks it for null first.
        /// </summary>
        public KSecure.KEventLogger m_objEventLogger;

        /// <summary>
        /// The user name alone decides which credentials are offered. Non-empty gives a credential
        /// built from these two fields; empty falls back to the process's default network
        /// credentials.
        /// </summary>
        public string m_strUsername="";
        public string m_strPassword="";

        public string m_strProxyURI = "";
        public string m_strBypasslist = "";

        /// <summary>
        /// A new credential object is built on every read rather than stored. Values assigned to
        /// this property are discarded, so credentials are changed only through the two fields.
        /// </summary>
        public ICredentials Credentials
        {
            get
            {
                if (!String.IsNullOrEmpty(m_strUsername))
                {
                    if (m_objEventLogger != null)
                    {
                        m_objEventLogger.fnLog("In get method for Credentials, Setting credentials provided by user.", KSecure.KEventLogger.INFORMATION);
                    }

                    return new NetworkCredential(m_strUsername, m_strPassword);
                }
                else
                {
                    if (m_objEventLogger != null)
                    {
                        m_objEventLogger.fnLog("In get method for Credentials, Setting default network credentials.", KSecure.KEventLogger.INFORMATION);
                    }

                    return CredentialCache.DefaultNetworkCredentials;
                }
            }
            set
            {

            }
        }

        public Uri GetProxy(Uri destination)
        {
            if (m_objEventLogger != null)
            {
                m_objEventLogger.fnLog("In get method for Proxy, Returning ." + m_strProxyURI, KSecure.KEventLogger.INFORMATION);
            }

            // The destination argument is not used. An empty or relative m_strProxyURI makes the
            // Uri constructor throw UriFormatException.
            return new Uri(m_strProxyURI);
        }

        public bool IsBypassed(Uri host)
        {
            try
            {
                if (!String.IsNullOrEmpty(m_strBypasslist))
                {
                    // Entries may be separated by commas, semicolons, spaces or pipes.
                    // RemoveEmptyEntries drops the blanks left by runs such as ", ", so "hostA,
                    // hostB|hostC" yields three hosts.
                    char [] chDelimiter = { ',', ';', ' ', '|' };
                    
                    string[] strBypassHosts = m_strBypasslist.Split(chDelimiter, StringSplitOptions.RemoveEmptyEntries);
                    string strHost = host.Host;

                    if (m_objEventLogger != null)
                    {
                        m_objEventLogger.fnLog("Checking in bypasslist for proxy, List: " + m_strBypasslist + ", host: " + strHost, KSecure.KEventLogger.INFORMATION);
                    }

                    foreach (string strBypassHost in strBypassHosts)
                    {
                        // Only an exact host-name match, ignoring case, bypasses the proxy; there
                        // are no wildcards, and a listed parent domain does not cover its
                        // subdomains.
                        if (strBypassHost.Equals(strHost, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (m_objEventLogger != null)
                            {
                                m_objEventLogger.fnLog("REturning true to bypass proxy for this host, host: " + strHost, KSecure.KEventLogger.INFORMATION);
                            }

                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            // An empty list, no match, or an exception inside the try all end here, and the false
            // result sends the request through the proxy.
            if (m_objEventLogger != null)
            {
                m_objEventLogger.fnLog("Returning false to bypass proxy for this host, host: " + host.Host, KSecure.KEventLogger.INFORMATION);
            }

            return false;
        }
    }
}
