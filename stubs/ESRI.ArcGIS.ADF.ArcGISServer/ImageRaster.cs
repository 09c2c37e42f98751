// Stand-in for the GIS server's image service object over a raster dataset: an image service added
// through the Manager names its raster in its Path property and has no data folder yet. When its proxy
// first opens it, the folder that ImageServerProxy reads is laid out from the raster (SiteRaster):
// ServiceInfo.xml (extent, cell size, bands, pixel type and the cells' statistics), Version.xml,
// Catalog.xml (one item: the raster's footprint and name), Grid.txt (its cells) and Files/ (the raster).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal static class ImageRaster
    {
        private static readonly object layingOut = new object();

        /// <summary>
        /// Lays out a service's data from its raster, unless it has its data or names no raster.
        /// </summary>
        internal static void LayOut(SiteServerContext context)
        {
            lock (layingOut)
                LayOutOnce(context);
        }

        private static void LayOutOnce(SiteServerContext context)
        {
            string path = (string)context.Service.Element("Properties")?.Element("Path");
            if (string.IsNullOrEmpty(path) || File.Exists(System.IO.Path.Combine(context.DataPath, "ServiceInfo.xml")))
                return;
            path = GISServerSite.Site.ResolvePath(path);
            SiteRaster raster = SiteRaster.Open(path);
            SpatialReference sr = raster.Wkid > 0 ? GeometryEngine.FromWkid(raster.Wkid) : null;
            EnvelopeN extent = new EnvelopeN
            {
                XMin = raster.Left, YMin = raster.Top - raster.Height * raster.CellSizeY,
                XMax = raster.Left + raster.Width * raster.CellSizeX, YMax = raster.Top, SpatialReference = sr
            };
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            int max;
            double[][] bands = Enumerable.Range(0, raster.Bands).Select(b =>
                (from row in Enumerable.Range(0, raster.Height) from column in Enumerable.Range(0, raster.Width) select raster.Values[row, column, b]).ToArray()).ToArray();

            Directory.CreateDirectory(System.IO.Path.Combine(context.DataPath, "Files"));
            File.Copy(path, System.IO.Path.Combine(context.DataPath, "Files", System.IO.Path.GetFileName(path)), true);
            File.WriteAllLines(System.IO.Path.Combine(context.DataPath, "Grid.txt"), Enumerable.Range(0, raster.Height).Select(row =>
                string.Join(" ", Enumerable.Range(0, raster.Width).Select(column =>
                    string.Join(",", Enumerable.Range(0, raster.Bands).Select(b => raster.Values[row, column, b].ToString(CultureInfo.InvariantCulture)))))));
            // The server's version, as the seed image service gives it.
            SiteData.Write(context, "Version.xml", "10.0");
            SiteData.Write(context, "Catalog.xml", new RecordSet
            {
                Fields = new Fields
                {
                    FieldArray = new[]
                    {
                        new Field { Name = "OBJECTID", AliasName = "OBJECTID", Type = esriFieldType.esriFieldTypeOID, Length = 4 },
                        new Field { Name = "Shape", AliasName = "Shape", Type = esriFieldType.esriFieldTypeGeometry, IsNullable = true,
                            GeometryDef = new GeometryDef { GeometryType = esriGeometryType.esriGeometryPolygon, SpatialReference = sr } },
                        new Field { Name = "Name", AliasName = "Name", Type = esriFieldType.esriFieldTypeString, Length = 50, IsNullable = true }
                    }
                },
                Records = new[]
                {
                    new Record { Values = new object[] { 1, GeometryEngine.FromNts(GeometryEngine.ToNts(extent), sr), name } }
                }
            });
            SiteData.Write(context, "ServiceInfo.xml", new ImageServiceInfo
            {
                Name = name,
                Extent = extent,
                PixelSizeX = raster.CellSizeX,
                PixelSizeY = raster.CellSizeY,
                BandCount = raster.Bands,
                PixelType = (rstPixelType)Enum.Parse(typeof(rstPixelType), (raster.SampleFormat == 3 ? "F" : raster.SampleFormat == 2 ? "S" : "U") + raster.BitsPerSample),
                MinValues = bands.Select(b => b.Min()).ToArray(),
                MaxValues = bands.Select(b => b.Max()).ToArray(),
                MeanValues = bands.Select(b => b.Average()).ToArray(),
                StdvValues = bands.Select(b => { double mean = b.Average(); return Math.Sqrt(b.Average(v => (v - mean) * (v - mean))); }).ToArray(),
                MaxDownloadImageCount = int.TryParse((string)context.Service.Element("Properties").Element("MaxDownloadImageCount"), out max) ? max : 1
            });
        }
    }
}
