// Stand-in for the tile reader that reads cached map tiles from a compact cache's bundles. The bundle
// is a form of its own (not the server's): a file named R<row>C<col>.bundle (the packet's first row
// and column, 4+ hex digits) that holds a packet of P x P tiles:
//   "BNDL", P (int32), then P*P index entries (offset int64, length int32; row-major from the
//   packet's first row and column; length 0: no tile), then the tiles' bytes (little-endian numbers).
// The path may use backslashes, as the REST app builds it.
using System;
using System.IO;
using System.Text;

namespace ESRI.ArcGIS.WebServices
{
    [Serializable]
    public class TileReader
    {
        public bool QueryTile(string bundlePath, int row, int col, out byte[] tileData)
        {
            tileData = null;
            string path = bundlePath.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
                return false;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "BNDL")
                    return false;
                int packet = reader.ReadInt32();
                int index = (row % packet) * packet + col % packet;
                reader.BaseStream.Seek(8 + index * 12L, SeekOrigin.Begin);
                long offset = reader.ReadInt64();
                int length = reader.ReadInt32();
                if (length <= 0)
                    return false;
                reader.BaseStream.Seek(offset, SeekOrigin.Begin);
                tileData = reader.ReadBytes(length);
                return tileData.Length == length;
            }
        }
    }
}
