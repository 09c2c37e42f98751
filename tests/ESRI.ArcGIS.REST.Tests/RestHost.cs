using System.IO;

namespace ESRI.ArcGIS.REST.Tests
{
    /// <summary>
    /// A REST web app at /rest with a rest.config of the plainest form.
    /// </summary>
    public static class RestHost
    {
        public static WebHost Create()
        {
            WebHost host = WebHost.Create("/rest",
                "<configuration><appSettings><add key=\"TokenKey\" value=\"test-key\"/></appSettings></configuration>");
            host.WriteFile("rest.config", "<Config><GISServer><ServerName>localhost</ServerName></GISServer><Cache mode=\"manual\"/><ServicesDirectory enabled=\"true\"/></Config>");
            return host;
        }
    }
}
