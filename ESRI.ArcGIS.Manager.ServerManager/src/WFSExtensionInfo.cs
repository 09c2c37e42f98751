using System;

using ESRI.ArcGIS.ServerManager;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// An extension info class that describes a simple WFS extension to ArcGIS Server.
    /// </summary>
    [Serializable]
    public class WFSExtensionInfo : ExtensionInfo
    {
        /// <summary>
        /// Creates an extension info object and sets the type name
        /// </summary>
        /// <param name="typename">The type name of the extension.</param>
        /// <exception cref="System.ArgumentNullException">The type name cannot be null.</exception>
        public WFSExtensionInfo(string typename)
            : base(typename)
        {
        }

        /// <summary>
        /// Gets the value indicating whether web access may be enabled on this extension.
        /// </summary>
        public override bool CanEnableWebAccess
        {
            get
            {
                // Always false, so web access can never be enabled for this extension through this
                // info object.
                return false;
            }
        }
    }
}
