/*
 * Serializable ExtensionInfo that forwards its type name to the base and always reports
 * CanEnableWebAccess as false.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class WCSExtensionInfo : ExtensionInfo 
    {
        public WCSExtensionInfo(string typename)
            : base(typename) {}

        public override bool CanEnableWebAccess
        {
	        get 
	        { 
		         return false;
	        }
        }
    }
}
