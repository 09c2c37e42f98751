/*
 * Handles requests for one layer of a mobile service, identified by the layer id given at
 * construction. LayerInfo looks up the matching entry in the service's layer infos on first access
 * and caches it. If the list is null or no entry matches, it gives null, and LayerName reads
 * through it. Output is HTML or JSON, and an unknown format falls back to HTML carrying an invalid
 * format error.
 */
using System.Web;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.MobileServer;

namespace ESRI.ArcGIS.REST.MobileServer
{
    class MobileLayerRequestHandler : MobileServerRequestHandler
    {
        private int layerID;
        MobileLayerInfo layerInfo;
        
        public MobileLayerRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID)
            : base(context, folder, mapServiceName)
        {
            this.layerID = layerID;
        }

        public MobileLayerInfo LayerInfo
        {
            get
            {
                // A null lookup result is not cached, so a failed lookup runs again on each
                // access.
                if (layerInfo == null)
                {
                    layerInfo = GetLayerInfo();
                }

                return layerInfo;
            }
        }

        public int LayerID
        {
            get
            {
                return layerID;
            }
        }

        public string LayerName
        {
            get
            {
                return LayerInfo.Name;
            }
        }

        private MobileLayerInfo GetLayerInfo()
        {
            if (this.MapLayerInfos == null)
                return null;

            // Returns the first entry whose LayerID matches, so any later entry with the same id
            // is ignored.
            foreach (MobileLayerInfo layerInfo in MapLayerInfos)
            {
                if (layerInfo.LayerID == layerID)
                {
                    return layerInfo;
                }
            }

            return null;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new MobileLayerHtmlFormatter(this);
                case "json":
                    return new MobileLayerJsonFormatter(this);
            }

            return new MobileLayerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }
    }
}
