using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

// The web references of the communication layer: one SOAP client for each of the GWP, GWP secure
// and GMS web services, each calling fnExecuteCommand. Url, Proxy and Timeout are the base class's.

namespace CommunicationLayer_GWPAuth.GWPService
{
    /// <summary>
    /// Client of the GWP web service.
    /// </summary>
    [WebServiceBinding(Name = "GWPServiceSoap", Namespace = "http://tempuri.org/")]
    public class GWPService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/fnExecuteCommand", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string fnExecuteCommand(string strQobject, string strCommand, string strQparameters)
        {
            object[] arrResults = this.Invoke("fnExecuteCommand", new object[] { strQobject, strCommand, strQparameters });
            return (string)arrResults[0];
        }
    }
}

namespace CommunicationLayer_GWPAuth.GWPSecureService
{
    /// <summary>
    /// Client of the GWP secure web service.
    /// </summary>
    [WebServiceBinding(Name = "GWPSecureServiceSoap", Namespace = "http://tempuri.org/")]
    public class GWPSecureService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/fnExecuteCommand", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string fnExecuteCommand(string strQobject, string strCommand, string strQparameters)
        {
            object[] arrResults = this.Invoke("fnExecuteCommand", new object[] { strQobject, strCommand, strQparameters });
            return (string)arrResults[0];
        }
    }
}

namespace CommunicationLayer_GWPAuth.GMSService
{
    /// <summary>
    /// Client of the GMS web service.
    /// </summary>
    [WebServiceBinding(Name = "GMServiceSoap", Namespace = "http://tempuri.org/")]
    public class GMService : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/fnExecuteCommand", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string fnExecuteCommand(string strQobject, string strCommand, string strQparameters)
        {
            object[] arrResults = this.Invoke("fnExecuteCommand", new object[] { strQobject, strCommand, strQparameters });
            return (string)arrResults[0];
        }
    }
}
