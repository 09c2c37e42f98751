// Stand-in for the DCOM proxy that forwards REST requests to a server object extension. The extension
// must be enabled on the service and its type must say SupportsREST (site.xml). Its data lies under
// the service's data, exts/<extension>/:
//   schema.json         the REST schema (resources, operations) that GetSchema gives;
//   resources/<r>.json  a resource's stored JSON ("root" for the extension itself; asked as html, a
//                       page that shows it);
//   operations.xml      a PropertySet: operation name -> the rule that answers it ("echo": the
//                       operation's input as it came).
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class RestDcomProxy : IDisposable
    {
        [NonSerialized]
        private readonly SiteServerContext context;
        [NonSerialized]
        private readonly XElement extension;
        private readonly string directory;

        public RestDcomProxy(string server, Identity identity, string serviceName, string serviceType, string extensionName)
        {
            context = SiteServerContext.Open(server, serviceName, serviceType, identity, null);
            extension = context.Extension(extensionName);
            XElement type = GISServerSite.Site.Load().ServerObjectTypes
                .Where(t => string.Equals((string)t.Attribute("name"), serviceType, StringComparison.OrdinalIgnoreCase))
                .SelectMany(t => t.Elements("ExtensionType"))
                .FirstOrDefault(e => string.Equals((string)e.Attribute("name"), extensionName, StringComparison.OrdinalIgnoreCase));
            string supportsRest;
            if (extension == null || type == null || !GISServerSite.Site.ReadValues(type, "Info").TryGetValue("SupportsREST", out supportsRest) || !bool.Parse(supportsRest))
                throw new ArgumentException("The service " + serviceName + " has no enabled REST extension " + extensionName + ".");
            directory = System.IO.Path.Combine(context.DataPath, "exts", (string)extension.Attribute("type"));
        }

        /// <summary>The extension's web capabilities (its Info's WebCapabilities), empty if it names none.</summary>
        public string Capabilities
        {
            get
            {
                string capabilities;
                return GISServerSite.Site.ReadValues(extension, "Info").TryGetValue("WebCapabilities", out capabilities) ? capabilities : string.Empty;
            }
        }

        public string GetSchema()
        {
            return File.ReadAllText(System.IO.Path.Combine(directory, "schema.json"));
        }

        /// <summary>
        /// A resource's stored JSON (no operation), or the answer of the rule that the operation's data
        /// names; the response properties give the content type.
        /// </summary>
        public byte[] GetResponse(string capabilities, string resourceName, string operationName, string operationInput,
            string outputFormat, string requestProperties, out string responseProperties)
        {
            responseProperties = "{\"Content-Type\":\"text/plain;charset=utf-8\"}";
            if (string.IsNullOrEmpty(operationName))
            {
                string name = string.IsNullOrEmpty(resourceName) ? "root" : resourceName;
                string file = System.IO.Path.Combine(directory, "resources", name.Replace('/', System.IO.Path.DirectorySeparatorChar) + ".json");
                if (!File.Exists(file))
                    throw new ArgumentException("The extension has no resource " + name + ".");
                if (!string.Equals(outputFormat, "html", StringComparison.OrdinalIgnoreCase))
                    return File.ReadAllBytes(file);
                responseProperties = "{\"Content-Type\":\"text/html;charset=utf-8\"}";
                return Encoding.UTF8.GetBytes("<html><body><pre>" + System.Web.HttpUtility.HtmlEncode(File.ReadAllText(file)) + "</pre></body></html>");
            }
            PropertySet operations;
            using (FileStream stream = File.OpenRead(System.IO.Path.Combine(directory, "operations.xml")))
                operations = (PropertySet)new System.Xml.Serialization.XmlSerializer(typeof(PropertySet)).Deserialize(stream);
            PropertySetProperty rule = operations.PropertyArray.FirstOrDefault(p => p.Key == operationName);
            if (rule == null)
                throw new ArgumentException("The extension has no operation " + operationName + ".");
            switch ((string)rule.Value)
            {
                case "echo":
                    return Encoding.UTF8.GetBytes(operationInput ?? "{}");
                default:
                    throw new InvalidOperationException("The operation " + operationName + " names an unknown rule: " + rule.Value);
            }
        }

        public void Dispose()
        {
        }
    }
}
