/*
 * Marks an ImageServerHost as an IJPIPServerHost and adds no members of its own.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class JPIPServerHost : ImageServerHost, IJPIPServerHost
    {
        public JPIPServerHost()
        { }	// Empty ctor for serialization
    }
}
