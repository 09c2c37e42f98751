/*
 * Checks, inside one shared web app, which handler the factory builds for a REST path and which
 * format a request reads from its query. Each test goes through host.Run, which sets
 * HttpContext.Current to a request for the given path and query and then calls an InApp method by
 * name in the app's domain.
 */
using ESRI.ArcGIS.REST;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    public class RequestHandlerFactoryTests
    {
        private static readonly WebHost host = RestHost.Create();

        /// <summary>
        /// Runs inside the web app.
        /// </summary>
        private static class InApp
        {
            internal static string CreateHandler()
            {
                System.Web.HttpContext context = System.Web.HttpContext.Current;
                // Reads the request from the context and drops the result, so the factory is
                // created only after that read.
                RestRequest.GetRestRequest(context);
                // Returns the handler's type name rather than the handler, because Run casts the
                // method's result to a string.
                return new RequestHandlerFactory(context).CreateHandler().GetType().Name;
            }

            internal static string ReadFormat()
            {
                return RestRequest.GetRestRequest(System.Web.HttpContext.Current).Format;
            }
        }

        private static string HandlerFor(string path)
        {
            // Every path is asked for with f=json, so the handler chosen depends on the path
            // alone.
            return host.Run(typeof(InApp), "CreateHandler", path, "f=json");
        }

        [Theory]
        [InlineData("services/Folder1", "CatalogRequestHandler")]
        [InlineData("services/Map1/MapServer/0", "MapLayerRequestHandler")]
        [InlineData("services/Geometry/GeometryServer/buffer", "BufferGeometryRequestHandler")]
        [InlineData("admin/cache/clear", "AdminCacheRequestHandler")]
        public void PicksTheHandlerForTheUrl(string path, string handler)
        {
            Assert.Equal(handler, HandlerFor(path));
        }

        /// <summary>
        /// An empty query gives html, and both f=pjson and the upper-case f=JSON read as json.
        /// </summary>
        [Theory]
        [InlineData("", "html")]
        [InlineData("f=pjson", "json")]
        [InlineData("f=JSON", "json")]
        public void RestRequestReadsTheFormat(string query, string format)
        {
            Assert.Equal(format, host.Run(typeof(InApp), "ReadFormat", "services", query));
        }
    }
}
