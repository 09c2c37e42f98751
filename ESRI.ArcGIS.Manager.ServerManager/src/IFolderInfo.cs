namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A service folder with the web settings of its catalog: encryption (SSL) and, for the root
    /// folder, the message formats offered.
    /// </summary>
    public interface IFolderInfo
    {
        string FolderName { get; set; }

        bool WebEncrypted { get; set; }

        ServiceCatalogMessageFormatEnum WebProtocol { get; set; }
    }
}
