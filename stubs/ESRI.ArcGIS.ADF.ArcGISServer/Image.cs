// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the image service.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class FIDSet
    {
    }

    [Serializable]
    public class GeoImageDescription
    {
    }

    [Serializable]
    public class ImageResult
    {
    }

    [Serializable]
    public class ImageServerDownloadResult
    {
    }

    [Serializable]
    public class ImageServerIdentifyResult
    {
    }

    [Serializable]
    public class ImageServerProxy
    {
    }

    [Serializable]
    public class ImageServiceInfo
    {
    }

    [Serializable]
    public class MosaicRule
    {
    }

    [Serializable]
    public class RasterColormap
    {
    }

    [Serializable]
    public class RasterFunctionArguments
    {
    }

    [Serializable]
    public class RasterInfo
    {
    }

    [Serializable]
    public class RasterStatistics
    {
    }

    [Serializable]
    public class RenderingRule
    {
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

    public enum esriImageServiceDataType
    {
    }

    public enum rstPixelType
    {
        PT_CHAR,
        PT_COMPLEX,
        PT_DCOMPLEX,
        PT_DOUBLE,
        PT_FLOAT,
        PT_LONG,
        PT_SHORT,
        PT_U1,
        PT_U2,
        PT_U4,
        PT_UCHAR,
        PT_ULONG,
        PT_UNKNOWN,
        PT_USHORT,
    }

    public enum rstResamplingTypes
    {
        RSP_BilinearInterpolation,
        RSP_CubicConvolution,
        RSP_Majority,
        RSP_NearestNeighbor,
    }

    [Serializable]
    public class AspectFunction
    {
    }

    [Serializable]
    public class ColormapFunction
    {
    }

    [Serializable]
    public class ColormapFunctionArguments
    {
    }

    [Serializable]
    public class HillshadeFunction
    {
    }

    [Serializable]
    public class HillshadeFunctionArguments
    {
    }

    [Serializable]
    public class ImageServerDcomProxy
    {
    }

    [Serializable]
    public class ImageType
    {
    }

    [Serializable]
    public class NDVIFunction
    {
    }

    [Serializable]
    public class NDVIFunctionArguments
    {
    }

    [Serializable]
    public class ShadedReliefFunction
    {
    }

    [Serializable]
    public class ShadedReliefFunctionArguments
    {
    }

    [Serializable]
    public class SlopeFunction
    {
    }

    [Serializable]
    public class SlopeFunctionArguments
    {
    }

    [Serializable]
    public class StatisticsFunction
    {
    }

    [Serializable]
    public class StatisticsFunctionArguments
    {
    }

    [Serializable]
    public class StretchFunction
    {
    }

    [Serializable]
    public class StretchFunctionArguments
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
