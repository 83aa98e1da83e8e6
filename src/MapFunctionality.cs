/*
 * Map functionality for this data source's map resource that supports little beyond scale
 * calculation. Most state and layer operations throw NotSupportedException, GetLayers reports no
 * layers and Supports returns false for every operation. Display settings and spatial reference
 * are read from and written to the owning MapResource, except that with MaintainsState on
 * DisplaySettings works on a private clone. MapResource is Resource cast to MapResource, so a
 * resource of another type makes those pass-throughs return null or ignore writes. GetScale treats
 * the extent as Web Mercator meters and derives a map scale from the latitude at its centre.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.Geometry;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using WebControl = System.Web.UI.WebControls.WebControl;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    [Serializable]
    public class MapFunctionality : ESRI.ArcGIS.ADF.Web.IMapFunctionality, IGISFunctionality
    {
        /// <summary>
        /// NonSerialized keeps the web control out of binary serialization; after deserialization
        /// it is null until set again.
        /// </summary>
        [NonSerialized]
        private WebControl _webControl;

        public MapFunctionality(string name, MapResource resource)
        {
            this.name = name;
            this.resource = resource;
        }

        public MapFunctionality()
        {
        }

        bool maintainsState = false;
        public bool MaintainsState
        {
            get
            {
                return this.maintainsState;
            }
            set
            {
                this.maintainsState = value;
            }
        }

        /// <summary>
        /// Private copy, used only while MaintainsState is true.
        /// </summary>
        ESRI.ArcGIS.ADF.Web.DisplaySettings displaySettings = null;
        public ESRI.ArcGIS.ADF.Web.DisplaySettings DisplaySettings
        {
            get
            {
                // With MaintainsState the resource's settings are cloned once, on first read.
                // Later changes here do not reach the resource, and later changes to the resource
                // are not seen here.
                if (maintainsState)
                {
                    if (displaySettings == null)
                    {
                        displaySettings = (ESRI.ArcGIS.ADF.Web.DisplaySettings)this.MapResource.DisplaySettings.Clone();
                    }
                    return displaySettings;
                }

                if (this.MapResource != null)
                {
                    return this.MapResource.DisplaySettings;
                }

                return null;

            }
            set
            {
                // In maintain mode the value replaces only the local copy. Otherwise it is written
                // to the resource, and dropped when there is none.
                if (MaintainsState)
                {
                    this.displaySettings = value;
                    return;
                }

                if (this.MapResource != null)
                {
                    this.MapResource.DisplaySettings = value;
                }
            }
        }

        public void GetLayers(out string[] layerIDs, out string[] layerNames)
        {
            // Empty arrays rather than null, so callers can iterate without null checks.
            layerIDs = new string[0];
            layerNames = new string[0];
        }

        [System.Xml.Serialization.XmlIgnore]
        public WebControl WebControl
        {
            get { return _webControl; }
            set { _webControl = value; }
        }

        public ESRI.ArcGIS.ADF.Web.SpatialReference.SpatialReference SpatialReference
        {
            get
            {
                if (this.MapResource != null)
                {
                    return this.MapResource.SpatialReference;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (this.MapResource != null)
                {
                    this.MapResource.SpatialReference = value;
                }
            }
        }

		public double GetScale(Envelope extent, int mapWidth, int mapHeight)
		{
            // The centre Y in meters; the next lines turn it into a latitude.
            double centerY =  extent.YMin + extent.Height * .5;
            const double halfPi = 1.5707963267948966; // 90 in radians
            const double metersPerRadius = 6378137.0; 
            const double circumference = metersPerRadius * 2.0 * Math.PI; 
            // Inverse spherical Mercator. A centerY of 0 gives atan(1) = pi/4 and latitude 0, and
            // larger positive Y gives latitudes approaching 90 degrees.
            double latitude = halfPi - 2 * Math.Atan(Math.Exp((-1.0 * centerY) / metersPerRadius));
            double pixelRes = extent.Width / mapWidth;
            // Because circumference / worldWidthInPixels equals pixelRes, the next line reduces to
            // cos(latitude) times meters per pixel.
            double worldWidthInPixels = circumference / pixelRes;
            double res = Math.Cos(latitude)* 2.0 * Math.PI * metersPerRadius / worldWidthInPixels;
            // Example: a whole-world width of 40075016.7 m over 256 pixels gives about 156543 m
            // per pixel. At centre Y 0 with 96 dpi the scale is 156543 × 96 × 39.37 ≈ 5.92e8,
            // where 39.37 converts meters to inches.
            return res * this.DisplaySettings.ImageDescriptor.Dpi * 39.37;		}

        public Units Units
        {
            // Always reports meters, matching the Mercator coordinates GetScale assumes.
            get { return Units.Meters; }
        }

        public double Rotation
        {
            get { return double.NaN; }
        }

        public void GetStateFromDataSourceObjects()
        {
            // This and the state and layer members below all throw NotSupportedException, so
            // callers must not route those operations to this functionality.
            throw new NotSupportedException();
        }

        public void ApplyStateToDataSourceObjects()
        {
            throw new NotSupportedException();
        }

        public void ApplyStateToFunctionality()
        {
            throw new NotSupportedException();
        }

        public bool GetLayerVisibility(string layerID)
        {
            throw new NotSupportedException();
        }

        public void SetLayerVisibility(string layerID, bool visible)
        {
            throw new NotSupportedException();
        }

        public void GetVisibleScale(string layerID, out double minScale, out double maxScale)
        {
            throw new NotSupportedException();
        }

        public Dictionary<string, string> GetCopyrightText()
        {
            throw new NotSupportedException();
        }

        public MapImage DrawExtent(Envelope extentToDraw)
        {
            throw new NotSupportedException();
        }
        #region IGisFunctionality Members

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        private IGISResource resource;
        /// <summary>
        /// XmlIgnore keeps the resource out of XML output; after XML deserialization it is null
        /// until assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public IGISResource Resource
        {
            get
            {
                return resource;
            }
            set
            {
                resource = value;
            }
        }

        bool _initialized;
        public bool Initialized
        {
            get
            {
                return _initialized;
            }
        }

        public void Initialize()
        {
            _initialized = true;
        }

        public void LoadState()
        {
            
        }

        public void SaveState()
        {
            
        }

        public void Dispose()
        {
            _initialized = false;
        }

        public bool Supports(string operation)
        {
            // Returns false for any operation name.
            return false;
        }

        string key
        {
            get
            {
                return string.Format("{0}:{1}:{2}", this.GetType(), this.Name, MapResource.ResourceDefinition);
            }
        }
        #endregion

        #region Properties
        public MapResource MapResource
        {
            get
            {
                // The as cast yields null for a resource of another type, which the pass-through
                // members treat as having no resource.
                return this.resource as MapResource;
            }
        }

        #endregion
    }
}
