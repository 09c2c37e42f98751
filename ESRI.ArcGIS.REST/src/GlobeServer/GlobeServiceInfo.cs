/*
 * Collects, once and during construction, everything later read through this object's properties:
 * the globe service's layer infos, a tree of layer nodes, its configured description, a server
 * directory path, and whether KML is allowed. The constructor connects to the host with the given
 * identity and creates a "GlobeServer" context for the service. All queries go through one proxy
 * that is disposed when the constructor finishes. The tree is built by asking the proxy for the
 * top-level layers and then, recursively, for the children of each composite or group layer by its
 * LayerID. Failures while reading the description or the directory are swallowed and leave those
 * values null.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.GeometryServer;


namespace ESRI.ArcGIS.REST.GlobeServer
{
    class GlobeServiceInfo
    {
        private GlobeLayerInfo[] globeLayerInfos;
        private List<LayerNode> layerNodes;
        private string description;
        private string outputDir;
        private bool allowKml = true;

        public GlobeServiceInfo(string host, string serviceName, Identity identity, string userInfo)
        {
            AGSServerConnection agsServerConn = new AGSServerConnection(host, identity, userInfo, true);
            IServerContext serverContext = agsServerConn.ServerObjectManager.CreateServerContext(serviceName, "GlobeServer");
            using (GlobeServerDcomProxy proxy = new GlobeServerDcomProxy(serverContext, true))
            {
                // Passing -1, rather than a layer's ID as AddChildLayers does, yields the list the
                // tree's root nodes are built from.
                this.globeLayerInfos = proxy.GetLayerInfos(-1);
                // Must run after globeLayerInfos is set, because GetLayerNodes reads it through
                // the GlobeLayerInfos property.
                this.layerNodes = GetLayerNodes(proxy);               

                // An exception from the configuration lookup leaves description null instead of
                // failing the whole constructor.
                try
                {
                    IServerObjectConfigurationInfo conf = agsServerConn.ServerObjectManager.GetConfigurationInfo(serviceName, "GlobeServer");
                    this.description = conf.Description;
                }
                catch
                {
                }

                try
                {
                    // Only the first directory the enumeration returns is used; any exception here
                    // leaves outputDir null.
                    IEnumServerDirectory dirs = agsServerConn.ServerObjectAdmin.GetServerDirectories();
                    this.outputDir = dirs.Next().Path;
                }
                catch { }

                // Replaces the field's initial true with the result for this connection.
                allowKml = RestUtils.IsAnonymousTokenAccessAllowed(agsServerConn);
            }
        }

        public GlobeLayerInfo[] GlobeLayerInfos
        {
            get { return this.globeLayerInfos; }            
        }

        public List<LayerNode> LayerNodes
        {
            get { return this.layerNodes; }
            
        }

        public string Description
        {
            get { return this.description; }
        }

        public string OutputDir
        {
            get { return this.outputDir; }
        }

        public bool AllowKml
        {
            get { return this.allowKml; }
        }

        /// <summary>
        /// Builds one root node per top-level info, with a null parent; when there are no infos the
        /// result is an empty list, not null.
        /// </summary>
        private List<LayerNode> GetLayerNodes(GlobeServerProxy proxy)
        {
           List<LayerNode> nodes = new List<LayerNode>();
            if (this.GlobeLayerInfos != null)
            {
                LayerNode node;
                foreach (GlobeLayerInfo info in this.globeLayerInfos)
                {
                    node = new LayerNode(info, null);
                    if (info.IsComposite || info.IsGroup)
                    {
                        AddChildLayers(node, proxy);                       
                    }                    

                    nodes.Add(node);
                }
            }
            return nodes;
        }

        /// <summary>
        /// Recursion is depth first: each child's own subtree is built before the child is added to
        /// its parent's Children. The proxy is called once for every composite or group layer, at
        /// any depth.
        /// </summary>
        private void AddChildLayers(LayerNode node, GlobeServerProxy proxy)
        {
            GlobeLayerInfo[] childLayers = proxy.GetLayerInfos(node.LayerID);
            LayerNode child;
            foreach (GlobeLayerInfo info in childLayers)
            {
                child = new LayerNode(info, node);
                if (info.IsComposite || info.IsGroup)
                {
                    AddChildLayers(child, proxy);                    
                }
                node.Children.Add(child);                
            }
        }
    }
}
