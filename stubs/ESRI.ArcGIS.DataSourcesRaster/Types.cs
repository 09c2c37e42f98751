// Stand-in for the outside library ESRI.ArcGIS.DataSourcesRaster: the mosaic definition an image
// service is published from.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.DataSourcesRaster
{
    public interface IMosaicDefinition
    {
        void Open(string path);

        /// <summary>
        /// The image service settings the definition makes (AllowedFields, AllowedMosaicMethods,
        /// AllowedCompressions, AllowedItemMetadata, MaxMosaicImageCount, ...).
        /// </summary>
        IPropertySet ServiceProperties { get; }

        string ImageType { get; }
    }
}
