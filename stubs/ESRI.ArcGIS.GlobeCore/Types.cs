// Stand-in for the globe COM types (ESRI.ArcGIS.GlobeCore).
using System;

namespace ESRI.ArcGIS.GlobeCore
{
    public interface IGlobeServer
    {
    }

    public interface IGlobeServerLayer
    {
    }
}
