using System;
using Xunit;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// The GIS server's permission rules that the services directory rests on when security is on
    /// and tokens are required: a token's account sees what its roles may use.
    /// </summary>
    public class SiteJobsTests
    {
        private static readonly WebHost host = RestHost.Create(requireToken: true, securityEnabled: true);

        /// <summary>
        /// Runs inside the web app.
        /// </summary>
        private static class InApp
        {
            internal static string ViewerToken()
            {
                return new ESRI.ArcGIS.TokenService.Token(Environment.MachineName + "\\viewer", "viewer", null, null).ToString();
            }
        }

        private static string ListAsViewer(string path)
        {
            string token = host.Run(typeof(InApp), "ViewerToken", "services", "");
            Response response = host.Send("GET", path + "?f=json&token=" + token, null);
            Assert.Equal(200, response.Status);
            return response.Body;
        }

        [Fact]
        public void ADenialOnAServiceOverridesItsFoldersGrant()
        {
            Assert.Equal("{\"currentVersion\":10.01,\"folders\":[],\"services\":[{\"name\":\"Folder1/Map1\",\"type\":\"MapServer\"},"
                + "{\"name\":\"Folder1/Globe\",\"type\":\"GlobeServer\"},{\"name\":\"Folder1/Geodata\",\"type\":\"GeoDataServer\"}]}",
                ListAsViewer("services/Folder1"));
        }
    }
}
