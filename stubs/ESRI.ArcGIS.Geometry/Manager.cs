// Stand-in for the geometry COM interfaces (ESRI.ArcGIS.Geometry) that the Manager's map cache
// manager reads: points, envelopes and spatial references.
namespace ESRI.ArcGIS.Geometry
{
    public interface IPoint
    {
        double X { get; }

        double Y { get; }

        void PutCoords(double x, double y);
    }

    public partial interface IEnvelope
    {
        double XMin { get; }

        double XMax { get; }

        double YMin { get; }

        double YMax { get; }

        IPoint UpperLeft { get; }

        void Expand(double dx, double dy, bool asRatio);
    }

    public partial interface ISpatialReference
    {
        string Name { get; }

        void GetDomain(out double xMin, out double xMax, out double yMin, out double yMax);
    }

    public interface IProjectedCoordinateSystem : ISpatialReference
    {
        IProjection Projection { get; }
    }

    public interface IProjection
    {
        string Name { get; }
    }

    public interface IUnknownCoordinateSystem : ISpatialReference
    {
    }
}
