using System;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The licensed level of the GIS server, as its name; ordered, Undefined (none reported) lowest.
    /// </summary>
    public enum ServerLevel
    {
        Undefined = 0,
    }

    /// <summary>
    /// The licensed edition of the GIS server, as its name; ordered, Undefined (none reported) lowest.
    /// </summary>
    public enum ServerEdition
    {
        Undefined = 0,
    }

    /// <summary>
    /// A page needs a higher edition or level than the GIS server reports.
    /// </summary>
    [Serializable]
    public class InsufficientLicenseLevelException : Exception
    {
        public InsufficientLicenseLevelException(string message)
            : base(message)
        {
        }
    }
}
