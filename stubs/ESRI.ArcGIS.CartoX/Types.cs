// Stand-in for the outside library ESRI.ArcGIS.CartoX: the map cooker that works on a map service
// without its map objects.
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.CartoX
{
    public interface IMapCookerX
    {
        void ConnectX(string cacheDirectory, string mapName, IMapServer mapServer);
    }
}
