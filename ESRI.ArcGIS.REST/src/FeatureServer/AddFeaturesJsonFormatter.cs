/*
 * Runs an add-features request during Init and writes the outcome as a JSON object with an
 * "addResults" property. Init must run before WriteJsonResponse, because executing the request is
 * what fills handler.addResults and Errors. If any error was recorded, no JSON is written and a
 * BadRequest RestException is thrown instead. The static WriteEditResults helpers are internal and
 * need no instance; each writes one JSON object per EditResult under the given property name.
 */
namespace ESRI.ArcGIS.REST.FeatureServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Net;

    internal class AddFeaturesJsonFormatter : JsonFormatter
    {
        private AddFeaturesRequestHandler handler;

        public AddFeaturesJsonFormatter(AddFeaturesRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            // base.Init runs first, then the request executes, so all results and errors exist
            // before any output is written.
            handler.ExecuteRequest();
        }

        
        protected override void WriteJsonResponse()
        {
            // The check comes before the writer is opened, so a failed request never leaves
            // partial JSON.
            if (handler.Errors.Count > 0)
            {
                throw new RestException(GetString("Rest_CanNotAddFeatures"), null, System.Net.HttpStatusCode.BadRequest);
            }
            
            using (JsonWriter json = GetJsonWriter())
            {
                json.StartObject();

                WriteEditResults(json, handler.addResults, "addResults");

                json.EndObject();
            }
        }

        internal static void WriteEditResults(JsonWriter json, EditResult[] editResults, string arrayPropertyName)
        {
            // Defaults useArray to true, so the results are wrapped in a JSON array.
            WriteEditResults(json, editResults, arrayPropertyName, true);
        }

        internal static void WriteEditResults(JsonWriter json, EditResult[] editResults, string arrayPropertyName, bool useArray)
        {
            // The property name is always written. With useArray false, the result objects follow
            // it with no array brackets around them.
            json.StartPropertyIndented(arrayPropertyName);

            // The first object is opened with StartObjectIndented and each later one with
            // StartAppendObjectIndented, the same Write/Append pairing that is used for
            // properties.
            bool isFirst = true;
            if (useArray)
            {
                json.StartArray();
            }
            // An empty editResults writes only the property, followed by an empty array when
            // useArray is true.
            foreach (EditResult editResult in editResults)
            {
                if (isFirst)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }
                isFirst = false;

                json.WritePropertyIndented("objectId", editResult.OID);
                json.AppendPropertyIndented("globalId", editResult.GlobalID);
                json.AppendPropertyIndented("success", editResult.Succeeded);

                // An "error" object is added only to failed results. Example: a failure writes
                // objectId, globalId, success false, then error with its code and description.
                if (!editResult.Succeeded)
                {
                    json.StartAppendPropertyIndented("error");
                    json.StartObjectIndented();
                    json.WritePropertyIndented("code", editResult.Code);
                    json.AppendPropertyIndented("description", editResult.Description);
                    json.EndObjectIndented();
                }

                json.EndObjectIndented();
            }
            if (useArray)
            {
                json.EndArrayIndented();
            }
        }
    }
}
