using System.IO;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public class FileExtensionMap
    {
        /// <summary>
        /// Gets the type of the service based on the resource path and other settings
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <param name="isRasterDataset"></param>
        /// <param name="isToolbox"></param>
        /// <returns></returns>
        public static string GetServiceType(string resourcePath, bool isRasterDataset, bool isToolbox)
        {
            string ext = Path.GetExtension(resourcePath);

            //use service type for the extension if it maps directly to one
            string svctype = ServerManagerFactory.GetFileExtensionProvider().GetServerObjectTypeForFileExtension(ext);

            // A type registered for the extension wins. Without one, or with no extension at all,
            // the flags decide, with raster taking precedence over toolbox.
            if (string.IsNullOrEmpty(svctype) || string.IsNullOrEmpty(ext))
            {
                if (isRasterDataset)
                {
                    svctype = "ImageServer";
                }
                else if (isToolbox)
                {
                    svctype = "GPServer";
                }
                else //otherwise treat it as a geocode service
                {
                    svctype = "GeocodeServer";
                }
            }

            return svctype;
        }
    }

}
