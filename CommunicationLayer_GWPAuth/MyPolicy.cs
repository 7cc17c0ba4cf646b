using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace CommunicationLayer_GWPAuth
{
    /// <summary>
    /// Server certificate policy of the GWP call. A certificate with a problem is accepted only
    /// when lstAllowedCertificates holds one with the same serial number and issuer; otherwise it
    /// is kept in errCert and the call fails.
    /// </summary>
    public class MyPolicy : ICertificatePolicy
    {
        public CertData errCert;
        public List<CertData> lstAllowedCertificates;

        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            if (certificateProblem == 0)
            {
                return true;
            }

            CertData objCert = new CertData();
            objCert.strSerialNumberString = certificate.GetSerialNumberString();
            objCert.strIssuedBy = certificate.Issuer;
            objCert.strName = certificate.Subject;
            objCert.strDateTime = certificate.GetExpirationDateString();

            if (lstAllowedCertificates != null)
            {
                foreach (CertData objAllowed in lstAllowedCertificates)
                {
                    if (objAllowed.strSerialNumberString == objCert.strSerialNumberString && objAllowed.strIssuedBy == objCert.strIssuedBy)
                    {
                        return true;
                    }
                }
            }

            errCert = objCert;
            return false;
        }
    }
}
