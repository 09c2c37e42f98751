// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the image service,
// whose proxies answer from the service's data in the site folder (see ImageServerProxy).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    /// <summary>
    /// ImageServerProxy answers every call from the service folder named by its context rather than
    /// from a running image service. It reads ServiceInfo.xml, Version.xml and Catalog.xml through
    /// SiteData on each call, samples Grid.txt for Identify and serves files from Files/ for
    /// Download and GetFile. The other classes and enums only carry requests and results and have
    /// no logic.
    /// </summary>
    [Serializable]
    public class FIDSet
    {
        public int[] FIDArray { get; set; }
    }

    [Serializable]
    public class GeoImageDescription
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public Envelope Extent { get; set; }
        public SpatialReference SpatialReference { get; set; }
        public rstPixelType PixelType { get; set; }
        public bool PixelTypeSpecified { get; set; }
        public object NoData { get; set; }
        public rstResamplingTypes Interpolation { get; set; }
        public bool InterpolationSpecified { get; set; }
        public int CompressionQuality { get; set; }
        public bool CompressionQualitySpecified { get; set; }
        public int[] BandIDs { get; set; }
        public MosaicRule MosaicRule { get; set; }
        public RenderingRule RenderingRule { get; set; }
    }

    [Serializable]
    public class ImageResult
    {
        public byte[] ImageData { get; set; }
        public string ImageURL { get; set; }
        public int ImageHeight { get; set; }
        public int ImageWidth { get; set; }
        public double ImageDPI { get; set; }
        public string ImageType { get; set; }
    }

    [Serializable]
    public class ImageServerDownloadResult
    {
        public string URI { get; set; }
        public double FileSize { get; set; }
        public int[] RasterIDs { get; set; }
    }

    [Serializable]
    public class ImageServerIdentifyResult
    {
        public int OID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public Point Location { get; set; }
        public PropertySet Properties { get; set; }
        public RecordSet CatalogItems { get; set; }
        public double[] CatalogItemVisibilities { get; set; }
    }

    [Serializable]
    public class ImageServerProxy : ETagSupport, IDisposable
    {
        // The image service's data: services/[folder/]name.ImageServer/ with ServiceInfo.xml (its
        // ImageServiceInfo), Version.xml, Catalog.xml (the catalog items as a RecordSet: OBJECTID,
        // footprint, Name, ...), Grid.txt (the cell values over the extent, one line per row from the
        // north, a cell's band values joined by commas) and Files/ (an item's raster file: its Name
        // with an extension).
        [NonSerialized]
        private readonly SiteServerContext context;

        /// <summary>
        /// The objects that the REST app's layer file (f=lyr) asks of an image service's context:
        /// the map service's and an image service layer.
        /// </summary>
        static ImageServerProxy()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(MapServerProxy).TypeHandle);
            SiteServerContext.ObjectFactories["esriCarto.ImageServerLayer.1"] = () => new ESRI.ArcGIS.Carto.ImageServerLayer();
        }

        internal ImageServerProxy(IServerContext serverContext)
        {
            context = SiteData.Context(serverContext);
            ImageRaster.LayOut(context);
        }

        public static ImageServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new ImageServerProxy(SiteServerContext.Open(server, service, "ImageServer", identity, userInfo));
        }

        public ImageServiceInfo GetServiceInfo()
        {
            return SiteData.Read<ImageServiceInfo>(context, "ServiceInfo.xml");
        }

        public Fields GetFields()
        {
            return Catalog().Fields;
        }

        public string GetVersion()
        {
            return SiteData.Read<string>(context, "Version.xml");
        }

        private RecordSet Catalog()
        {
            return SiteData.Read<RecordSet>(context, "Catalog.xml");
        }

        public ImageResult ExportImage(GeoImageDescription geoImageDescription, ImageType imageType)
        {
            MapImage image = ExportScaledImage(geoImageDescription, imageType);
            return new ImageResult { ImageData = image.ImageData, ImageURL = image.ImageURL, ImageWidth = image.ImageWidth, ImageHeight = image.ImageHeight, ImageDPI = image.ImageDPI, ImageType = image.ImageType };
        }

        /// <summary>
        /// A blank image of the description's size and format (JPGPNG as PNG), its extent the
        /// requested one projected to the description's spatial reference.
        /// </summary>
        public MapImage ExportScaledImage(GeoImageDescription geoImageDescription, ImageType imageType)
        {
            // JPGPNG always becomes plain PNG here, whereas the service returns JPG or PNG
            // depending on whether the image needs transparency.
            ImageType type = new ImageType
            {
                ImageFormat = imageType.ImageFormat == esriImageFormat.esriImageJPGPNG ? esriImageFormat.esriImagePNG : imageType.ImageFormat,
                ImageReturnType = imageType.ImageReturnType
            };
            ImageResult image = BlankImage.Result(context, geoImageDescription.Width, geoImageDescription.Height, type, System.Drawing.Color.White, false, 96);
            SpatialReference to = geoImageDescription.SpatialReference;
            EnvelopeN extent = (EnvelopeN)GeometryEngine.Project(geoImageDescription.Extent, GeometryEngine.SpatialReferenceOf(geoImageDescription.Extent), to);
            return Answer(new MapImage
            {
                ImageData = image.ImageData, ImageURL = image.ImageURL, ImageWidth = image.ImageWidth, ImageHeight = image.ImageHeight,
                ImageDPI = image.ImageDPI, ImageType = image.ImageType, Extent = extent,
                MapScale = (extent.XMax - extent.XMin) * (GeometryEngine.IsGeographic(to) ? 6378137 * Math.PI / 180 : GeometryEngine.MetersPerUnit(to))
                    / (image.ImageWidth / image.ImageDPI * 0.0254)
            });
        }

        /// <summary>
        /// The grid cell's band values at a point (a polygon: its centroid) and the catalog items
        /// whose footprints hold it, narrowed by the mosaic rule; no result without a geometry.
        /// </summary>
        public ImageServerIdentifyResult Identify(Geometry geometry, MosaicRule mosaicRule, Point pixelSize)
        {
            // pixelSize is ignored, so the value always comes from Grid.txt at its single
            // resolution; the service uses the pixel size to choose the resolution it reads.
            if (geometry == null)
                return null;
            ImageServiceInfo info = GetServiceInfo();
            EnvelopeN extent = (EnvelopeN)info.Extent;
            NetTopologySuite.Geometries.Geometry at = GeometryEngine.ToNts(geometry);
            if (!(geometry is PointN))
                at = at.Centroid;
            at = GeometryEngine.Project(at, GeometryEngine.SpatialReferenceOf(geometry) ?? extent.SpatialReference, extent.SpatialReference);
            PointN location = new PointN { X = at.Coordinate.X, Y = at.Coordinate.Y, SpatialReference = extent.SpatialReference };

            SpatialFilter filter = new SpatialFilter { FilterGeometry = location, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects };
            if (mosaicRule != null)
            {
                filter.WhereClause = mosaicRule.WhereClause;
                filter.FIDSet = mosaicRule.FIDs;
            }
            RecordSet catalog = Catalog();
            List<Record> items = new List<Record>(RecordSelection.Select(catalog, filter, null));
            if (mosaicRule != null && mosaicRule.MosaicMethod == esriMosaicMethod.esriMosaicLockRaster && !string.IsNullOrEmpty(mosaicRule.LockRasterID))
            {
                List<string> locked = new List<string>(mosaicRule.LockRasterID.Split(','));
                items.RemoveAll(r => !locked.Contains(RecordSelection.ObjectId(catalog.Fields, r).ToString(CultureInfo.InvariantCulture)));
            }

            string value = CellValue(extent, location);
            int name = RecordSelection.FieldIndex(catalog.Fields, "Name");
            // Every item gets the same cell value in Properties and a visibility of 1.0. The
            // service gives each catalog item its own values and computed visibility.
            return Answer(new ImageServerIdentifyResult
            {
                OID = items.Count > 0 ? RecordSelection.ObjectId(catalog.Fields, items[0]) : -1,
                Name = items.Count > 0 && name >= 0 ? Convert.ToString(items[0].Values[name], CultureInfo.InvariantCulture) : null,
                Value = value,
                Location = location,
                Properties = new PropertySet { PropertyArray = new[] { new PropertySetProperty { Key = "Values", Value = items.Select(r => value).ToArray() } } },
                CatalogItems = RecordSelection.Output(catalog.Fields, items, "*", null),
                CatalogItemVisibilities = items.Select(r => 1.0).ToArray()
            });
        }

        /// <summary>
        /// The band values of the grid cell at a point of the extent, "NoData" outside it.
        /// </summary>
        private string CellValue(EnvelopeN extent, PointN point)
        {
            string[][] grid = File.ReadAllLines(System.IO.Path.Combine(context.DataPath, "Grid.txt"))
                .Where(line => line.Trim().Length > 0)
                .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            int row = (int)Math.Floor((extent.YMax - point.Y) / ((extent.YMax - extent.YMin) / grid.Length));
            if (point.X < extent.XMin || point.X > extent.XMax || row < 0 || row >= grid.Length)
                return "NoData";
            int column = Math.Min((int)Math.Floor((point.X - extent.XMin) / ((extent.XMax - extent.XMin) / grid[row].Length)), grid[row].Length - 1);
            return grid[row][column].Replace(',', ' ');
        }

        /// <summary>
        /// The filter's subfields with OBJECTID always among them.
        /// </summary>
        private static QueryFilter WithObjectId(QueryFilter filter, Fields fields)
        {
            string oid = fields.FieldArray[RecordSelection.FieldIndex(fields, esriFieldType.esriFieldTypeOID)].Name;
            if (!string.IsNullOrEmpty(filter.SubFields) && filter.SubFields.Trim() != "*"
                && !filter.SubFields.Split(',').Any(f => string.Equals(f.Trim(), oid, StringComparison.OrdinalIgnoreCase)))
                filter.SubFields = oid + "," + filter.SubFields;
            return filter;
        }

        /// <summary>
        /// clipGeometry and format are ignored, so each item's file is listed whole and in its
        /// stored format, where the service clips and converts on request.
        /// </summary>
        public ImageServerDownloadResult[] Download(FIDSet rasterIDs, Geometry clipGeometry, string format)
        {
            RecordSet catalog = Catalog();
            return Answer(rasterIDs.FIDArray.Select(id =>
            {
                Record item = Item(catalog, id, false);
                string file = item == null ? null : ItemFile(catalog, item);
                return new ImageServerDownloadResult
                {
                    URI = file == null ? id.ToString(CultureInfo.InvariantCulture) : System.IO.Path.GetFileName(file),
                    FileSize = file == null ? -1 : new FileInfo(file).Length,
                    RasterIDs = new[] { id }
                };
            }).ToArray());
        }

        /// <summary>
        /// A raster file by its id (Download's URI), copied to the output directory; its absolute URL.
        /// </summary>
        public string GetFile(ImageServerDownloadResult downloadResult)
        {
            string name = downloadResult.URI;
            string file = string.IsNullOrEmpty(name) || name != System.IO.Path.GetFileName(name) ? null : System.IO.Path.Combine(context.DataPath, "Files", name);
            if (file == null || !File.Exists(file))
                throw new FileNotFoundException("The raster file " + name + " does not exist.");
            string path, url;
            BlankImage.OutputDirectory(context, out path, out url);
            string folder = "_ags_" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(System.IO.Path.Combine(path, folder));
            File.Copy(file, System.IO.Path.Combine(path, folder, name));
            url = url.TrimEnd('/') + "/" + folder + "/" + name;
            if (url.StartsWith("/") && System.Web.HttpContext.Current != null)
                url = System.Web.HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + url;
            return Answer(url);
        }

        public RecordSet GetCatalogItems(QueryFilter filter)
        {
            RecordSet catalog = Catalog();
            WithObjectId(filter, catalog.Fields);
            return Answer(RecordSelection.Output(catalog.Fields, RecordSelection.Select(catalog, filter, null), filter.SubFields, filter.OutputSpatialReference));
        }

        public FIDSet GetCatalogItemIDs(QueryFilter filter)
        {
            RecordSet catalog = Catalog();
            return Answer(new FIDSet { FIDArray = RecordSelection.Select(catalog, filter, null).Select(r => RecordSelection.ObjectId(catalog.Fields, r)).ToArray() });
        }

        public int GetCatalogItemCount(QueryFilter filter)
        {
            return Answer(RecordSelection.Select(Catalog(), filter, null).Length);
        }

        /// <summary>
        /// An item's footprint envelope with its upper-left corner as origin, and the service's pixel
        /// sizes, bands and pixel type.
        /// </summary>
        public RasterInfo GetRasterInfo(int rasterID)
        {
            RecordSet catalog = Catalog();
            Geometry footprint = RecordSelection.Shape(catalog.Fields, Item(catalog, rasterID, true));
            SpatialReference sr = GeometryEngine.SpatialReferenceOf(footprint) ?? RecordSelection.SpatialReferenceOf(catalog.Fields);
            EnvelopeN extent = GeometryEngine.ToEnvelopeN(GeometryEngine.ToNts(footprint).Envelope, sr);
            ImageServiceInfo info = GetServiceInfo();
            // BlockWidth, BlockHeight, FirstPyramidLevel and MaximumPyramidLevel stay 0 here,
            // unlike the service, which reports the raster's blocks and pyramids.
            return Answer(new RasterInfo
            {
                Origin = new PointN { X = extent.XMin, Y = extent.YMax, SpatialReference = sr },
                Extent = extent,
                PixelSizeX = info.PixelSizeX,
                PixelSizeY = info.PixelSizeY,
                BandCount = info.BandCount,
                PixelType = info.PixelType
            });
        }

        /// <summary>
        /// A blank PNG for an item.
        /// </summary>
        public ImageResult GetThumbnail(int rasterID)
        {
            Item(Catalog(), rasterID, true);
            return Answer(BlankImage.Result(context, 100, 100, new ImageType { ImageFormat = esriImageFormat.esriImagePNG, ImageReturnType = esriImageReturnType.esriImageReturnMimeData },
                System.Drawing.Color.White, false, 96));
        }

        private static Record Item(RecordSet catalog, int rasterID, bool mustExist)
        {
            Record item = (catalog.Records ?? new Record[0]).FirstOrDefault(r => RecordSelection.ObjectId(catalog.Fields, r) == rasterID);
            if (item == null && mustExist)
                throw new ArgumentException("The catalog has no item " + rasterID + ".");
            return item;
        }

        /// <summary>
        /// An item's raster file in Files/: its Name with an extension; null if it has none.
        /// </summary>
        private string ItemFile(RecordSet catalog, Record item)
        {
            int name = RecordSelection.FieldIndex(catalog.Fields, "Name");
            string folder = System.IO.Path.Combine(context.DataPath, "Files");
            if (name < 0 || !Directory.Exists(folder))
                return null;
            return Directory.GetFiles(folder, Convert.ToString(item.Values[name], CultureInfo.InvariantCulture) + ".*").OrderBy(f => f).FirstOrDefault();
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class ImageServiceInfo
    {
        public string Name { get; set; }
        public Envelope Extent { get; set; }
        public double PixelSizeX { get; set; }
        public double PixelSizeY { get; set; }
        public int BandCount { get; set; }
        public rstPixelType PixelType { get; set; }
        public double MinPixelSize { get; set; }
        public double MaxPixelSize { get; set; }
        public string CopyrightText { get; set; }
        public esriImageServiceDataType ServiceDataType { get; set; }
        public esriImageServiceSourceType ServiceSourceType { get; set; }
        public double[] MinValues { get; set; }
        public double[] MaxValues { get; set; }
        public double[] MeanValues { get; set; }
        public double[] StdvValues { get; set; }
        public TimeExtent TimeExtent { get; set; }
        public int MaxDownloadImageCount { get; set; }
    }

    [Serializable]
    public class MosaicRule
    {
        public esriMosaicMethod MosaicMethod { get; set; }
        public string WhereClause { get; set; }
        public string SortFieldName { get; set; }
        public object SortValue { get; set; }
        public bool Ascending { get; set; }
        public bool AscendingSpecified { get; set; }
        public string LockRasterID { get; set; }
        public Point Viewpoint { get; set; }
        public FIDSet FIDs { get; set; }
        public rstMosaicOperatorType MosaicOperation { get; set; }
        public bool MosaicOperationSpecified { get; set; }
        public TimeValue TimeValue { get; set; }
    }

    [Serializable]
    public class RasterColormap
    {
        public int ColormapSize { get; set; }
        public int[] Values { get; set; }
        public int[] Colors { get; set; }
    }

    [Serializable]
    public abstract class RasterFunction
    {
    }

    [Serializable]
    public abstract class RasterFunctionArguments
    {
        public string[] Names { get; set; }
        public object[] Values { get; set; }
    }

    [Serializable]
    public class RasterInfo
    {
        public Point Origin { get; set; }
        public int BlockWidth { get; set; }
        public int BlockHeight { get; set; }
        public double PixelSizeX { get; set; }
        public double PixelSizeY { get; set; }
        public Envelope Extent { get; set; }
        public int BandCount { get; set; }
        public rstPixelType PixelType { get; set; }
        public int FirstPyramidLevel { get; set; }
        public int MaximumPyramidLevel { get; set; }
    }

    [Serializable]
    public class RasterStatistics
    {
        public double Min { get; set; }
        public double Max { get; set; }
        public double Mean { get; set; }
        public bool MeanSpecified { get; set; }
        public double StandardDeviation { get; set; }
        public bool StandardDeviationSpecified { get; set; }
    }

    [Serializable]
    public class RenderingRule
    {
        public string VariableName { get; set; }
        public RasterFunction Function { get; set; }
        public RasterFunctionArguments Arguments { get; set; }
    }

    public enum esriImageFormat
    {
        esriImageAI,
        esriImageBMP,
        esriImageGIF,
        esriImageJPG,
        esriImageJPGPNG,
        esriImageKML,
        esriImageNone,
        esriImagePDF,
        esriImagePNG,
        esriImagePNG24,
        esriImagePNG32,
        esriImagePS,
        esriImageSVG,
        esriImageTIFF,
    }

    public enum esriImageReturnType
    {
        esriImageReturnMimeData,
        esriImageReturnURL,
    }

    /// <summary>
    /// Only one member here, where the library's enum lists several data types, so its numeric
    /// values don't line up with the library's.
    /// </summary>
    public enum esriImageServiceDataType
    {
        esriImageServiceDataTypeElevation,
    }

    /// <summary>
    /// Only one member here, while the library's enum has several source types.
    /// </summary>
    public enum esriImageServiceSourceType
    {
        esriImageServiceSourceTypeOverview,
    }

    // Spelled two ways by the code: the wire names (pixelType=U8, the service info's pixelType) and
    // PT_* (the export form's choices), with equal values.
    public enum rstPixelType
    {
        U1,
        U2,
        U4,
        U8,
        S8,
        U16,
        S16,
        U32,
        S32,
        F32,
        F64,
        C64,
        C128,
        UNKNOWN,
        PT_U1 = U1,
        PT_U2 = U2,
        PT_U4 = U4,
        PT_UCHAR = U8,
        PT_CHAR = S8,
        PT_USHORT = U16,
        PT_SHORT = S16,
        PT_ULONG = U32,
        PT_LONG = S32,
        PT_FLOAT = F32,
        PT_DOUBLE = F64,
        PT_COMPLEX = C64,
        PT_DCOMPLEX = C128,
        PT_UNKNOWN = UNKNOWN,
    }

    public enum rstResamplingTypes
    {
        RSP_BilinearInterpolation,
        RSP_CubicConvolution,
        RSP_Majority,
        RSP_NearestNeighbor,
    }

    [Serializable]
    public class AspectFunction : RasterFunction
    {
    }

    [Serializable]
    public class ColormapFunction : RasterFunction
    {
    }

    [Serializable]
    public class ColormapFunctionArguments : RasterFunctionArguments
    {
    }

    [Serializable]
    public class HillshadeFunction : RasterFunction
    {
    }

    [Serializable]
    public class HillshadeFunctionArguments : RasterFunctionArguments
    {
    }

    [Serializable]
    public class ImageServerDcomProxy : ImageServerProxy
    {
        /// <summary>
        /// releaseContext is ignored; the context is resolved the same way as for any other proxy.
        /// </summary>
        public ImageServerDcomProxy(IServerContext serverContext, bool releaseContext)
            : base(serverContext)
        {
        }
    }

    [Serializable]
    public class ImageType
    {
        public esriImageFormat ImageFormat { get; set; }
        public esriImageReturnType ImageReturnType { get; set; }
    }

    [Serializable]
    public class NDVIFunction : RasterFunction
    {
    }

    [Serializable]
    public class NDVIFunctionArguments : RasterFunctionArguments
    {
    }

    [Serializable]
    public class ShadedReliefFunction : RasterFunction
    {
    }

    [Serializable]
    public class ShadedReliefFunctionArguments : RasterFunctionArguments
    {
    }

    [Serializable]
    public class SlopeFunction : RasterFunction
    {
    }

    [Serializable]
    public class SlopeFunctionArguments : RasterFunctionArguments
    {
    }

    [Serializable]
    public class StatisticsFunction : RasterFunction
    {
    }

    [Serializable]
    public class StatisticsFunctionArguments : RasterFunctionArguments
    {
    }

    [Serializable]
    public class StretchFunction : RasterFunction
    {
    }

    [Serializable]
    public class StretchFunctionArguments : RasterFunctionArguments
    {
    }

    /// <summary>
    /// Only LockRaster is defined, with value 0. The library's enum also has None, Center,
    /// Northwest, Nadir, Viewpoint, Attribute and Seamline, so numbers don't match it.
    /// </summary>
    public enum esriMosaicMethod
    {
        esriMosaicLockRaster,
    }

    /// <summary>
    /// Empty here, unlike the library's enum, which lists mosaic operators such as first, last,
    /// min, max and mean.
    /// </summary>
    public enum rstMosaicOperatorType
    {
    }
}
