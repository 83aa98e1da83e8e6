using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Serialization;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
  /// <summary>
  /// Provides access to Virtual Earth service (Bing Maps) maps and geocoding.
  /// </summary>  
  [Serializable]
  public class GISDataSource : IGISDataSource, IDataSourceDiscovery
  {
    /// <summary>
    /// This display name is also the value returned by the definition editor form and the label of
    /// the geocode discovery nodes.
    /// </summary>
    internal const string VirtualEarthDataSourceName = "Bing Maps";
    internal const string VirtualEarthDataSourceType = "Microsoft Virtual Earth";
    internal static readonly string dataSourceType = "Microsoft Virtual Earth";

    /// <summary>
    /// The page is not binary serialized, so it is null after deserialization until reassigned.
    /// </summary>
    [NonSerialized]
    private System.Web.UI.Page page;
    /// <summary>
    /// SaveState returns this same Hashtable reference that LoadState received, not a copy. It is
    /// null until LoadState is called.
    /// </summary>
    private Hashtable m_state;

    private bool _initialized;

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="GISDataSource"/> class.
    /// </summary>
    public GISDataSource()
      : this(string.Empty, string.Empty, string.Empty)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GISDataSource"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="dataSourceDefinition">The data source definition.</param>
    public GISDataSource(string name, string dataSourceDefinition)
      : this(name, string.Empty, dataSourceDefinition)
    {
    }

    string name = string.Empty;
    string dataSourceDefinition = string.Empty;
    string identity = string.Empty;
    GISResourceCollection resources = new GISResourceCollection();

    /// <summary>
    /// Initializes a new instance of the <see cref="GISDataSource"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="identity">The identity.</param>
    /// <param name="dataSourceDefinition">The data source definition.</param>
    public GISDataSource(string name, string identity, string dataSourceDefinition)
    {
      this.name = name;
      this.identity = identity;
      this.dataSourceDefinition = dataSourceDefinition;
    }
    #endregion

    #region IGISDataSource Members

    /// <summary>
    /// Gets or sets the name of the data source.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    /// <summary>
    /// Gets or sets the data source definition of the data source.
    /// </summary>
    /// <value>The definition.</value>
    public string DataSourceDefinition
    {
      get { return dataSourceDefinition; }
      set { dataSourceDefinition = value; }
    }

    /// <summary>
    /// Gets or sets the identity of the data source.
    /// </summary>
    /// <value>The identity.</value>
    public string Identity
    {
      get { return identity;}
      set { identity = value;}
    }

    [System.Xml.Serialization.XmlIgnore]
    public System.Web.UI.Page Page
    {
      get { return page; }
      set { page = value; }
    }

    /// <summary>
    /// Gets or sets the resources.
    /// </summary>
    /// <value>The resources.</value>
    public GISResourceCollection Resources
    {
      get { return resources; }
      set { resources = value; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is initialized.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public bool Initialized
    {
      get { return _initialized; }
    }

    /// <summary>
    /// Loads the state.
    /// </summary>
    /// <param name="state">The state.</param>
    public void LoadState(Hashtable state)
    {
      m_state = state;
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public void Initialize()
    {
      _initialized = true;
    }
    /// <summary>
    /// Saves the state.
    /// </summary>
    /// <returns></returns>
    public Hashtable SaveState()
    {
      return m_state;
    }
    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
      _initialized = false;
    }

    [System.Xml.Serialization.XmlIgnore]
    public Hashtable State
    {
      get { return m_state; }
    }
                
    #endregion

    #region IDataSourceDiscovery Members

    /// <summary>
    /// Both overloads throw; discovery creates resources through the ResourceInfo overload.
    /// </summary>
    public string[] GetAvailableResourceDefinitions(Type resourceType)
    {
      throw new Exception(ResourceUtility.GetResourceString("DataSourceExceptionMethodOrOperationIsNotImplemented"));      
    }

    public IGISResource CreateResource(string resourceDefinition, string name)
    {
      throw new Exception(ResourceUtility.GetResourceString("DataSourceExceptionMethodOrOperationIsNotImplemented"));
    }

    /// <summary>
    /// Returns the available resources beneath the data source.
    /// </summary>
    /// <param name="resourceTypes">The resource types to query.</param>
    /// <param name="webResourceLocation">The web resource location.</param>
    /// <param name="populateFolders">if set to <see langword="true"/> then also populate the service folders.</param>
    /// <param name="error">An error message if there was an error, otherwise <see langword="null"/>.</param>
    /// <returns>A new instance of <see cref="DataSourceInfoTree"/> containing results of the query.</returns>
    public DataSourceInfoTree GetDataSourceInfo(
        ResourceType[] resourceTypes,WebResourceLocation webResourceLocation, bool populateFolders, out string error)
    {
      error = null;

      DataSourceInfoTree resourceList = new DataSourceInfoTree();

      // SupportsProduction builds a test resource and requests a token, so it runs once per call
      // here rather than once per map style or geocode node.
      bool supportsProduction = SupportsProduction();

      foreach (ResourceType  t in resourceTypes )
      {
        if (t == ResourceType.Map )
        {
          Dictionary<string, string>.KeyCollection keys = MapResource.MapStyles.Keys;

          foreach (string key in keys)
          {
            TreeNode<ResourceInfo> mapNode = new TreeNode<ResourceInfo>();
            // Staging is the inverse of production support, so accounts without production access
            // get staging map definitions. The null culture is passed on to ToResourceDefinition
            // as is.
            mapNode.Data = new ResourceInfo(MapResource.ToResourceDefinition(key, null, !supportsProduction), ResourceType.Map, true, true);
            mapNode.CollapsedImage = DataSourceDiscoveryUtility.GetImage(DataSourceDiscoveryImage.Map, webResourceLocation);
            mapNode.ExpandedImage = mapNode.CollapsedImage;
            mapNode.Text = MapResource.MapStyles[key];
            resourceList.Nodes.Add(mapNode);

            // Data source definition.
            DataSourceInfo dataSourceInfo  = new DataSourceInfo(DataSourceDefinition, ESRI.ArcGIS.ADF.Identity.FromString(this.Identity), dataSourceType);
            // The root node gets the same data source info on every pass. If no Map or Geocode
            // type is requested, or MapStyles is empty, the root keeps no Data or Text.
            resourceList.Data = dataSourceInfo;
            resourceList.Text = dataSourceType;
            resourceList.CollapsedImage = DataSourceDiscoveryUtility.GetImage(DataSourceDiscoveryImage.DataSource, webResourceLocation);
            resourceList.ExpandedImage =  resourceList.CollapsedImage;
          }
        }
        else if (t == ResourceType.Geocode )
        {
          TreeNode<ResourceInfo> geocodeNode = new TreeNode<ResourceInfo>();
          // The staging geocoder is always listed; the production one is added below only when
          // production is supported.
          geocodeNode.Data = new ResourceInfo(GeocodeResource.ToResourceDefinition(true), ResourceType.Geocode, false, true);
          geocodeNode.CollapsedImage = DataSourceDiscoveryUtility.GetImage(DataSourceDiscoveryImage.Geocode, webResourceLocation);
          geocodeNode.ExpandedImage = geocodeNode.CollapsedImage;
          geocodeNode.Text = string.Format("{0} ({1})", VirtualEarthDataSourceName, ResourceUtility.GetResourceString("Staging"));          
          resourceList.Nodes.Add(geocodeNode);

          DataSourceInfo dataSourceInfo = new DataSourceInfo(DataSourceDefinition, ESRI.ArcGIS.ADF.Identity.FromString(this.Identity), dataSourceType);
          resourceList.Data = dataSourceInfo;
          resourceList.Text = dataSourceType;
          resourceList.CollapsedImage = DataSourceDiscoveryUtility.GetImage(DataSourceDiscoveryImage.DataSource, webResourceLocation);
          resourceList.ExpandedImage = resourceList.CollapsedImage;

          if (supportsProduction)
          {
            geocodeNode = new TreeNode<ResourceInfo>();
            geocodeNode.Data = new ResourceInfo(GeocodeResource.ToResourceDefinition(false), ResourceType.Geocode, false, true);
            geocodeNode.CollapsedImage = DataSourceDiscoveryUtility.GetImage(DataSourceDiscoveryImage.Geocode, webResourceLocation);
            geocodeNode.ExpandedImage = geocodeNode.CollapsedImage;
            geocodeNode.Text = string.Format("{0} ({1})", VirtualEarthDataSourceName, ResourceUtility.GetResourceString("Production"));
            resourceList.Nodes.Add(geocodeNode);

            dataSourceInfo = new DataSourceInfo(DataSourceDefinition, ESRI.ArcGIS.ADF.Identity.FromString(this.Identity), dataSourceType);
            resourceList.Data = dataSourceInfo;
            resourceList.Text = dataSourceType;
            resourceList.CollapsedImage = DataSourceDiscoveryUtility.GetImage(DataSourceDiscoveryImage.DataSource, webResourceLocation);
            resourceList.ExpandedImage = resourceList.CollapsedImage;
          }
        }
      }

      return resourceList;
    }

    /// <summary>
    /// Any exception means no production support. That includes a null result from the "as" cast,
    /// which fails when the Identity is assigned.
    /// </summary>
    bool SupportsProduction()
    {
      // Try to create a map resource. If we can, it means we support a production map. If we get an exception it means this developer's
      // Bing Maps Account does not support production maps.
      bool result = false;
      try
      {
        GISDataSource ds = new GISDataSource("vetest", DataSourceDefinition);
        MapResource mapResource = ds.CreateResource(new ResourceInfo(MapResource.ToResourceDefinition(MapResource.DefaultMapStyle, null, false), ResourceType.Map, true, true), "vetestresource") as MapResource;
        // The two-argument constructor leaves Identity empty, so it is copied here before the
        // token request.
        mapResource.DataSource.Identity = this.Identity;
        result = mapResource.RefreshToken(15) != null;
      }
      catch // ignore errors
      {
        result = false;
      }

      return result;
    }

    /// <summary>
    /// This data source has no folders, so nothing is added and no error is reported.
    /// </summary>
    public void GetResourcesInFolder(FolderNode<ResourceInfo> folder, ResourceType[] resourceTypes,
        WebResourceLocation webResourceLocation, out string error)
    {
      error = null;
    }

    /// <summary>
    /// Gets the resource details for the given resource information.
    /// </summary>
    /// <param name="resourceInfo">The resource info.</param>
    /// <param name="webResourceLocation">The web resource location.</param>
    /// <param name="scriptsRequiredByHtml">Any scripts needed by the returned HTML string.</param>
    /// <returns></returns>
    public virtual string GetResourceDetails(ResourceInfo resourceInfo, WebResourceLocation webResourceLocation, out ScriptTag[] scriptsRequiredByHtml)
    {
      scriptsRequiredByHtml = null;

      if (resourceInfo.Type == ResourceType.Map)
      {
        // Parse resource definition
        string mapStyle = null;
        CultureInfo culture = null;
        bool staging;
        MapResource.FromResourceDefinition(resourceInfo.ResourceDefinition, out mapStyle, out culture, out staging);
        // An unknown style falls back to the default so that the MapStyles indexer below does not
        // throw KeyNotFoundException.
        if (!MapResource.MapStyles.ContainsKey(mapStyle))
          mapStyle = MapResource.DefaultMapStyle;

        // Generate resource details string
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("<p><b>{0}</b>&nbsp;{1}</p>", ResourceUtility.GetResourceString("MapStyle"), MapResource.MapStyles[mapStyle]);
        builder.AppendFormat("<p><b>{0}:</b><br/>{1}</p>", ResourceUtility.GetResourceString("SpatialReference"), "PROJCS[\"WGS_1984_Web_Mercator\",GEOGCS[\"GCS_WGS_1984_Major_Auxiliary_Sphere\",DATUM[\"D_WGS_1984_Major_Auxiliary_Sphere\",SPHEROID[\"WGS_1984_Major_Auxiliary_Sphere\",6378137.0,0.0]],PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Mercator\"],PARAMETER[\"False_Easting\",0.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",0.0],PARAMETER[\"Standard_Parallel_1\",0.0],UNIT[\"Meter\",1.0]]");
        // 20037508.3427892 is π × 6378137, half the equator length in meters, so the full extent
        // is a square centered on 0,0.
        builder.AppendFormat("<p><b>{0}:</b><br/>XMin: -{1}, YMin: -{1},<br/>XMax: {1}, YMax: {1}</p>", ResourceUtility.GetResourceString("FullExtent"), 20037508.3427892);
        return DataSourceDiscoveryUtility.GetResourceDetails(this, resourceInfo, builder.ToString(), webResourceLocation,
            out scriptsRequiredByHtml);
      }

      // Only map resources have details; every other type gets an empty string.
      return string.Empty;
    }

    /// <summary>
    /// Creates a resource based on the given information.
    /// </summary>
    /// <param name="resourceInfo">The resource info.</param>
    /// <param name="name">The name.</param>
    /// <returns></returns>
    public IGISResource CreateResource(ResourceInfo resourceInfo, string name)
    {
      IGISResource resource = null;

      // Types other than Map and Geocode return null.
      switch (resourceInfo.Type)
      {
        case ResourceType.Map:
          IMapResource mapResource = new MapResource(name, this);
          mapResource.ResourceDefinition = resourceInfo.ResourceDefinition;
          resource = mapResource;
          break;
        case ResourceType.Geocode:
          IGeocodeResource geocodeResource = new GeocodeResource(name, this);
          geocodeResource.ResourceDefinition = resourceInfo.ResourceDefinition;
          resource = geocodeResource;
          break;
      }

      return resource;
    }

    /// <summary>
    /// Gets a list of configuration parameters for the given resource.
    /// </summary>
    /// <param name="resourceInfo">The resource info.</param>
    /// <returns></returns>
    public Dictionary<string, UIParameter> GetResourceConfigParameters(ResourceInfo resourceInfo)
    {
      Dictionary<string, UIParameter> configParameters = new Dictionary<string, UIParameter>();
      if (resourceInfo.Type == ResourceType.Map)
      {
        string mapStyle;
        CultureInfo culture;
        bool mapStaging;
        MapResource.FromResourceDefinition(resourceInfo.ResourceDefinition, out mapStyle, out culture, out mapStaging);
        // The choices are display names, not culture codes; ApplyResourceConfiguration maps the
        // chosen name back to a culture through cultureDisplayNameToCulture.
        UIParameter cultureParameter = new UIParameter(true, ResourceUtility.GetResourceString("labelCulture.Text"), "", culture.DisplayName);

        List<CultureInfo> cultures = MapResource.GetKnownSupportedMapLabelCultures();
        // The resource's current culture is added when it is not a known label culture, so the
        // default value is always among the choices. The list is then sorted by display name.
        if (cultures.Find(c => c.Name == culture.Name) == null)
          cultures.Add(culture);
        cultures.Sort((c1, c2) => c1.DisplayName.CompareTo(c2.DisplayName));

        string[] cultureChoices = new string[cultures.Count];
        for (int i = 0; i < cultures.Count; i++)
          cultureChoices[i] = cultures[i].DisplayName;
        cultureParameter.Choices = cultureChoices;
        configParameters.Add("Culture", cultureParameter);

        UIParameter mapServiceTypeParameter = new UIParameter(true, ResourceUtility.GetResourceString("ServiceType"), "",
          mapStaging ? ResourceUtility.GetResourceString("Staging") : ResourceUtility.GetResourceString("Production"));
        // This probe runs on every configuration request. Without production support only Staging
        // is offered.
        if (SupportsProduction())
          mapServiceTypeParameter.Choices = new string[2] { ResourceUtility.GetResourceString("Production"), ResourceUtility.GetResourceString("Staging") };
        else
          mapServiceTypeParameter.Choices = new string[1] { ResourceUtility.GetResourceString("Staging") };
        configParameters.Add("ServiceType", mapServiceTypeParameter);
        return configParameters;
      }
      else if (resourceInfo.Type == ResourceType.Geocode)
      {
        bool staging;
        GISResource.FromResourceDefinition(resourceInfo.ResourceDefinition, out staging);

        UIParameter serviceTypeParameter = new UIParameter(true, ResourceUtility.GetResourceString("ServiceType"), "",
          staging ? ResourceUtility.GetResourceString("Staging") : ResourceUtility.GetResourceString("Production"));

        // Geocode resources always offer both service types without probing the account.
        serviceTypeParameter.Choices = new string[2] { ResourceUtility.GetResourceString("Production"), ResourceUtility.GetResourceString("Staging") };
        configParameters.Add("ServiceType", serviceTypeParameter);
        return configParameters;
      }

      // Other resource types have no configuration parameters.
      return null;
    }

    /// <summary>
    /// Gets a list of read-only information about the given resource.
    /// </summary>
    /// <param name="resourceInfo">The resource info.</param>
    /// <returns></returns>
    public Dictionary<string, string> GetResourceProperties(ResourceInfo resourceInfo)
    {
      return null;
    }

    /// <summary>
    /// Persists any changes made in the provided configParameters to the resourceInfo.
    /// </summary>
    /// <param name="resourceInfo">The resource info.</param>
    /// <param name="configParameters">The config parameters.</param>
    public void ApplyResourceConfiguration(ResourceInfo resourceInfo, Dictionary<string, UIParameter> configParameters)
    {

      if (resourceInfo.Type == ResourceType.Map)
      {


        // Both parameters must be present and non-null; otherwise the resource definition is left
        // unchanged.
        if (configParameters != null &&
            configParameters.ContainsKey("Culture") &&
            configParameters.ContainsKey("ServiceType"))
        {
          UIParameter cultureParameter = configParameters["Culture"];
          UIParameter mapServiceTypeParameter = configParameters["ServiceType"];
          if (cultureParameter != null && mapServiceTypeParameter != null)
          {
            string mapStyle;
            CultureInfo culture;
            bool mapStaging;
            MapResource.FromResourceDefinition(resourceInfo.ResourceDefinition, out mapStyle, out culture, out mapStaging);

            // If either value is empty, the definition is rebuilt from its own parsed style,
            // culture and staging flag.
            if (!string.IsNullOrEmpty(cultureParameter.DefaultValue) && !string.IsNullOrEmpty(mapServiceTypeParameter.DefaultValue))
            {
              // This compares against the localized text, so any value other than the current
              // "Staging" string means production.
              mapStaging = mapServiceTypeParameter.DefaultValue == ResourceUtility.GetResourceString("Staging");
              resourceInfo.ResourceDefinition = MapResource.ToResourceDefinition(mapStyle, cultureDisplayNameToCulture(cultureParameter.DefaultValue), mapStaging);
            }
            else
              resourceInfo.ResourceDefinition = MapResource.ToResourceDefinition(mapStyle, culture, mapStaging);
          }
        }
      }
      else if (resourceInfo.Type == ResourceType.Geocode)
      {
        if (configParameters != null &&
          configParameters.ContainsKey("ServiceType"))
        {
          UIParameter serviceTypeParameter = configParameters["ServiceType"];
          if (serviceTypeParameter != null)
          {
            bool staging;

            GISResource.FromResourceDefinition(
              resourceInfo.ResourceDefinition,
              out staging);

            if (!string.IsNullOrEmpty(serviceTypeParameter.DefaultValue))
            {
              // Only the exact localized "Staging" text selects staging; any other non-empty value
              // selects production.
              staging = serviceTypeParameter.DefaultValue == ResourceUtility.GetResourceString("Staging");
              resourceInfo.ResourceDefinition = GeocodeResource.ToResourceDefinition(
                staging);
            }
            else
            {
              resourceInfo.ResourceDefinition = GeocodeResource.ToResourceDefinition(
                staging);
            }
          }
        }
      }
    }

    /// <summary>
    /// This compares display names exactly and case-sensitively, and the first match among all
    /// cultures wins. When no name matches it returns en-US.
    /// </summary>
    private CultureInfo cultureDisplayNameToCulture(string name)
    {
      foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
      {
        if (culture.DisplayName.Equals(name))
          return culture;
      }

      return new CultureInfo("en-US");
    }
    
    #endregion
  }
}
