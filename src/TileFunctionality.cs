// The embedded script that the script tag asks for; only a registered web resource is served.
[assembly: System.Web.UI.WebResource("ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Resources.JavaScript.ESRI.ADF.Layers.VirtualEarth.js", "text/javascript")]

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
	using System;
	using System.IO;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Reflection;
	using System.Drawing.Imaging;
	using System.Xml.Serialization;

    using ESRI.ArcGIS.ADF.Web;
	using ESRI.ArcGIS.ADF.Web.Geometry;
	using ESRI.ArcGIS.ADF.Web.DataSources;

	using ESRI.ArcGIS.ADF;
	using ESRI.ArcGIS.ADF.Web.UI.WebControls;
	using ESRI.ArcGIS.ADF.Web.Serialization;


	/// <summary>
	/// Summary description for TileFunctionality.
	/// </summary>
	[Serializable]
    public class TileFunctionality : ITileFunctionality, IRequiresJavaScriptRegistration
	{
		private IGISResource resource;
        /// <summary>
        /// Not serialized, so after state is restored it is null until the control assigns it
        /// again.
        /// </summary>
        [NonSerialized]
		private System.Web.UI.WebControls.WebControl _webControl;
		private bool _initialized = false;

		/// <summary>
		/// Stored in the data source state by SaveState, so every field must stay serializable.
		/// </summary>
		[Serializable]
		private class RequiresInitProps
		{
            public string urlGeneratorJSFunction = null;
            public ESRI.ArcGIS.ADF.Web.WebImageFormat webImageFormat;
			public ESRI.ArcGIS.ADF.Web.ScriptTag scriptTag;
			
            
			public RequiresInitProps()
			{
			}

			public RequiresInitProps(TileFunctionality tf)
			{
				this.initialize( tf );
				this.setupJavaScript(tf);
			}

			public static RequiresInitProps Restore(object o, TileFunctionality tf)
			{
				// restore the serialized object
				RequiresInitProps result = o as RequiresInitProps;
				if ( result != null )
				{
					result.setupJavaScript( tf );
				}
				return result;
			}

			private void initialize( TileFunctionality tf )
			{
                // Without a map resource, urlGeneratorJSFunction stays null and the format keeps
                // its default value.
                if (tf.MapResource != null)
                {
                    this.urlGeneratorJSFunction = tf.MapResource.GetJavaScriptMapMethod();
                    // The road style gets PNG32; every other style gets JPG.
                    MapResource.FromResourceDefinition(tf.MapResource.ResourceDefinition, out string mapStyle, out System.Globalization.CultureInfo culture, out bool staging);
                    if (MapResource.MapStyles[mapStyle].Equals(Design.ResourceUtility.GetResourceString("MapTypeRoad")))
                    {
                        this.webImageFormat = Web.WebImageFormat.PNG32;
                    }
                    else
                    {
                        this.webImageFormat = Web.WebImageFormat.JPG;
                    }
                }
			}

			private void setupJavaScript( TileFunctionality tf )
			{
				// The script tag is built only while a Page handles the current request; otherwise
				// it stays null.
				bool inPageRequest = ( System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Handler is System.Web.UI.Page );
				if ( inPageRequest )
				{
					string url = string.Empty;
					// script includes for JS in this control
					Type thisType = this.GetType();
					string resourceName = "ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Resources.JavaScript.ESRI.ADF.Layers.VirtualEarth.js";
					ESRI.ArcGIS.ADF.Web.UI.WebControls.WebControl wc = tf.WebControl as ESRI.ArcGIS.ADF.Web.UI.WebControls.WebControl;
					if ( wc != null )
					{
						// During an async request the script text is inlined from the embedded
						// resource instead of being referenced by a web resource URL.
						if ( !wc.IsAsync )
						{
							url = wc.Page.ClientScript.GetWebResourceUrl(thisType, resourceName );
							this.scriptTag = new ScriptTag( tf.ServiceUrl, "JavaScript", url, null, "text/javascript", null, null ) ;
						}
						else
						{
							string innerText = null;
							using(StreamReader s = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)))
							{
								innerText = s.ReadToEnd();
								s.Close();
							}
							this.scriptTag = new ScriptTag( tf.ServiceUrl, "JavaScript", null, innerText, "text/javascript", null, null );
						}																
					}
				}
			}
		}
		private RequiresInitProps initProps = null;
		private string name = string.Empty;

		public TileFunctionality( string name, MapResource resource )
		{
			this.name = name;
			this.resource = resource;
		}

		public TileFunctionality( ) : base()
		{
		}

		public MapResource MapResource
		{
			get
			{
				return this.resource as MapResource;
			}
		}
		
        public string UrlGeneratorJSFunction
        {
            get { return this.InitProps.urlGeneratorJSFunction; }
        }

        /// <summary>
		/// resource Url. 
		/// </summary>
		public string ServiceUrl
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets image format type. 
		/// </summary>
		public ESRI.ArcGIS.ADF.Web.WebImageFormat ImageFormat
		{
			get
			{
				return this.InitProps.webImageFormat;
			}
		}

		public ESRI.ArcGIS.ADF.Web.MapImage Draw(string mapFunctionalityName, long column, long row, int level)
		{
            // Picks the tile server from level + column + row, so neighbouring tiles spread across
            // the subdomains and a given tile always gets the same one. With 3 subdomains, level
            // 2, column 5, row 1: 8 % 3 = 2, the third subdomain. An empty subdomain array throws
            // DivideByZeroException.
            string subdomain = this.MapResource.InitProps.ImageUriSubdomains[(level + column + row) % this.MapResource.InitProps.ImageUriSubdomains.Length];

            // The template must hold the {token}, {quadkey} and {subdomain} placeholders. Any
            // placeholder it lacks is simply left out, and any other braces pass through
            // unchanged.
            string imageURI = this.MapResource.InitProps.UriTemplate
                .Replace("{token}", this.MapResource.Token)
                .Replace("{quadkey}", TileFunctionality.tileToQuadKey(column,row,level))
                .Replace("{subdomain}", subdomain);

			return new MapImage(imageURI, null);
		}

		/// <summary>
		/// Builds one quadkey digit per level, from the most significant bit down. Bit i of column
		/// adds 1 and bit i of row adds 2. Example: column 3 (011), row 5 (101), level 2 gives
		/// "213".
		/// </summary>
		private static string tileToQuadKey(long column, long row, int level) 
		{
		    /* from http://msdn.microsoft.com/en-us/library/bb259689.aspx
		     * A quadkey is a tile numbering system that has some special properties. Like a tile's XY 
		     * coordinates, its quadkey uniquely identifies the tile. Unlike XY coordinates, you can use 
		     * a quadkey to determine a tile's level of detail (or zoom level). You can also use a quadkey 
		     * to determine a tile's geographic location. By removing the last digit, the parent tile is 
		     * returned. Adding a one, two or three to the end "znm" - will return one of that tile's 
		     * child tiles respectively.Quadkeys are useful because you can aggregate data with a commonAs 
		     * you can see, key values that group similar values together on the number line are the same 
		     * for each tile.
		     * 
		     * 
		     * translated from javascript at http://msdn.microsoft.com/en-us/library/bb259689.aspx
		     */
		    string quadKey = "";
            // The incoming level is zero-based, so level 0 already yields a one-digit key.
            level += 1;
            for (int i = level; i > 0; i--)
            {
                int mask = 1 << (i - 1);
                int cell = 0;
                if ((column & mask) != 0)
                {
                    cell++;
                }
                if ((row & mask) != 0)
                {
                    cell += 2;
                }
                quadKey += cell;

            }
		    
		    return quadKey;
		}
		private string key
		{
			get
			{
                // Type, functionality name and resource definition together make the state key, so
                // functionalities with different names or map styles don't overwrite each other's
                // saved props.
                return string.Format("{0}:{1}:{2}", this.GetType(), this.Name, this.MapResource.ResourceDefinition);
            }
		}

		#region IGISFunctionality Members

		/// <summary>
		/// WebControl
		/// </summary>
		[XmlIgnore]
		public System.Web.UI.WebControls.WebControl WebControl
		{
			set
			{
				this._webControl = value;
			}
			get
			{
				return _webControl;
			}
		}

		/// <summary>
		/// Name of this functionality.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		/// <summary>
		/// GISResource 
		/// </summary>
		[XmlIgnore]
		public IGISResource Resource
		{
			get
			{
				return this.resource;
			}
			set
			{
				this.resource = value;
			}
		}

		/// <summary>
		/// Indicates that the ArcGIS functionality has already
		/// been initialized.
		/// </summary>
		public bool Initialized
		{
			get
			{
				return this._initialized;
			}
		}

		/// <summary>
		/// Loads the serialized state of this IGISFunctionality previously saved.
		/// </summary>
		public void LoadState()
		{
		}

		/// <summary>
		/// Serializes the state of this GISFunctionality
		/// </summary>
		public void SaveState()
		{			
			if (this.initProps != null)
			{
                // Nothing is saved until InitProps has been read at least once.
                this.resource.DataSource.State[this.key] = this.initProps;
			}
		}


		/// <summary>
		/// Initializes this functionality.
		/// </summary>
		public void Initialize()
		{
			// Only sets the flag; the real setup happens lazily in InitProps.
			this._initialized = true;
		}

		/// <summary>
		/// Lazy lookup order: the cached instance, then props saved in the data source state, then
		/// freshly computed ones. Every accessor below goes through here.
		/// </summary>
		private RequiresInitProps InitProps
		{
			get
			{
				if ( this.initProps == null )
				{
					if ( this.Resource.DataSource != null && this.Resource.DataSource.State != null)
					{
						object savedProps = this.Resource.DataSource.State[this.key];
						if ( savedProps != null )
						{
							// Only the script tag is rebuilt on restore. It depends on the current
							// request, while the URL function and image format are reused as
							// saved.
							this.initProps = RequiresInitProps.Restore( savedProps, this );
						}
					}

					if ( this.initProps == null )
					{
						this.initProps = new RequiresInitProps(this);
					}
				}
				return this.initProps;
			}
		}

		/// <summary>
		/// Dispose (anything that is not serializable)
		/// </summary>
		public void Dispose()
		{
			this._initialized = false;
		}

		#endregion
		/// <summary>
		/// Supports. Indicates whether an operation is supported.
		/// </summary>
		/// <param name="operation">operation.</param>
		public bool Supports(string operation)
		{
			return true;
		}
        public ESRI.ArcGIS.ADF.Web.ScriptTag ScriptTag
        {
            get
            {
                return this.InitProps.scriptTag;
            }
        }
	}
}
