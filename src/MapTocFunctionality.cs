using System;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.DataSources;
using WebControl = System.Web.UI.WebControls.WebControl;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
  /// <summary>
  /// Provides access to Virtual Earth bing.com/maps map resources.
  /// </summary>
  [Serializable]
  public class MapTocFunctionality : IMapTocFunctionality, IGISFunctionality
  {
    #region IMapTocFunctionality Members

    /// <summary>
    /// The resource is part of binary serialization but is skipped by XML serialization through the
    /// XmlIgnore on Resource.
    /// </summary>
    private IGISResource resource;
    /// <summary>
    /// Gets or sets its GIS resource.
    /// </summary>
    /// <value>The resource.</value>
    [XmlIgnore]
    public IGISResource Resource
    {
      get { return resource; }
      set { resource = value; }
    }

    /// <summary>
    /// This is null when Resource holds anything other than a MapResource.
    /// </summary>
    public MapResource MapResource
    {
      get { return resource as MapResource; }
    }

    /// <summary>
    /// The control is excluded from both binary and XML serialization. After session state is
    /// deserialized it is null until the host sets it again.
    /// </summary>
    [NonSerialized]
    private WebControl _webControl;
    /// <summary>
    /// Gets or sets its webcontrol.
    /// </summary>
    /// <value>The web control.</value>
    [XmlIgnore]
    public WebControl WebControl
    {
      get { return _webControl; }
      set { _webControl = value; }
    }

    private string name = String.Empty;

    /// <summary>
    /// Gets or sets the name of the functionality.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get { return name; }
      set { name = value; }
    }

    private bool _initialized; 
    /// <summary>
    /// Gets a value indicating whether this instance is initialized.
    /// </summary>
    /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
    public bool Initialized
    {
      get { return _initialized; }
    }
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="MapTocFunctionality"/> class.
    /// </summary>
    public MapTocFunctionality() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="MapTocFunctionality"/> class.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="resource">The resource.</param>
    public MapTocFunctionality(string name, MapResource resource)
    {
      this.name = name;
      this.resource = resource;
    }
    #endregion

    #region IMapTocFunctionality Members

    /// <summary>
    /// Layer visibility cannot be changed here. Supports reports true only for GetMapContents, so
    /// callers that check Supports first never reach this method.
    /// </summary>
    public void SetLayerVisibility(string mapFunctionalityName, object layerID, bool visible)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Gets the map contents.
    /// </summary>
    /// <param name="mapFunctionalityName">Name of the map functionality.</param>
    /// <param name="format">The format.</param>
    /// <param name="useMimeData">if set to <c>true</c> uses MIME data.</param>
    /// <param name="showAllDataFrames">if set to <c>true</c> shows all data frames.</param>
    /// <returns></returns>
    public TocDataFrame[] GetMapContents(
      string mapFunctionalityName,
      WebImageFormat format,
      bool useMimeData, bool showAllDataFrames)
    {
       // mapFunctionalityName is not used. Outside a web request there is no session to pass on.
       return GetMapContents(format, useMimeData, showAllDataFrames, HttpContext.Current == null ? null : HttpContext.Current.Session); 
    }

    /// <summary>
    /// Gets the map contents.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="useMimeData">if set to <c>true</c> [use MIME data].</param>
    /// <param name="showAllDataFrames">if set to <c>true</c> [show all data frames].</param>
    /// <param name="sessionState">State of the session.</param>
    /// <returns></returns>
    TocDataFrame[] GetMapContents(WebImageFormat format, bool useMimeData,
       bool showAllDataFrames, HttpSessionState sessionState)
    {      
      // Create return object
      TocDataFrame[] dfs = new TocDataFrame[1];

      // Create and add the Dataframe
      dfs[0] = new TocDataFrame();
      // The result always holds exactly one frame. Without a MapResource that frame keeps no name.
      if (MapResource == null) return dfs;
      dfs[0].Name = MapResource.Name;

      return dfs; 
    }
    #endregion

    #region IGISFunctionality Members

    /// <summary>
    /// This is an exact, case-sensitive match on the single supported operation.
    /// </summary>
    public bool Supports(string operation)
    {
      return operation == "GetMapContents";
    }

    /// <summary>
    /// Loads the state.
    /// </summary>
    public void LoadState()
    {
    }

    /// <summary>
    /// Initializes this instance.
    /// </summary>
    public void Initialize()
    {
      // Initialize and Dispose only toggle the flag; LoadState and SaveState keep no state.
      _initialized = true;
    }
    /// <summary>
    /// Saves the state.
    /// </summary>
    public void SaveState()
    {
    }
    /// <summary>
    /// Disposes this instance.
    /// </summary>
    public void Dispose()
    {
      _initialized = false;
    }
    #endregion

  }
}
