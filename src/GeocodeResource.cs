namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
	using System;
	using ESRI.ArcGIS.ADF.Web.DataSources;

    /// <summary>
	/// The IGeocodeResource interface allows an applications to communicate to geocoding services by encapsulating 
    /// information about the geocoding service's definition, establishing a connection to 
    /// the geocoding service, and determining what operations are supported.
	/// </summary>

	[Serializable]
	public class GeocodeResource : GISResource, IGeocodeResource

	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodeResource"/> class.
		/// </summary>
		public GeocodeResource()
		{
		}

		#region Ctor



		/// <summary>
		/// Initializes a new instance of the <see cref="GeocodeResource"/> class.
		/// </summary>
		public GeocodeResource(string name, GISDataSource dataSource)
		{
			this.Name = name;
			this.DataSource = dataSource;
        }

        #endregion

        #region properties
        /// <summary>
        /// Not range-checked here; unset values are 0.
        /// </summary>
        public int MinCandidateScore { get; set; }
        public int MinMatchScore { get; set; }
        public bool ShowAllCandidates { get; set; }

        #endregion

		#region IFunctionalitySpecifier Members

		/// <summary>
		/// Returns a Boolean indicating whether or not this GISResource supports 
		///	this type of GISFunctionality.
		/// </summary>
		/// <param name="functionalityType"></param>
		/// <returns></returns>
		public override bool SupportsFunctionality(Type functionalityType)
		{
			// Matches only the exact IGeocodeFunctionality type; subtypes and other interfaces
			// report false.
			return ( functionalityType == typeof(IGeocodeFunctionality) );
		}

		/// <summary>
		/// Creates a specific implementation of this GISFunctionality that is ready for 
		/// transformation by a IGISTransformation
		/// </summary>
		/// <param name="functionalityType"></param>
		/// <param name="functionalityName"></param>
		/// <returns></returns>
		public override IGISFunctionality CreateFunctionality(Type functionalityType, string functionalityName)
		{
			if (functionalityType == typeof(IGeocodeFunctionality))
				return new GeocodeFunctionality(functionalityName, this);
			// Every unsupported type returns null, in line with SupportsFunctionality.
			return null;
		}

		#endregion

        internal static string ToResourceDefinition(bool useStaging)
        {
            // A resource without staging has an empty definition. With staging on, the only
            // content is a small JSON object holding the flag.
            return useStaging ? "{\"Staging\":true}" : string.Empty;
        }
	}
}
