/*
 * Describes a geocode service of type "GeocodeServer", keeping each setting as a named text
 * property through the base class's getProperty and setProperty. Source turns the locator and its
 * workspace into one path, and publishing adds batch and result limits after the base defaults.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A geocode service; the locator's name and workspace live in Properties.
    /// </summary>
    [Serializable]
    public class GeocodeServiceInfo : ServiceInfo, IGeocodeServiceInfo
    {
        public GeocodeServiceInfo()
            : base("GeocodeServer")
        {
        }

        public string Locator
        {
            get { return getProperty("Locator"); }
            set { setProperty("Locator", value); }
        }

        public string LocatorWorkspacePath
        {
            get { return getProperty("LocatorWorkspacePath"); }
            set { setProperty("LocatorWorkspacePath", value); }
        }

        public string LocatorWorkspaceConnectionString
        {
            get { return getProperty("LocatorWorkspaceConnectionString"); }
            set { setProperty("LocatorWorkspaceConnectionString", value); }
        }

        /// <summary>
        /// The locator file in its folder, or the locator's name when it lives in a geodatabase.
        /// </summary>
        public override string Source
        {
            get
            {
                // A null or empty workspace path means the locator lives in a geodatabase, so only
                // its name is returned.
                if (string.IsNullOrEmpty(LocatorWorkspacePath))
                    return Locator;
                // Example: workspace "C:\data\" and locator "Streets" give "C:\data\Streets.loc",
                // since trailing slashes of either kind are trimmed first.
                return LocatorWorkspacePath.TrimEnd('\\', '/') + "\\" + Locator + ".loc";
            }
        }

        public override bool HasExtensions
        {
            get { return true; }
        }

        public override void SetPublishDefault()
        {
            base.SetPublishDefault();
            setProperty("SuggestedBatchSize", "1000");
            setProperty("MaxBatchSize", "1000");
            setProperty("MaxResultSize", "500");
        }
    }
}
