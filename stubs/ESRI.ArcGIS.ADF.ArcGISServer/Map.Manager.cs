// Stand-in for the SDK's map service proxy (ESRI.ArcGIS.ADF.ArcGISServer): the members the
// Manager's service caching page reads a map service's cache with.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    public partial class MapServerProxy
    {
        public static MapServerProxy Create(string server, string service, Identity identity)
        {
            return Create(server, service, identity, null, null);
        }
    }

    public partial class TileImageInfo
    {
        /// <summary>
        /// "true" when the tiles are drawn antialiased.
        /// </summary>
        public string Antialiasing { get; set; }
    }
}
