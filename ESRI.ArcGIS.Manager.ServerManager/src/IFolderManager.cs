namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Lists, creates, changes and deletes the service folders.
    /// </summary>
    public interface IFolderManager
    {
        /// <summary>
        /// The names of all folders below the root, as paths ("A", "A/B").
        /// </summary>
        string[] GetFolders();

        /// <summary>
        /// The root folder's name is the empty string.
        /// </summary>
        IFolderInfo GetFolderInfo(string folderName);

        void CreateFolder(string folderName);

        void DeleteFolder(string folderName);

        /// <summary>
        /// The message format applies to the root folder only.
        /// </summary>
        void UpdateFolderInfo(string folderName, ServiceCatalogMessageFormatEnum webProtocol, bool webEncrypted);
    }
}
