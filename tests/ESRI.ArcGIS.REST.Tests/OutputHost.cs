using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The REST app at /rest as RestHost makes it, with its rest.config edited, and the site's output
    /// directory served over HTTP at the url that site.xml then gives it (the formatters download what
    /// the services put there, as nginx serves it in a started app).
    /// </summary>
    public static class OutputHost
    {
        public static WebHost Create(Func<string, string> editRestConfig)
        {
            string site = WebHost.CopyFromRepository("site");
            string webRoot = WebHost.CopyFromRepository(Path.Combine("instance", "rest"));
            string restConfig = Path.Combine(webRoot, "rest.config");
            File.WriteAllText(restConfig, editRestConfig(File.ReadAllText(restConfig)));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/output/");
            listener.Start();
            // The listener closes with the test domain, which can't unload while a thread waits on it.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => listener.Close();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        byte[] data = File.ReadAllBytes(Path.Combine(site, "output", context.Request.Url.AbsolutePath.Substring("/output/".Length)));
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
            }) { IsBackground = true }.Start();
            string siteXml = Path.Combine(site, "site.xml");
            XElement root = XElement.Load(siteXml);
            root.Elements("ServerDirectory").Single(d => (string)d.Attribute("type") == "esriSDTOutput").SetAttributeValue("url", "http://127.0.0.1:" + port + "/output");
            root.Save(siteXml);
            return WebHost.Create("/rest", webRoot, site);
        }

        /// <summary>
        /// Puts the text in the output directory and gives the url that serves it.
        /// </summary>
        public static string Serve(WebHost web, string fileName, string text)
        {
            Directory.CreateDirectory(Path.Combine(web.SiteDir, "output"));
            File.WriteAllText(Path.Combine(web.SiteDir, "output", fileName), text);
            return (string)XElement.Load(Path.Combine(web.SiteDir, "site.xml")).Elements("ServerDirectory")
                .Single(d => (string)d.Attribute("type") == "esriSDTOutput").Attribute("url") + "/" + fileName;
        }
    }
}
