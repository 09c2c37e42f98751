using System.Net;
using System.Collections.Generic;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;

namespace ESRI.ArcGIS.REST.MapServer
{
    /// <summary>
    /// Combines the per-layer and per-table JSON into one object with "layers" and "tables" arrays,
    /// reusing the handler's layer handlers.
    /// </summary>
    class LayersJsonFormatter : JsonFormatter
    {
        // pointer to the handler object so that the info layers do not
        // have to be acquired independently.
        LayersRequestHandler handler;

        // lists of the MapLayerJsonFormatters for each child layer and table
        List<MapLayerJsonFormatter> layerFormatters = null;
        List<MapLayerJsonFormatter> tableFormatters = null;

        JsonWriter json;
        string globalIndent;

        public LayersJsonFormatter(LayersRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;

            // Get the JSON writer for the response because we need it to construct
            // the followup formatters.  We will use the writing methods without
            // the "prepend" and use our own contols.
            json = GetJsonWriter();

            // create a list of formatters based on successfully retrieved layers.
            if (handler.LayerHandlers != null)
            {
                // The capacity comes from MapLayerInfos, while the loop runs over LayerHandlers.
                // The list still grows if the counts differ.
                layerFormatters = new List<MapLayerJsonFormatter>(handler.MapLayerInfos.Length);
                foreach (MapLayerRequestHandler rh in handler.LayerHandlers)
                {
                    // Each child handler inherits the pretty flag so the fragments match the
                    // indentation of the outer object.
                    rh.Pretty = handler.Pretty;
                    MapLayerJsonFormatter formatter = new MapLayerJsonFormatter(rh);
                    // don't need any compression because the internal ToString requests
                    // will not be returned to the user.
                    formatter.allowGzip = false;
                    layerFormatters.Add(formatter);
                }
            }

            // same for table handlers
            if (handler.TableHandlers != null)
            {
                tableFormatters = new List<MapLayerJsonFormatter>(handler.StandaloneTableInfos.Length);
                foreach (MapLayerRequestHandler th in handler.TableHandlers)
                {
                    th.Pretty = handler.Pretty;
                    MapLayerJsonFormatter formatter = new MapLayerJsonFormatter(th);
                    // don't need any compression because the internal ToString requests
                    // will not be returned to the user.
                    formatter.allowGzip = false;
                    tableFormatters.Add(formatter);
                }
            }
        }

        protected override void WriteJsonResponse()
        {
            // only construct the string if there are no errors.
            if (handler.Errors.Count > 0)
            {
                return;
            }

            // It is an error only when both layers and tables are missing. If either one exists,
            // the response has both arrays, and the missing one is empty.
            if (handler.MapLayerInfos == null && handler.StandaloneTableInfos == null)
            {
                string message = GetString("Rest_Error");
                throw new RestException(message, null, HttpStatusCode.BadRequest);
            }

            using (json)
            {
                // turn off Pretty Printing for the fragments until the global formatting is handled
                string origPretty = JsonWriter.PrependString;
                // The prepend string is static, so it must be restored right after the root object
                // is opened. Otherwise every later fragment loses its indentation.
                JsonWriter.PrependString = string.Empty;

                // the layer arrays and table arrays are formatted by the MapLayerJsonFormatter
                //  but then combined to form a single formatted object.  Start this global
                //  object manually using the json writer from the handler.
                // start the root object
                json.StartObject();

                JsonWriter.PrependString = origPretty;

                // Layers
                json.StartPropertyIndented("layers");
                json.StartArrayIndented();

                // The current indent is captured so each child formatter continues at the nesting
                // level of the array.
                globalIndent = json.CurrentIndent;
                if (layerFormatters != null)
                {
                    WriteLayers();
                }

                json.EndArrayIndented();

                // Tables
                json.StartAppendPropertyIndented("tables");
                json.StartArrayIndented();
                globalIndent = json.CurrentIndent;

                if (tableFormatters != null)
                {
                    WriteTables();
                }

                json.EndArrayIndented();

                json.EndObjectIndented();
            }
        }

        private void WriteLayers()
        {
            bool first = true;
            foreach (MapLayerJsonFormatter formatter in layerFormatters)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    // terminate the previous element
                    json.AddSeparatorIndented();
                }
                // The indent is handed from formatter to formatter. Each child starts where the
                // previous one ended, so the indentation stays continuous.
                formatter.json.CurrentIndent = globalIndent;
                formatter.WriteFormattedResponse();
                globalIndent = formatter.json.CurrentIndent;
            }
        }

        private void WriteTables()
        {
            bool first = true;
            foreach (MapLayerJsonFormatter formatter in tableFormatters)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    // terminate the previous element
                    json.AddSeparatorIndented();
                }
                formatter.json.CurrentIndent = globalIndent;
                formatter.WriteFormattedResponse();
                globalIndent = formatter.json.CurrentIndent;
            }
        }
    }
}
