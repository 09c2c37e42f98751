// Stand-in for the mapping COM types (ESRI.ArcGIS.Carto).
using System;

namespace ESRI.ArcGIS.Carto
{
    public interface IDataLayer
    {
    }

    public interface IGroupLayer
    {
    }

    public interface ILayer
    {
    }

    public interface ILayerFile
    {
    }

    [Serializable]
    public class LayerFile
    {
    }

    public interface IDocumentVersion
    {
    }

    public interface ISecureLayer
    {
    }
}
