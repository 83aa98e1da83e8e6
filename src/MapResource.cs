/*
 * Describes a map resource drawn from a tiled imagery service. The resource definition is a small
 * JSON object holding the map style, the culture and a staging flag; ToResourceDefinition writes
 * it and FromResourceDefinition reads it back. The tile address template and its subdomains come
 * from one imagery-metadata SOAP call, made lazily through InitProps. SaveState keeps these
 * settings in the data source state, and a later read of that state skips the call. The map,
 * table-of-contents and tile functionalities are built on request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    /// <summary>
    /// A map of one of the service's map styles, labelled in one culture, drawn as tiles.
    /// </summary>
    [Serializable]
    public class MapResource : GISResource, IMapResource
    {
        /// <summary>
        /// The service's map styles: style key to display name.
        /// </summary>
        public static Dictionary<string, string> MapStyles
        {
            // A new dictionary is built on each read, so a caller can change it without affecting
            // other callers. The keys match the names of the MapStyle enum, which
            // RequiresInitProps uses to parse the stored style.
            get
            {
                Dictionary<string, string> styles = new Dictionary<string, string>();
                styles.Add("Road", ResourceUtility.GetResourceString("MapTypeRoad"));
                styles.Add("Aerial", ResourceUtility.GetResourceString("MapTypeAerial"));
                styles.Add("AerialWithLabels", ResourceUtility.GetResourceString("MapTypeAerialWithLabels"));
                return styles;
            }
        }

        /// <summary>
        /// Must remain one of the MapStyle names; otherwise Enum.Parse throws ArgumentException
        /// when the tile settings are fetched.
        /// </summary>
        public const string DefaultMapStyle = "Road";

        private ESRI.ArcGIS.ADF.Web.DisplaySettings displaySettings = new ESRI.ArcGIS.ADF.Web.DisplaySettings();
        /// <summary>
        /// Built from Transform.WKID, so the map reports that ID unless a caller assigns another
        /// spatial reference.
        /// </summary>
        private ESRI.ArcGIS.ADF.Web.SpatialReference.SpatialReference spatialReference = new ESRI.ArcGIS.ADF.Web.SpatialReference.SpatialReference(Transform.WKID);
        /// <summary>
        /// Null until InitProps first runs. SaveState writes it into the state before calling the
        /// base class.
        /// </summary>
        private RequiresInitProps initProps;

        #region Ctor
        public MapResource()
        {
        }

        public MapResource(string name, GISDataSource dataSource)
            : base(name, dataSource)
        {
        }
        #endregion

        public ESRI.ArcGIS.ADF.Web.DisplaySettings DisplaySettings
        {
            get { return displaySettings; }
            set { displaySettings = value; }
        }

        /// <summary>
        /// Web Mercator.
        /// </summary>
        public ESRI.ArcGIS.ADF.Web.SpatialReference.SpatialReference SpatialReference
        {
            get { return spatialReference; }
            set { spatialReference = value; }
        }

        #region IFunctionalitySpecifier Members
        /// <summary>
        /// Exactly the three types that CreateFunctionality can build. Any other type makes
        /// CreateFunctionality return null.
        /// </summary>
        public override bool SupportsFunctionality(Type functionalityType)
        {
            return functionalityType == typeof(IMapFunctionality) || functionalityType == typeof(IMapTocFunctionality) ||
                functionalityType == typeof(ITileFunctionality);
        }

        public override IGISFunctionality CreateFunctionality(Type functionalityType, string functionalityName)
        {
            if (functionalityType == typeof(IMapFunctionality))
                return new MapFunctionality(functionalityName, this);
            if (functionalityType == typeof(IMapTocFunctionality))
                return new MapTocFunctionality(functionalityName, this);
            if (functionalityType == typeof(ITileFunctionality))
                return new TileFunctionality(functionalityName, this);
            return null;
        }
        #endregion

        #region Resource definition
        /// <summary>
        /// For example, ("Aerial", en-GB, false) serializes to
        /// {"MapStyle":"Aerial","Culture":"en-GB","Staging":false}. A null culture leaves the
        /// Culture key out, which FromResourceDefinition reads back as en-US.
        /// </summary>
        public static string ToResourceDefinition(string mapStyle, CultureInfo culture, bool staging)
        {
            Dictionary<string, object> parms = new Dictionary<string, object>();
            parms["MapStyle"] = mapStyle;
            if (culture != null)
                parms["Culture"] = culture.Name;
            parms["Staging"] = staging;
            return new JavaScriptSerializer().Serialize(parms);
        }

        /// <summary>
        /// What is missing or malformed comes back as the default style, en-US and no staging.
        /// </summary>
        public static void FromResourceDefinition(string resourceDefinition, out string mapStyle, out CultureInfo culture, out bool staging)
        {
            mapStyle = DefaultMapStyle;
            culture = new CultureInfo("en-US");
            FromResourceDefinition(resourceDefinition, out staging);

            Dictionary<string, object> parms = null;
            // Any deserialization exception is swallowed, and JSON that is not an object becomes
            // null through the as-cast. In either case the defaults set above are returned.
            try
            {
                parms = new JavaScriptSerializer().DeserializeObject(resourceDefinition) as Dictionary<string, object>;
            }
            catch
            {
            }
            if (parms == null)
                return;

            // A MapStyle value of any other JSON type is ignored and the default style stays.
            if (parms.ContainsKey("MapStyle") && parms["MapStyle"] is string)
                mapStyle = (string)parms["MapStyle"];
            if (parms.ContainsKey("Culture") && parms["Culture"] is string)
            {
                // An unknown culture name throws CultureNotFoundException, which derives from
                // ArgumentException, and the culture stays en-US.
                try
                {
                    culture = new CultureInfo((string)parms["Culture"]);
                }
                catch (ArgumentException)
                {
                }
            }
        }

        /// <summary>
        /// The cultures the service labels its maps in; a new list on each call.
        /// </summary>
        public static List<CultureInfo> GetKnownSupportedMapLabelCultures()
        {
            List<CultureInfo> cultures = new List<CultureInfo>();
            foreach (string name in new string[] { "en-US", "en-GB", "de-DE", "fr-FR", "es-ES", "it-IT", "nl-NL", "ja-JP", "zh-TW" })
                cultures.Add(new CultureInfo(name));
            return cultures;
        }
        #endregion

        #region State
        public override void SaveState()
        {
            // Written only after the settings have been fetched or loaded and a state table
            // exists, so saving never triggers the metadata call.
            if (initProps != null && DataSource != null && DataSource.State != null)
                DataSource.State[keyInit] = initProps;
            base.SaveState();
        }

        private string keyInit
        {
            // Built from the base class's key, so resources with different keys keep separate
            // entries in one state table.
            get { return key + "MapResourceInit"; }
        }

        /// <summary>
        /// Lazy lookup order: the cached instance, then props saved in the data source state, then
        /// the imagery service's metadata.
        /// </summary>
        internal RequiresInitProps InitProps
        {
            get
            {
                // A value of another type under the key becomes null through the as-cast and falls
                // through to a fresh fetch.
                if (initProps == null)
                {
                    if (DataSource != null && DataSource.State != null)
                        initProps = DataSource.State[keyInit] as RequiresInitProps;
                    if (initProps == null)
                        initProps = new RequiresInitProps(this);
                }
                return initProps;
            }
        }

        /// <summary>
        /// The tile address template and its subdomains, from the imagery metadata of the map style
        /// and culture.
        /// </summary>
        [Serializable]
        internal class RequiresInitProps
        {
            public string UriTemplate;
            public string[] ImageUriSubdomains;

            public RequiresInitProps(MapResource mr)
            {
                string mapStyle;
                CultureInfo culture;
                bool staging;
                FromResourceDefinition(mr.ResourceDefinition, out mapStyle, out culture, out staging);

                BasicHttpBinding_IImageryServiceProxy client = new BasicHttpBinding_IImageryServiceProxy();
                // The client's default address is replaced only when UseStagingServer is set.
                if (mr.UseStagingServer)
                {
                    client.Url = "http://staging.dev.virtualearth.net/webservices/v1/imageryservice/imageryservice.svc";
                }
                // The token goes in the request's credentials. StyleSpecified is set to true
                // because XmlSerializer otherwise leaves the Style element out.
                ImageryMetadataRequest request = new ImageryMetadataRequest()
                                                 {
                                                   Credentials = new Credentials() { Token = mr.Token },
                                                   Culture = culture.Name,
                                                   Style = (MapStyle)Enum.Parse(typeof(MapStyle), mapStyle),
                                                   StyleSpecified = true
                                                 };
                // Only the first metadata result is read; the template and subdomains are taken
                // from it.
                ImageryMetadataResult result = client.GetImageryMetadata(request).Results[0];
                UriTemplate = result.ImageUri;
                ImageUriSubdomains = result.ImageUriSubdomains;
            }
        }
        #endregion

        /// <summary>
        /// A JavaScript function of (column, row, level) that returns the same tile address as
        /// TileFunctionality.Draw, through the helpers of the library's embedded script.
        /// </summary>
        public string GetJavaScriptMapMethod()
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // Each value is serialized as a JavaScript literal, so quotes inside the template,
            // subdomains or token cannot break the generated function. The doubled braces are
            // literal braces under string.Format.
            return string.Format("function(column, row, level) {{ return ESRI.ADF.Layers.VirtualEarth.getTileUrl({0}, {1}, {2}, column, row, level); }}",
                ser.Serialize(InitProps.UriTemplate), ser.Serialize(InitProps.ImageUriSubdomains), ser.Serialize(Token));
        }
    }
}
