/*
 * Holds the descriptive data of a server object type (identifiers, names, isolation level,
 * supported extensions, extra name/value info and file extension settings) as a serializable
 * object exposed through IServerObjectType. Extensions and Info are created empty on first read,
 * so they return null only if null was assigned to them. CompareTo orders instances by
 * DisplayName, which lets collections of types be sorted for display.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesGDB;
using System.Management;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF;
using System.Collections.Specialized;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class ServerObjectType : IComparable, IServerObjectType
    {
        private string _clsid;
        private string _description;
        private string _name;
        private string _displayName;
        private ESRI.ArcGIS.Server.ServerIsolationLevelEnum _isolationLevel;
        private ExtensionInfoCollection _supportedExtensions;
        private NameValueCollection _info;
        private List<string> _fileExtensions;
        private string _fileExtensionProvider;


        public string CLSID { get { return _clsid; } set { _clsid = value; } }

        public string Description { get { return _description; } set { _description = value; } }

        public string Name { get { return _name; } set { _name = value; } }

        public string DisplayName { get { return _displayName; } set { _displayName = value; } }

        public ESRI.ArcGIS.Server.ServerIsolationLevelEnum IsolationLevel { get { return _isolationLevel; } set { _isolationLevel = value; } }
        /// <summary>
        /// Through the interface the isolation level is read-only; it returns the same field as the
        /// public property, cast to the interface's enum type.
        /// </summary>
        ServerIsolationLevelEnum IServerObjectType.IsolationLevel { get { return (ServerIsolationLevelEnum)_isolationLevel; } }
        public ExtensionInfoCollection Extensions
        {
            get
            {
                // Lazy creation means callers can add extensions straight away without assigning a
                // collection first.
                if (_supportedExtensions == null)
                    _supportedExtensions = new ExtensionInfoCollection();

                return _supportedExtensions;
            }
            set
            {
                _supportedExtensions = value;
            }
        }


        public NameValueCollection Info
        {
            get
            {
                if (_info == null)
                    _info = new NameValueCollection();
                return _info;
            }
            set
            {
                _info = value;
            }
        }


        /// <summary>
        /// Unlike Extensions and Info, this list gets no default and stays null until it is
        /// assigned.
        /// </summary>
        public List<string> FileExtensions
        {
            get { return _fileExtensions; }
            set { _fileExtensions = value; }
        }
        public string FileExtensionProvider
        {
            get { return _fileExtensionProvider; }
            set { _fileExtensionProvider = value; }
        }


        public int CompareTo(object obj)
        {
            IServerObjectType serverObject = obj as IServerObjectType;
            // If obj is not an IServerObjectType, serverObject is null and the call throws, as it
            // does when this DisplayName is null; the string comparison is culture-sensitive, so
            // "Geocode" sorts before "Map".
            return this.DisplayName.CompareTo(serverObject.DisplayName);
        }
    }
}
