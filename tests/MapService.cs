using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Web.DataSources.VirtualEarthService;

namespace Tests
{
    /// <summary>
    /// Starts the map service stand-in on a free loopback port and points the host's proxy-server
    /// setting at it.
    /// </summary>
    public sealed class MapService : IDisposable
    {
        private readonly Process process;

        public MapService()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "MapService", "bin", "Debug", "net48", "MapService.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine();

            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XDocument settings = XDocument.Load(config);
            // Single throws unless the configuration has exactly one add element with the key
            // ProxyServer.
            settings.Descendants("add").Single(e => (string)e.Attribute("key") == "ProxyServer").SetAttributeValue("value", "http://127.0.0.1:" + port + "/");
            settings.Save(config);
        }

        /// <summary>
        /// A data source as the host makes it, for one of the stand-in's accounts.
        /// </summary>
        public static GISDataSource Open(string user, string password, Hashtable state = null)
        {
            // Initialize runs before LoadState, and a missing state is loaded as an empty
            // Hashtable.
            GISDataSource dataSource = new GISDataSource("test", Converter.FromIdentity(new Identity(user, password, null)), "Bing Maps");
            dataSource.Initialize();
            dataSource.LoadState(state ?? new Hashtable());
            return dataSource;
        }

        public void Dispose()
        {
            process.Kill();
        }
    }
}
