// Stand-in for the tile reader that reads cached map tiles from disk.
using System;

namespace ESRI.ArcGIS.WebServices
{
    [Serializable]
    public class TileReader
    {
        public bool QueryTile(string bundlePath, int row, int col, out byte[] tileData)
        {
            throw new NotImplementedException();
        }
    }
}
