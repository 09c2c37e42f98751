// Stand-in for the GIS client name interfaces (ESRI.ArcGIS.GISClient), declared here so that both
// the GIS client and the globe stand-ins can use them.
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GISClient
{
    public interface IAGSServerConnectionName
    {
        IPropertySet ConnectionProperties { get; set; }
    }

    public interface IAGSServerObjectName
    {
        IAGSServerConnectionName AGSServerConnectionName { get; set; }

        string Name { get; set; }

        string Type { get; set; }
    }
}
