// Stand-in for the DCOM proxy that forwards REST requests to a server object extension.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class RestDcomProxy
    {
    }
}
