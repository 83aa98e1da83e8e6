/*
 * Wraps the imagery and geocode service clients so that every web request either one creates
 * passes through the configured proxy server settings.
 */
namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    using System;
    using System.Net;
    using ESRI.ArcGIS.ADF;
    using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services;

/// <summary>
///BasicHttpBinding_IImageryService
///</summary> 
public class BasicHttpBinding_IImageryServiceProxy : BasicHttpBinding_IImageryService {
		protected override WebRequest GetWebRequest(Uri uri)
		{
			WebRequest retValue=base.GetWebRequest(uri);
			// Settings are applied in place to the request the base client built, and that same
			// request is returned for sending.
			ProxyServerConfiguration.ApplySettings(retValue); 
			return retValue;
		}
}

/// <summary>
///BasicHttpBinding_IGeocodeService
///</summary> 
public class BasicHttpBinding_IGeocodeServiceProxy : BasicHttpBinding_IGeocodeService {
		protected override WebRequest GetWebRequest(Uri uri)
		{
			WebRequest retValue=base.GetWebRequest(uri);
			ProxyServerConfiguration.ApplySettings(retValue); 
			return retValue;
		}
}
}
