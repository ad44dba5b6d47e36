using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace com.obvolor.CALVORIX.EPLicense.WebReference
{
    /// <summary>
    /// Client proxy of the licence web service LicenceManageService.
    /// </summary>
    [WebServiceBinding(Name = "LicenceManageServiceSoapBinding", Namespace = "urn:LicenceManageService")]
    public class LicenceManageServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Points the proxy at the server at Address, a host or host:port.
        /// </summary>
        public void Service_SetAdd(string Address)
        {
            this.Url = "http://" + Address + "/LicenceManageService";
        }

        /// <summary>
        /// Returns the licence file text of the user EPCFID.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "urn:LicenceManageService", ResponseNamespace = "urn:LicenceManageService")]
        [return: SoapElement("getLicenceInfoReturn")]
        public string getLicenceInfo(string EPCFID)
        {
            object[] results = this.Invoke("getLicenceInfo", new object[] { EPCFID });
            return (string)results[0];
        }
    }
}
