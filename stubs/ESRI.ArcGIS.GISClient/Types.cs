// Stand-in for the GIS client COM types (ESRI.ArcGIS.GISClient).
using System;

namespace ESRI.ArcGIS.GISClient
{
    public interface IAGSServerConnectionName
    {
    }

    public interface IAGSServerObjectName
    {
    }

    [Serializable]
    public class AGSServerConnectionName
    {
    }

    [Serializable]
    public class AGSServerConnectionFactory
    {
    }
}
