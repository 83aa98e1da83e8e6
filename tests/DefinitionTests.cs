/*
 * These tests cover the library's rules that need no running map service. They check that a map
 * resource definition keeps its style, culture and staging flag through ToResourceDefinition and
 * FromResourceDefinition, and that bad input falls back to the defaults. They also check what
 * resource details show, how ApplyResourceConfiguration rewrites a definition, and how a map
 * functionality works out its scale. Each test gets its data source from the static
 * MapService.Open with empty credentials and never starts the service process.
 */
using System.Collections.Generic;
using System.Globalization;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.Web.DataSources;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;
using ESRI.ArcGIS.ADF.Web.Geometry;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tasks and rules that need no map service: definitions, resource details, configuration,
    /// map scale and settings.
    /// </summary>
    public class DefinitionTests
    {
        [Fact]
        public void MapDefinitionReadsBackWhatWasWritten()
        {
            // A definition that sets every value (Aerial, de-DE, staging) must read back as the
            // same three values.
            string definition = MapResource.ToResourceDefinition("Aerial", new CultureInfo("de-DE"), true);
            string style;
            CultureInfo culture;
            bool staging;
            MapResource.FromResourceDefinition(definition, out style, out culture, out staging);
            Assert.Equal("Aerial", style);
            Assert.Equal("de-DE", culture.Name);
            Assert.True(staging);
            // The resource reads the same staging flag from the definition.
            Assert.True(new MapResource("map", MapService.Open("", "")) { ResourceDefinition = definition }.UseStagingServer);

            // With a null culture the definition leaves out the Culture key, yet reading it back
            // still gives en-US, so en-US is the fallback for a missing culture.
            definition = MapResource.ToResourceDefinition("Road", null, false);
            Assert.DoesNotContain("Culture", definition);
            MapResource.FromResourceDefinition(definition, out style, out culture, out staging);
            Assert.Equal("en-US", culture.Name);
            Assert.False(staging);
        }

        [Fact]
        public void MissingOrMalformedDefinitionGivesTheDefaults()
        {
            // The four inputs are null, empty, text that is not JSON, and JSON with a number where
            // a style name belongs plus a culture name that does not exist. None of them may
            // throw: each must give the default style, en-US and no staging.
            foreach (string definition in new[] { null, "", "{not json", "{\"MapStyle\":7,\"Culture\":\"no-such-culture-xx\"}" })
            {
                string style;
                CultureInfo culture;
                bool staging;
                MapResource.FromResourceDefinition(definition, out style, out culture, out staging);
                Assert.Equal(MapResource.DefaultMapStyle, style);
                Assert.Equal("en-US", culture.Name);
                Assert.False(staging);
            }
        }

        [Fact]
        public void DetailsNameTheMapStyleAndAreEmptyForAGeocoder()
        {
            GISDataSource dataSource = MapService.Open("", "");
            ScriptTag[] scripts;
            // The details show the style's display text ("Aerial with labels" for
            // AerialWithLabels), the spatial reference name and the east edge of the Web Mercator
            // extent.
            string html = dataSource.GetResourceDetails(new ResourceInfo(MapResource.ToResourceDefinition("AerialWithLabels", null, false), ResourceType.Map, true, true), null, out scripts);
            Assert.Contains("<b>Map Style:</b>&nbsp;Aerial with labels", html);
            Assert.Contains("WGS_1984_Web_Mercator", html);
            Assert.Contains("XMax: 20037508.3427892", html);
            // An unknown style is shown as the default one.
            html = dataSource.GetResourceDetails(new ResourceInfo("{\"MapStyle\":\"Moon\"}", ResourceType.Map, true, true), null, out scripts);
            Assert.Contains("&nbsp;Road", html);
            // A geocode resource has no details, so the result is an empty string rather than
            // null.
            Assert.Equal("", dataSource.GetResourceDetails(new ResourceInfo("", ResourceType.Geocode, false, true), null, out scripts));
        }

        [Fact]
        public void ConfigurationRewritesTheDefinitionFromTheChosenValues()
        {
            GISDataSource dataSource = MapService.Open("", "");
            ResourceInfo map = new ResourceInfo(MapResource.ToResourceDefinition("Aerial", null, false), ResourceType.Map, true, true);
            // The culture is chosen by its display name, but the written definition holds its
            // culture name (de-DE). The style comes unchanged from the old definition because no
            // parameter names it.
            Dictionary<string, UIParameter> parameters = new Dictionary<string, UIParameter>
            {
                { "Culture", new UIParameter(true, "Culture", "", new CultureInfo("de-DE").DisplayName) },
                { "ServiceType", new UIParameter(true, "Service Type", "", "Staging") }
            };
            dataSource.ApplyResourceConfiguration(map, parameters);
            Assert.Equal("{\"MapStyle\":\"Aerial\",\"Culture\":\"de-DE\",\"Staging\":true}", map.ResourceDefinition);

            // An empty choice keeps what the definition had.
            parameters["ServiceType"].DefaultValue = "";
            dataSource.ApplyResourceConfiguration(map, parameters);
            Assert.Equal("{\"MapStyle\":\"Aerial\",\"Culture\":\"de-DE\",\"Staging\":true}", map.ResourceDefinition);

            // Choosing Production for a geocode resource leaves no staging flag, and such a
            // definition is written as an empty string, not as an empty JSON object or
            // "Staging":false.
            ResourceInfo geocode = new ResourceInfo("{\"Staging\":true}", ResourceType.Geocode, false, true);
            dataSource.ApplyResourceConfiguration(geocode, new Dictionary<string, UIParameter> { { "ServiceType", new UIParameter(true, "Service Type", "", "Production") } });
            Assert.Equal("", geocode.ResourceDefinition);
        }

        [Fact]
        public void ScaleIsTakenAtTheLatitudeAndTheDisplayDpi()
        {
            IGISResource resource = MapService.Open("", "").CreateResource(new ResourceInfo(MapResource.ToResourceDefinition("Road", null, false), ResourceType.Map, true, true), "map");
            IMapFunctionality map = (IMapFunctionality)resource.CreateFunctionality(typeof(IMapFunctionality), "map");
            // 1000 m over 500 px on the equator at 96 dpi: 2 m/px x 96 x 39.37.
            Assert.Equal(7559.04, map.GetScale(new Envelope(0, -250, 1000, 250), 500, 250), 6);
            // At latitude 60 (Y 8399737.89) a pixel covers half the ground.
            Assert.Equal(3779.52, map.GetScale(new Envelope(0, 8399737.89 - 250, 1000, 8399737.89 + 250), 500, 250), 2);
            Assert.Equal(102113, map.SpatialReference.WKID);
            string[] layerIDs, layerNames;
            map.GetLayers(out layerIDs, out layerNames);
            // A map of this resource has no layers, so GetLayers returns empty arrays.
            Assert.Empty(layerIDs);

            // A functionality that maintains state changes its own copy of the settings only.
            ((MapFunctionality)map).MaintainsState = true;
            // With MaintainsState set first, doubling the dpi doubles the scale to 2 × 7559.04 =
            // 15118.08. The next line shows the resource's own settings keep 96.
            map.DisplaySettings.ImageDescriptor.Dpi = 192;
            Assert.Equal(15118.08, map.GetScale(new Envelope(0, -250, 1000, 250), 500, 250), 6);
            Assert.Equal(96, ((MapResource)resource).DisplaySettings.ImageDescriptor.Dpi);
        }
    }
}
