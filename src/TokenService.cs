/*
 * SOAP client for the token service. GetClientToken sends a TokenSpecification carrying a client
 * IP address and a validity in minutes, and returns the token as a plain string. The namespace
 * constant doubles as the SOAP action prefix, so the action is the namespace followed directly by
 * the operation name.
 */
namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.TokenService
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the token service; it signs in with the HTTP credentials set on it.
    /// </summary>
    [WebServiceBinding(Name = "CommonServiceSoap", Namespace = CommonService.Namespace)]
    public class CommonService : SoapHttpClientProtocol
    {
        internal const string Namespace = "http://common.virtualearth.net/find-30/";

        public CommonService()
        {
            this.Url = "http://common.virtualearth.net/find-30/common.asmx";
        }

        [SoapDocumentMethod(Namespace + "GetClientToken", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetClientToken(TokenSpecification specification)
        {
            // Invoke finds the operation by this method's name; the first result element is the
            // token string.
            object[] results = this.Invoke("GetClientToken", new object[] { specification });
            return (string)results[0];
        }
    }

    [Serializable, XmlType(Namespace = CommonService.Namespace)]
    public class TokenSpecification
    {
        public string ClientIPAddress { get; set; }
        public int TokenValidityDurationMinutes { get; set; }
    }
}
