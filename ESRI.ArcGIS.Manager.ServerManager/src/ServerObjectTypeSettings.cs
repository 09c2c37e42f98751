/*
 * Describes one server object type by a name, a list of file extensions and a provider string,
 * each set only in the constructor and read through public getters; instances are marked
 * serializable.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.ADF.Web;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable()]
    public class ServerObjectTypeSettings
    {
        #region Properties

        public string Name
        { get; private set; }

        public List<String> FileExtensions
        { get; private set; }

        public String FileExtensionProvider
        { get; private set; }

        #endregion

        #region Constructors

        public ServerObjectTypeSettings(string name, List<string> fileExtensions, string fileExtensionsProvider)
        {
            this.Name = name;
            // The caller's list is kept by reference without a null check, so later changes to it
            // show through FileExtensions.
            this.FileExtensions = fileExtensions;
            this.FileExtensionProvider = fileExtensionsProvider;
        }
        #endregion
    }
}
