// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the image service.
using System;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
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
    public class ImageServerProxy : IDisposable
    {
        public static ImageServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            throw new NotImplementedException();
        }

        public ImageServiceInfo GetServiceInfo()
        {
            throw new NotImplementedException();
        }

        public Fields GetFields()
        {
            throw new NotImplementedException();
        }

        public string GetVersion()
        {
            throw new NotImplementedException();
        }

        public ImageResult ExportImage(GeoImageDescription geoImageDescription, ImageType imageType)
        {
            throw new NotImplementedException();
        }

        public MapImage ExportScaledImage(GeoImageDescription geoImageDescription, ImageType imageType)
        {
            throw new NotImplementedException();
        }

        public ImageServerIdentifyResult Identify(Geometry geometry, MosaicRule mosaicRule, Point pixelSize)
        {
            throw new NotImplementedException();
        }

        public ImageServerDownloadResult[] Download(FIDSet rasterIDs, Geometry clipGeometry, string format)
        {
            throw new NotImplementedException();
        }

        public string GetFile(ImageServerDownloadResult downloadResult)
        {
            throw new NotImplementedException();
        }

        public RecordSet GetCatalogItems(QueryFilter filter)
        {
            throw new NotImplementedException();
        }

        public FIDSet GetCatalogItemIDs(QueryFilter filter)
        {
            throw new NotImplementedException();
        }

        public int GetCatalogItemCount(QueryFilter filter)
        {
            throw new NotImplementedException();
        }

        public RasterInfo GetRasterInfo(int rasterID)
        {
            throw new NotImplementedException();
        }

        public ImageResult GetThumbnail(int rasterID)
        {
            throw new NotImplementedException();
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

    public enum esriImageServiceDataType
    {
        esriImageServiceDataTypeElevation,
    }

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
        public ImageServerDcomProxy(IServerContext serverContext, bool releaseContext)
        {
            throw new NotImplementedException();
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

    public enum esriMosaicMethod
    {
        esriMosaicLockRaster,
    }

    public enum rstMosaicOperatorType
    {
    }
}
