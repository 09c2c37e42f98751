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

    /// <summary>
    /// A layer file of its own (not the desktop's format): a plain text file that names the layer,
    /// its data source (a GIS server object: name, type, connection properties) and the document
    /// version.
    /// </summary>
    [Serializable]
    public class LayerFile : ILayerFile, IDocumentVersion
    {
        private string path;
        private ILayer layer;

        public esriArcGISVersion DocumentVersion { get; set; }

        public void New(string filename)
        {
            path = filename;
            layer = null;
        }

        public void ReplaceContents(ILayer layer)
        {
            this.layer = layer;
        }

        public void Save()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder("LayerFile\n");
            text.Append("Version=").Append(DocumentVersion).Append('\n');
            text.Append("Name=").Append(layer == null ? "" : layer.Name).Append('\n');
            ESRI.ArcGIS.GISClient.IAGSServerObjectName source = layer is IDataLayer ? ((IDataLayer)layer).DataSourceName as ESRI.ArcGIS.GISClient.IAGSServerObjectName : null;
            if (source != null)
            {
                text.Append("ServerObject=").Append(source.Name).Append('\n');
                text.Append("Type=").Append(source.Type).Append('\n');
                IPropertySet connection = source.AGSServerConnectionName == null ? null : source.AGSServerConnectionName.ConnectionProperties;
                if (connection != null)
                {
                    object names, values;
                    connection.GetAllProperties(out names, out values);
                    for (int i = 0; i < ((object[])names).Length; i++)
                        text.Append(((object[])names)[i]).Append('=').Append(((object[])values)[i]).Append('\n');
                }
            }
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            System.IO.File.WriteAllText(path, text.ToString());
        }

        public void Close()
        {
            path = null;
            layer = null;
        }
    }

    /// <summary>
    /// A layer of a map service: its name and its data source's name.
    /// </summary>
    [Serializable]
    public class MapServerLayer : IDataLayer, ILayer
    {
        public IName DataSourceName { get; set; }

        public string Name { get; set; }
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
