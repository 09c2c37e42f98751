/*
 * Builds an HTML page that shows the image service in a map using the ArcGIS JavaScript API with
 * the dojo toolkit. The overrides supply the title, the head (CSS and script), the body tag, the
 * map container and the help link. WriteHead emits an Init script that creates the map, adds an
 * image-service layer pointed at this service's REST URL and hooks window resizing. WriteBody
 * supplies the "map" element that this script binds to.
 */
using System;
using System.Web;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.ImageServer
{
    internal class ImageServerJsApiFormatter : JsApiFormatter
    {
        private ImageServerRequestHandler handler;
        public ImageServerJsApiFormatter(ImageServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }


        protected override string Title
        {
            get { return String.Format(GetString("Rest_ArcGISJsAPIMapService"), handler.Name); }
        }

        protected override void WriteHead()
        {
            base.WriteHead();

            //styles
            WriteLine("<style type=\"text/css\">");
            WriteLine(String.Format("  @import \"{0}\";", handler.AddSSL(handler.RestConfig.JsApi.ArcGISCSS)));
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

            // After the map loads, each resize of the map container restarts a 500 ms timer, so
            // resize and reposition run once, after resizing stops. The snippet refers to the
            // local map variable, so it must be emitted inside Init after the map is created.
            string resizeFunc = @"var resizeTimer;
                            dojo.connect(map, 'onLoad', function(theMap) {
                              dojo.connect(dijit.byId('map'), 'resize', function() {
                                clearTimeout(resizeTimer);
                                resizeTimer = setTimeout(function() {
                                  map.resize();
                                  map.reposition();
                                 }, 500);
                               });
                             });";

            string imageServiceUrl = String.Format("{0}/{1}", handler.ServicesApplicationPath, WriteToken(handler.RawRestUri));

            // Four or more bands request bandIds [0,1,2] so that the first three bands render as a
            // colour composite. For example, BandCount 3 leaves band choice to the service, while
            // BandCount 4 uses 0, 1 and 2.
            bool colorComposite = (handler.ImageServiceInfo.BandCount >= 4) ? true : false;
            //scripts
            WriteLine(String.Format("<script type=\"text/javascript\" src=\"{0}\"></script>", handler.AddSSL(handler.RestConfig.JsApi.ArcGIS)));
            
            WriteLine("<script type=\"text/javascript\">");
            WriteLine("  dojo.require(\"esri.map\");");
            WriteLine("  dojo.require(\"dijit.layout.ContentPane\");");
            WriteLine("  dojo.require(\"dijit.layout.BorderContainer\");");
            WriteLine("  function Init() {");
            // Sizes the map div to the document height minus the navigation table height minus 40
            // pixels, keeping its current width.
            WriteLine("    dojo.style(dojo.byId(\"map\"), { width: dojo.contentBox(\"map\").w + \"px\", height: (esri.documentBox.h - dojo.contentBox(\"navTable\").h - 40) + \"px\" });");

            WriteLine("    var map = new esri.Map(\"map\");");

            if (colorComposite)
            {
                WriteLine("    var imageSvcParameters = new esri.layers.ImageServiceParameters();");
                WriteLine("    imageSvcParameters.bandIds = [0,1,2];");
                WriteLine("    var imageServiceLayer = new esri.layers.ArcGISImageServiceLayer(\"" + handler.AddSSL(imageServiceUrl) + "\", {\"imageServiceParameters\":imageSvcParameters});");
            }
            else
            {
                WriteLine("    var imageServiceLayer = new esri.layers.ArcGISImageServiceLayer(\"" + handler.AddSSL(imageServiceUrl) + "\");");
            }
            WriteLine("    map.addLayer(imageServiceLayer);");
            WriteLine(resizeFunc);
            WriteLine("  }");
            WriteLine("  dojo.addOnLoad(Init);");
            WriteLine("</script>");
        }

        protected override void WriteBodyStartTag()
        {
            // The tundra class is what the .tundra selectors in the head's CSS match.
            WriteLine("<body class=\"tundra\">");
        }

        protected override void WriteBody()
        {
            // The id "map" is the element that Init sizes and that new esri.Map("map") attaches
            // to.
            WriteLine("<div id=\"map\" style=\"margin:auto;width:97%;border:1px solid #000;\"></div>");
        }

        protected override void WriteHelpSection()
        {
            WriteLine(String.Format(GetString("Rest_ArcGISJsAPILayerHelpLink"), handler.RestConfig.JsApi.ArcGISSDK));
        }
    }
}
