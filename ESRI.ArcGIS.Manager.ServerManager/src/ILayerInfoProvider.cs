/*
 * Answers questions about a layer file given its path: raster check and mosaic definition
 * properties.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface ILayerInfoProvider
    {
        bool IsRasterLayerFile(string path);
        /// <summary>
        /// Names and values come back as untyped objects, so callers must cast them.
        /// </summary>
        void GetMosaicDefinitionProperties(string path, out object names, out object values, out string imageType);

    }
}
