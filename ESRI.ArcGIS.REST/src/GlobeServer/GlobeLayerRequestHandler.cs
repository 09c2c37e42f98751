/*
 * Handles requests for one layer of a globe service, identified by a numeric layer ID. The
 * matching node is found on first access by a depth-first search through the service's layer tree
 * and is then cached. Its info and name are exposed to the formatters, and GetFormatter picks the
 * HTML, JSON, ArcGlobe layer or ArcGIS Explorer output by the requested format.
 */
namespace ESRI.ArcGIS.REST.GlobeServer
{
    using System.Collections.Generic;
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class GlobeLayerRequestHandler : GlobeServerRequestHandler
    {
        /// <summary>
        /// Set once in the constructor; it is the key compared against each node's LayerID.
        /// </summary>
        int layerID;
        /// <summary>
        /// Cache for the found node; it stays null until LayerNode is read, and a failed search
        /// leaves it null, so the search runs again on the next read.
        /// </summary>
        LayerNode layerNode;

        public GlobeLayerRequestHandler(HttpContext context, string folder, string serviceName, int layerID)
            : base(context, folder, serviceName)
        {
            this.layerID = layerID;
        }

        public LayerNode LayerNode
        {
            get
            {
                if (layerNode == null)
                {
                    layerNode = FindLayerNode(layerID);
                }
                return layerNode;
            }
        }

        public int LayerID { get { return layerID; } }

        public GlobeLayerInfo LayerInfo
        {
            get
            {
                // Returns null rather than throwing when no node has the ID.
                if (LayerNode != null) { return LayerNode.GlobeLayerInfo; }
                return null;
            }
        }

        /// <summary>
        /// Requires that the layer exists, since LayerInfo is dereferenced without a null check.
        /// </summary>
        public string LayerName { get { return LayerInfo.Name; } }

        /// <summary>
        /// Pre-order depth-first search: each top-level node is tested, then its whole subtree,
        /// before the next sibling, and the first match wins. For example, with roots A (id 0,
        /// child C id 2) and B (id 1), a search for 2 visits A, then C, and returns C without
        /// reaching B.
        /// </summary>
        private LayerNode FindLayerNode(int layerID)
        {
            LayerNode parentLayer = null;
            if (LayerNodes.Count > 0)
            {
                foreach (LayerNode layNode in LayerNodes)
                {
                    if (layNode.LayerID == layerID)
                    {
                        return layNode;
                    }
                    parentLayer = FindLayerNode(layNode.Children, layerID);
                    if (parentLayer != null)
                    {
                        return parentLayer;
                    }
                }
            }
            return parentLayer;
        }

        /// <summary>
        /// The same search applied recursively to a child list; an empty list returns null, and
        /// every node reached needs a non-null Children list.
        /// </summary>
        private LayerNode FindLayerNode(List<LayerNode> nodes, int layerID)
        {
            LayerNode parentLayer = null;
            foreach (LayerNode layNode in nodes)
            {
                if (layNode.LayerID == layerID)
                {
                    return layNode;
                }
                parentLayer = FindLayerNode(layNode.Children, layerID);
                if (parentLayer != null)
                {
                    return parentLayer;
                }
            }
            return parentLayer;
        }

        protected override ResponseFormatter GetFormatter()
        {
            // Matched by exact string comparison; an unrecognized format still gets the HTML
            // formatter, but with an invalid-format exception attached for it to report.
            switch (Format)
            {
                case "html":
                    return new GlobeServerLayerHtmlFormatter(this);
                case "json":
                    return new GlobeServerLayerJsonFormatter(this);
                case "lyr":
                    return new GlobeLayerArcGlobeFormatter(this);
                case "nmf":
                    return new GlobeLayerArcGISExplorerFormatter(this);
                default:
                    return new GlobeServerLayerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.GlobeService.GlobeLayer; }
        }
    }
}
