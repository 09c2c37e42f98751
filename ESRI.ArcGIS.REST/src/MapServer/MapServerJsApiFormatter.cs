/*
 * Renders an HTML page that shows the map service in a browser map built on the ArcGIS JavaScript
 * API and Dojo. WriteHead adds the base head, the API stylesheet and inline layout CSS. It then
 * writes a script that sizes the map div, creates the map and adds one layer pointing at this
 * service's REST address. The layer is tiled when the map has a single fused cache and dynamic
 * otherwise. The overridden body start tag, body and help section supply the "tundra" theme class,
 * the map div that the script binds to, and an SDK help link.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerJsApiFormatter : JsApiFormatter
    {
        private MapServerRequestHandler handler;
        public MapServerJsApiFormatter(MapServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Title
        {
            get
            {
                return string.Format(GetString("Rest_ArcGISJsAPIMapService"), handler.MapServiceName);
            }
        }

        protected override void WriteHead()
        {
            base.WriteHead();
            WriteLine("<style type=\"text/css\">");
            // The stylesheet is imported before the inline rules, so the inline rules that follow
            // can override it.
            WriteLine(string.Format("  @import \"{0}\";", handler.AddSSL(handler.RestConfig.JsApi.ArcGISCSS)));
            WriteLine(@"html, body { height: 100%; width: 100%; margin: 0; padding: 0; }
      .tundra .dijitSplitContainer-dijitContentPane, .tundra .dijitBorderContainer-dijitContentPane#navtable { 
        PADDING-BOTTOM: 5px; MARGIN: 0px 0px 3px; PADDING-TOP: 0px; BORDER-BOTTOM: #000 1px solid; BORDER-TOP: #000 1px solid; BACKGROUND-COLOR: #E5EFF7;
      }
      .tundra .dijitSplitContainer-dijitContentPane, .tundra .dijitBorderContainer-dijitContentPane#map {
        overflow:hidden; border:solid 1px black; padding: 0;
      }
      #breadcrumbs {
        PADDING-RIGHT: 0px; PADDING-LEFT: 11px; FONT-SIZE: 0.8em; FONT-WEIGHT: bold; PADDING-BOTTOM: 5px; MARGIN: 0px 0px 3px; PADDING-TOP: 0px;
      }
      #help {
        PADDING-RIGHT: 11px; PADDING-LEFT: 0px; FONT-SIZE: 0.70em; PADDING-BOTTOM: 5px; MARGIN: 0px 0px 3px; PADDING-TOP: 3px; ");
            WriteLine("</style>");

            // The layer address joins the services application path with the raw REST URI passed
            // through WriteToken. AddSSL is applied to it later, when the layer line is written.
            string url = string.Format("{0}/{1}", handler.ServicesApplicationPath, WriteToken(handler.RawRestUri));

            // Each resize of the map container clears any pending timer and schedules resize and
            // reposition 500 ms later, so a burst of resize events leads to one update after 500
            // ms without further resizes. The handler is attached inside onLoad, so the map exists
            // by the time it runs.
            string resize = @"var resizeTimer;
                            dojo.connect(map, 'onLoad', function(theMap) {
                              dojo.connect(dijit.byId('map'), 'resize', function() {
                                clearTimeout(resizeTimer);
                                resizeTimer = setTimeout(function() {
                                  map.resize();
                                  map.reposition();
                                 }, 500);
                               });
                             });";
            WriteLine(string.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", handler.AddSSL(handler.RestConfig.JsApi.ArcGIS)));
            WriteLine("<script type=\"text/javascript\">");
            WriteLine("  dojo.require(\"esri.map\");");
            WriteLine("  dojo.require(\"dijit.layout.ContentPane\");");
            WriteLine("  dojo.require(\"dijit.layout.BorderContainer\");");
            WriteLine("  var map;");
            WriteLine("  function Init() {");
            // The map height is the document height minus the navigation table height minus 40 px.
            // For example, 800 px and 100 px give a 660 px map.
            WriteLine("    dojo.style(dojo.byId(\"map\"), { width: dojo.contentBox(\"map\").w + \"px\", height: (esri.documentBox.h - dojo.contentBox(\"navTable\").h - 40) + \"px\" });");
            WriteLine("    map = new esri.Map(\"map\");");
            // A tiled layer is chosen only for a single fused map cache; every other map is drawn
            // as a dynamic layer.
            if (handler.MapInfo.HasSingleFusedMapCache)
            {
                WriteLine(string.Format("    var layer = new esri.layers.ArcGISTiledMapServiceLayer(\"{0}\");", handler.AddSSL(url)));
            }
            else
            {
                WriteLine(string.Format("    var layer = new esri.layers.ArcGISDynamicMapServiceLayer(\"{0}\");", handler.AddSSL(url)));
            }
            WriteLine("    map.addLayer(layer);");
            WriteLine(resize);
            WriteLine("  }");
            WriteLine("  dojo.addOnLoad(Init);");
            WriteLine("</script>");
        }

        protected override void WriteBodyStartTag()
        {
        // The "tundra" class matches the ".tundra" selectors in the inline CSS written by
        // WriteHead.
        WriteLine("<body class=\"tundra\">"); 
        }

        protected override void WriteBody()
        {
        // The id "map" is the element that Init sizes, that esri.Map binds to, and that the resize
        // handler looks up.
        WriteLine("<div id=\"map\" style=\"margin:auto;width:97%;border:1px solid #000;\"></div>");
        }

        protected override void WriteHelpSection()
        {
            WriteLine(String.Format(GetString("Rest_ArcGISJsAPILayerHelpLink"), handler.AddSSL(handler.RestConfig.JsApi.ArcGISSDK)));
        }
    }
}
