/*
 * Reads service folders and their web settings through the server object manager and sends changes
 * through the admin. GetFolders walks the folder tree depth first, starting from the root. Folder
 * info is read from a property set in which only the root carries message formats. Updates build a
 * new property set in the same form, so values written here read back the same way.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The service folders, through the server object manager (reading) and the admin (changes).
    /// </summary>
    internal class FolderManager : ServerManagerBase, IFolderManager
    {
        /// <summary>
        /// Used only for reading; every change goes through the admin object.
        /// </summary>
        private readonly IServerObjectManager2 _svrManager;

        public FolderManager(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
        }

        public string[] GetFolders()
        {
            List<string> folders = new List<string>();
            // The empty name stands for the root, which is itself left out of the list.
            AddFolders(string.Empty, folders);
            return folders.ToArray();
        }

        private void AddFolders(string parent, List<string> folders)
        {
            // Each name is added before the recursion into it, so a folder comes before its
            // subfolders. A folder with no subfolders ends its branch.
            IEnumBSTR names = _svrManager.GetFolders(parent);
            string name;
            while ((name = names.Next()) != null)
            {
                folders.Add(name);
                AddFolders(name, folders);
            }
        }

        /// <summary>
        /// A folder's encryption and, for the root, the message formats; the root offers both
        /// formats unless it says otherwise.
        /// </summary>
        public IFolderInfo GetFolderInfo(string folderName)
        {
            folderName = folderName ?? string.Empty;
            IPropertySet info;
            // An unknown folder name raises ArgumentException instead of returning null.
            if (!_svrManager.FolderInfo.TryGetValue(folderName, out info))
                throw new ArgumentException(string.Format("The folder {0} does not exist.", folderName));
            bool webEncrypted;
            // A missing or unparsable value leaves webEncrypted false.
            bool.TryParse(Convert.ToString(info.GetProperty("WebEncrypted")), out webEncrypted);
            ServiceCatalogMessageFormatEnum webProtocol = ServiceCatalogMessageFormatEnum.None;
            if (folderName.Length == 0)
            {
                string protocol = info.GetProperty("WebProtocol") as string;
                // An empty value means both formats. A name that is not a member of the enum makes
                // Enum.Parse throw ArgumentException.
                webProtocol = string.IsNullOrEmpty(protocol) ? ServiceCatalogMessageFormatEnum.SoapOrBin
                    : (ServiceCatalogMessageFormatEnum)Enum.Parse(typeof(ServiceCatalogMessageFormatEnum), protocol);
            }
            return new FolderInfo(folderName, webEncrypted, webProtocol);
        }

        public void CreateFolder(string folderName)
        {
            _svrAdmin.CreateFolder(folderName);
        }

        public void DeleteFolder(string folderName)
        {
            _svrAdmin.DeleteFolder(folderName);
        }

        public void UpdateFolderInfo(string folderName, ServiceCatalogMessageFormatEnum webProtocol, bool webEncrypted)
        {
            folderName = folderName ?? string.Empty;
            IPropertySet info = new PropertySetClass();
            info.SetProperty("WebEncrypted", webEncrypted ? "true" : "false");
            // The protocol is sent only for the root, so webProtocol is ignored for any other
            // folder. It is written as the enum member's name, which GetFolderInfo parses back.
            if (folderName.Length == 0)
                info.SetProperty("WebProtocol", webProtocol.ToString());
            _svrAdmin.UpdateFolderInfo(folderName, info);
        }
    }
}
