using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using ESRI.ArcGIS.REST.Tests;

namespace ESRI.ArcGIS.Manager.Tests
{
    /// <summary>
    /// The Manager web app at /ArcGIS/Manager over a copy of the shipped instance folder (its web root
    /// instance/Manager) and of the GIS server stand-in's seed site, used as a browser would: it keeps the cookies it is given.
    /// </summary>
    public class ManagerHost
    {
        public string WebRoot;
        private WebHost host;
        private readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

        /// <summary>
        /// A new app; change may alter the copied web root before the app starts.
        /// </summary>
        /// <summary>
        /// The copied site folder the app's GIS server keeps its store in.
        /// </summary>
        public string SiteDir
        {
            get { return host.SiteDir; }
        }

        public static ManagerHost Create(Action<string> change = null)
        {
            string site = WebHost.CopyFromRepository("site");
            string instance = WebHost.CopyFromRepository("instance");
            ManagerHost manager = new ManagerHost { WebRoot = Path.Combine(instance, "Manager") };
            // The geometry packages of the REST app's build where the web.config probes, as start.sh lays them out.
            string geometry = Directory.CreateDirectory(Path.Combine(manager.WebRoot, "bin", "geometry")).FullName;
            foreach (string dll in Directory.GetFiles(WebHost.CopyFromRepository("ESRI.ArcGIS.REST/bin/Debug/net48"), "*.dll")
                .Where(f => new[] { "NetTopologySuite", "ProjNET", "System." }.Any(Path.GetFileName(f).StartsWith)))
                File.Copy(dll, Path.Combine(geometry, Path.GetFileName(dll)));
            if (change != null)
                change(manager.WebRoot);
            manager.host = WebHost.Create("/ArcGIS/Manager", manager.WebRoot, site);
            return manager;
        }

        public Response LogIn(string server, string user, string password)
        {
            return Send("POST", "Login.aspx", "server=" + server + "&user=" + user + "&password=" + password);
        }

        public Response Send(string method, string page, string body = null, params string[] headers)
        {
            Response response = host.Send(method, page, body, headers.Concat(new[] { "Cookie: " + string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)) }).ToArray());
            foreach (string line in response.Headers.Where(h => h.StartsWith("Set-Cookie: ", StringComparison.OrdinalIgnoreCase)))
            {
                string cookie = line.Substring(12).Split(';')[0];
                cookies[cookie.Substring(0, cookie.IndexOf('='))] = cookie.Substring(cookie.IndexOf('=') + 1);
            }
            return response;
        }

        /// <summary>
        /// Posts a callback of a page's control, with the page's hidden fields, as the browser's
        /// callback script does.
        /// </summary>
        public Response Callback(string page, Response pageResponse, string controlId, string argument)
        {
            string form = string.Join("&", new[] { "__VIEWSTATE", "__VIEWSTATEGENERATOR", "__EVENTVALIDATION" }
                .Select(name => new { name, value = HiddenField(pageResponse.Body, name) })
                .Where(field => field.value != null)
                .Select(field => field.name + "=" + HttpUtility.UrlEncode(field.value)));
            return Send("POST", page, form + "&__CALLBACKID=" + controlId + "&__CALLBACKPARAM=" + HttpUtility.UrlEncode(argument));
        }

        private static string HiddenField(string html, string name)
        {
            int at = html.IndexOf("id=\"" + name + "\" value=\"", StringComparison.Ordinal);
            if (at < 0)
                return null;
            at = html.IndexOf("value=\"", at, StringComparison.Ordinal) + 7;
            return HttpUtility.HtmlDecode(html.Substring(at, html.IndexOf('"', at) - at));
        }
    }
}
