using System;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A factory class that creates an instance of the IServiceInfo object based upon the
    /// service type.
    /// </summary>
    public class ServiceInfoFactory
    {
        /// <summary>
        /// Gets an instance of IServiceInfo object based upon the service type
        /// </summary>
        /// <param name="typeName">Service Type for which an IServiceInfo object needs to be returned</param>
        /// <returns>An IServiceInfo object based upon the service type</returns>
        public static IServiceInfo CreateInstance(string typeName)
        {
            // Matching is ordinal and case sensitive; unknown or differently cased names fall back
            // to a generic ServiceInfo that carries the type name.
            switch (typeName)
            {
                case "MapServer":
                    return new MapServiceInfo();
                case "GeocodeServer":
                    return new GeocodeServiceInfo();
                case "GeoDataServer":
                    return new GeoDataServiceInfo();
                case "GlobeServer":
                    return new GlobeServiceInfo();
                case "GPServer":
                    return new GPServiceInfo();
                case "ImageServer":
                    return new ImageServiceInfo();
                case "GeometryServer":
                    return new GeometryServiceInfo();
                case "SearchServer":
                    return new SearchServiceInfo();
                default:
                    // A null typeName also reaches this branch.
                    return new ServiceInfo(typeName);
            }
        }
    }
}
