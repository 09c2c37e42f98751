/*
 * Holds a folder's name, SSL flag and message format as settable values. FolderManager fills
 * WebProtocol only for the root folder and leaves it None for every other folder.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class FolderInfo : IFolderInfo
    {
        public FolderInfo(string folderName, bool webEncrypted, ServiceCatalogMessageFormatEnum webProtocol)
        {
            FolderName = folderName;
            WebEncrypted = webEncrypted;
            WebProtocol = webProtocol;
        }

        public string FolderName { get; set; }

        public bool WebEncrypted { get; set; }

        public ServiceCatalogMessageFormatEnum WebProtocol { get; set; }
    }
}
