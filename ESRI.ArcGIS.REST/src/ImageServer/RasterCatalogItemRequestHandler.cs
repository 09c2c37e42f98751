using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    #region Request Handler
    /// <summary>
    /// This class is used to handle requests to the getRasterCatalogItem operation
    /// </summary>
    internal class RasterCatalogItemRequestHandler : ImageServerRequestHandler
    {
        internal int rasterID;
        internal EnvelopeN rasterExtent;

        private RasterCatalogItem result;

        /// <summary>
        /// Ctor for Raster Catalog Item Request Handler
        /// </summary>
        /// <param name="context">current http context for this request</param>
        /// <param name="folder">folder where this service resides (optional)</param>
        /// <param name="imageServiceName">name of image service</param>
        /// <param name="rasterID">id of raster to query</param>
        public RasterCatalogItemRequestHandler(HttpContext context, string folder, string imageServiceName, int rasterID)
            : base(context, folder, imageServiceName)
        {
            //get the object definition for the image service because we need to know whether it has a catalog
            string imageServerCapabilities = this.ImageServiceRestInfo.Capabilities;
            if(String.IsNullOrEmpty(imageServerCapabilities) ||
                !imageServerCapabilities.Contains("Catalog"))
            {
                throw new RestException("Image Service does not support catalog capability", new Exception(), 
                    System.Net.HttpStatusCode.BadRequest);
           }

            this.rasterID = rasterID;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new RasterCatalogItemHtmlFormatter(this);
                case "json":
                    return new RasterCatalogItemJsonFormatter(this);
            }
            var formatter = new RasterCatalogItemHtmlFormatter(this);
            formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
            return formatter;
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.ImageService.RasterCatalogItem;
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        /// <summary>
        /// This function wraps around GetCatalogItems to get the only single catalog item that we need
        /// </summary>
        internal RasterCatalogItem RasterCatalogItem
        {
            get
            {
                if (result == null)
                {
                    using (ImageServerProxy proxy = GetProxy())
                    {
                        QueryFilter filter = new QueryFilter();
                        FIDSet fidSet = new FIDSet();
                        fidSet.FIDArray = new int[] { rasterID };
                        filter.FIDSet = fidSet;
                        filter.SubFields = "*";
                        RecordSet records = proxy.GetCatalogItems(filter);
                        result = new RasterCatalogItem(records.Records[0], records.Fields);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Fetched lazily and cached. It stays null when the extent is not an EnvelopeN, and is
        /// then fetched again on each access.
        /// </summary>
        internal EnvelopeN RasterExtent
        {
            get
            {
                if (this.rasterExtent == null)
                {
                    using (ImageServerProxy proxy = GetProxy())
                    {
                        RasterInfo info = proxy.GetRasterInfo(this.rasterID);
                        this.rasterExtent = info.Extent as EnvelopeN;
                    }
                }
                return this.rasterExtent;
            }
        }

    }
    #endregion
}
