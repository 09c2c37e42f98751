/*
 * Exposes an image service's settings as string properties, each of which reads and writes the
 * same-named entry through the base class's getProperty and setProperty. Counts, limits and
 * quality stay text here, with no parsing or range check. Source picks between the two possible
 * inputs, the raster or mosaic Path and the ServiceDefinition.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// An image service: a raster dataset or mosaic (Path) or a service definition, with the limits
    /// of its mosaic; its settings live in Properties.
    /// </summary>
    [Serializable]
    public class ImageServiceInfo : ServiceInfo, IImageServiceInfo
    {
        public ImageServiceInfo()
            : base("ImageServer")
        {
        }

        public string Path
        {
            get { return getProperty("Path"); }
            set { setProperty("Path", value); }
        }

        public string ServiceDefinition
        {
            get { return getProperty("ServiceDefinition"); }
            set { setProperty("ServiceDefinition", value); }
        }

        public string OutputDir
        {
            get { return getProperty("OutputDir"); }
            set { setProperty("OutputDir", value); }
        }

        public string VirtualOutputDir
        {
            get { return getProperty("VirtualOutputDir"); }
            set { setProperty("VirtualOutputDir", value); }
        }

        public string AllowedFields
        {
            get { return getProperty("AllowedFields"); }
            set { setProperty("AllowedFields", value); }
        }

        public string AllowedMosaicMethods
        {
            get { return getProperty("AllowedMosaicMethods"); }
            set { setProperty("AllowedMosaicMethods", value); }
        }

        public string AllowedCompressions
        {
            get { return getProperty("AllowedCompressions"); }
            set { setProperty("AllowedCompressions", value); }
        }

        public string AllowedItemMetadata
        {
            get { return getProperty("AllowedItemMetadata"); }
            set { setProperty("AllowedItemMetadata", value); }
        }

        /// <summary>
        /// The value is stored as text, so a non-numeric value such as "abc" is accepted by this
        /// setter without any check.
        /// </summary>
        public string MaxMosaicImageCount
        {
            get { return getProperty("MaxMosaicImageCount"); }
            set { setProperty("MaxMosaicImageCount", value); }
        }

        public string MaxDownloadImageCount
        {
            get { return getProperty("MaxDownloadImageCount"); }
            set { setProperty("MaxDownloadImageCount", value); }
        }

        public string MaxRecordCount
        {
            get { return getProperty("MaxRecordCount"); }
            set { setProperty("MaxRecordCount", value); }
        }

        /// <summary>
        /// No range is enforced here; whatever text is set is stored as it is.
        /// </summary>
        public string DefaultCompressionQuality
        {
            get { return getProperty("DefaultCompressionQuality"); }
            set { setProperty("DefaultCompressionQuality", value); }
        }

        /// <summary>
        /// The raster or mosaic path, else the service definition.
        /// </summary>
        public override string Source
        {
            // Null and empty Path both count as unset. Example: Path "" with ServiceDefinition
            // "def" gives "def", while Path "r.tif" gives "r.tif" whatever the service definition
            // holds.
            get { return string.IsNullOrEmpty(Path) ? ServiceDefinition : Path; }
        }

        public override bool HasExtensions
        {
            // Returns true without looking at any property, so every image service reports that it
            // has extensions.
            get { return true; }
        }
    }
}
