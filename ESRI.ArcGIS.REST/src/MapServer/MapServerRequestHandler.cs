/*
 * Serves REST requests for one map service. The constructor stores the service name and reads the
 * lazily loaded MapServiceInfo. If that load fails, it records an error, which makes CanExecute
 * return false; otherwise it builds the list of image formats. MapServiceInfo is loaded at most
 * once per successful handler, from a shared cache keyed by service name or else by building and
 * caching a new one. Most properties read into that object without a null check, so they assume
 * the load succeeded. GetFormatter picks a response writer from the requested format, and the
 * helper methods resolve layer geometry, parents, sublayers, display fields and definition
 * expressions from the layer and table infos.
 */
using System;
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerRequestHandler : RequestHandler
    {
        public const string Tile_Keyword = "tile";

        /// <summary>
        /// Stays null when the service info could not be loaded, because the constructor returns
        /// before building it, so SupportedImageFormats then returns null.
        /// </summary>
        private List<String> imageFormats;
        private string mapServiceName;
        private MapServiceInfo mapServiceInfo;

        public MapServerRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder)
        {
            this.mapServiceName = mapServiceName;

            // Reading the property here triggers the lazy load; a null result means the load threw
            // (and was logged), so only the error is recorded.
            if (MapServiceInfo == null)
            {
                // Add errors and return
                string error = String.Format(GetString("Rest_ServiceNotAvailable"), this.MapServiceName, "MapServer");
                Errors.Add(error);
                return;
            }

            imageFormats = new List<string>();
            imageFormats.AddRange(new String[] { "png", "png8", "png24", "jpg", "pdf", "bmp", "gif", "svg" });
            // png32 is offered only when the service's own format string mentions it, compared in
            // lower case; inserting at index 3 gives png, png8, png24, png32, jpg, pdf, bmp, gif,
            // svg.
            if ((!String.IsNullOrEmpty(this.MapInfo.ImageFormats))  && this.MapInfo.ImageFormats.ToLower().Contains("png32"))
            {
                imageFormats.Insert(3, "png32");
            }
        }

        public override bool CanExecute()
        {
            // Any error gathered during construction blocks execution.
            return Errors.Count <= 0;
        }

        //======== Properties ========

        #region "Properties "

        public string MapServiceName
        {
            get { return mapServiceName; }
        }

        public string MapName
        {
            // Reads the field rather than the lazy property, so it relies on MapServiceInfo having
            // been read already, as the constructor does.
            get { return mapServiceInfo.DefaultMapName; }
        }

        public MapServerInfo MapServerInfo
        {
            get { return MapServiceInfo.MapInfo.MapServerInfo; }
        }

        /// <summary>
        /// Get a dictionary of <layer_id, layer_name> pair
        /// </summary>
        public Dictionary<int, string> LayerIdsAndNames
        {
            get { return MapServiceInfo.MapInfo.LayerIdsAndNames; }
        }

        public MapInfo MapInfo
        {
            get { return MapServiceInfo.MapInfo; }
        }

        public MapLayerInfo[] MapLayerInfos
        {
            get { return MapInfo.MapServerInfo.MapLayerInfos; }
        }

        public List<LayerNode> LayerNodes
        {
            get { return MapInfo.LayerNodes; }
        }

        public StandaloneTableInfo[] StandaloneTableInfos
        {
            get { return MapServerInfo.StandaloneTableInfos; }
        }

        public MapDescription DefaultMapDescription
        {
            get { return MapServiceInfo.MapInfo.MapServerInfo.DefaultMapDescription; }
        }

        public StandaloneTableDescription[] StandaloneTableDescriptions
        {
            get { return MapServiceInfo.MapInfo.MapServerInfo.StandaloneTableDescriptions; }
        }

        public LayerDescription[] LayerDescriptions
        {
            get { return DefaultMapDescription.LayerDescriptions; }
        }

        public List<String> SupportedImageFormats
        {
            get { return imageFormats; }
        }

        #endregion

        protected override ResponseFormatter GetFormatter()
        {

            // Formats are matched as exact lowercase strings; anything unmatched falls out of the
            // switch to the invalid-format response below.
            switch (Format)
            {
                case "html":
                    return new MapServerHtmlFormatter(this);

                case "json":
                    return new MapServerJsonFormatter(this);

                case "kmz":
                    // The KMZ name is the service name with spaces and slashes turned into
                    // underscores, e.g. "Folder/My Map" becomes "Folder_My_Map".
                    return new MapServerKmzFormatter(this, mapServiceName.Replace(' ', '_').Replace('/', '_'));

                case "lyr":
                    return new MapServerArcMapFormatter(this);

                case "nmf":
                    return new MapServerArcGISExplorerFormatter(this);

                case "jsapi":
                    return new MapServerJsApiFormatter(this);

                case "ve":
                    // Both "ve" and "gmaps" depend on the same SupportsVE flag; when it is false
                    // the break leads to the invalid-format help page.
                    if (MapInfo.SupportsVE)
                    {
                        return new MapServerVeFormatter(this);
                    }
                    break;

                case "gmaps":
                    if (MapInfo.SupportsVE)
                    {
                        return new MapServerGmapsFormatter(this);
                    }
                    break;

            }

            // invalid format, nag user about it, display the help page
            return new MapServerHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.MapService.MapServer; }
        }

        /// <summary>
        /// This method tries to create a mapserver proxy object, taking
        /// into account our target server, the map service name, the identify information
        /// for preserving the credentials if the server is secured.
        /// </summary>
        /// <returns></returns>
        public MapServerProxy GetProxy()
        {
            MapServerProxy proxy = MapServerProxy.Create(RestConfig.GISServer.ServerName, MapServiceName, this.Identity, base.GetUserInfo(), null);

            // Only proxies that implement IETagSupport get the handler's etagToMatch value and
            // StoreETag as the callback for the ETag they report.
            IETagSupport etagSupport = proxy as IETagSupport;
            if (etagSupport != null)
            {
                etagSupport.SetETagCallBack(new ETagCallBackType(StoreETag));
                etagSupport.SetETagToMatch(etagToMatch);
            }
            return proxy;
        }

        public MapServiceInfo MapServiceInfo
        {
            get
            {
                // A failed load leaves the field null, so each later read tries again.
                if (mapServiceInfo == null)
                {
                    try
                    {
                        GetMapServiceInfo();
                    }
                    catch (MatchingETagException mEx)
                    {
                        throw mEx;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Couldn't get map service info", ex);
                        return null;
                    }
                }
                return mapServiceInfo;
            }
        }

        /// <summary>
        /// Returns the esriGeometryType name of the first geometry field, e.g.
        /// "esriGeometryPolygon". Non-feature layers give "", and so do feature layers with no
        /// geometry field, which are also logged.
        /// </summary>
        public string GetGeometryType(MapLayerInfo mli)
        {
            // get the actual geometry type from the layer info json object
            if (mli.IsFeatureLayer == false)
            {
                return "";
            }

            foreach (Field fld in mli.Fields.FieldArray)
            {
                if (fld.Type == esriFieldType.esriFieldTypeGeometry)
                {
                    return Enum.GetName(typeof(esriGeometryType), fld.GeometryDef.GeometryType);
                }
            }

            // For compatibility REST was supporting Annotation, Route and CAD Feature Layers. 
            // Those layers will return empty string
            Logger.Error(GetString("Rest_CouldNotRetrieveFtrGeometry"));
            return "";
        }

        public MapLayerInfo GetParentLayerInfo(MapLayerInfo mapLayerInfo)
        {
            // A parent ID of -1 means a top-level layer; otherwise the parent is found by a linear
            // scan, and null is returned if no layer has that ID.
            int parentLayerID = mapLayerInfo.ParentLayerID;

            if (parentLayerID != -1)
            {
                foreach (MapLayerInfo layer in MapLayerInfos)
                {
                    if (layer.LayerID == parentLayerID)
                    {
                        return layer;
                    }
                }
            }
            return null;
        }

        public string GetDisplayField(MapLayerInfo mli)
        {
            string displayField = mli.DisplayField;
            // The display field is returned only if it names one of the layer's fields; otherwise
            // the result is null.
            if (RestUtils.GetFieldNames(mli.Fields).Contains(displayField))
            {
                return displayField;
            }
            //if not supported, by default display all, we don't want to pass blank, cause then nothing gets displayed
            return null;
        }

        public string GetLayerDefinitionExpression(MapLayerInfo mli)
        {
            if (mli != null)
            {

                // remember layer info will always be > layerdescriptions, so we can
                // access the layerdescription array with layerinfo.layerid even though the arrays
                // are of different sizes.
                return DefaultMapDescription.LayerDescriptions[mli.LayerID].DefinitionExpression ?? "";
            }
            return null;
        }

        public string GetTableDefinitionExpression(StandaloneTableInfo sti)
        {
            // Tables are matched by ID; no matching description gives null, and a match with no
            // expression gives "".
            for (int i = 0; i < StandaloneTableDescriptions.Length; i++)
            {
                if (StandaloneTableDescriptions[i].ID == sti.ID)
                {
                    return StandaloneTableDescriptions[i].DefinitionExpression ?? "";
                }
            }
            return null;
        }

        public List<MapLayerInfo> GetSubLayerInfos(MapLayerInfo mapLayerInfo)
        {
            // Returns an empty list when the layer has no sublayer IDs; results follow the order
            // of MapLayerInfos, not of SubLayerIDs.
            List<MapLayerInfo> subLayerInfos = new List<MapLayerInfo>();
            if (mapLayerInfo.SubLayerIDs != null)
            {
                foreach (MapLayerInfo layer in MapLayerInfos)
                {
                    if (Array.IndexOf(mapLayerInfo.SubLayerIDs, layer.LayerID) != -1)
                    {
                        subLayerInfos.Add(layer);
                    }
                }
            }
            return subLayerInfos;
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get { return ResponseCacheMode.STATIC; }
        }

        private void GetMapServiceInfo()
        {
            // The key is the service name plus a suffix, e.g. "Parcels.MapServiceInfokey". A cache
            // hit fills the field through the ref argument; on a miss, a new info is built and
            // stored, and its exceptions reach the MapServiceInfo getter.
            string cacheKey = string.Format("{0}.MapServiceInfokey", mapServiceName);
            if (!ReadFromCache(cacheKey, ref mapServiceInfo))
                mapServiceInfo = AddToCache(cacheKey, new MapServiceInfo(RestConfig.GISServer.ServerName, mapServiceName, Identity, base.GetUserInfo()));
        }
    }
}
