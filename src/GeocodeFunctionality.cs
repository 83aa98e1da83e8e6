/*
 * Geocoding functionality that sends a single free-text "Location" query to a Virtual Earth
 * geocode web service proxy. It turns the replies into a DataTable of candidates, a single map
 * Point, or a list of address values. The constructor copies the score thresholds from the owning
 * GeocodeResource, and findAddressCandidates maps whichever threshold applies onto a Low, Medium
 * or High confidence filter. The service token and the staging-server flag are read from the
 * resource on every call, so Resource must hold a GeocodeResource. Initialize and Dispose only
 * toggle a flag, and LoadState and SaveState do nothing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using ESRI.ArcGIS.ADF.Web.Services.RestAPI;

using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
  using ESRI.ArcGIS.ADF.Web.Geocode;
  using ESRI.ArcGIS.ADF.Web.Geometry;

  /// <summary>
  /// Defines the set of functionality associated with Geocode Resource.
  /// </summary>
  [Serializable]
  public class GeocodeFunctionality : IGeocodeFunctionality
  {
    /// <summary>
    /// NonSerialized, so after binary deserialization this is null until a caller sets WebControl
    /// again.
    /// </summary>
    [NonSerialized]
    private System.Web.UI.WebControls.WebControl webControl;
    private string name = String.Empty;

    /// <summary>
    /// The resource reference is kept by binary serialization, so a deserialized functionality
    /// still reaches its token and staging flag.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    private IGISResource resource;
    /// <summary>
    /// False until Initialize runs; Dispose sets it back to false.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// The GeocodeFunctionality class constructor
    /// </summary>
    public GeocodeFunctionality() 
    {
    }

    /// <summary>
    /// The GeocodeFunctionality class constructor
    /// </summary>
    /// <param name="name">Geocode functionality name</param>
    /// <param name="resource">Geocode resource contaning this funcionality</param>
    public GeocodeFunctionality(string name, GeocodeResource resource)
    {
      this.name = name;
      // The resource must be non-null, because the next lines dereference it.
      this.resource = resource;
      // The thresholds are copied once, so later changes on the resource do not affect an existing
      // functionality.
      MinCandidateScore = resource.MinCandidateScore;
      MinMatchScore = resource.MinMatchScore;
      ShowAllCandidates = resource.ShowAllCandidates;
    }

    #region IGeocodeFunctionality Members

    /// <summary>
    /// Gets or Sets the Web Control that is associated with this GeocodeFunctionality
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public System.Web.UI.WebControls.WebControl WebControl
    {
      get
      {
        return webControl;
      }

      set
      {
        webControl = value;
      }
    }


    /// <summary>
    /// Gets or Sets the name of the GeocodeFunctionality
    /// </summary>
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


    /// <summary>
    /// Gets or Sets the GISResource associated with the GeocodeFunctionality
    /// </summary>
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


    /// <summary>
    /// Returns the initialized state of the resource.
    /// </summary>
    public bool Initialized
    {
      get
      {
        return initialized;
      }
    }


    /// <summary>
    /// Method that is used for restoring the functionality state.  Called prior to the Initialize method.
    /// </summary>
    public void LoadState()
    {
    } //LoadState

    /// <summary>
    /// A method to explicitly link dynamic resources to the actual resource
    /// and vice-versa.
    /// </summary>
    public void Initialize()
    {
      initialized = true;
    } // Initialize

    /// <summary>
    /// Method that is used for saving the functionality state. Called after Initialize.
    /// </summary>
    public void SaveState()
    {
    } //SaveState

    /// <summary>
    /// Marks the functionality as no longer initialized.
    /// </summary>
    public void Dispose()
    {
      initialized = false;
    } // Dispose

    /// <summary>
    /// To determine if a given operation is supported by this functionality
    /// </summary>
    /// <param name="operation">operation to check for</param>
    public bool Supports(string operation)
    {
      // Every operation name is reported as supported, including null or unknown names.
      return true;

    }

    #endregion


    /// <summary>
    /// Returns the geocode resource
    /// </summary>
    public GeocodeResource GeocodeResource
    {
      get
      {
        // The as cast yields null for any other resource type, and both service calls would then
        // fail when they read Token or UseStagingServer.
        return resource as GeocodeResource ;
      }

    }

    #region IGeocodeFunctionality Members


    /// <summary>
    /// This is the threshold used when ShowAllCandidates is true; MinMatchScore is used otherwise,
    /// and a value of -1 or lower sends no confidence filter.
    /// </summary>
    public int MinCandidateScore
    {
      get;
      set;
    }

    public int MinMatchScore
    {
      get;
      set;
    }

    public bool ShowAllCandidates
    {
      get;
      set;
    }

    #endregion

    #region IGeocodeFunctionality Members


    public List<Field> GetAddressFields()
    {
      // Only one input field is exposed, because findAddressCandidates reads nothing but the
      // AddressValue whose FieldID is "Location".
      List<ESRI.ArcGIS.ADF.Web.Geocode.Field> list = new List<ESRI.ArcGIS.ADF.Web.Geocode.Field>();
      ESRI.ArcGIS.ADF.Web.Geocode.Field field = new ESRI.ArcGIS.ADF.Web.Geocode.Field();
      field.AliasName = ResourceUtility.GetResourceString("LocationFieldAlias");
      field.Name = "Location";
      field.Description = ResourceUtility.GetResourceString("LocationFieldDescription");
      list.Add(field);
      return list;
    }

    public Dictionary<string, object> GetLocatorProperties()
    {
      // No locator properties are exposed, so callers get an empty dictionary rather than null.
      return new Dictionary<string, object>();
    }

    public DataTable FindAddressCandidates(List<AddressValue> address, bool includeOIDField, bool includeGeometryField)
    {
      return FindAddressCandidates(address, includeOIDField, includeGeometryField, null);
    }

    public DataTable FindAddressCandidates(List<AddressValue> address, bool includeOIDField, bool includeGeometryField, Dictionary<string, object> propMods)
    {
      // Passing -1 as maxCandidates leaves the result count unset, so the service applies its own
      // limit.
      return findAddressCandidates(address, includeOIDField, includeGeometryField, null, -1);
    }

    private DataTable findAddressCandidates(List<AddressValue> address, bool includeOIDField, bool includeGeometryField, Dictionary<string, object> propMods, int maxCandidates)
    {
      // A null list gives null rather than an empty table, and callers such as GeocodeAddress
      // check for that.
      if (address == null)
      {
        return null;
      }

      string query = null;
      // If several entries carry the "Location" FieldID, the last one wins; all other fields are
      // ignored.
      foreach (AddressValue value in address)
      {
        if (value.FieldID == "Location")
        {
          query = value.Value;
        }
      }
      // A missing or empty query returns null without calling the service.
      if (string.IsNullOrEmpty(query))
      {
        return null;
      }

      // Exactly one ConfidenceFilter is created so that Filters[0] exists for the threshold code
      // below.
      GeocodeRequest geocodeRequest = new GeocodeRequest()
                                      {
                                        Credentials = new ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services.Credentials()
                                                      {
                                                        Token = GeocodeResource.Token
                                                      },
                                        Query = query,
                                        Options = new GeocodeOptions()
                                                  {
                                                    Filters = new ConfidenceFilter[1] {new ConfidenceFilter()}
                                                  }
                                      };

      // Example: with ShowAllCandidates false and MinMatchScore 45, the threshold is 45, which
      // falls in the 31 to 60 band and gives Medium; 0 to 30 gives Low and anything above 60 gives
      // High.
      int threshold = ShowAllCandidates ? MinCandidateScore : MinMatchScore;
      if (threshold > -1)
      {
		if (threshold <= 30)
        {
          geocodeRequest.Options.Filters[0].MinimumConfidence = ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services.Confidence.Low;
        }
		else if (threshold <= 60)
        {
          geocodeRequest.Options.Filters[0].MinimumConfidence = ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services.Confidence.Medium;
        }
        else if (threshold > 60)
        {
          geocodeRequest.Options.Filters[0].MinimumConfidence = ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services.Confidence.High;
        }
        // Without this Specified flag, the generated proxy's serializer leaves MinimumConfidence
        // out of the request.
        geocodeRequest.Options.Filters[0].MinimumConfidenceSpecified = true;
      }

      // Only a positive cap is sent; GeocodeAddress passes 1, so the service returns at most one
      // candidate.
      if (maxCandidates > 0)
      {
        geocodeRequest.Options.Count = maxCandidates;
        geocodeRequest.Options.CountSpecified = true;
      }

      // The proxy keeps its built-in endpoint unless the resource asks for the staging server.
      BasicHttpBinding_IGeocodeServiceProxy client = new BasicHttpBinding_IGeocodeServiceProxy();
      if (GeocodeResource.UseStagingServer)
      {
        client.Url = "http://staging.dev.virtualearth.net/webservices/v1/geocodeservice/GeocodeService.svc";
      }

      // The call is synchronous, and any service or network exception reaches the caller without
      // being caught.
      GeocodeResponse geocodeResponse = client.Geocode(geocodeRequest);

      // The ten text columns are always created in this order, and the captions below address them
      // by index 0 to 9, so adding or reordering a column means updating both lists.
      DataTable table = new DataTable();
      table.Columns.Add(new DataColumn("FormattedAddress", typeof(string)));
      table.Columns.Add(new DataColumn("AddressLine", typeof(string)));
      table.Columns.Add(new DataColumn("Locality", typeof(string)));
      table.Columns.Add(new DataColumn("AdminDistrict", typeof(string)));
      table.Columns.Add(new DataColumn("PostalCode", typeof(string)));
      table.Columns.Add(new DataColumn("CountryRegion", typeof(string)));
      table.Columns.Add(new DataColumn("District", typeof(string)));
      table.Columns.Add(new DataColumn("PostalTown", typeof(string)));
      table.Columns.Add(new DataColumn("CalculationMethod", typeof(string)));
      table.Columns.Add(new DataColumn("Confidence", typeof(string)));
      table.Columns[0].Caption = ResourceUtility.GetResourceString("Geocode_FormattedAddress");
      table.Columns[1].Caption = ResourceUtility.GetResourceString("Geocode_AddressLine");
      table.Columns[2].Caption = ResourceUtility.GetResourceString("Geocode_Locality");
      table.Columns[3].Caption = ResourceUtility.GetResourceString("Geocode_AdminDistrict");
      table.Columns[4].Caption = ResourceUtility.GetResourceString("Geocode_PostalCode");
      table.Columns[5].Caption = ResourceUtility.GetResourceString("Geocode_CountryRegion");
      table.Columns[6].Caption = ResourceUtility.GetResourceString("Geocode_District");
      table.Columns[7].Caption = ResourceUtility.GetResourceString("Geocode_PostalTown");
      table.Columns[8].Caption = ResourceUtility.GetResourceString("Geocode_CalculationMethod");
      table.Columns[9].Caption = ResourceUtility.GetResourceString("Geocode_Confidence");
      // The geometry column is added only on request; the row loop below uses the same flag, so
      // rows never write to a missing column.
      if (includeGeometryField)
      {
        table.Columns.Add(new DataColumn("ADF Geometry", typeof(Point)));
      }

      // Each location of each result becomes its own row, with the result's address and confidence
      // repeated. Example: two results with three and one locations produce four rows.
      for (int i = 0; i < geocodeResponse.Results.Length; i++)
      {
        foreach (GeocodeLocation location in geocodeResponse.Results[i].Locations)
        {
          DataRow row = table.NewRow();
          GeocodeResult result = geocodeResponse.Results[i];
          row["FormattedAddress"] = result.Address.FormattedAddress;
          row["AddressLine"] = result.Address.AddressLine;
          row["Locality"] = result.Address.Locality;
          row["AdminDistrict"] = result.Address.AdminDistrict;
          row["PostalCode"] = result.Address.PostalCode;
          row["CountryRegion"] = result.Address.CountryRegion;
          row["District"] = result.Address.District;
          row["PostalTown"] = result.Address.PostalTown;
          row["Confidence"] = result.Confidence;
          row["CalculationMethod"] = location.CalculationMethod;
          if (includeGeometryField)
          {
            Point point = new Point(location.Longitude, location.Latitude);
            // The service returns longitude and latitude, so the point is projected to Web
            // Mercator to match the map's coordinates.
            row["ADF Geometry"] = Transform.GeographicToWebMercator(point);
          }

          table.Rows.Add(row);
        }
      }

      return table;
    }

    public Point GeocodeAddress(List<AddressValue> address)
    {
      return GeocodeAddress(address, null);
    }

    public Point GeocodeAddress(List<AddressValue> address, Dictionary<string, object> propMods)
    {
      // This asks for one candidate and includes geometry, so the first row, if there is one,
      // holds the point to return.
      DataTable table = findAddressCandidates(address, true, true, propMods, 1);
      if (table == null)
      {
        return null;
      }
      if (table.Rows == null)
      {
        return null;
      }
      // No candidates means no point: null is returned rather than an exception.
      if (table.Rows.Count < 1)
      {
        return null;
      }

      DataRow row = table.Rows[0];
      if (table.Columns["ADF Geometry"] == null)
      {
        return null;
      }
      // The as cast returns null if the cell holds anything other than a Point.
      return row["ADF Geometry"] as Point;
    }

    public List<AddressValue> ReverseGeocode(Point location, bool bReturnIntersection)
    {
      return ReverseGeocode(location, bReturnIntersection, null);
    }

    public List<AddressValue> ReverseGeocode(Point location, bool bReturnIntersection, Dictionary<string, object> propMods)
    {
      // The input is taken to be in Web Mercator and is converted back to longitude and latitude
      // for the service.
      Point point = Transform.WebMercatorToGeographic(location);
      // A point outside the Web Mercator range has no place, so no address is found.
      if (point == null)
      {
        return new List<AddressValue>();
      }

      // The Specified flags are set so the proxy's serializer actually sends the coordinates.
      ReverseGeocodeRequest geocodeRequest = new ReverseGeocodeRequest()
                                             {
                                               Credentials = new ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services.Credentials()
                                                             {
                                                               Token = GeocodeResource.Token
                                                             },
                                               Location = new ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Services.Location()
                                                          {
                                                            Longitude = point.X,
                                                            Latitude = point.Y,
                                                            LongitudeSpecified = true,
                                                            LatitudeSpecified = true
                                                          }
                                             };

      var client = new BasicHttpBinding_IGeocodeServiceProxy();
      if (GeocodeResource.UseStagingServer)
      {
        client.Url = "http://staging.dev.virtualearth.net/webservices/v1/geocodeservice/GeocodeService.svc";
      }
      // This is synchronous, like the forward geocode, and service errors are not caught.
      var geocodeResponse = client.ReverseGeocode(geocodeRequest);

      List<AddressValue> addrs = new List<AddressValue>();
      // Only the first result is used, and an empty reply yields an empty list rather than null.
      if (geocodeResponse.Results.Length > 0)
      {
        GeocodeResult result = geocodeResponse.Results[0];
        // These keys are output names for the reply and do not match the single "Location" input
        // field used for forward geocoding.
        addrs.Add(new AddressValue("DisplayName", result.DisplayName));
        addrs.Add(new AddressValue("AddressLine", result.Address.AddressLine));
        addrs.Add(new AddressValue("AdminDistrict", result.Address.AdminDistrict));
        addrs.Add(new AddressValue("CountryRegion", result.Address.CountryRegion));
        addrs.Add(new AddressValue("District", result.Address.District));
        addrs.Add(new AddressValue("Locality", result.Address.Locality));
        addrs.Add(new AddressValue("PostalCode", result.Address.PostalCode));
        addrs.Add(new AddressValue("PostalTown", result.Address.PostalTown));
        // Confidence is formatted as a string because AddressValue carries text values.
        addrs.Add(new AddressValue("Confidence", string.Format("{0}", result.Confidence)));
        addrs.Add(new AddressValue("FormattedAddress", result.Address.FormattedAddress));
      }

       return addrs;
    }

    #endregion
  }
}
