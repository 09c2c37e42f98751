using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// An ASP.NET application domain over a temporary copy of a web root, in which a test runs its
    /// code with a request context, or sends a whole request through the pipeline.
    /// </summary>
    public class WebHost : MarshalByRefObject
    {
        /// <summary>
        /// An application at virtualPath over the folder root (a temporary copy of a web root),
        /// with the test's assemblies as its bin/, on the GIS server stand-in's site in siteDir.
        /// </summary>
        public static WebHost Create(string virtualPath, string root, string siteDir)
        {
            string bin = Path.Combine(root, "bin");
            Directory.CreateDirectory(bin);
            string here = Path.GetDirectoryName(typeof(WebHost).Assembly.Location);
            foreach (string dll in Directory.GetFiles(here, "*.dll"))
                File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
            WebHost host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), virtualPath, root);
            host.UseSite(siteDir);
            return host;
        }

        /// <summary>
        /// Points this application domain at a site folder (the stand-in reads GIS_SITE_DIR from
        /// the domain before the environment).
        /// </summary>
        public void UseSite(string siteDir)
        {
            AppDomain.CurrentDomain.SetData("GIS_SITE_DIR", siteDir);
        }

        public string SiteDir
        {
            get { return AppDomain.CurrentDomain.GetData("GIS_SITE_DIR") as string; }
        }

        public string ReadFile(string name)
        {
            return File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, name));
        }

        /// <summary>
        /// A new temporary copy of a folder of the repository, e.g. "site" or "instance/rest",
        /// without build output (bin/).
        /// </summary>
        public static string CopyFromRepository(string folder)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "site", "site.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string copy = Path.Combine(Path.GetTempPath(), Path.GetFileName(folder) + "-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(dir, folder), copy);
            return copy;
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string sub in Directory.GetDirectories(from))
                if (Path.GetFileName(sub) != "bin")
                    Copy(sub, Path.Combine(to, Path.GetFileName(sub)));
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

        /// <summary>
        /// Sends a whole request through the ASP.NET pipeline (and so through the web.config's
        /// modules): "GET services?f=json", headers as "Name: value", a form body for a POST.
        /// </summary>
        public Response Send(string method, string pathAndQuery, string body, params string[] headers)
        {
            int q = pathAndQuery.IndexOf('?');
            string page = q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q);
            string query = q < 0 ? "" : pathAndQuery.Substring(q + 1);
            WorkerRequest request = new WorkerRequest(page, query, method, body, headers);
            HttpRuntime.ProcessRequest(request);
            if (!request.Done.WaitOne(TimeSpan.FromSeconds(60)))
                throw new TimeoutException(method + " " + pathAndQuery);
            return request.Response;
        }

        /// <summary>
        /// A request from 127.0.0.1 to localhost that keeps the status, headers and body of its
        /// response.
        /// </summary>
        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string page;
            private readonly string query;
            private readonly string method;
            private readonly byte[] body;
            private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            private readonly MemoryStream output = new MemoryStream();
            public readonly Response Response = new Response();
            public readonly ManualResetEvent Done = new ManualResetEvent(false);

            public WorkerRequest(string page, string query, string method, string body, string[] headerLines)
                : base(page, query, TextWriter.Null)
            {
                this.page = page;
                this.query = query;
                this.method = method;
                this.body = Encoding.UTF8.GetBytes(body ?? "");
                headers["Host"] = "localhost";
                if (body != null)
                    headers["Content-Type"] = "application/x-www-form-urlencoded";
                foreach (string line in headerLines)
                {
                    int colon = line.IndexOf(':');
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                headers["Content-Length"] = this.body.Length.ToString();
            }

            public override string GetHttpVerbName() { return method; }

            public override string GetUriPath() { return HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/') + "/" + page; }

            public override string GetFilePath() { return GetUriPath(); }

            public override string GetPathInfo() { return ""; }

            public override string GetQueryString() { return query; }

            public override string GetRawUrl() { return GetUriPath() + (query.Length > 0 ? "?" + query : ""); }

            public override string GetRemoteAddress() { return "127.0.0.1"; }

            public override string GetLocalAddress() { return "127.0.0.1"; }

            public override string GetServerName() { return "localhost"; }

            public override string GetKnownRequestHeader(int index)
            {
                string value;
                return headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
            }

            public override string GetUnknownRequestHeader(string name)
            {
                string value;
                return headers.TryGetValue(name, out value) ? value : null;
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                List<string[]> unknown = new List<string[]>();
                foreach (KeyValuePair<string, string> header in headers)
                    if (GetKnownRequestHeaderIndex(header.Key) < 0)
                        unknown.Add(new[] { header.Key, header.Value });
                return unknown.ToArray();
            }

            public override byte[] GetPreloadedEntityBody() { return body; }

            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override int GetTotalEntityBodyLength() { return body.Length; }

            public override int GetPreloadedEntityBodyLength() { return body.Length; }

            public override void SendStatus(int statusCode, string statusDescription) { Response.Status = statusCode; }

            public override void SendKnownResponseHeader(int index, string value)
            {
                SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                Response.Headers.Add(name + ": " + value);
            }

            public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

            public override void FlushResponse(bool finalFlush) { }

            public override void EndOfRequest()
            {
                Response.Bytes = output.ToArray();
                Response.Body = Encoding.UTF8.GetString(Response.Bytes);
                Done.Set();
            }
        }
    }

    /// <summary>
    /// What a request through WebHost.Send answered.
    /// </summary>
    [Serializable]
    public class Response
    {
        public int Status = 200;
        public List<string> Headers = new List<string>();
        public string Body = "";
        public byte[] Bytes = new byte[0];

        /// <summary>
        /// The value of the first header of that name, or null.
        /// </summary>
        public string Header(string name)
        {
            foreach (string line in Headers)
                if (line.StartsWith(name + ": ", StringComparison.OrdinalIgnoreCase))
                    return line.Substring(name.Length + 2);
            return null;
        }

        /// <summary>
        /// The value that a Set-Cookie header gives the cookie, or null.
        /// </summary>
        public string Cookie(string name)
        {
            foreach (string line in Headers)
                if (line.StartsWith("Set-Cookie: " + name + "=", StringComparison.OrdinalIgnoreCase))
                    return line.Substring(13 + name.Length).Split(';')[0];
            return null;
        }
    }
}
