using System.Resources;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design
{
    /// <summary>
    /// Reads the library's strings from the resource that ships beside this class.
    /// </summary>
    internal static class ResourceUtility
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(ResourceUtility));

        public static string GetResourceString(string key)
        {
            return resourceManager.GetString(key);
        }
    }
}
