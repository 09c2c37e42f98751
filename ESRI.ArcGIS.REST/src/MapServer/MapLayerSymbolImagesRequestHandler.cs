/*
 * Serves one symbol image of a map layer. The constructor looks up the image bytes by name through
 * the layer's MapInfo and records an invalid-URL error when none are found. CanExecute then
 * refuses any request with errors, and output always goes through the symbol image formatter.
 */
using System;
using System.Web;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    class MapLayerSymbolImagesRequestHandler : MapLayerRequestHandler
    {
        private string imageName;
        private byte[] imageData;
        
        internal MapLayerSymbolImagesRequestHandler(System.Web.HttpContext context, string folder, string mapServiceName, int layerID, string imageName)
            : base(context, folder, mapServiceName, layerID)
        {
            this.imageName = imageName;
            // The lookup runs during construction, so an unknown image name is already in Errors
            // before CanExecute is asked.
            imageData = MapInfo.GetSymbolImageData(imageName);

            if (imageData == null)
            {
                Errors.Add(GetString("Rest_InvalidURL"));
            }
        }

        public string ImageName
        {
            get 
            { 
                return imageName; 
            }
        }

        public byte[] ImageData
        {
            get
            {
                return imageData;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            return new MapLayerSymbolImageFormatter(this);
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.MapService.MapLayer;
            }
        }

        public override bool CanExecute()
        {
            return Errors.Count <= 0;
        }
    }
}
