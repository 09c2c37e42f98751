using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Security.Permissions;
using ESRI.ArcGIS.Manager.Framework;
using System.IO;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Represents a list of ExplorerMaps - used for Serialization
    /// </summary>
    [Serializable()]
    public class E2Maps : Collection<E2Map>
    {
        /// <summary>
        /// Matching ignores case, so "Parcels" and "parcels" count as the same map; a null name
        /// only matches entries whose Name is also null.
        /// </summary>
        public bool ContainsMap(string name)
        {
            foreach (E2Map map in this.Items)
            {
                if (string.Compare(map.Name, name, true) == 0)
                {
                    return true;
                }

            }
            return false;
        }
    }

    /// <summary>
    /// A class that provides access for adding, removing, getting available published Explorer Maps
    /// </summary>
    public abstract class ExplorerMaps
    {
        /// <summary>
        /// The list lives in this file directly under the Maps folder returned by
        /// GetDefaultPhysPath.
        /// </summary>
        const string _xmlFileName = "ExplorerMaps.xml";
        /// <summary>
        /// Cached for the whole application domain once first loaded; every request shares this one
        /// instance.
        /// </summary>
        private static E2Maps _maps;

        #region Public
        /// <summary>
        /// Gets the default physical path location for explorer maps content
        /// </summary>
        /// <returns>string - physical path</returns>
        private static string GetDefaultPhysPath()
        {
            string explorerMapsPhysPath = AGSInstanceUtil.GetExplorerPhysicalPath();
            // The base path is concatenated directly, so it must already end in a separator; for
            // example "C:\\Explorer\\" gives "C:\\Explorer\\Maps\\".
            string xmlPhysPath = string.Format("{0}{1}\\", explorerMapsPhysPath, "Maps");
            return xmlPhysPath;
        }

        /// <summary>
        /// Gets current list of available published maps that can be viewed in AGSE
        /// </summary>
        public static E2Maps GetMaps()
        {
            EnsureMaps();            
            return _maps;
        }

        /// <summary>
        /// Verifies that a map file exists on the server
        /// </summary>
        /// <returns>true if  it exists, else false</returns>
        public static bool IsNmfFileOnServer(string fileName)
        {
            // fileName is appended as given, so the caller supplies the extension, for example
            // "Parcels.nmf".
            string physPath = string.Format("{0}{1}", GetDefaultPhysPath(), fileName);
            return File.Exists(physPath);            
        }

        /// <summary>
        /// Adds maps to the list of available explorer maps to view - this method
        /// is called only when a map as previously been published type = EXPLORERMAP
        /// </summary>
        /// <param name="name">Map name</param>
        /// <param name="description">Map description</param>
        public static void AddMap(string name, string description)
        {
            string explorerMapVirtualFolder = AGSInstanceUtil.GetExplorerVirtualPath();
            // The virtual path is built from the map name, so two maps that differ only in case
            // resolve to the same file name.
            string virPath = string.Format("{0}{1}.nmf", explorerMapVirtualFolder, name);                  
            E2Map map = new E2Map(name, virPath, description);
            EnsureMaps();
            // Remove works on equality with the new instance, so an older entry is only replaced
            // if E2Map equality matches it; if it does not, the list ends up holding both entries
            // under the same name.
            if(_maps.ContainsMap(name)) _maps.Remove(map);
            _maps.Add(map);
            SaveToXml();
        }

        /// <summary>
        /// Removes a map from the list of available available Explorer Maps that can be viewed within AGSE
        /// </summary>
        /// <param name="name">Map name</param>
        public static bool RemoveMap(string name)
        {
            bool isRemoved = false;
            EnsureMaps();
            // The loop breaks straight after Remove, so it never continues over the modified
            // collection; only the first match ignoring case is removed.
            foreach (E2Map map in _maps)
            {
                if (string.Compare(map.Name, name, true) == 0)
                {
                    isRemoved = _maps.Remove(map);
                    break;
                }
            }
            // The file is rewritten even when nothing matched.
            SaveToXml();

            return isRemoved;
        }
        #endregion Public

        #region Xml Serialization/Deserialization

        private static object m_lockObject = new object();

        /// <summary>
        /// Saves the list of E2Maps to the xml file
        /// </summary>
        private static void SaveToXml()
        {
            // The lock serializes writers to the shared file, but it does not guard _maps against
            // changes from other threads made outside these methods.
            lock (m_lockObject)
            {
                string xmlPhysPath = GetDefaultPhysPath();
                FileIOPermission filePermission = new FileIOPermission
                    (FileIOPermissionAccess.Write, xmlPhysPath);
                // Throws SecurityException before the file is touched if write access to the
                // folder is not granted.
                filePermission.Demand();
          
                XmlSerializer xmlSer = new XmlSerializer(typeof(E2Maps));
                using (StreamWriter sw = new StreamWriter(xmlPhysPath + _xmlFileName))
                {
                    xmlSer.Serialize(sw, _maps);
                }
            }
        }

        /// <summary>
        /// Loads the list of E2Maps from the xml file
        /// </summary>
        private static E2Maps LoadFromXml()
        {
            lock (m_lockObject)
            {
                string xmlPhysPath = GetDefaultPhysPath();
                FileIOPermission filePermission = new FileIOPermission
                    (FileIOPermissionAccess.Read, xmlPhysPath);
                filePermission.Demand();

                XmlSerializer xmlSer = new XmlSerializer(typeof(E2Maps));
                // A missing or malformed file throws here, so the first GetMaps, AddMap or
                // RemoveMap call fails and _maps stays null, which means the next call tries
                // again.
                using (StreamReader sr = new StreamReader(xmlPhysPath + _xmlFileName))
                {
                    return (E2Maps)xmlSer.Deserialize(sr);                    
                }                
            }

        }
        #endregion Xml Serialization/Deserialization


        private static void EnsureMaps()
        {
            // The null check is outside the lock, so two first requests can both load the file,
            // and the later assignment wins.
            if (_maps == null)
            {
                _maps = LoadFromXml();      
            }
        }

    }
}
