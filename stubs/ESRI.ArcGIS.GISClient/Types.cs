// Stand-in for the GIS client COM types (ESRI.ArcGIS.GISClient).
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.GISClient
{
    [Serializable]
    public class AGSServerConnectionName : IAGSServerConnectionName
    {
        public IPropertySet ConnectionProperties
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
    }

    [Serializable]
    public class AGSServerConnectionFactory
    {
    }
}
