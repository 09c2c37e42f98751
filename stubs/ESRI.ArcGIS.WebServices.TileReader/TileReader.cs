// Stand-in for the tile reader that reads cached map tiles from disk.
using System;

namespace ESRI.ArcGIS.WebServices
{
    [Serializable]
    public class TileReader
    {
    }
}
