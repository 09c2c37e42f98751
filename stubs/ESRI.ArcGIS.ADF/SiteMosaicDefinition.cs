// Stand-in for the GIS server's mosaic definition object (progID esriDataSourcesRaster.MosaicDefinition),
// as the Manager's layer info provider opens it in an empty server context to learn what an image
// service over a raster may allow. A raster of the stand-in is a plain (uncompressed, stripped) TIFF
// file, georeferenced by its model pixel scale, tie point and geo keys when it has them; the settings
// are computed from the file: one raster is one item to mosaic, download and list, JPEG only for
// 8-bit unsigned pixels of one or three bands, full item metadata only for a georeferenced raster.
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal class SiteMosaicDefinition : IMosaicDefinition
    {
        private SiteRaster raster;

        /// <summary>
        /// A file that isn't there, or isn't a raster the stand-in reads, fails as the server's would.
        /// </summary>
        public void Open(string path)
        {
            raster = SiteRaster.Open(path);
        }

        public IPropertySet ServiceProperties
        {
            get
            {
                bool jpeg = raster.BitsPerSample == 8 && raster.SampleFormat == 1 && (raster.Bands == 1 || raster.Bands == 3);
                PropertySetClass properties = new PropertySetClass();
                properties.SetProperty("AllowedFields", "");
                properties.SetProperty("AllowedMosaicMethods", "");
                properties.SetProperty("AllowedCompressions", jpeg ? "None,JPEG,LZ77" : "None,LZ77");
                properties.SetProperty("AvailableItemMetadataLevels", raster.IsGeoreferenced ? "Full,Basic,None" : "Basic,None");
                properties.SetProperty("MaxMosaicImageCount", "1");
                properties.SetProperty("MaxDownloadImageCount", "1");
                properties.SetProperty("MaxRecordCount", "1");
                properties.SetProperty("DefaultCompressionQuality", jpeg ? "75" : "0");
                return properties;
            }
        }

        /// <summary>
        /// "RasterDataset": one raster, not a mosaic of several.
        /// </summary>
        public string ImageType
        {
            get { return "RasterDataset"; }
        }
    }

    /// <summary>
    /// A raster file of the stand-in: a baseline TIFF, uncompressed, in strips, with its size, bands,
    /// pixel kind, georeferencing (GeoTIFF's model pixel scale, tie point and geo key directory) and
    /// cell values.
    /// </summary>
    public class SiteRaster
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Bands { get; private set; }
        public int BitsPerSample { get; private set; }

        /// <summary>1 unsigned, 2 signed integers, 3 floating point.</summary>
        public int SampleFormat { get; private set; }

        /// <summary>The cell size in x and y; 1 without georeferencing.</summary>
        public double CellSizeX { get; private set; }
        public double CellSizeY { get; private set; }

        /// <summary>The upper left corner; 0, Height without georeferencing.</summary>
        public double Left { get; private set; }
        public double Top { get; private set; }

        /// <summary>The well-known id of the geo keys' coordinate system, 0 for none.</summary>
        public int Wkid { get; private set; }

        public bool IsGeoreferenced { get; private set; }

        /// <summary>The cell values by row (from the top), column and band.</summary>
        public double[,,] Values { get; private set; }

        public static SiteRaster Open(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The raster dataset " + path + " does not exist.", path);
            byte[] file = File.ReadAllBytes(path);
            if (file.Length < 8 || !(file[0] == 'I' && file[1] == 'I' || file[0] == 'M' && file[1] == 'M'))
                throw new ArgumentException("The file " + path + " is not a raster dataset.");
            Tiff tiff = new Tiff(file, file[0] == 'I');
            if (tiff.UShort(2) != 42)
                throw new ArgumentException("The file " + path + " is not a raster dataset.");
            Dictionary<int, double[]> tags = tiff.Directory((int)tiff.UInt(4));
            Func<int, double, double[]> tag = (id, missing) => tags.ContainsKey(id) ? tags[id] : new[] { missing };
            if (!tags.ContainsKey(256) || !tags.ContainsKey(257) || !tags.ContainsKey(273))
                throw new ArgumentException("The file " + path + " is not a raster dataset.");
            if (tag(259, 1)[0] != 1)
                throw new ArgumentException("The raster dataset " + path + " is compressed, which the server can't read.");
            SiteRaster raster = new SiteRaster
            {
                Width = (int)tags[256][0],
                Height = (int)tags[257][0],
                Bands = (int)tag(277, 1)[0],
                BitsPerSample = (int)tag(258, 1)[0],
                SampleFormat = (int)tag(339, 1)[0],
                IsGeoreferenced = tags.ContainsKey(33550) && tags.ContainsKey(33922)
            };
            double[] scale = tag(33550, 1), tie = tags.ContainsKey(33922) ? tags[33922] : new double[] { 0, 0, 0, 0, raster.Height, 0 };
            raster.CellSizeX = scale[0];
            raster.CellSizeY = scale.Length > 1 ? scale[1] : scale[0];
            raster.Left = tie[3] - tie[0] * raster.CellSizeX;
            raster.Top = tie[4] + tie[1] * raster.CellSizeY;
            double[] keys = tag(34735, 0);
            for (int k = 4; k + 3 < keys.Length; k += 4)
                if ((keys[k] == 2048 || keys[k] == 3072) && keys[k + 1] == 0)
                    raster.Wkid = (int)keys[k + 3];
            raster.Values = tiff.Cells(tags, raster);
            return raster;
        }

        /// <summary>The TIFF layout: byte order, the directory's tags and the strips' cells.</summary>
        private class Tiff
        {
            private readonly byte[] file;
            private readonly bool little;

            public Tiff(byte[] file, bool little)
            {
                this.file = file;
                this.little = little;
            }

            private byte[] Bytes(long at, int count)
            {
                if (at < 0 || at + count > file.Length)
                    throw new ArgumentException("The raster dataset is damaged.");
                byte[] bytes = new byte[count];
                Array.Copy(file, at, bytes, 0, count);
                if (little != BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                return bytes;
            }

            public int UShort(long at) { return BitConverter.ToUInt16(Bytes(at, 2), 0); }
            public long UInt(long at) { return BitConverter.ToUInt32(Bytes(at, 4), 0); }

            private static int Size(int type)
            {
                switch (type)
                {
                    case 1: case 2: case 6: case 7: return 1;
                    case 3: case 8: return 2;
                    case 4: case 9: case 11: return 4;
                    case 5: case 10: case 12: return 8;
                    default: return 0;
                }
            }

            /// <summary>The value at an offset of a field or sample type.</summary>
            private double Value(int type, long at)
            {
                switch (type)
                {
                    case 1: case 7: return file[at];
                    case 6: return (sbyte)file[at];
                    case 3: return UShort(at);
                    case 8: return BitConverter.ToInt16(Bytes(at, 2), 0);
                    case 4: return UInt(at);
                    case 9: return BitConverter.ToInt32(Bytes(at, 4), 0);
                    case 5: return (double)UInt(at) / UInt(at + 4);
                    case 11: return BitConverter.ToSingle(Bytes(at, 4), 0);
                    case 12: return BitConverter.ToDouble(Bytes(at, 8), 0);
                    default: return 0;
                }
            }

            /// <summary>The numeric tags of the directory at an offset (text tags left out).</summary>
            public Dictionary<int, double[]> Directory(long at)
            {
                Dictionary<int, double[]> tags = new Dictionary<int, double[]>();
                int count = UShort(at);
                for (int i = 0; i < count; i++)
                {
                    long entry = at + 2 + 12 * i;
                    int type = UShort(entry + 2), size = Size(type);
                    long n = UInt(entry + 4);
                    if (size == 0 || type == 2)
                        continue;
                    long data = n * size <= 4 ? entry + 8 : UInt(entry + 8);
                    double[] values = new double[n];
                    for (long j = 0; j < n; j++)
                        values[j] = Value(type, data + j * size);
                    tags[UShort(entry)] = values;
                }
                return tags;
            }

            /// <summary>The cells of the strips, pixels interleaved band by band.</summary>
            public double[,,] Cells(Dictionary<int, double[]> tags, SiteRaster raster)
            {
                int bytes = raster.BitsPerSample / 8;
                int type = raster.SampleFormat == 3 ? (bytes == 8 ? 12 : 11) : (bytes == 1 ? 1 : bytes == 2 ? 3 : 4) + (raster.SampleFormat == 2 ? 5 : 0);
                if (bytes == 0 || Size(type) != bytes)
                    throw new ArgumentException("The raster dataset's pixels are of a kind the server can't read.");
                double[] strips = tags[273];
                int rowsPerStrip = tags.ContainsKey(278) ? (int)Math.Min(tags[278][0], raster.Height) : raster.Height;
                double[,,] cells = new double[raster.Height, raster.Width, raster.Bands];
                for (int row = 0; row < raster.Height; row++)
                {
                    long strip = (long)strips[Math.Min(row / rowsPerStrip, strips.Length - 1)];
                    long start = strip + (long)(row % rowsPerStrip) * raster.Width * raster.Bands * bytes;
                    for (int column = 0; column < raster.Width; column++)
                        for (int band = 0; band < raster.Bands; band++)
                            cells[row, column, band] = Value(type, start + ((long)column * raster.Bands + band) * bytes);
                }
                return cells;
            }
        }
    }
}
