// Stand-in for the geometry COM interfaces (ESRI.ArcGIS.Geometry).
using System;

namespace ESRI.ArcGIS.Geometry
{
    public interface IEnvelope
    {
    }

    public interface ISpatialReference
    {
    }

    public interface ISpatialReferenceFactory
    {
    }

    public enum esriSRGeoCSType
    {
        esriSRGeoCS_WGS1984,
    }
}
