/*
 * Serializable ExtensionInfo that only forwards its type name to the base constructor.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class MapServerExtensionInfo : ExtensionInfo
    {
        public MapServerExtensionInfo(string typename)
            : base(typename)
        {
        }
    }
}
