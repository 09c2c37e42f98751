// The GIS server stand-in's site store, its part for this machine's web server: the file
// websites.xml in the site folder lists the web server's web sites (id, name, bindings
// "ip:port:header", secure bindings) and, under each, the virtual directories with the instance
// folders the web apps live in (paths relative to the site folder), and the account the web apps
// run as:
//   <WebServer appAccount="www-data">
//     <WebSite id="1" name="Default Web Site" bindings=":8080:" secureBindings=":443:">
//       <VirtualDirectory name="ArcGIS" path="../instance" />
//     </WebSite>
//   </WebServer>
using System.IO;
using System.Xml.Linq;

namespace GISServerSite
{
    public partial class Site
    {
        /// <summary>
        /// This machine's web server as websites.xml lists it now.
        /// </summary>
        public static XElement LoadWebServer()
        {
            return XElement.Load(Path.Combine(Directory, "websites.xml"));
        }

        /// <summary>
        /// A folder named in websites.xml, as a full path.
        /// </summary>
        public static string WebServerPath(string path)
        {
            return Path.GetFullPath(Path.Combine(Directory, path));
        }
    }
}
