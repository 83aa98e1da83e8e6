/*
 * Hand-written SOAP clients and message types for the imagery and geocode services, built on
 * SoapHttpClientProtocol and XmlSerializer. Each client sets a default endpoint in its
 * constructor. Each method sends one wrapped, literal document request, whose action is the shared
 * namespace followed by the interface and operation name, and casts the single returned object to
 * the response type. The requests inherit their credentials from RequestBase, and every message
 * class is placed in the one common XML namespace.
 */
namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// The XML namespace of the imagery and geocode services' messages.
    /// </summary>
    internal static class ServiceNamespace
    {
        /// <summary>
        /// Serves both as the binding and message namespace and as the prefix of every SOAP action
        /// below.
        /// </summary>
        public const string Value = "http://dev.virtualearth.net/webservices/v1/common";
    }

    /// <summary>
    /// SOAP client of the imagery service.
    /// </summary>
    [WebServiceBinding(Name = "BasicHttpBinding_IImageryService", Namespace = ServiceNamespace.Value)]
    public class BasicHttpBinding_IImageryService : SoapHttpClientProtocol
    {
        public BasicHttpBinding_IImageryService()
        {
            // Only a default; a caller can assign Url after construction.
            this.Url = "http://dev.virtualearth.net/webservices/v1/imageryservice/imageryservice.svc";
        }

        [SoapDocumentMethod(ServiceNamespace.Value + "/IImageryService/GetImageryMetadata", RequestNamespace = ServiceNamespace.Value,
            ResponseNamespace = ServiceNamespace.Value, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public ImageryMetadataResponse GetImageryMetadata(ImageryMetadataRequest request)
        {
            // Invoke finds this method's SoapDocumentMethod attribute by name, so the string must
            // match the C# method name. The response is the first element of the result array.
            object[] results = this.Invoke("GetImageryMetadata", new object[] { request });
            return (ImageryMetadataResponse)results[0];
        }
    }

    /// <summary>
    /// SOAP client of the geocode service.
    /// </summary>
    [WebServiceBinding(Name = "BasicHttpBinding_IGeocodeService", Namespace = ServiceNamespace.Value)]
    public class BasicHttpBinding_IGeocodeService : SoapHttpClientProtocol
    {
        public BasicHttpBinding_IGeocodeService()
        {
            this.Url = "http://dev.virtualearth.net/webservices/v1/geocodeservice/GeocodeService.svc";
        }

        [SoapDocumentMethod(ServiceNamespace.Value + "/IGeocodeService/Geocode", RequestNamespace = ServiceNamespace.Value,
            ResponseNamespace = ServiceNamespace.Value, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GeocodeResponse Geocode(GeocodeRequest request)
        {
            object[] results = this.Invoke("Geocode", new object[] { request });
            return (GeocodeResponse)results[0];
        }

        [SoapDocumentMethod(ServiceNamespace.Value + "/IGeocodeService/ReverseGeocode", RequestNamespace = ServiceNamespace.Value,
            ResponseNamespace = ServiceNamespace.Value, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public GeocodeResponse ReverseGeocode(ReverseGeocodeRequest request)
        {
            // Forward and reverse geocoding share the same response type.
            object[] results = this.Invoke("ReverseGeocode", new object[] { request });
            return (GeocodeResponse)results[0];
        }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class Credentials
    {
        public string Token { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class RequestBase
    {
        public Credentials Credentials { get; set; }
    }

    /// <summary>
    /// The names match the keys of MapResource.MapStyles, which MapResource parses into this enum.
    /// </summary>
    public enum MapStyle
    {
        Road,
        Aerial,
        AerialWithLabels
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class ImageryMetadataRequest : RequestBase
    {
        public string Culture { get; set; }
        public MapStyle Style { get; set; }
        /// <summary>
        /// XmlSerializer does not write this flag itself but uses it to decide whether to write
        /// Style; left false, the Style element is omitted. The other Specified flags below work
        /// the same way.
        /// </summary>
        [XmlIgnore]
        public bool StyleSpecified { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class ImageryMetadataResponse
    {
        public ImageryMetadataResult[] Results { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class ImageryMetadataResult
    {
        public string ImageUri { get; set; }
        public string[] ImageUriSubdomains { get; set; }
    }

    public enum Confidence
    {
        High,
        Medium,
        Low
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class ConfidenceFilter
    {
        public Confidence MinimumConfidence { get; set; }
        [XmlIgnore]
        public bool MinimumConfidenceSpecified { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class GeocodeOptions
    {
        public int Count { get; set; }
        /// <summary>
        /// Count is sent only when CountSpecified is true.
        /// </summary>
        [XmlIgnore]
        public bool CountSpecified { get; set; }
        public ConfidenceFilter[] Filters { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class GeocodeRequest : RequestBase
    {
        public string Query { get; set; }
        public GeocodeOptions Options { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class Location
    {
        public double Latitude { get; set; }
        [XmlIgnore]
        public bool LatitudeSpecified { get; set; }
        public double Longitude { get; set; }
        [XmlIgnore]
        public bool LongitudeSpecified { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class ReverseGeocodeRequest : RequestBase
    {
        public Location Location { get; set; }
    }

    /// <summary>
    /// Adds the calculation method to the coordinates inherited from Location.
    /// </summary>
    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class GeocodeLocation : Location
    {
        public string CalculationMethod { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class Address
    {
        public string AddressLine { get; set; }
        public string AdminDistrict { get; set; }
        public string CountryRegion { get; set; }
        public string District { get; set; }
        public string FormattedAddress { get; set; }
        public string Locality { get; set; }
        public string PostalCode { get; set; }
        public string PostalTown { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class GeocodeResult
    {
        public Address Address { get; set; }
        public Confidence Confidence { get; set; }
        public string DisplayName { get; set; }
        public GeocodeLocation[] Locations { get; set; }
    }

    [Serializable, XmlType(Namespace = ServiceNamespace.Value)]
    public class GeocodeResponse
    {
        public GeocodeResult[] Results { get; set; }
    }
}
