// Stand-in for the SDK's connection to a GIS server.
using System;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    [Serializable]
    public class AGSServerConnection
    {
    }
}
