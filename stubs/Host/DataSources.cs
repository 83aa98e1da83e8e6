// A plain stand-in for the host framework's data source, resource, functionality and discovery
// types; the host itself is not rebuilt here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using ESRI.ArcGIS.ADF.Web.Geocode;
using ESRI.ArcGIS.ADF.Web.Geometry;

namespace ESRI.ArcGIS.ADF.Web.DataSources
{
    public interface IGISDataSource
    {
        string Identity { get; set; }
        Hashtable State { get; }
        void Initialize();
        void LoadState(Hashtable state);
        Hashtable SaveState();
    }

    public interface IDataSourceDiscovery
    {
        DataSourceInfoTree GetDataSourceInfo(ResourceType[] resourceTypes, WebResourceLocation webResourceLocation, bool populateFolders, out string error);
        string GetResourceDetails(ResourceInfo resourceInfo, WebResourceLocation webResourceLocation, out ScriptTag[] scriptsRequiredByHtml);
        IGISResource CreateResource(ResourceInfo resourceInfo, string name);
        Dictionary<string, UIParameter> GetResourceConfigParameters(ResourceInfo resourceInfo);
        void ApplyResourceConfiguration(ResourceInfo resourceInfo, Dictionary<string, UIParameter> configParameters);
    }

    public interface IGISResource
    {
        string Name { get; set; }
        string ResourceDefinition { get; set; }
        IGISDataSource DataSource { get; set; }
        GISFunctionalityCollection Functionalities { get; set; }
        void Initialize();
        bool SupportsFunctionality(Type functionalityType);
        IGISFunctionality CreateFunctionality(Type functionalityType, string functionalityName);
        void SaveState();
    }

    public interface IMapResource : IGISResource
    {
    }

    public interface IGeocodeResource : IGISResource
    {
    }

    public interface IGISFunctionality
    {
        System.Web.UI.WebControls.WebControl WebControl { get; set; }
        string Name { get; set; }
        IGISResource Resource { get; set; }
        void Initialize();
        void SaveState();
    }

    public interface IMapTocFunctionality : IGISFunctionality
    {
        TocDataFrame[] GetMapContents(string mapFunctionalityName, WebImageFormat format, bool useMimeData, bool showAllDataFrames);
    }

    public interface ITileFunctionality : IGISFunctionality
    {
        MapImage Draw(string mapFunctionalityName, long column, long row, int level);
        WebImageFormat ImageFormat { get; }
        string UrlGeneratorJSFunction { get; }
    }

    /// <summary>
    /// A functionality whose client-side script the host registers on the page.
    /// </summary>
    public interface IRequiresJavaScriptRegistration
    {
        ScriptTag ScriptTag { get; }
    }

    public interface IGeocodeFunctionality : IGISFunctionality
    {
        int MinCandidateScore { get; set; }
        int MinMatchScore { get; set; }
        bool ShowAllCandidates { get; set; }
        List<Field> GetAddressFields();
        DataTable FindAddressCandidates(List<AddressValue> address, bool includeOIDField, bool includeGeometryField);
        Point GeocodeAddress(List<AddressValue> address);
        List<AddressValue> ReverseGeocode(Point location, bool bReturnIntersection);
    }

    [Serializable]
    public class GISResourceCollection : List<IGISResource>
    {
    }

    [Serializable]
    public class GISFunctionalityCollection : List<IGISFunctionality>
    {
    }

    public enum ResourceType
    {
        Map,
        Geocode
    }

    /// <summary>
    /// Where the host serves its web resources from; the discovery calls hand it on unread.
    /// </summary>
    public class WebResourceLocation
    {
    }

    public enum DataSourceDiscoveryImage
    {
        DataSource,
        Map,
        Geocode
    }

    [Serializable]
    public class ResourceInfo
    {
        public ResourceInfo(string resourceDefinition, ResourceType type, bool hasDetails, bool isConfigurable)
        {
            ResourceDefinition = resourceDefinition;
            Type = type;
            HasDetails = hasDetails;
            IsConfigurable = isConfigurable;
        }

        public string ResourceDefinition { get; set; }
        public ResourceType Type { get; set; }
        public bool HasDetails { get; set; }
        public bool IsConfigurable { get; set; }
    }

    [Serializable]
    public class DataSourceInfo
    {
        public DataSourceInfo(string dataSourceDefinition, Identity identity, string dataSourceType)
        {
            DataSourceDefinition = dataSourceDefinition;
            Identity = identity;
            DataSourceType = dataSourceType;
        }

        public string DataSourceDefinition { get; set; }
        public Identity Identity { get; set; }
        public string DataSourceType { get; set; }
    }

    public class TreeNode<T>
    {
        public T Data { get; set; }
        public string Text { get; set; }
        public string CollapsedImage { get; set; }
        public string ExpandedImage { get; set; }
    }

    public class FolderNode<T> : TreeNode<T>
    {
    }

    /// <summary>
    /// The root node is the data source; its nodes are the resources it offers.
    /// </summary>
    public class DataSourceInfoTree : TreeNode<DataSourceInfo>
    {
        private List<TreeNode<ResourceInfo>> nodes = new List<TreeNode<ResourceInfo>>();

        public List<TreeNode<ResourceInfo>> Nodes
        {
            get { return nodes; }
        }
    }

    /// <summary>
    /// A value the host shows a user to configure a resource: DefaultValue holds the one chosen.
    /// </summary>
    [Serializable]
    public class UIParameter
    {
        public UIParameter(bool required, string displayName, string description, string defaultValue)
        {
            Required = required;
            DisplayName = displayName;
            Description = description;
            DefaultValue = defaultValue;
        }

        public bool Required { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public string[] Choices { get; set; }
    }

    public static class DataSourceDiscoveryUtility
    {
        /// <summary>
        /// The host serves its node pictures; this stand-in names the picture only.
        /// </summary>
        public static string GetImage(DataSourceDiscoveryImage image, WebResourceLocation webResourceLocation)
        {
            return image + ".png";
        }

        /// <summary>
        /// The host wraps the details in its own page layout; this stand-in hands them back as they are.
        /// </summary>
        public static string GetResourceDetails(IDataSourceDiscovery dataSource, ResourceInfo resourceInfo, string details,
            WebResourceLocation webResourceLocation, out ScriptTag[] scriptsRequiredByHtml)
        {
            scriptsRequiredByHtml = null;
            return details;
        }
    }
}

namespace ESRI.ArcGIS.ADF.Web.UI.WebControls
{
    /// <summary>
    /// The host's web control base; IsAsync is true during an asynchronous postback.
    /// </summary>
    public class WebControl : System.Web.UI.WebControls.WebControl
    {
        public bool IsAsync { get; set; }
    }

    /// <summary>
    /// The host's base for the control that gives a data source's definition.
    /// </summary>
    public abstract class DataSourceDefinerWeb
    {
        public abstract string Definition { get; set; }
    }
}
