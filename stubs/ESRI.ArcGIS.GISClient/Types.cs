// Stand-in for the GIS client COM types (ESRI.ArcGIS.GISClient).
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GISClient
{
    [Serializable]
    public class AGSServerConnectionName : IAGSServerConnectionName
    {
        public IPropertySet ConnectionProperties { get; set; }
    }

    /// <summary>
    /// The name of a GIS server object: its connection, name and type.
    /// </summary>
    [Serializable]
    public class AGSServerObjectName : IAGSServerObjectName, IName
    {
        public IAGSServerConnectionName AGSServerConnectionName { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }
    }

    [Serializable]
    public class AGSServerConnectionFactory
    {
    }
}
