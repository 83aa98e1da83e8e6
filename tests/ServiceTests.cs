/*
 * Exercises the map service's data source through the calls a hosting application makes: listing
 * resources, offering configuration choices, creating resources and their functionalities, and
 * keeping tokens and properties in a caller-supplied state table. Most tests open a data source
 * with an account and password, create a resource from a JSON definition, and then ask it for
 * tile, contents or geocode functionality. The page test briefly installs a fake HttpContext and
 * clears it in a finally block, so the other tests always see no current request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;
using ESRI.ArcGIS.ADF.Web.Geocode;
using ESRI.ArcGIS.ADF.Web.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tasks that talk to the map service, run against its stand-in as the host runs them.
    /// </summary>
    public class ServiceTests : IClassFixture<MapService>
    {
        /// <summary>
        /// Both resource kinds are requested at once, so one discovery call returns the map styles
        /// and the geocode entries in a single tree.
        /// </summary>
        static readonly ResourceType[] Types = { ResourceType.Map, ResourceType.Geocode };

        /// <summary>
        /// Creates and initializes a resource, then checks that it supports the requested
        /// functionality before creating it. An unsupported type therefore fails on that assertion
        /// rather than on the cast. The third ResourceInfo argument is true only for map resources.
        /// </summary>
        static T Create<T>(GISDataSource dataSource, ResourceType type, string definition) where T : class, IGISFunctionality
        {
            IGISResource resource = dataSource.CreateResource(new ResourceInfo(definition, type, type == ResourceType.Map, true), "resource");
            resource.Initialize();
            Assert.True(resource.SupportsFunctionality(typeof(T)));
            return (T)resource.CreateFunctionality(typeof(T), "functionality");
        }

        /// <summary>
        /// Wraps the query in the single "Location" field, the only address field the geocode
        /// functionality reports.
        /// </summary>
        static List<AddressValue> Location(string query)
        {
            return new List<AddressValue> { new AddressValue("Location", query) };
        }

        [Fact]
        public void DiscoveryListsProductionOnlyForAnAccountThatMayUseIt()
        {
            string error;
            // With the first account and its correct password, discovery adds the Production
            // entry, and the default Road definition is written with Staging false.
            DataSourceInfoTree tree = MapService.Open("alice", "alice-secret").GetDataSourceInfo(Types, null, false, out error);
            Assert.Equal(new[] { "Road", "Aerial", "Aerial with labels", "Bing Maps (Staging)", "Bing Maps (Production)" }, tree.Nodes.Select(n => n.Text));
            Assert.Equal("{\"MapStyle\":\"Road\",\"Staging\":false}", tree.Nodes[0].Data.ResourceDefinition);

            // The second account and a wrong password for the first are both expected to get the
            // staging-only list rather than an error. In that list the Road definition switches to
            // Staging true.
            foreach (GISDataSource stagingOnly in new[] { MapService.Open("bob", "bob-secret"), MapService.Open("alice", "wrong") })
            {
                tree = stagingOnly.GetDataSourceInfo(Types, null, false, out error);
                Assert.Equal(new[] { "Road", "Aerial", "Aerial with labels", "Bing Maps (Staging)" }, tree.Nodes.Select(n => n.Text));
                Assert.Equal("{\"MapStyle\":\"Road\",\"Staging\":true}", tree.Nodes[0].Data.ResourceDefinition);
            }
        }

        [Fact]
        public void ConfigurationOffersProductionOnlyWhereTheAccountMayUseIt()
        {
            // The map definition asks for staging, which the ServiceType default reflects even
            // when Production is also offered.
            ResourceInfo map = new ResourceInfo(MapResource.ToResourceDefinition("Road", null, true), ResourceType.Map, true, true);
            Dictionary<string, UIParameter> parameters = MapService.Open("alice", "alice-secret").GetResourceConfigParameters(map);
            Assert.Contains("German (Germany)", parameters["Culture"].Choices);
            Assert.Equal("English (United States)", parameters["Culture"].DefaultValue);
            Assert.Equal(new[] { "Production", "Staging" }, parameters["ServiceType"].Choices);
            Assert.Equal("Staging", parameters["ServiceType"].DefaultValue);

            // The map's ServiceType choices depend on the account. A geocode resource offers both
            // services even to the account whose map choices are staging-only.
            Assert.Equal(new[] { "Staging" }, MapService.Open("bob", "bob-secret").GetResourceConfigParameters(map)["ServiceType"].Choices);
            ResourceInfo geocode = new ResourceInfo("", ResourceType.Geocode, false, true);
            Assert.Equal(new[] { "Production", "Staging" }, MapService.Open("bob", "bob-secret").GetResourceConfigParameters(geocode)["ServiceType"].Choices);
        }

        [Fact]
        public void TokenIsKeptInTheStateAndReadBack()
        {
            // The same Hashtable is passed to each data source so that state saved by one is read
            // by the next.
            Hashtable state = new Hashtable();
            GISDataSource dataSource = MapService.Open("bob", "bob-secret", state);
            IGISResource resource = dataSource.CreateResource(new ResourceInfo("{\"Staging\":true}", ResourceType.Geocode, false, true), "geocode");
            string token = ((GISResource)resource).Token;
            Assert.NotEmpty(token);
            // Assert.Same checks that repeated reads return the same string instance, so the token
            // is fetched once and then kept.
            Assert.Same(token, ((GISResource)resource).Token);
            resource.SaveState();
            Assert.Contains(token, state.Values.Cast<object>());
            // Saving puts the token among the state values together with exactly one nested table
            // that holds the definition's Staging flag.
            Assert.Equal(true, state.Values.OfType<Hashtable>().Single()["Staging"]);

            // A wrong password can't sign in: the token comes from the state.
            GISDataSource later = MapService.Open("bob", "wrong", state);
            // A wrong password can't sign in, so this token can only come from the shared state.
            // Without that state the same read throws.
            Assert.Equal(token, ((GISResource)later.CreateResource(new ResourceInfo("{\"Staging\":true}", ResourceType.Geocode, false, true), "geocode")).Token);
            Assert.ThrowsAny<Exception>(() => ((GISResource)MapService.Open("bob", "wrong").CreateResource(new ResourceInfo("{\"Staging\":true}", ResourceType.Geocode, false, true), "geocode")).Token);
        }

        [Fact]
        public void TileAddressComesFromTheImageryMetadata()
        {
            ITileFunctionality tile = Create<ITileFunctionality>(MapService.Open("alice", "alice-secret"), ResourceType.Map, MapResource.ToResourceDefinition("Road", new System.Globalization.CultureInfo("fr-FR"), false));
            string token = ((MapResource)tile.Resource).Token;
            // Column 5 (101), row 1 (001), level 2 gives the quadkey 103 and subdomain (2 + 5 + 1) % 4.
            Assert.Equal("http://ecn.t0.tiles.virtualearth.net/tiles/r103.png?g=1&mkt=fr-FR&token=" + token, tile.Draw("map", 5, 1, 2).Url);
            // Column 3 (011), row 5 (101), level 2 give the quadkey 213 and subdomain (2 + 3 + 5)
            // % 4 = 2, hence t2.
            Assert.Equal("http://ecn.t2.tiles.virtualearth.net/tiles/r213.png?g=1&mkt=fr-FR&token=" + token, tile.Draw("map", 3, 5, 2).Url);
            Assert.Equal(WebImageFormat.PNG32, tile.ImageFormat);

            tile = Create<ITileFunctionality>(MapService.Open("bob", "bob-secret"), ResourceType.Map, MapResource.ToResourceDefinition("Aerial", null, true));
            // Level 0 at column 0 and row 0 gives the one-digit quadkey 0 and subdomain t0. Aerial
            // tiles are JPEG, so the image format also changes.
            Assert.StartsWith("http://ecn.t0.tiles.virtualearth.net/tiles/a0.jpeg?g=1&mkt=en-US&token=", tile.Draw("map", 0, 0, 0).Url);
            Assert.Equal(WebImageFormat.JPG, tile.ImageFormat);
        }

        [Fact]
        public void ScriptAndContentsAreBuiltForThePageRequest()
        {
            GISDataSource dataSource = MapService.Open("alice", "alice-secret");
            IGISResource resource = dataSource.CreateResource(new ResourceInfo(MapResource.ToResourceDefinition("Road", null, false), ResourceType.Map, true, true), "Streets");
            ITileFunctionality tile = (ITileFunctionality)resource.CreateFunctionality(typeof(ITileFunctionality), "tile");
            IMapTocFunctionality toc = (IMapTocFunctionality)resource.CreateFunctionality(typeof(IMapTocFunctionality), "toc");
            string token = ((MapResource)resource).Token;

            // ASP.NET reads these two AppDomain values for the application path, which lets a Page
            // and HttpContext be built outside a hosted site.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            System.Web.UI.Page page = new System.Web.UI.Page();
            // The page is set as the request handler so that code asking the current context for
            // its page finds one.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/Default.aspx", ""), new HttpResponse(TextWriter.Null)) { Handler = page };
            try
            {
                // On an asynchronous request the tile URL generator inlines the URI template, the
                // four subdomains and the token. The script tag carries the getTileUrl function
                // inline.
                tile.WebControl = new ESRI.ArcGIS.ADF.Web.UI.WebControls.WebControl() { IsAsync = true };
                Assert.Contains("getTileUrl(\"http://ecn.{subdomain}.tiles.virtualearth.net/tiles/r{quadkey}.png?g=1&mkt=en-US&token={token}\", [\"t0\",\"t1\",\"t2\",\"t3\"], \"" + token + "\", column, row, level)", tile.UrlGeneratorJSFunction);
                Assert.Contains("getTileUrl: function (uriTemplate, subdomains, token, column, row, level)", ((IRequiresJavaScriptRegistration)tile).ScriptTag.InnerText);
                // The table of contents has a single entry named after the resource, "Streets".
                Assert.Equal("Streets", toc.GetMapContents("map", WebImageFormat.PNG32, false, true).Single().Name);

                // On a full page load the script tag points at the script served as a web resource.
                ITileFunctionality loaded = (ITileFunctionality)resource.CreateFunctionality(typeof(ITileFunctionality), "loaded");
                // With a page and no async flag, the script tag gives a URL instead of inline
                // text.
                loaded.WebControl = new ESRI.ArcGIS.ADF.Web.UI.WebControls.WebControl() { Page = page };
                string url = ((IRequiresJavaScriptRegistration)loaded).ScriptTag.Url;
                // The query string after '?' is passed to a new request for that URL.
                // AssemblyResourceLoader must then serve it as JavaScript, which shows the URL
                // names a real embedded resource.
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/" + url, url.Substring(url.IndexOf('?') + 1)), new HttpResponse(TextWriter.Null));
                ((IHttpHandler)new System.Web.Handlers.AssemblyResourceLoader()).ProcessRequest(HttpContext.Current);
                Assert.Equal("text/javascript", HttpContext.Current.Response.ContentType);
            }
            finally
            {
                // Clearing the context keeps the fake request from leaking into later assertions
                // and other tests.
                HttpContext.Current = null;
            }
            // Outside a web request the contents are the same.
            Assert.Equal("Streets", toc.GetMapContents("map", WebImageFormat.PNG32, false, true).Single().Name);

            // The props are saved in the data source state and restored from it.
            tile.SaveState();
            // Both the functionality and its resource save into the data source's state.
            resource.SaveState();
            // The restored resource and functionality reuse the saved names "Streets" and "tile".
            // Their URL generator, token included, must match the saved one.
            IGISResource restored = dataSource.CreateResource(new ResourceInfo(MapResource.ToResourceDefinition("Road", null, false), ResourceType.Map, true, true), "Streets");
            Assert.Equal(tile.UrlGeneratorJSFunction, ((ITileFunctionality)restored.CreateFunctionality(typeof(ITileFunctionality), "tile")).UrlGeneratorJSFunction);
        }

        [Fact]
        public void CandidatesAreFilteredByConfidence()
        {
            // The staging geocode service is used with the second account.
            IGeocodeFunctionality geocode = Create<IGeocodeFunctionality>(MapService.Open("bob", "bob-secret"), ResourceType.Geocode, "{\"Staging\":true}");
            Assert.Equal("Location", geocode.GetAddressFields().Single().Name);

            DataTable table = geocode.FindAddressCandidates(Location("Tower"), true, true);
            // With the default score both matches come back in order, Medium before Low.
            Assert.Equal(new[] { "Tower Bridge Rd", "5 Avenue Anatole France" }, table.Rows.Cast<DataRow>().Select(r => (string)r["AddressLine"]));
            Assert.Equal(new object[] { "Medium", "Low" }, table.Rows.Cast<DataRow>().Select(r => r["Confidence"]));
            Assert.Equal("Formatted Address", table.Columns[0].Caption);
            // Column 0 is the formatted address and column 9 the confidence, so the table has at
            // least ten columns.
            Assert.Equal("Confidence", table.Columns[9].Caption);

            // 31 to 60 asks for Medium or better.
            geocode.MinMatchScore = 50;
            // Raising the score drops the Low match and leaves only Tower Bridge Rd.
            Assert.Equal("Tower Bridge Rd", (string)geocode.FindAddressCandidates(Location("Tower"), true, true).Rows.Cast<DataRow>().Single()["AddressLine"]);

            Point point = geocode.GeocodeAddress(Location("Eiffel Tower"));
            // Coordinates are in Web Mercator metres and compared to one decimal place.
            Assert.Equal(255422.57, point.X, 1);
            Assert.Equal(6250868.90, point.Y, 1);
            // An empty query returns null from both methods rather than an empty result.
            Assert.Null(geocode.FindAddressCandidates(Location(""), true, true));
            Assert.Null(geocode.GeocodeAddress(Location("")));
        }

        [Fact]
        public void ReverseGeocodeGivesTheNearestPlace()
        {
            // An empty definition is accepted for a geocode resource with the first account.
            IGeocodeFunctionality geocode = Create<IGeocodeFunctionality>(MapService.Open("alice", "alice-secret"), ResourceType.Geocode, "");
            // Near Big Ben (51.5007, -0.1246) in Web Mercator.
            List<AddressValue> address = geocode.ReverseGeocode(new Point(-13870, 6710230), false);
            // Fields are looked up by FieldID, and each expected ID appears exactly once.
            Assert.Equal("Big Ben", address.Single(a => a.FieldID == "DisplayName").Value);
            Assert.Equal("London", address.Single(a => a.FieldID == "Locality").Value);
            // The formatted address joins district, city, region, postcode and country.
            Assert.Equal("Westminster, London, England SW1A 0AA, United Kingdom", address.Single(a => a.FieldID == "FormattedAddress").Value);
            // East of the map's edge there is no place.
            Assert.Empty(geocode.ReverseGeocode(new Point(25000000, 0), false));
        }
    }
}
