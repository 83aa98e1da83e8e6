/*
 * Wraps the CommonService client so each web request it creates carries the configured proxy
 * server settings.
 */
namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Net;
    using ESRI.ArcGIS.ADF;
    
    using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.TokenService;

	public class CommonServiceProxy : CommonService
    {
		protected override WebRequest GetWebRequest(Uri uri)
		{
			WebRequest retValue=base.GetWebRequest(uri);
			// Settings are applied in place to the request the base client built.
			ProxyServerConfiguration.ApplySettings(retValue); 
			return retValue;
		}
    }



}
