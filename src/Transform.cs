using System;
using ESRI.ArcGIS.ADF.Web.Geometry;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    /// <summary>
    /// Utility class for transforming between different reference systems/datums.
    /// Handles only global datum transformations, mainly between WGS84, Google Mercator and Web Mercator
    /// </summary>
    static class Transform
    {
        #region WKID
        /// <summary>
        /// WKID of Google Mercator / Web Mercator projected coordinate system
        /// see http://en.wikipedia.org/wiki/Spatial_Reference_System#WKID
        /// and http://spatialreference.org/ref/sr-org/7267/
        /// </summary>
        internal const int WKID = 102113;
        #endregion

        #region Helpers
        /// <summary>
        /// Since all angle calculations are done in radians, precalculate conversion for degrees to radians
        /// </summary>
        private const double radiansPrDegrees = Math.PI / 180;

        /// <summary>
        /// Conversion constant from radians to degrees
        /// </summary>
        private const double degreesPrRadians = 180.0 / Math.PI;

        /// <summary>
        /// Earth radius in meters as defined in WGS84
        /// see http://en.wikipedia.org/wiki/World_Geodetic_System
        /// </summary>
        private const double wgs84EarthRadius = 6378137.0; 
        #endregion

        #region Public methods
        /// <summary>
        /// Transforms point from Web Mercator/Google Mercator to WGS84
        /// </summary>
        /// <param name="mercatorPoint">Point in Web Mercator reference system (Google Mercator reference system)</param>
        /// <returns>Point in WGS84 reference system</returns>
        public static Point WebMercatorToGeographic(Point mercatorPoint)
        {
            // Only X is bounds-checked, against π × 6378137 ≈ 20037508.34; outside that range the
            // method returns null. Y is not checked.
            if ((mercatorPoint.X < -20037508.3427892) ||
              (mercatorPoint.X > 20037508.3427892))
              return null;

            double x = mercatorPoint.X;
            double y = mercatorPoint.Y;
            
            double longitudeRadians = x / wgs84EarthRadius;
            double longitudeDegrees = longitudeRadians * degreesPrRadians;

            // This wraps the angle into [-180, 180). For example x = 20037508.3427892 gives 180,
            // then floor(360/360) = 1, so the result is -180.
            double turns = Math.Floor((longitudeDegrees + 180.0) / 360.0);

            double longitude = longitudeDegrees - (turns * 360.0);

            // This is π/2 − 2·atan(e^(−y/R)). For example y = 0 gives π/2 − 2·(π/4) = 0.
            double latitude = 1.5707963267948966 - (2.0 * Math.Atan(Math.Exp((-1.0 * y) / wgs84EarthRadius)));

            latitude = latitude * degreesPrRadians;
            return new Point(longitude, latitude);
        }

        /// <summary>
        /// Transforms point from WGS84 to Web Mercator/Google Mercator
        /// </summary>
        /// <param name="geographicPoint">Point in WGS84 reference system</param>
        /// <returns>Point in Web Mercator reference system or NULL if latitude is > 90 or < -90</returns>
        public static Point GeographicToWebMercator(Point geographicPoint)
        {
            // Only Y is range-checked. An X outside ±180 still yields an X beyond ±20037508.34.
            if ((geographicPoint.Y < -90.0) || 
                (geographicPoint.Y > 90.0))
            {
                return null;
            }
            double longitudeRadians = geographicPoint.X * radiansPrDegrees;
            // For example X = 180 gives π × 6378137 ≈ 20037508.34.
            double x = wgs84EarthRadius * longitudeRadians;
            double latitudeRadians = geographicPoint.Y * radiansPrDegrees;
            // 3189068.5 is 6378137 / 2, so this equals R·ln(tan(π/4 + φ/2)). Y = 0 gives ln(1) =
            // 0, while Y = ±90 makes the log argument zero or infinite, giving an infinite Y.
            double y = 3189068.5 * Math.Log((1.0 + Math.Sin(latitudeRadians)) / (1.0 - Math.Sin(latitudeRadians)));

            return new Point(x, y);
        }
        #endregion
    }
}
