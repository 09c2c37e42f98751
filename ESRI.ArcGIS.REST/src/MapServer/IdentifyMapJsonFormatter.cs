namespace ESRI.ArcGIS.REST.MapServer
{
    /// <summary>
    /// IdentifyMapJsonFormatter class is responsible for processing the 
    /// IdentifyMap request and producing an JSON representation of the response
    /// of the IdentifyMap on a map service layer.
    /// </summary>
    internal class IdentifyMapJsonFormatter : JsonFormatter
    {
        private IdentifyMapRequestHandler handler;

        /// <summary>
        /// Public constructor taking an associated IdentifyMapRequestHandler
        /// </summary>
        /// <param name="handler"></param>
        public IdentifyMapJsonFormatter(IdentifyMapRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Writes the identify map results to the output stream.
        /// </summary>
        protected override void WriteJsonResponse()
        {
            using (JsonWriter jw = GetJsonWriter())
            {
                jw.StartObject();
                // Results, layer infos and the returnGeometry flag all go into one top-level
                // object.
                jw.WriteIdentifyResults(handler.IdentifyResults,handler.MapLayerInfos,handler.ReturnGeometry);
                jw.EndObjectIndented();
            }
        }
    }
}
