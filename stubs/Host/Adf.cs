// A plain stand-in for the host framework's identity and proxy-server types; the host itself is not
// rebuilt here.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace ESRI.ArcGIS.ADF
{
    /// <summary>
    /// A user name, password and domain; the string form is the one Converter.FromIdentity writes.
    /// </summary>
    [Serializable]
    public class Identity
    {
        public Identity()
        {
        }

        public Identity(string userName, string password, string domain)
        {
            UserName = userName;
            Password = password;
            Domain = domain;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }

        /// <summary>
        /// Reads the "key=value&amp;..." form; a null or empty string gives an empty identity.
        /// </summary>
        public static Identity FromString(string value)
        {
            Identity id = new Identity();
            if (string.IsNullOrEmpty(value))
                return id;
            foreach (string pair in value.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    continue;
                string item = Uri.UnescapeDataString(pair.Substring(eq + 1));
                switch (pair.Substring(0, eq))
                {
                    case "UserName": id.UserName = item; break;
                    case "Password": id.Password = item; break;
                    case "Domain": id.Domain = item; break;
                }
            }
            return id;
        }
    }

    public static class Converter
    {
        public static string FromIdentity(Identity id)
        {
            return string.Format("UserName={0}&Password={1}&Domain={2}", Uri.EscapeDataString(id.UserName ?? ""),
                Uri.EscapeDataString(id.Password ?? ""), Uri.EscapeDataString(id.Domain ?? ""));
        }

        public static Identity ToIdentity(string value)
        {
            return Identity.FromString(value);
        }
    }

    /// <summary>
    /// The host's proxy-server setting: the "ProxyServer" application setting, read anew from the
    /// running program's configuration file for each request.
    /// </summary>
    public static class ProxyServerConfiguration
    {
        public static void ApplySettings(WebRequest request)
        {
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XElement setting = File.Exists(file) ? XDocument.Load(file).Descendants("add").FirstOrDefault(e => (string)e.Attribute("key") == "ProxyServer") : null;
            string proxy = setting == null ? null : (string)setting.Attribute("value");
            if (!string.IsNullOrEmpty(proxy))
                request.Proxy = new WebProxy(proxy);
        }
    }
}

namespace ESRI.ArcGIS.ADF.Serialization
{
    // The plug-in imports this namespace but uses none of its types; a namespace exists in a
    // compiled assembly only through a type, so this one holds a marker.
    internal static class NamespaceMarker
    {
    }
}
