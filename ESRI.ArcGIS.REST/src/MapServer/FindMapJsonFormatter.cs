/*
 * Writes find results as JSON. Init checks that layers and searchText are present and records an
 * error for each missing one, plus one summary. WriteJsonResponse writes nothing while any error
 * exists, so Init must run before it.
 */
namespace ESRI.ArcGIS.REST.MapServer
{
    #region Using Statements

    using System;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    #endregion

    internal class FindMapJsonFormatter : JsonFormatter
    {
        private FindMapRequestHandler handler = null;

        public FindMapJsonFormatter(FindMapRequestHandler handler)
            : base(handler)
        {

            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            // Tracks whether either check failed, so the summary is set once even when both
            // parameters are missing.
            bool bFailed = false;
            if (String.IsNullOrEmpty(handler.LayersStr))
            {
                Handler.Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "layers"));
                bFailed = true;
            }

            if (String.IsNullOrEmpty(handler.SearchText))
            {
                Handler.Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "searchText"));
                bFailed = true;
            }

            if (bFailed)
            {
                Handler.Errors.ErrorSummary = GetString("Rest_CanNotPerformFind");
            }
        }
        protected override void WriteJsonResponse()
        {
            // Any error stops output, whether Init recorded it or something earlier did.
            if (Handler.Errors.Count > 0)
            {
                return;
            }

            using (JsonWriter jsonWriter = GetJsonWriter())
            {
                jsonWriter.StartObject();

                // The handler supplies the results, its layer information and the return-geometry
                // choice.
                jsonWriter.WriteFindResults(handler.FindResults, handler.MapLayerInfos, handler.ReturnGeometry);

                jsonWriter.EndObjectIndented();
            }
        }
    }
}
