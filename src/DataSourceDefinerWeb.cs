using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;

namespace ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService
{
    /// <summary>
    /// Data source definer for the Virtual Earth service; its definition is fixed.
    /// </summary>
    public class DataSourceDefinerWeb : ESRI.ArcGIS.ADF.Web.UI.WebControls.DataSourceDefinerWeb
    {
        /// <summary>
        /// Gets DataSourceDefinition 
        /// </summary>
        public override string Definition
        {
            get
            {
                // Always returns the same definition; the setter drops any value assigned to it.
                return GISDataSource.VirtualEarthDataSourceName;
            }
            set
            {
            }
        }
    }
}
