using ESRI.ArcGIS.REST;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    public class RequestHandlerFactoryTests
    {
        private static readonly WebHost host = RestHost.Create();

        private static string CreateHandler()
        {
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            RestRequest.GetRestRequest(context);
            return new RequestHandlerFactory(context).CreateHandler().GetType().Name;
        }

        private static string HandlerFor(string path)
        {
            return host.Run(typeof(RequestHandlerFactoryTests), "CreateHandler", path, "f=json");
        }

        [Theory]
        [InlineData("services", "CatalogRequestHandler")]
        [InlineData("services/Folder1", "CatalogRequestHandler")]
        [InlineData("services/Folder1/Map1/MapServer", "MapServerRequestHandler")]
        [InlineData("services/Map1/MapServer/export", "ExportMapRequestHandler")]
        [InlineData("services/Map1/MapServer/0/query", "QueryMapLayerRequestHandler")]
        [InlineData("services/Map1/FeatureServer/0/addFeatures", "AddFeaturesRequestHandler")]
        [InlineData("services/Geometry/GeometryServer/buffer", "BufferGeometryRequestHandler")]
        [InlineData("services/Locator/GeocodeServer/findAddressCandidates", "FindAddressCandidatesRequestHandler")]
        [InlineData("services/Tool/GPServer/Task1/execute", "SubmitGPTaskRequestHandler")]
        [InlineData("services/Image/ImageServer/exportImage", "ExportImageRequestHandler")]
        [InlineData("services/Network/NAServer/Route/solve", "SolveRouteNAServerLayerRequestHandler")]
        [InlineData("services/Globe/GlobeServer/0", "GlobeLayerRequestHandler")]
        [InlineData("services/Mobile/MobileServer", "MobileServerRequestHandler")]
        [InlineData("services/Data/GeoDataServer/versions/DEFAULT", "GeoDataVersionRequestHandler")]
        [InlineData("admin", "AdminRequestHandler")]
        [InlineData("admin/cache/clear", "AdminCacheRequestHandler")]
        [InlineData("info", "ServerInfoRequestHandler")]
        public void PicksTheHandlerForTheUrl(string path, string handler)
        {
            Assert.Equal(handler, HandlerFor(path));
        }

        private static string CreateRedirect()
        {
            System.Web.HttpContext context = System.Web.HttpContext.Current;
            RestRequest.GetRestRequest(context);
            RequestHandler handler = new RequestHandlerFactory(context).CreateHandler();
            return handler.GetType().Name + " " + handler.RedirectUrl;
        }

        [Fact]
        public void UnknownUrlRedirectsToTheServicesRoot()
        {
            Assert.Equal("CatalogRequestHandler http://localhost/rest/services",
                host.Run(typeof(RequestHandlerFactoryTests), "CreateRedirect", "nothing/here", "f=json"));
        }

        private static string ReadFormat()
        {
            return RestRequest.GetRestRequest(System.Web.HttpContext.Current).Format;
        }

        [Theory]
        [InlineData("", "html")]
        [InlineData("f=pjson", "json")]
        [InlineData("f=JSON", "json")]
        [InlineData("f=kmz", "kmz")]
        public void RestRequestReadsTheFormat(string query, string format)
        {
            Assert.Equal(format, host.Run(typeof(RequestHandlerFactoryTests), "ReadFormat", "services", query));
        }
    }
}
