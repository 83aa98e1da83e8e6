// A small working replacement of the map service, for running and testing the library on this
// machine: its token service (a plain sign-in stand-in over accounts.txt), imagery metadata,
// geocode and reverse geocode, in SOAP 1.1. It listens on 127.0.0.1 at the port given on its
// command line and is reached as the library's HTTP proxy, so requests to the service's production
// and staging addresses all arrive here and are answered by their host and path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MapService
{
    class Account
    {
        public string Password;
        public bool Production;
    }

    class Place
    {
        public string Name, AddressLine, Locality, AdminDistrict, PostalCode, CountryRegion;
        public double Latitude, Longitude;
    }

    class Fault : Exception
    {
        public Fault(string message) : base(message) { }
    }

    class Unauthorized : Exception
    {
    }

    static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Services = "http://dev.virtualearth.net/webservices/v1/common";
        static readonly XNamespace Token = "http://common.virtualearth.net/find-30/";
        static readonly string[] Confidences = { "High", "Medium", "Low" };

        static Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        static List<Place> places = new List<Place>();
        static HashSet<string> tokens = new HashSet<string>();

        static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string[] f in Rows(Path.Combine(dir, "accounts.txt"), ' '))
                accounts[f[0]] = new Account { Password = f[1], Production = f[2] == "production" };
            foreach (string[] f in Rows(Path.Combine(dir, "places.txt"), '|'))
                places.Add(new Place
                {
                    Name = f[0], AddressLine = f[1], Locality = f[2], AdminDistrict = f[3], PostalCode = f[4], CountryRegion = f[5],
                    Latitude = double.Parse(f[6], CultureInfo.InvariantCulture), Longitude = double.Parse(f[7], CultureInfo.InvariantCulture)
                });

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Map service stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(delegate { Serve(client); });
            }
        }

        static IEnumerable<string[]> Rows(string path, char separator)
        {
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split(separator));
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string[] requestLine = ReadLine(stream).Split(' ');
                if (requestLine.Length < 2)
                    return;
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                {
                    int colon = line.IndexOf(':');
                    headers[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
                }
                string value;
                if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                byte[] body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
                for (int read = 0; read < body.Length; )
                    read += stream.Read(body, read, body.Length - read);

                Uri uri = new Uri(requestLine[1].StartsWith("/") ? "http://" + headers["Host"] + requestLine[1] : requestLine[1]);
                string status = "200 OK", extra = "";
                XElement reply;
                try
                {
                    reply = Handle(uri, headers, XDocument.Parse(Encoding.UTF8.GetString(body)));
                }
                catch (Unauthorized)
                {
                    status = "401 Unauthorized";
                    extra = "WWW-Authenticate: Basic realm=\"map service\"\r\n";
                    reply = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", "Sign in first."));
                }
                catch (Exception e)
                {
                    status = "500 Internal Server Error";
                    reply = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
                }
                byte[] content = Encoding.UTF8.GetBytes(new XDocument(new XElement(Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", reply))).ToString(SaveOptions.DisableFormatting));
                Write(stream, "HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + content.Length +
                    "\r\n" + extra + "Connection: close\r\n\r\n");
                stream.Write(content, 0, content.Length);
            }
        }

        static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r')
                    line.Append((char)b);
            return line.ToString();
        }

        static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        static XElement Handle(Uri uri, Dictionary<string, string> headers, XDocument request)
        {
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            string path = uri.AbsolutePath.ToLowerInvariant();
            bool staging = uri.Host.StartsWith("staging.");
            if (path.EndsWith("/find-30/common.asmx") && call.Name.LocalName == "GetClientToken")
                return new XElement(Token + "GetClientTokenResponse", new XElement(Token + "GetClientTokenResult", SignIn(headers, staging)));

            CheckToken(call);
            if (path.EndsWith("/imageryservice/imageryservice.svc") && call.Name.LocalName == "GetImageryMetadata")
                return Reply(call, new XElement(Services + "Results", ImageryMetadata(Value(call, "Style"), Value(call, "Culture"))));
            if (path.EndsWith("/geocodeservice/geocodeservice.svc") && call.Name.LocalName == "Geocode")
                return Reply(call, new XElement(Services + "Results", Geocode(call).Select(m => Result(m.Key, m.Value))));
            if (path.EndsWith("/geocodeservice/geocodeservice.svc") && call.Name.LocalName == "ReverseGeocode")
                return Reply(call, new XElement(Services + "Results", ReverseGeocode(call).Select(p => Result(p, "High"))));
            throw new Fault("No such operation: " + uri.AbsolutePath + " " + call.Name.LocalName);
        }

        static XElement Reply(XElement call, XElement results)
        {
            return new XElement(Services + (call.Name.LocalName + "Response"), new XElement(Services + (call.Name.LocalName + "Result"), results));
        }

        static string Value(XElement call, string name)
        {
            XElement e = call.Descendants().FirstOrDefault(d => d.Name.LocalName == name);
            return e == null ? null : e.Value;
        }

        /// <summary>
        /// The HTTP Basic credentials against accounts.txt; a valid account gets a fresh token on an
        /// environment it may use.
        /// </summary>
        static string SignIn(Dictionary<string, string> headers, bool staging)
        {
            string authorization;
            if (!headers.TryGetValue("Authorization", out authorization) || !authorization.StartsWith("Basic "))
                throw new Unauthorized();
            string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            Account account;
            if (!accounts.TryGetValue(credentials[0], out account) || account.Password != credentials[1])
                throw new Unauthorized();
            if (!staging && !account.Production)
                throw new Fault("This account may use the staging environment only.");
            string token = Guid.NewGuid().ToString("N");
            lock (tokens)
                tokens.Add(token);
            return token;
        }

        static void CheckToken(XElement call)
        {
            // Tokens stay valid in memory until the process ends and never expire here, whereas
            // Bing Maps client tokens expire after a set time.
            lock (tokens)
                if (!tokens.Contains(Value(call, "Token") ?? ""))
                    throw new Fault("The token is not valid.");
        }

        /// <summary>
        /// Only the Road, Aerial and AerialWithLabels styles are known, and the result carries only
        /// ImageUri and ImageUriSubdomains. The Bing Maps imagery service's metadata result also
        /// has fields such as the image size and the zoom range.
        /// </summary>
        static XElement ImageryMetadata(string style, string culture)
        {
            string kind;
            switch (style)
            {
                case "Road": kind = "r{quadkey}.png"; break;
                case "Aerial": kind = "a{quadkey}.jpeg"; break;
                case "AerialWithLabels": kind = "h{quadkey}.jpeg"; break;
                default: throw new Fault("Unknown map style: " + style);
            }
            return new XElement(Services + "ImageryMetadataResult",
                new XElement(Services + "ImageUri", "http://ecn.{subdomain}.tiles.virtualearth.net/tiles/" + kind + "?g=1&mkt=" + (culture ?? "en-US") + "&token={token}"),
                new XElement(Services + "ImageUriSubdomains", new[] { "t0", "t1", "t2", "t3" }.Select(s => new XElement(Services + "string", s))));
        }

        /// <summary>
        /// Places whose name is the query (High), starts with it (Medium) or holds it (Low), at or
        /// above the minimum confidence asked for, best first, at most Count of them.
        /// </summary>
        static IEnumerable<KeyValuePair<Place, string>> Geocode(XElement call)
        {
            // Only the names in places.txt are matched, by plain text comparison, where the Bing
            // Maps geocode service resolves addresses and places in general. A blank query finds
            // nothing here.
            string query = (Value(call, "Query") ?? "").Trim();
            int minimum = Array.IndexOf(Confidences, Value(call, "MinimumConfidence") ?? "Low");
            IEnumerable<KeyValuePair<Place, string>> matches = places
                .Select(p => new KeyValuePair<Place, string>(p,
                    p.Name.Equals(query, StringComparison.OrdinalIgnoreCase) ? "High" :
                    p.Name.StartsWith(query, StringComparison.OrdinalIgnoreCase) ? "Medium" :
                    p.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0 ? "Low" : null))
                .Where(m => m.Value != null && query.Length > 0 && Array.IndexOf(Confidences, m.Value) <= minimum)
                .OrderBy(m => Array.IndexOf(Confidences, m.Value)).ThenBy(m => m.Key.Name);
            string count = Value(call, "Count");
            return count == null ? matches : matches.Take(int.Parse(count));
        }

        /// <summary>
        /// The place nearest to the location, by great-circle distance.
        /// </summary>
        static IEnumerable<Place> ReverseGeocode(XElement call)
        {
            // Any location gets the nearest place listed in places.txt, however far away it lies,
            // always with High confidence. The Bing Maps service answers with the address found at
            // the location itself.
            double lat = double.Parse(Value(call, "Latitude"), CultureInfo.InvariantCulture) * Math.PI / 180;
            double lon = double.Parse(Value(call, "Longitude"), CultureInfo.InvariantCulture) * Math.PI / 180;
            return places.OrderBy(p => Math.Acos(Math.Min(1, Math.Sin(lat) * Math.Sin(p.Latitude * Math.PI / 180) +
                Math.Cos(lat) * Math.Cos(p.Latitude * Math.PI / 180) * Math.Cos(lon - p.Longitude * Math.PI / 180)))).Take(1);
        }

        static XElement Result(Place p, string confidence)
        {
            return new XElement(Services + "GeocodeResult",
                new XElement(Services + "Address",
                    new XElement(Services + "AddressLine", p.AddressLine),
                    new XElement(Services + "AdminDistrict", p.AdminDistrict),
                    new XElement(Services + "CountryRegion", p.CountryRegion),
                    new XElement(Services + "District", ""),
                    new XElement(Services + "FormattedAddress", string.Format("{0}, {1}, {2} {3}, {4}", p.AddressLine, p.Locality, p.AdminDistrict, p.PostalCode, p.CountryRegion)),
                    new XElement(Services + "Locality", p.Locality),
                    new XElement(Services + "PostalCode", p.PostalCode),
                    new XElement(Services + "PostalTown", "")),
                new XElement(Services + "Confidence", confidence),
                new XElement(Services + "DisplayName", p.Name),
                new XElement(Services + "Locations", new XElement(Services + "GeocodeLocation",
                    new XElement(Services + "Latitude", p.Latitude.ToString("R", CultureInfo.InvariantCulture)),
                    new XElement(Services + "Longitude", p.Longitude.ToString("R", CultureInfo.InvariantCulture)),
                    new XElement(Services + "CalculationMethod", "Rooftop"))));
        }
    }
}
