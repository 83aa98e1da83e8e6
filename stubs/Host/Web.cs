// A plain stand-in for the host framework's web types (images, scripts, display settings,
// geometry, geocoding values, design-time help); the host itself is not rebuilt here.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.Geometry;

namespace ESRI.ArcGIS.ADF.Web
{
    /// <summary>
    /// Holds plain values for images, scripts, map display settings, spatial references, geometry
    /// and geocoding; each is set through a constructor or property with no check on its argument,
    /// and DisplaySettings.Clone builds a new settings object that copies only the Dpi.
    /// </summary>
    public enum WebImageFormat
    {
        PNG8,
        PNG24,
        PNG32,
        JPG,
        GIF
    }

    public enum Units
    {
        Meters
    }

    [Serializable]
    public class ScriptTag
    {
        public ScriptTag(string key, string language, string url, string innerText, string type, string id, string charset)
        {
            Key = key;
            Language = language;
            Url = url;
            InnerText = innerText;
            Type = type;
            Id = id;
            Charset = charset;
        }

        public string Key { get; private set; }
        public string Language { get; private set; }
        public string Url { get; private set; }
        public string InnerText { get; private set; }
        public string Type { get; private set; }
        public string Id { get; private set; }
        public string Charset { get; private set; }
    }

    [Serializable]
    public class MapImage
    {
        public MapImage(string url, Envelope extent)
        {
            Url = url;
            Extent = extent;
        }

        public string Url { get; private set; }
        public Envelope Extent { get; private set; }
    }

    [Serializable]
    public class ImageDescriptor
    {
        private int dpi = 96;

        public int Dpi
        {
            get { return dpi; }
            set { dpi = value; }
        }
    }

    [Serializable]
    public class DisplaySettings : ICloneable
    {
        private ImageDescriptor imageDescriptor = new ImageDescriptor();

        public ImageDescriptor ImageDescriptor
        {
            get { return imageDescriptor; }
            set { imageDescriptor = value; }
        }

        public object Clone()
        {
            DisplaySettings copy = new DisplaySettings();
            copy.ImageDescriptor.Dpi = ImageDescriptor.Dpi;
            return copy;
        }
    }

    [Serializable]
    public class TocDataFrame
    {
        public string Name { get; set; }
    }

    public interface IMapFunctionality : IGISFunctionality
    {
        DisplaySettings DisplaySettings { get; set; }
        SpatialReference.SpatialReference SpatialReference { get; set; }
        double GetScale(Envelope extent, int mapWidth, int mapHeight);
        void GetLayers(out string[] layerIDs, out string[] layerNames);
    }

    /// <summary>
    /// What the host's design-time property editors ask of an editor dialog.
    /// </summary>
    public interface IDesignEditorForm
    {
        void Initialize(object contextInstance, object value);
        bool PropertyInUse { get; }
        object Value { get; }
        object DefaultValue { get; }
    }

    public static class VSUtility
    {
        /// <summary>
        /// Hands a help address to the host's help viewer; this stand-in writes it to the console.
        /// </summary>
        public static void DisplayMSHelp2(IServiceProvider serviceProvider, string helpUrl)
        {
            Console.WriteLine("Help: " + helpUrl);
        }
    }
}

namespace ESRI.ArcGIS.ADF.Web.SpatialReference
{
    [Serializable]
    public class SpatialReference
    {
        public SpatialReference(int wkid)
        {
            WKID = wkid;
        }

        public int WKID { get; set; }
    }
}

namespace ESRI.ArcGIS.ADF.Web.Geometry
{
    [Serializable]
    public class Point
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    [Serializable]
    public class Envelope
    {
        public Envelope(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }
        public double Width { get { return XMax - XMin; } }
        public double Height { get { return YMax - YMin; } }
    }
}

namespace ESRI.ArcGIS.ADF.Web.Geocode
{
    [Serializable]
    public class Field
    {
        public string Name { get; set; }
        public string AliasName { get; set; }
        public string Description { get; set; }
    }

    [Serializable]
    public class AddressValue
    {
        public AddressValue(string fieldID, string value)
        {
            FieldID = fieldID;
            Value = value;
        }

        public string FieldID { get; set; }
        public string Value { get; set; }
    }
}

namespace ESRI.ArcGIS.ADF.Web.Serialization
{
    // Imported by the plug-in with none of its types used; a namespace exists in a compiled
    // assembly only through a type, so this one holds a marker.
    internal static class NamespaceMarker
    {
    }
}

namespace ESRI.ArcGIS.ADF.Web.Services.RestAPI
{
    // Imported by the plug-in with none of its types used; see the marker above.
    internal static class NamespaceMarker
    {
    }
}
