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
            Append(text, layer);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            System.IO.File.WriteAllText(path, text.ToString());
        }

        /// <summary>
        /// A layer's name and data source; a group layer's sublayers follow, each after a line "Layer".
        /// </summary>
        private static void Append(System.Text.StringBuilder text, ILayer layer)
        {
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
            if (layer is GroupLayer)
                foreach (ILayer sublayer in ((GroupLayer)layer).Layers)
                {
                    text.Append("Layer\n");
                    Append(text, sublayer);
                }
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

    /// <summary>
    /// A layer of an image service: its name and its data source's name; it keeps no password.
    /// </summary>
    [Serializable]
    public class ImageServerLayer : IDataLayer, ILayer, ISecureLayer
    {
        public IName DataSourceName { get; set; }

        public string Name { get; set; }

        public void ClearPassword(bool clearAll)
        {
        }
    }

    /// <summary>
    /// A layer that holds layers, in the order they were added.
    /// </summary>
    [Serializable]
    public class GroupLayer : IGroupLayer
    {
        public readonly System.Collections.Generic.List<ILayer> Layers = new System.Collections.Generic.List<ILayer>();

        public string Name { get; set; }

        public void Add(ILayer layer)
        {
            Layers.Add(layer);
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
