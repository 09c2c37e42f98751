// Stand-in for the SDK's web description of data sources and their resources (ESRI.ArcGIS.ADF.Web.
// DataSources), as the Manager's data source discovery hands them out, and the namespaces of the
// SDK that the Manager's libraries import.
using System;

namespace ESRI.ArcGIS.ADF.Web.DataSources
{
    /// <summary>
    /// A data source: its name, the identity to reach it with, and its definition (for a GIS
    /// server, the server's address).
    /// </summary>
    [Serializable]
    public class DataSourceInfo
    {
        public DataSourceInfo(string name, Identity identity, string dataSourceDefinition)
        {
            Name = name;
            Identity = identity;
            DataSourceDefinition = dataSourceDefinition;
        }

        public string Name { get; private set; }

        public Identity Identity { get; private set; }

        public string DataSourceDefinition { get; private set; }
    }

    /// <summary>
    /// A resource of a data source: its name and definition (for a service, "host@name").
    /// </summary>
    [Serializable]
    public class ResourceInfo
    {
        public ResourceInfo(string name, string resourceDefinition)
        {
            Name = name;
            ResourceDefinition = resourceDefinition;
        }

        public string Name { get; private set; }

        public string ResourceDefinition { get; private set; }
    }
}

namespace ESRI.ArcGIS.ADF.BidirectionalRequests
{
    internal static class NamespaceMarker
    {
    }
}
