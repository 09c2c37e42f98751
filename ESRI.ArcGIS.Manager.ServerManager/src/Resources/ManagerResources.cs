/*
 * Looks up the library's localized texts by key. Each static property passes its own name as the
 * key to one shared ResourceManager, which is created on first use over the ManagerResources
 * resource embedded in this assembly. The lookup also takes the Culture property: while Culture is
 * null the text comes for the thread's current UI culture, and once it is set every later read
 * uses it, with no other call needed first. A key missing from the resource set gives null rather
 * than an exception.
 */
using System.Globalization;
using System.Resources;

namespace ESRI.ArcGIS.Manager.ServerManager.Resources
{
    /// <summary>
    /// The library's texts, from the embedded resource
    /// ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources (Resources/ManagerResources.resx).
    /// </summary>
    public static class ManagerResources
    {
        /// <summary>
        /// Stays null until the ResourceManager getter first runs; every text property reads
        /// through that getter, never through this field directly.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>
        /// Public so callers can look up keys that have no property here, with the same manager and
        /// base name.
        /// </summary>
        public static ResourceManager ResourceManager
        {
            get
            {
                // Built on first read, so nothing is loaded until a text is needed; the base name
                // must equal the embedded resource's full name (namespace plus file name without
                // .resx), or GetString throws MissingManifestResourceException.
                if (resourceManager == null)
                    resourceManager = new ResourceManager("ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources", typeof(ManagerResources).Assembly);
                // Later reads return the same instance, so the resource sets it has already loaded
                // and cached are reused.
                return resourceManager;
            }
        }

        /// <summary>
        /// Null by default, and GetString then uses CultureInfo.CurrentUICulture; with a culture
        /// such as fr-FR set, lookup falls back from fr-FR to fr and then to the neutral resources.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// Each property below reads its text again on every access, so a change to Culture shows
        /// on the next read; the key string equals the property name and both must change together.
        /// </summary>
        public static string Capacity
        {
            get { return ResourceManager.GetString("Capacity", Culture); }
        }

        public static string Centimeters
        {
            get { return ResourceManager.GetString("Centimeters", Culture); }
        }

        public static string Description
        {
            get { return ResourceManager.GetString("Description", Culture); }
        }

        public static string Edit
        {
            get { return ResourceManager.GetString("Edit", Culture); }
        }

        public static string Feet
        {
            get { return ResourceManager.GetString("Feet", Culture); }
        }

        /// <summary>
        /// The host texts are three separate entries with separate keys, so each needs its own
        /// translation; none is built from another.
        /// </summary>
        public static string HostNotRegistered
        {
            get { return ResourceManager.GetString("HostNotRegistered", Culture); }
        }

        public static string HostRegistered
        {
            get { return ResourceManager.GetString("HostRegistered", Culture); }
        }

        public static string HostUnregistered
        {
            get { return ResourceManager.GetString("HostUnregistered", Culture); }
        }

        public static string Inches
        {
            get { return ResourceManager.GetString("Inches", Culture); }
        }

        public static string Instances
        {
            get { return ResourceManager.GetString("Instances", Culture); }
        }

        /// <summary>
        /// This getter applies no formatting; any placeholders the stored text holds reach the
        /// caller unchanged.
        /// </summary>
        public static string InvalidHostOrPort
        {
            get { return ResourceManager.GetString("InvalidHostOrPort", Culture); }
        }

        public static string Kilometers
        {
            get { return ResourceManager.GetString("Kilometers", Culture); }
        }

        /// <summary>
        /// The number is part of the key: ServiceWCSLabel and ServiceWFSLabel go 1, 2, 4 and
        /// ServiceWMSLabel has only 3, so a key cannot be built from an index.
        /// </summary>
        public static string KmlLabel1
        {
            get { return ResourceManager.GetString("KmlLabel1", Culture); }
        }

        public static string KmlLabel2
        {
            get { return ResourceManager.GetString("KmlLabel2", Culture); }
        }

        public static string LogServerNotReachable
        {
            get { return ResourceManager.GetString("LogServerNotReachable", Culture); }
        }

        public static string Meters
        {
            get { return ResourceManager.GetString("Meters", Culture); }
        }

        public static string Miles
        {
            get { return ResourceManager.GetString("Miles", Culture); }
        }

        /// <summary>
        /// The NAExtention_ prefix, spelled as it stands, is part of every key in this group;
        /// changing it on one side only makes GetString return null.
        /// </summary>
        public static string NAExtention_AllowResultSaveInServer
        {
            get { return ResourceManager.GetString("NAExtention_AllowResultSaveInServer", Culture); }
        }

        public static string NAExtention_ClosestFacility
        {
            get { return ResourceManager.GetString("NAExtention_ClosestFacility", Culture); }
        }

        public static string NAExtention_Constraint
        {
            get { return ResourceManager.GetString("NAExtention_Constraint", Culture); }
        }

        public static string NAExtention_Constraints
        {
            get { return ResourceManager.GetString("NAExtention_Constraints", Culture); }
        }

        public static string NAExtention_ForceHierarchyBeyond
        {
            get { return ResourceManager.GetString("NAExtention_ForceHierarchyBeyond", Culture); }
        }

        public static string NAExtention_General
        {
            get { return ResourceManager.GetString("NAExtention_General", Culture); }
        }

        /// <summary>
        /// Returned as stored, with no values filled in here.
        /// </summary>
        public static string NAExtention_InvalidNumericValue
        {
            get { return ResourceManager.GetString("NAExtention_InvalidNumericValue", Culture); }
        }

        public static string NAExtention_LocationAllocation
        {
            get { return ResourceManager.GetString("NAExtention_LocationAllocation", Culture); }
        }

        public static string NAExtention_MaxValue
        {
            get { return ResourceManager.GetString("NAExtention_MaxValue", Culture); }
        }

        public static string NAExtention_ODCostMatrix
        {
            get { return ResourceManager.GetString("NAExtention_ODCostMatrix", Culture); }
        }

        public static string NAExtention_OutputDirectory
        {
            get { return ResourceManager.GetString("NAExtention_OutputDirectory", Culture); }
        }

        public static string NAExtention_OutputGeometryPrecision
        {
            get { return ResourceManager.GetString("NAExtention_OutputGeometryPrecision", Culture); }
        }

        public static string NAExtention_Route
        {
            get { return ResourceManager.GetString("NAExtention_Route", Culture); }
        }

        public static string NAExtention_RouteAllowTimeWindows
        {
            get { return ResourceManager.GetString("NAExtention_RouteAllowTimeWindows", Culture); }
        }

        public static string NAExtention_SaveResultOnError
        {
            get { return ResourceManager.GetString("NAExtention_SaveResultOnError", Culture); }
        }

        public static string NAExtention_ServiceArea
        {
            get { return ResourceManager.GetString("NAExtention_ServiceArea", Culture); }
        }

        public static string NAExtention_VehicleRoutingProblem
        {
            get { return ResourceManager.GetString("NAExtention_VehicleRoutingProblem", Culture); }
        }

        /// <summary>
        /// Lookups match keys case-sensitively unless the manager's IgnoreCase is set, so Name,
        /// Type and URL must keep the exact capitals of their resource entries.
        /// </summary>
        public static string Name
        {
            get { return ResourceManager.GetString("Name", Culture); }
        }

        public static string NativeUnits
        {
            get { return ResourceManager.GetString("NativeUnits", Culture); }
        }

        public static string NoDirectories
        {
            get { return ResourceManager.GetString("NoDirectories", Culture); }
        }

        public static string NoHostMachines
        {
            get { return ResourceManager.GetString("NoHostMachines", Culture); }
        }

        public static string NoLogRecords
        {
            get { return ResourceManager.GetString("NoLogRecords", Culture); }
        }

        public static string NoServices
        {
            get { return ResourceManager.GetString("NoServices", Culture); }
        }

        /// <summary>
        /// The text for None is an ordinary entry; a null return means the key is missing, not an
        /// empty value.
        /// </summary>
        public static string None
        {
            get { return ResourceManager.GetString("None", Culture); }
        }

        public static string Of
        {
            get { return ResourceManager.GetString("Of", Culture); }
        }

        /// <summary>
        /// The five indexing-status keys share one prefix; nothing here maps a status value to its
        /// key, so callers choose the property themselves.
        /// </summary>
        public static string SearchServiceParameters_IndexingStatus_Full
        {
            get { return ResourceManager.GetString("SearchServiceParameters_IndexingStatus_Full", Culture); }
        }

        public static string SearchServiceParameters_IndexingStatus_Idle
        {
            get { return ResourceManager.GetString("SearchServiceParameters_IndexingStatus_Idle", Culture); }
        }

        public static string SearchServiceParameters_IndexingStatus_Incremental
        {
            get { return ResourceManager.GetString("SearchServiceParameters_IndexingStatus_Incremental", Culture); }
        }

        public static string SearchServiceParameters_IndexingStatus_NA
        {
            get { return ResourceManager.GetString("SearchServiceParameters_IndexingStatus_NA", Culture); }
        }

        public static string SearchServiceParameters_IndexingStatus_Running
        {
            get { return ResourceManager.GetString("SearchServiceParameters_IndexingStatus_Running", Culture); }
        }

        public static string ServiceWCSLabel1
        {
            get { return ResourceManager.GetString("ServiceWCSLabel1", Culture); }
        }

        public static string ServiceWCSLabel2
        {
            get { return ResourceManager.GetString("ServiceWCSLabel2", Culture); }
        }

        public static string ServiceWCSLabel4
        {
            get { return ResourceManager.GetString("ServiceWCSLabel4", Culture); }
        }

        public static string ServiceWFSLabel1
        {
            get { return ResourceManager.GetString("ServiceWFSLabel1", Culture); }
        }

        public static string ServiceWFSLabel2
        {
            get { return ResourceManager.GetString("ServiceWFSLabel2", Culture); }
        }

        public static string ServiceWFSLabel4
        {
            get { return ResourceManager.GetString("ServiceWFSLabel4", Culture); }
        }

        public static string ServiceWMSLabel3
        {
            get { return ResourceManager.GetString("ServiceWMSLabel3", Culture); }
        }

        public static string ServiceWMSOption1
        {
            get { return ResourceManager.GetString("ServiceWMSOption1", Culture); }
        }

        public static string ServiceWMSOption2
        {
            get { return ResourceManager.GetString("ServiceWMSOption2", Culture); }
        }

        public static string Status
        {
            get { return ResourceManager.GetString("Status", Culture); }
        }

        public static string Type
        {
            get { return ResourceManager.GetString("Type", Culture); }
        }

        public static string URL
        {
            get { return ResourceManager.GetString("URL", Culture); }
        }

        /// <summary>
        /// Like every getter here, it can return null if the resource set lacks the key.
        /// </summary>
        public static string Unlimited
        {
            get { return ResourceManager.GetString("Unlimited", Culture); }
        }

        /// <summary>
        /// The WFS keys sit alphabetically among the others; their order has no effect on lookup.
        /// </summary>
        public static string WFSEnableTransactions
        {
            get { return ResourceManager.GetString("WFSEnableTransactions", Culture); }
        }

        public static string WFSNamespace
        {
            get { return ResourceManager.GetString("WFSNamespace", Culture); }
        }

        public static string WFSPrefix
        {
            get { return ResourceManager.GetString("WFSPrefix", Culture); }
        }

        /// <summary>
        /// A new text needs both a resource entry and a property like these, as no property is
        /// generated at run time.
        /// </summary>
        public static string Yards
        {
            get { return ResourceManager.GetString("Yards", Culture); }
        }
    }
}
