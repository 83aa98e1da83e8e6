// The example program does the host's part, and no more: it creates the data source as the host
// does, runs one of the plug-in's tasks a command on the user's input and prints what comes back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;
using ESRI.ArcGIS.ADF.Web.Geocode;
using ESRI.ArcGIS.ADF.Web.Geometry;

namespace Example
{
    /// <summary>
    /// Main dispatches on the first argument to one static method per command. The discover,
    /// configure, tile, geocode and reverse commands pass the user and password to Open. Details
    /// calls Open itself with empty credentials, and edit needs no data source. Tile, geocode and
    /// reverse finish with Save, so each run ends by printing how many state entries were written.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Printed to standard error whenever the command word is unknown or an argument is
        /// missing. The capitalised words are the positional arguments that Main reads by index,
        /// starting at args[1].
        /// </summary>
        const string Usage = @"usage:
  discover USER PASSWORD
  details DEFINITION
  configure USER PASSWORD map|geocode DEFINITION [KEY=VALUE ...]
  tile USER PASSWORD DEFINITION COLUMN ROW LEVEL
  geocode USER PASSWORD DEFINITION QUERY
  reverse USER PASSWORD DEFINITION X Y
  edit datasource|identity|map|geocode [VALUE]";

        /// <summary>
        /// The edit command shows Windows Forms dialogs, and those need a single-threaded apartment
        /// on the main thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Exit codes are 0 once a command returns, 2 for usage problems, and 1 for any other
            // exception, whose message alone goes to standard error.
            try
            {
                // With no arguments the empty string falls to the default case, so args[0] is
                // never read out of range.
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "discover": Discover(Open(args[1], args[2])); break;
                    case "details": Details(args[1]); break;
                    case "configure": Configure(Open(args[1], args[2]), args); break;
                    // Column and row parse as long and level as int, in the current culture. A
                    // malformed number throws FormatException, which reaches the general catch and
                    // exits with 1.
                    case "tile": Tile(Open(args[1], args[2]), args[3], long.Parse(args[4]), long.Parse(args[5]), int.Parse(args[6])); break;
                    case "geocode": Geocode(Open(args[1], args[2]), args[3], args[4]); break;
                    // Coordinates parse with the invariant culture, so a decimal point is expected
                    // whatever the machine's locale; x is the first value and y the second.
                    case "reverse": Reverse(Open(args[1], args[2]), args[3], double.Parse(args[4], CultureInfo.InvariantCulture), double.Parse(args[5], CultureInfo.InvariantCulture)); break;
                    // The value is optional; without it the editor starts from null.
                    case "edit": Edit(args[1], args.Length > 2 ? args[2] : null); break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
                return 0;
            }
            catch (IndexOutOfRangeException)
            {
                // Reached both when an argument index runs past the end of args and when Edit
                // rejects an unknown kind with this same exception, so both print the usage text
                // and exit with 2.
                Console.Error.WriteLine(Usage);
                return 2;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// The data source as the host makes it: the definer's definition, the identity of the user
        /// name and password, initialized and given a new state.
        /// </summary>
        static GISDataSource Open(string user, string password)
        {
            // The data source definition is whatever the definer produces by default; the command
            // line supplies only the credentials.
            string definition = new ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.DataSourceDefinerWeb().Definition;
            // The credentials travel as the identity's string form. The domain is null here, which
            // Converter.FromIdentity writes as an empty value.
            GISDataSource dataSource = new GISDataSource("MapService", Converter.FromIdentity(new Identity(user, password, null)), definition);
            dataSource.Initialize();
            // An empty Hashtable is the starting state. MapResource.SaveState later writes its
            // fetched tile settings into the data source's state, and Save prints the size of the
            // state that SaveState returns.
            dataSource.LoadState(new Hashtable());
            return dataSource;
        }

        /// <summary>
        /// The resource is always named "resource" and is initialized before any functionality is
        /// created from it. The third ResourceInfo argument is true only for map resources.
        /// </summary>
        static IGISResource Create(GISDataSource dataSource, ResourceType type, string definition)
        {
            IGISResource resource = dataSource.CreateResource(new ResourceInfo(definition, type, type == ResourceType.Map, true), "resource");
            resource.Initialize();
            return resource;
        }

        static T Functionality<T>(IGISResource resource, string name) where T : class, IGISFunctionality
        {
            // Checking support first turns an unsupported type into a NotSupportedException naming
            // the interface, instead of the null that MapResource.CreateFunctionality returns for
            // types it does not know.
            if (!resource.SupportsFunctionality(typeof(T)))
                throw new NotSupportedException(typeof(T).Name);
            T functionality = (T)resource.CreateFunctionality(typeof(T), name);
            functionality.Initialize();
            // Adding the functionality to the resource's list is what lets Save reach it later and
            // call its SaveState.
            resource.Functionalities.Add(functionality);
            return functionality;
        }

        static void Discover(GISDataSource dataSource)
        {
            string error;
            // Only map and geocode resources are requested. A problem comes back as the out string
            // rather than an exception, so it is printed after whatever tree was returned.
            DataSourceInfoTree tree = dataSource.GetDataSourceInfo(new[] { ResourceType.Map, ResourceType.Geocode }, new WebResourceLocation(), false, out error);
            Console.WriteLine("{0} ({1})", tree.Text, tree.Data.DataSourceDefinition);
            foreach (TreeNode<ResourceInfo> node in tree.Nodes)
                Console.WriteLine("  {0} [{1}]: {2}", node.Text, node.Data.Type, node.Data.ResourceDefinition);
            if (error != null)
                Console.WriteLine("error: " + error);
        }

        /// <summary>
        /// No credentials are needed here. The same definition is described twice, once as a map
        /// resource and once as a geocode resource.
        /// </summary>
        static void Details(string definition)
        {
            ScriptTag[] scripts;
            GISDataSource dataSource = Open("", "");
            foreach (ResourceType type in new[] { ResourceType.Map, ResourceType.Geocode })
                Console.WriteLine("{0}: {1}", type, dataSource.GetResourceDetails(new ResourceInfo(definition, type, true, true), new WebResourceLocation(), out scripts));
        }

        static void Configure(GISDataSource dataSource, string[] args)
        {
            // Only the exact word geocode selects a geocode resource; any other kind is treated as
            // a map, and the third argument is true for maps, as in Create.
            ResourceInfo info = new ResourceInfo(args[4], args[3] == "geocode" ? ResourceType.Geocode : ResourceType.Map, args[3] != "geocode", true);
            Dictionary<string, UIParameter> parameters = dataSource.GetResourceConfigParameters(info);
            foreach (KeyValuePair<string, UIParameter> p in parameters)
                Console.WriteLine("{0} ({1}): {2}\n  choices: {3}", p.Key, p.Value.DisplayName, p.Value.DefaultValue, string.Join(" | ", p.Value.Choices));
            // Arguments from index 5 on are KEY=VALUE pairs. The text before the first '=' names a
            // parameter from the list just printed, and the rest replaces its default value. For
            // example, name=a=b sets parameter name to a=b. A key not in the list throws
            // KeyNotFoundException, which Main reports as an error.
            for (int i = 5; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                parameters[args[i].Substring(0, eq)].DefaultValue = args[i].Substring(eq + 1);
            }
            dataSource.ApplyResourceConfiguration(info, parameters);
            // Printed from info after the apply step, so it shows whatever definition that step
            // left there.
            Console.WriteLine("definition: " + info.ResourceDefinition);
        }

        static void Tile(GISDataSource dataSource, string definition, long column, long row, int level)
        {
            // All three functionalities come from this one resource before anything is drawn, and
            // Save later visits each of them through the resource's list.
            IGISResource resource = Create(dataSource, ResourceType.Map, definition);
            ITileFunctionality tile = Functionality<ITileFunctionality>(resource, "tile");
            IMapFunctionality map = Functionality<IMapFunctionality>(resource, "map");
            IMapTocFunctionality toc = Functionality<IMapTocFunctionality>(resource, "toc");
            Console.WriteLine("tile: " + tile.Draw("map", column, row, level).Url);

            // The script and the table of contents read the web request: a page's asynchronous postback.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The page is made the current handler, so code that looks for the executing page
            // finds one. The request has an empty file name and query string, and the response
            // writes to TextWriter.Null, so its output is discarded.
            System.Web.UI.Page page = new System.Web.UI.Page();
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(TextWriter.Null));
            HttpContext.Current.Handler = page;
            // Set after the context exists and before the image format, script function and script
            // tag are read below.
            tile.WebControl = new ESRI.ArcGIS.ADF.Web.UI.WebControls.WebControl() { IsAsync = true };
            Console.WriteLine("image format: " + tile.ImageFormat);
            Console.WriteLine("script function: " + tile.UrlGeneratorJSFunction);
            ScriptTag script = ((IRequiresJavaScriptRegistration)tile).ScriptTag;
            Console.WriteLine("script tag: {0} {1}\n{2}", script.Language, script.Type, script.InnerText);
            foreach (TocDataFrame frame in toc.GetMapContents("map", tile.ImageFormat, false, true))
                Console.WriteLine("data frame: " + frame.Name);
            // The context is cleared so the map calls below run with no current request.
            HttpContext.Current = null;

            // The tile's extent in Web Mercator: 2^(level + 1) tiles of 256 pixels a side.
            double size = 2 * 20037508.3427892 / Math.Pow(2, level + 1);
            // Columns count right from the left edge and rows count down from the top edge. At
            // level 0, size = 2 × 20037508.34 / 2 = 20037508.34, so column 0, row 0 spans x from
            // −20037508.34 to 0 and y from 0 to 20037508.34, the north-west quarter.
            Envelope extent = new Envelope(-20037508.3427892 + column * size, 20037508.3427892 - (row + 1) * size,
                -20037508.3427892 + (column + 1) * size, 20037508.3427892 - row * size);
            // GetScale receives this extent together with the 256 × 256 pixel size of one tile.
            Console.WriteLine("scale at {0} dpi: {1}", map.DisplaySettings.ImageDescriptor.Dpi, map.GetScale(extent, 256, 256));
            Console.WriteLine("spatial reference: " + map.SpatialReference.WKID);
            string[] layerIDs, layerNames;
            map.GetLayers(out layerIDs, out layerNames);
            Console.WriteLine("layers: " + layerIDs.Length);
            Save(dataSource, resource);
        }

        static void Geocode(GISDataSource dataSource, string definition, string query)
        {
            IGISResource resource = Create(dataSource, ResourceType.Geocode, definition);
            IGeocodeFunctionality geocode = Functionality<IGeocodeFunctionality>(resource, "geocode");
            foreach (Field field in geocode.GetAddressFields())
                Console.WriteLine("field: {0} ({1}): {2}", field.Name, field.AliasName, field.Description);
            // The whole query goes into a single field named Location rather than being split
            // across the fields listed above.
            List<AddressValue> address = new List<AddressValue> { new AddressValue("Location", query) };
            DataTable table = geocode.FindAddressCandidates(address, true, true);
            // A null table prints as no candidates. Otherwise every column of every row is printed
            // under its caption.
            if (table == null)
                Console.WriteLine("candidates: none");
            else
            {
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine("candidate:");
                    foreach (DataColumn column in table.Columns)
                    {
                        // The as-cast leaves any non-Point value, including DBNull, to its own
                        // string form; Point values print as X, Y.
                        Point p = row[column] as Point;
                        Console.WriteLine("  {0}: {1}", column.Caption, p != null ? p.X + ", " + p.Y : row[column]);
                    }
                }
            }
            // The same address list is sent a second time for a single best match, which can be
            // null.
            Point point = geocode.GeocodeAddress(address);
            Console.WriteLine("best match: " + (point == null ? "none" : point.X + ", " + point.Y));
            Save(dataSource, resource);
        }

        static void Reverse(GISDataSource dataSource, string definition, double x, double y)
        {
            IGISResource resource = Create(dataSource, ResourceType.Geocode, definition);
            IGeocodeFunctionality geocode = Functionality<IGeocodeFunctionality>(resource, "geocode");
            List<AddressValue> address = geocode.ReverseGeocode(new Point(x, y), false);
            foreach (AddressValue value in address)
                Console.WriteLine("{0}: {1}", value.FieldID, value.Value);
            if (address.Count == 0)
                Console.WriteLine("address: none");
            Save(dataSource, resource);
        }

        /// <summary>
        /// Saves bottom up: each functionality first, then the resource, then the data source. The
        /// count printed is the number of entries in the table that the data source's SaveState
        /// returns.
        /// </summary>
        static void Save(GISDataSource dataSource, IGISResource resource)
        {
            foreach (IGISFunctionality functionality in resource.Functionalities)
                functionality.SaveState();
            resource.SaveState();
            Console.WriteLine("state: {0} entries", dataSource.SaveState().Count);
        }

        /// <summary>
        /// What the design-time host does for a property: the editor dialog by its type name,
        /// Initialize with the current value, ShowDialog, and Value once OK is pressed.
        /// </summary>
        static void Edit(string which, string value)
        {
            string name;
            switch (which)
            {
                case "datasource": name = "VirtualEarthServiceDataSourceDefinitionEditorForm"; break;
                case "identity": name = "VirtualEarthServiceIdentityEditorForm"; break;
                case "map": name = "VirtualEarthServiceMapResourceDefinitionEditorForm"; break;
                case "geocode": name = "VirtualEarthServiceGeocodeResourceDefinitionEditorForm"; break;
                // An unknown kind throws IndexOutOfRangeException, so that Main's handler prints
                // the usage text and exits with 2.
                default: throw new IndexOutOfRangeException();
            }
            // Editor types are looked up by full name in the assembly that holds GISDataSource.
            // The true argument makes an unknown name throw TypeLoadException instead of returning
            // null.
            Type type = typeof(GISDataSource).Assembly.GetType("ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService.Design." + name, true);
            // CreateInstance with nonPublic set to true also reaches a non-public parameterless
            // constructor. The using block disposes the form after the dialog closes.
            using (Form form = (Form)Activator.CreateInstance(type, true))
            {
                IDesignEditorForm editor = (IDesignEditorForm)form;
                // The first argument is null, and the current value is null when no VALUE was
                // given.
                editor.Initialize(null, value);
                DialogResult result = form.ShowDialog();
                Console.WriteLine("dialog: " + result);
                if (result == DialogResult.OK)
                    Console.WriteLine("value: " + editor.Value);
                // Printed whatever the dialog result, so it is printed even after Cancel.
                Console.WriteLine("property in use: {0}, default value: {1}", editor.PropertyInUse, editor.DefaultValue ?? "(none)");
            }
        }
    }
}
