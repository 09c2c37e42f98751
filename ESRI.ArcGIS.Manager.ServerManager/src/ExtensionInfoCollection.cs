using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The extensions of a service type, the type itself first.
    /// </summary>
    [Serializable]
    public class ExtensionInfoCollection : List<IExtensionInfo>
    {
    }
}
