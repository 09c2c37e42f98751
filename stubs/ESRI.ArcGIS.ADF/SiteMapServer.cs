// Stand-in for the GIS server's map server object (IMapServer), the ServerObject of a started map
// service's server context as the Manager reads it: its default map's layers (ID, name, parent,
// composite), full extent and map units, from the service's MapServerInfo.xml and MapName.xml in its
// data folder (the map service data layout of stubs/ESRI.ArcGIS.ADF.ArcGISServer).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal class SiteMapServer : IServerObject, IMapServer
    {
        private readonly string dataPath;

        internal SiteMapServer(string dataPath)
        {
            this.dataPath = dataPath;
        }

        public string DefaultMapName
        {
            get { return (string)XElement.Load(Path.Combine(dataPath, "MapName.xml")); }
        }

        public IMapServerInfo GetServerInfo(string mapName)
        {
            if (mapName != DefaultMapName)
                throw new ArgumentException("The map " + mapName + " does not exist.");
            return new SiteMapServerInfo(XElement.Load(Path.Combine(dataPath, "MapServerInfo.xml")));
        }
    }

    internal class SiteMapServerInfo : IMapServerInfo, IMapLayerInfos
    {
        private readonly XElement info;
        private readonly List<XElement> layers;

        internal SiteMapServerInfo(XElement info)
        {
            this.info = info;
            layers = info.Elements("MapLayerInfos").Elements("MapLayerInfo").ToList();
        }

        public IMapLayerInfos MapLayerInfos
        {
            get { return this; }
        }

        public IMapDescription DefaultMapDescription
        {
            get { return null; }
        }

        public IEnvelope FullExtent
        {
            get
            {
                XElement extent = info.Element("FullExtent");
                Func<string, double> value = name => double.Parse((string)extent.Element(name), CultureInfo.InvariantCulture);
                return new SiteEnvelope(value("XMin"), value("YMin"), value("XMax"), value("YMax"));
            }
        }

        public esriUnits MapUnits
        {
            get { return (esriUnits)Enum.Parse(typeof(esriUnits), (string)info.Element("Units")); }
        }

        public int Count
        {
            get { return layers.Count; }
        }

        public IMapLayerInfo get_Element(int index)
        {
            return new SiteMapLayerInfo(layers[index]);
        }
    }

    internal class SiteMapLayerInfo : IMapLayerInfo
    {
        private readonly XElement layer;

        internal SiteMapLayerInfo(XElement layer)
        {
            this.layer = layer;
        }

        public string Name
        {
            get { return (string)layer.Element("Name"); }
        }

        public int ID
        {
            get { return (int)layer.Element("LayerID"); }
        }

        public int ParentLayerID
        {
            get { return (int)layer.Element("ParentLayerID"); }
        }

        public bool IsComposite
        {
            get { return layer.Elements("SubLayerIDs").Elements().Any(); }
        }
    }

    /// <summary>
    /// An extent by its corners.
    /// </summary>
    internal class SiteEnvelope : IEnvelope
    {
        internal SiteEnvelope(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin;
            YMin = yMin;
            XMax = xMax;
            YMax = yMax;
        }

        public double XMin { get; private set; }

        public double XMax { get; private set; }

        public double YMin { get; private set; }

        public double YMax { get; private set; }

        public IPoint UpperLeft
        {
            get { throw new NotSupportedException("The map server object's extent has no corner points."); }
        }

        public void Expand(double dx, double dy, bool asRatio)
        {
            double w = asRatio ? (XMax - XMin) * (dx - 1) / 2 : dx;
            double h = asRatio ? (YMax - YMin) * (dy - 1) / 2 : dy;
            XMin -= w;
            XMax += w;
            YMin -= h;
            YMax += h;
        }

        public void Project(ISpatialReference newReferenceSystem)
        {
            throw new NotSupportedException("The map server object's extent is not projected.");
        }
    }
}
