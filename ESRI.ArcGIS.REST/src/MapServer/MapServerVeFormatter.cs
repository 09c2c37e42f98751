/*
 * Produces an HTML page that shows the map service through a JavaScript map client. WriteHead
 * pulls in two scripts whose URLs come from the REST configuration. It also emits an inline init()
 * that centers the map on the service's geographic initial extent and adds the service as a tile
 * layer. WriteBodyStartTag wires init() to the page's onload, and WriteBody supplies the 'map' div
 * that the script targets by id, so these three overrides must stay in step. The title and help
 * text come from localized resource strings, formatted with the service name or the SDK link.
 */
using System;
using System.Globalization;
using ESRI.ArcGIS.ADF.ArcGISServer;
#pragma warning disable 1591
#pragma warning disable 618
namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerVeFormatter : JsApiFormatter
    {
        private MapServerRequestHandler handler;

        public MapServerVeFormatter(MapServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override string Title
        {
            get
            {
                return String.Format(GetString("Rest_ArcGISVeJsAPIMapService"), handler.MapServiceName);
            }
        }
        
        protected override void WriteHead()
        {
            base.WriteHead();
            
            EnvelopeN extent = handler.MapInfo.GeogInitialExtent;
            EnvelopeN fullExtent = handler.MapInfo.GeogFullExtent;
            int zoomLevel = 1;

            // A null LOD from RestUtils falls back to zoom level 1; otherwise its LevelID becomes
            // the starting zoom passed to LoadMap.
            LODInfo closestLod = RestUtils.GetClosestLodInfo(handler.MapInfo.Extent, handler.MapInfo.TileCacheInfo);
            zoomLevel = closestLod == null ? 1 : closestLod.LevelID;

            string resourceDir = string.Format("{0}/{1}", handler.ServicesApplicationPath, handler.RawRestUri);
            
            WriteLine(string.Format("<script type=\"text/javascript\" src=\"{0}\" language=\"javascript\"></script>", handler.RestConfig.JsApi.VE));
            WriteLine(string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", handler.RestConfig.JsApi.VEExtender));
            WriteLine("<script type=\"text/javascript\">");
            WriteLine("var map;");
            
            WriteLine("function init() {");
					
            // The center is the midpoint of the geographic initial extent, with Y written first
            // and X second. For example, YMin 30 and YMax 40 give 35. InvariantCulture keeps a
            // period as the decimal separator so that the generated script parses.
            WriteLine(string.Format(CultureInfo.InvariantCulture, "  var centerat = new VELatLong({0}, {1});", ((extent.YMin + extent.YMax) / 2), ((extent.XMin + extent.XMax) / 2))); 
                    
            // The rectangle runs from the top-left corner (YMax, XMin) to the bottom-right corner
            // (YMin, XMax) of the geographic full extent.
            WriteLine(string.Format(CultureInfo.InvariantCulture, "  var bounds = [new VELatLongRectangle(new VELatLong({0},{1}),new VELatLong({2},{3}))];", fullExtent.YMax, fullExtent.XMin, fullExtent.YMin, fullExtent.XMax)); 
                
            WriteLine("  map = new VEMap('map');");
					
            WriteLine(string.Format("  map.LoadMap(centerat, {0}, VEMapStyle.Aerial, false);", zoomLevel));
				
            WriteLine("  var arcgisve = new ESRI.ArcGIS.VE.ArcGISLayerFactory();");
				
            // The encoded REST path passes through WriteToken from the base formatter before it is
            // joined to the services application path. getMap, emitted below, is the callback that
            // receives the created layer.
            WriteLine(string.Format("  arcgisve.CreateLayer(\"{0}/{1}\", \"{2}\", getMap);", handler.ServicesApplicationPath, WriteToken(handler.RawRestUriEncoded), handler.MapServiceName));
			
            WriteLine("}");

            // Callback for CreateLayer: adds the tile source to the map at 0.7 opacity, so the
            // aerial base style loaded in init() shows through.
            WriteLine("function getMap(tileSourceSpec, resourceInfo) {");
            WriteLine("  tileSourceSpec.Opacity = 0.7;");
            WriteLine("  map.AddTileLayer(tileSourceSpec, true);");
            WriteLine("}");

            WriteLine("</script>");
            
        }
        
        protected override void WriteBodyStartTag()
        {
            // This handler must call the init() function emitted in WriteHead; renaming one
            // without the other leaves the page without a map.
            WriteLine("<body onload=\"init();\">");
        }
        
        protected override void WriteBody()
        {
            // The id 'map' must match the id passed to new VEMap in the emitted script.
            WriteLine("<div id=\"map\" style=\"position:relative;width:800px; height:600px;border:1px solid #000;\"></div>");
        }
        
        protected override void WriteHelpSection()
        {
            WriteLine(string.Format(GetString("Rest_ArcGISVeJsAPILayerHelpLink"), handler.RestConfig.JsApi.ArcGISVESDK));
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 618
