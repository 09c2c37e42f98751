using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Reads map documents (through a map document object in a server context) and running map
    /// services (through their map server object).
    /// </summary>
    internal class MapDocumentInfoProvider : ServerManagerBase, IMapDocumentInfoProvider
    {
        /// <summary>
        /// Metres in a degree along the equator, for the view range of a map in degrees.
        /// </summary>
        private const double MetersPerDegree = 111319.5;

        private readonly IServerObjectManager2 _svrManager;

        public MapDocumentInfoProvider(IServerObjectAdmin2 svrAdmin, IServerObjectManager2 svrManager)
        {
            _svrAdmin = svrAdmin;
            _svrManager = svrManager;
        }

        /// <summary>
        /// Runs an action on a map document opened in an empty server context.
        /// </summary>
        private T WithDocument<T>(string path, Func<IMapDocument, T> action)
        {
            IServerContext context = _svrManager.CreateServerContext(null, null);
            try
            {
                IMapDocument document = (IMapDocument)context.CreateObject("esriCarto.MapDocument");
                document.Open(path, null);
                try
                {
                    return action(document);
                }
                finally
                {
                    document.Close();
                }
            }
            finally
            {
                context.ReleaseContext();
            }
        }

        private static IEnumerable<IMap> Maps(IMapDocument document)
        {
            for (int i = 0; i < document.MapCount; i++)
                yield return document.get_Map(i);
        }

        private static IEnumerable<ILayer> Layers(IMap map)
        {
            for (int i = 0; i < map.LayerCount; i++)
            {
                foreach (ILayer layer in WithSublayers(map.get_Layer(i)))
                    yield return layer;
            }
        }

        private static IEnumerable<ILayer> WithSublayers(ILayer layer)
        {
            yield return layer;
            ICompositeLayer composite = layer as ICompositeLayer;
            if (composite != null)
            {
                for (int i = 0; i < composite.Count; i++)
                {
                    foreach (ILayer sublayer in WithSublayers(composite.get_Layer(i)))
                        yield return sublayer;
                }
            }
        }

        /// <summary>
        /// What a map can be published with: the map service, KML and WMS always; feature access,
        /// WFS and geodata access with feature layers; WCS with raster layers; network analysis
        /// with network analysis layers; the rest are disallowed. The data frame is the active map.
        /// </summary>
        public List<string> GetMapCapabilities(string path, out string dataFrame, out List<string> disallowedCapabilities)
        {
            string frame = null;
            List<ILayer> layers = WithDocument(path, document =>
            {
                IMap map = document.ActiveMap ?? Maps(document).FirstOrDefault();
                frame = map == null ? string.Empty : map.Name;
                return map == null ? new List<ILayer>() : Layers(map).ToList();
            });
            dataFrame = frame;
            return Capabilities(layers, out disallowedCapabilities);
        }

        /// <summary>
        /// As GetMapCapabilities, for a map service definition.
        /// </summary>
        public List<string> GetMsdMapCapabilities(string path, out string dataFrame, out List<string> disallowedCapabilities)
        {
            return GetMapCapabilities(path, out dataFrame, out disallowedCapabilities);
        }

        private static List<string> Capabilities(List<ILayer> layers, out List<string> disallowed)
        {
            bool features = layers.Any(l => l is IFeatureLayer);
            bool rasters = layers.Any(l => l is IRasterLayer);
            bool network = layers.Any(l => l is INALayer);
            Dictionary<string, bool> all = new Dictionary<string, bool>
            {
                { "MapServer", true }, { "KmlServer", true }, { "WMSServer", true }, { "MobileServer", features },
                { "FeatureServer", features }, { "WFSServer", features }, { "GeoDataServer", features },
                { "WCSServer", rasters }, { "NAServer", network }
            };
            disallowed = all.Where(c => !c.Value).Select(c => c.Key).ToList();
            return all.Where(c => c.Value).Select(c => c.Key).ToList();
        }

        public string[] GetMapDataFrames(string path)
        {
            return WithDocument(path, document => Maps(document).Select(m => m.Name).ToArray());
        }

        public string GetMapActiveDataFrame(string path)
        {
            return WithDocument(path, document => document.ActiveMap == null ? string.Empty : document.ActiveMap.Name);
        }

        public void GetAntiAliasingValuesForMsd(string path, out string antiAliasingType, out string textAntiAliasingType)
        {
            string[] modes = WithDocument(path, document => new[] { document.AntialiasingMode, document.TextAntialiasingMode });
            antiAliasingType = modes[0];
            textAntiAliasingType = modes[1];
        }

        /// <summary>
        /// Runs an action on the default map of a running map service.
        /// </summary>
        private T WithMapServerInfo<T>(string serviceName, Func<IMapServerInfo, T> action)
        {
            return WithServerContext(serviceName, context =>
            {
                IMapServer mapServer = (IMapServer)context.ServerObject;
                return action(mapServer.GetServerInfo(mapServer.DefaultMapName));
            });
        }

        /// <summary>
        /// Runs an action in a server context of a running map service, released afterwards.
        /// </summary>
        private T WithServerContext<T>(string serviceName, Func<IServerContext, T> action)
        {
            IServerContext context = _svrManager.CreateServerContext(serviceName, "MapServer");
            try
            {
                return action(context);
            }
            finally
            {
                context.ReleaseContext();
            }
        }

        /// <summary>
        /// The service's layers as a tree: the top layers, each group with its layers.
        /// </summary>
        public ILayerInfo[] GetMapServiceLayers(string serviceName)
        {
            return WithMapServerInfo(serviceName, info =>
            {
                List<IMapLayerInfo> layers = new List<IMapLayerInfo>();
                for (int i = 0; i < info.MapLayerInfos.Count; i++)
                    layers.Add(info.MapLayerInfos.get_Element(i));
                return Tree(layers, -1);
            });
        }

        private static ILayerInfo[] Tree(List<IMapLayerInfo> layers, int parentID)
        {
            return layers.Where(l => l.ParentLayerID == parentID)
                .Select(l => (ILayerInfo)new LayerInfo(l.Name, l.ID, l.ParentLayerID, l.IsComposite, l.IsComposite ? Tree(layers, l.ID) : null))
                .ToArray();
        }

        /// <summary>
        /// The layers KML can draw: all of the service's.
        /// </summary>
        public ILayerInfo[] GetKmlLayers(string serviceName)
        {
            return GetMapServiceLayers(serviceName);
        }

        /// <summary>
        /// The centre of the service's full extent in degrees (the extent projected to WGS 84) and a
        /// view range that takes it all in (in metres, counting a degree as its length at the equator).
        /// </summary>
        public void GetCentroidValues(string serviceName, out double x, out double y, out double range)
        {
            double[] values = WithServerContext(serviceName, context =>
            {
                using (MapServerDcomProxy proxy = new MapServerDcomProxy(context, true))
                {
                    MapServerInfo info = proxy.GetServerInfo(proxy.GetDefaultMapName());
                    EnvelopeN extent = info.FullExtent;
                    double size = Math.Max(extent.XMax - extent.XMin, extent.YMax - extent.YMin);
                    if (info.Units == ESRI.ArcGIS.ADF.ArcGISServer.esriUnits.esriDecimalDegrees)
                        size *= MetersPerDegree;
                    IEnvelope geographic = (IEnvelope)Converter.ValueObjectToComObject(extent, context);
                    ISpatialReferenceFactory factory = (ISpatialReferenceFactory)context.CreateObject("esriGeometry.SpatialReferenceEnvironment");
                    geographic.Project(factory.CreateGeographicCoordinateSystem((int)esriSRGeoCSType.esriSRGeoCS_WGS1984));
                    return new[] { (geographic.XMin + geographic.XMax) / 2, (geographic.YMin + geographic.YMax) / 2, size };
                }
            });
            x = values[0];
            y = values[1];
            range = values[2];
        }
    }
}
