using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    /// <summary>
    /// LayersRequestHandler implements the REST functionality
    /// for the map layers request.
    /// Describes a MapLayer - this is an alias for MapServer/layer/{id}
    /// </summary>
    internal class LayersRequestHandler : MapServerRequestHandler
    {
        private List<MapLayerRequestHandler> layerHandlers;
        private List<MapLayerRequestHandler> tableHandlers;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">Current HttpContext - used to service the REST request</param>
        /// <param name="folder">Folder that map service is in.</param>
        /// <param name="mapServiceName">MapService name for the layer</param>
        public LayersRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
            // One handler per map layer, built with its LayerID. The list stays null when there
            // are no layer infos.
            if (MapLayerInfos != null)
            {
                layerHandlers = new List<MapLayerRequestHandler>(MapLayerInfos.Length);
                foreach (MapLayerInfo mli in MapLayerInfos)
                {
                    layerHandlers.Add(new MapLayerRequestHandler(context, folder, mapServiceName, mli.LayerID));
                }
            }

            if (StandaloneTableInfos != null)
            {
                // Standalone tables also get a MapLayerRequestHandler, built with the table ID.
                // The list stays null when there are no table infos.
                tableHandlers = new List<MapLayerRequestHandler>(StandaloneTableInfos.Length);
                foreach (StandaloneTableInfo sti in StandaloneTableInfos)
                {
                    tableHandlers.Add(new MapLayerRequestHandler(context, folder, mapServiceName, sti.ID));
                }
            }
        }

        /// <summary>
        /// May return null, as may TableHandlers.
        /// </summary>
        public List<MapLayerRequestHandler> LayerHandlers
        {
            get { return layerHandlers; }
        }

        public List<MapLayerRequestHandler> TableHandlers
        {
            get { return tableHandlers; }
        }

        /// <summary>
        /// Get an appropriate response formatter - given the current
        /// requested format.
        /// </summary>
        /// <returns>A MapServerResponseFormatter that will format
        /// the output to the appropriate format.</returns>
        protected override ResponseFormatter GetFormatter()
        {

            // Unknown formats fall back to HTML carrying an invalid-format exception.
            switch (Format)
            {
                case "html":
                    return new LayersHtmlFormatter(this);
                case "json":
                    return new LayersJsonFormatter(this);
            }

            // Unknown Format - give an error
            return new LayersHtmlFormatter(this)
            {
                RestException = RequestHandlerUtils.GetInvalidFormatException()
            };
        }
        /// <summary>
        /// Get the help page associated with this request handler
        /// </summary>
        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.MapLayer; }
        }
    }
}
