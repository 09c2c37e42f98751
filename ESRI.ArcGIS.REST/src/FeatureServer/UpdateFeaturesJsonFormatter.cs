using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    /// <summary>
    /// UpdateFeaturesJsonFormatter class is responsible for responding to 
    /// UpdateFeatures Request (?f=json) request on a feature layer and writing relevant output to the response stream. 
    /// </summary>
    internal class UpdateFeaturesJsonFormatter : JsonFormatter
    {

        private UpdateFeaturesRequestHandler handler;

        public UpdateFeaturesJsonFormatter(UpdateFeaturesRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            
            base.Init();

            // The edits run only when CanExecute is true.
            if (handler.CanExecute())
            {
                handler.ExecuteRequest();
            }
        }


        /// <summary>
        /// Show the Update Features Results
        /// </summary>
        protected override void WriteJsonResponse()
        {
            // Any handler error becomes a 400 RestException and no JSON is written.
            if (handler.Errors.Count > 0)
            {
                throw new RestException(GetString("Rest_CanNotUpdateFeatures"), null, HttpStatusCode.BadRequest);
            }
            else
            {
                using (JsonWriter jw = GetJsonWriter())
                {
                    jw.StartObject();
                    // Output is one object holding the edit results under the "updateResults" key.
                    AddFeaturesJsonFormatter.WriteEditResults(jw, handler.updateResults, "updateResults");
                    jw.EndObject();
                }
            }
        }
        }
    }
