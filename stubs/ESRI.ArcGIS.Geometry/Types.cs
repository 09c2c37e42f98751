// Stand-in for the geometry COM interfaces (ESRI.ArcGIS.Geometry).
using System;

namespace ESRI.ArcGIS.Geometry
{
    public partial interface IEnvelope
    {
        void Project(ISpatialReference newReferenceSystem);
    }

    public partial interface ISpatialReference
    {
    }

    public interface ISpatialReferenceFactory
    {
        ISpatialReference CreateGeographicCoordinateSystem(int gcsType);
    }

    /// <summary>
    /// This stub lists only WGS 1984; the real enumeration has many more.
    /// </summary>
    public enum esriSRGeoCSType
    {
        esriSRGeoCS_WGS1984 = 4326,
    }
}
