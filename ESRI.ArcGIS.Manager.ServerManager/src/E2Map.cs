using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A published map for the desktop explorer: name, the virtual path of its map file, and a
    /// description. Two entries are equal when their names are, in any case.
    /// </summary>
    [Serializable]
    public class E2Map
    {
        public E2Map()
        {
        }

        public E2Map(string name, string virtualPath, string description)
        {
            Name = name;
            VirtualPath = virtualPath;
            Description = description;
        }

        public string Name { get; set; }

        public string VirtualPath { get; set; }

        public string Description { get; set; }

        public override bool Equals(object obj)
        {
            E2Map other = obj as E2Map;
            return other != null && string.Compare(Name, other.Name, true) == 0;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }
}
