using System.Linq;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    /// <summary>
    /// Class <c>ExportMapJsonFormatter</c> is a JSON formatter for ExportMap endpoint.
    /// </summary>
    /// <remarks>
    /// ExportMapJsonFormatter is derived from <c>JsonFormatter</c> and overrides <c>WriteJsonResponse</c> to format a JSON response.
    /// </remarks>
    /// <since>10.0</since>
    internal class ExportMapJsonFormatter : JsonFormatter
    {
        /// <summary>
        /// Constructs a ExportMapJsonFormatter object.
        /// </summary>
        /// <param name="handler">An <c>ExportMapRequestHandler</c> object serves as a communication channel between REST framework and this formatter. 
        /// <para>
        /// Based on the underlying request information, <c>ExportMapRequestHandler</c> processes the request and provides the output for this formatter.
        /// </para>
        /// </param>
        /// <since>10.0</since>
        public ExportMapJsonFormatter(ExportMapRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Formats a JSON response for the ExportMap request.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            using (JsonWriter json = GetJsonWriter())
            {
                WriteMap(json);
                return;
            }
        }

        /// <summary>
        /// Writes a JSON-formatted map image.
        /// </summary>
        /// <param name="json">A <c>JsonWriter</c> for formatting output.</param>
        /// <since>10.0</since>
        internal void WriteMap(JsonWriter json)
        {
            // Reads the image the handler has already produced, so this must run after the handler
            // has processed the request; a null MapImage would fail on the first property access.
            MapImage map = handler.MapImage;
            json.StartObject();

            // The first property uses WriteProperty and the rest use AppendProperty, so keep
            // "href" first or the separators between properties will be wrong.
            json.WritePropertyIndented("href", map.ImageURL);
            json.AppendPropertyIndented("width", map.ImageWidth);
            json.AppendPropertyIndented("height", map.ImageHeight);
            // The extent is cast to EnvelopeN, so any other envelope type returned by the map
            // image will throw here.
            json.AppendExtentProperty("extent", (EnvelopeN)map.Extent);
            json.AppendPropertyIndented("scale", map.MapScale);

            json.EndObjectIndented();
        }

        private ExportMapRequestHandler handler;
    }
}
