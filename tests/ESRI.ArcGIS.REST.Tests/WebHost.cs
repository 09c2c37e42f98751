using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// An ASP.NET application domain over a temporary web root (web.config and bin/), in which a
    /// test runs its code with a request context, or sends a whole request through the pipeline.
    /// </summary>
    public class WebHost : MarshalByRefObject
    {
        public static WebHost Create(string virtualPath, string webConfig)
        {
            string root = Path.Combine(Path.GetTempPath(), "resttest-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            string here = Path.GetDirectoryName(typeof(WebHost).Assembly.Location);
            foreach (string dll in Directory.GetFiles(here, "*.dll"))
                File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
            File.WriteAllText(Path.Combine(root, "web.config"), webConfig);
            return (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), virtualPath, root);
        }

        public void WriteFile(string name, string text)
        {
            File.WriteAllText(Path.Combine(HttpRuntime.AppDomainAppPath, name), text);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Runs a static method of a test class inside the web app, with HttpContext.Current set to
        /// a request for page?query.
        /// </summary>
        public string Run(Type type, string method, string page, string query)
        {
            StringWriter output = new StringWriter();
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest(page, query, output));
            try
            {
                return (string)type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                return "EXCEPTION " + e.InnerException;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }
    }
}
