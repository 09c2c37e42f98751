// Stand-in for the mapping COM types (ESRI.ArcGIS.Carto).
using System;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Carto
{
    public interface IDataLayer
    {
        IName DataSourceName { get; set; }
    }

    public interface IGroupLayer : ILayer
    {
        void Add(ILayer layer);
    }

    public interface ILayer
    {
        string Name { get; set; }
    }

    public interface ILayerFile
    {
        void New(string filename);

        void ReplaceContents(ILayer layer);

        void Save();

        void Close();
    }

    [Serializable]
    public class LayerFile : ILayerFile
    {
        public void New(string filename)
        {
            throw new NotImplementedException();
        }

        public void ReplaceContents(ILayer layer)
        {
            throw new NotImplementedException();
        }

        public void Save()
        {
            throw new NotImplementedException();
        }

        public void Close()
        {
            throw new NotImplementedException();
        }
    }

    public interface IDocumentVersion
    {
        esriArcGISVersion DocumentVersion { get; set; }
    }

    public interface ISecureLayer
    {
        void ClearPassword(bool clearAll);
    }
}
