// Stand-in for the GIS server's map document object (progID esriCarto.MapDocument), as the
// Manager's map document reader opens it in an empty server context: a map document file of the
// stand-in is XML, <MapDocument activeMap=".." antialiasing=".." textAntialiasing=".."> with a
// <Map name=".."> per data frame holding its layers (<FeatureLayer>, <RasterLayer>, <NALayer>,
// <Layer>) and group layers (<GroupLayer> with layers inside), each with a name; a layer over seed
// data names its rows (a Table<id>.xml of a map service, a path in the site folder) in data, which a
// map service over the document lays out its data from (MapDocumentData.cs in ESRI.ArcGIS.ADF.ArcGISServer);
// the document's geodatabase attribute names the geodata service data folder its data stand in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal class SiteMapDocument : IMapDocument
    {
        private XElement document;

        /// <summary>
        /// A file that isn't there, or isn't a map document, fails as the server's would.
        /// </summary>
        public void Open(string path, string password)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The map document " + path + " does not exist.", path);
            try
            {
                document = XElement.Load(path);
            }
            catch (System.Xml.XmlException)
            {
                throw new ArgumentException("The file " + path + " is not a map document.");
            }
            if (document.Name != "MapDocument")
                throw new ArgumentException("The file " + path + " is not a map document.");
        }

        private IEnumerable<XElement> Maps
        {
            get { return document.Elements("Map"); }
        }

        public int MapCount
        {
            get { return Maps.Count(); }
        }

        public IMap get_Map(int index)
        {
            return new SiteMap(Maps.ElementAt(index));
        }

        public IMap ActiveMap
        {
            get
            {
                XElement map = Maps.FirstOrDefault(m => (string)m.Attribute("name") == (string)document.Attribute("activeMap"));
                return map == null ? null : new SiteMap(map);
            }
        }

        public string AntialiasingMode
        {
            get { return (string)document.Attribute("antialiasing") ?? "None"; }
        }

        public string TextAntialiasingMode
        {
            get { return (string)document.Attribute("textAntialiasing") ?? "None"; }
        }

        public void Close()
        {
            document = null;
        }

        internal static ILayer Layer(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "FeatureLayer": return new SiteFeatureLayer(element);
                case "RasterLayer": return new SiteRasterLayer(element);
                case "NALayer": return new SiteNALayer(element);
                case "GroupLayer": return new SiteGroupLayer(element);
                default: return new SiteLayer(element);
            }
        }
    }

    internal class SiteMap : IMap
    {
        private readonly XElement map;

        internal SiteMap(XElement map)
        {
            this.map = map;
        }

        public string Name
        {
            get { return (string)map.Attribute("name"); }
        }

        public int LayerCount
        {
            get { return map.Elements().Count(); }
        }

        public ISpatialReference SpatialReference
        {
            get { return null; }
        }

        public ILayer get_Layer(int index)
        {
            return SiteMapDocument.Layer(map.Elements().ElementAt(index));
        }
    }

    internal class SiteLayer : ILayer
    {
        protected readonly XElement element;

        internal SiteLayer(XElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return (string)element.Attribute("name"); }
            set { element.SetAttributeValue("name", value); }
        }
    }

    internal class SiteFeatureLayer : SiteLayer, IFeatureLayer
    {
        internal SiteFeatureLayer(XElement element) : base(element) { }
    }

    internal class SiteRasterLayer : SiteLayer, IRasterLayer
    {
        internal SiteRasterLayer(XElement element) : base(element) { }
    }

    internal class SiteNALayer : SiteLayer, INALayer
    {
        internal SiteNALayer(XElement element) : base(element) { }
    }

    internal class SiteGroupLayer : SiteLayer, ICompositeLayer
    {
        internal SiteGroupLayer(XElement element) : base(element) { }

        public int Count
        {
            get { return element.Elements().Count(); }
        }

        public ILayer get_Layer(int index)
        {
            return SiteMapDocument.Layer(element.Elements().ElementAt(index));
        }
    }
}
