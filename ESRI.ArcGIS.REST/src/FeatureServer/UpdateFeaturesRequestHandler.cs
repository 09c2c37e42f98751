/*
 * Handles a feature service's update-features operation for one layer. The constructor refuses
 * services that cannot be edited. The "features" parameter is kept as raw text and parsed into
 * DataObjects through the inherited GetDataObjects. ExecuteRequest runs only when parsing
 * succeeded without errors and the request is not a GET. It sends the objects to the proxy's
 * Update and stores the per-feature results in updateResults for the formatters to render.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection;
using ESRI.ArcGIS.Common.Logging;
using System;
using System.Web;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    class UpdateFeaturesRequestHandler : FeatureLayerRequestHandler
    {
        internal string inDataObjectStr;
        internal DataObjects inDataObjects;

        internal UpdateFeaturesRequestHandler(HttpContext context, string folder, string featureServiceName, int layerID)
            : base(context, folder, featureServiceName, layerID)
        {
            if (!FeatureServiceInfo.CanEdit)
            {
                // Throwing here stops the handler before any parameters are processed.
                throw RequestHandlerUtils.GetUnsupportedOperationException("Update features");
            }

            SuppressETag = true;
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.FeatureService.UpdateFeatures;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Parameter name is matched case-insensitively; all other parameters fall through to
            // the base handler.
            if (string.Compare(name, "features", true) == 0)
            {
                inDataObjectStr = value;
                // Null here means the parameter was empty or failed to parse, and CanExecute then
                // blocks execution.
                inDataObjects = GetDataObjects(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        public override bool CanExecute()
        {
            if (Errors.Count > 0)
            {
                return false;
            }

            if (inDataObjects == null)
            {
                return false;
            }

            return true;
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new UpdateFeaturesHtmlFormatter(this);
                case "json":
                    return new UpdateFeaturesJsonFormatter(this);
                default:
                    UpdateFeaturesHtmlFormatter formatter = new UpdateFeaturesHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }

        /// <summary>
        /// Stays null unless the proxy call completes.
        /// </summary>
        internal EditResult[] updateResults;

        internal void ExecuteRequest()
        {
            if (!CanExecute())
            {
                this.Errors.Add(GetString("Rest_InvalidParameters"));
                return;
            }

            try
            {
                // Edits are rejected on GET even though the parameters have already been parsed.
                if (Context.Request.HttpMethod == "GET")
                {
                    throw new InvalidOperationException(GetString("Rest_GETIsInvalidMethod"));
                }

                // The using block disposes the proxy even when Update throws.
                using (FeatureServerProxy proxy = GetProxy())
                {
                    updateResults = proxy.Update(tableID, inDataObjects);
                }
            }
            catch (Exception exception)
            {
                string message = GetString("Rest_UnableToUpdateFeatures");
                Logger.Error(message, exception);
                this.Errors.Add(message);
            }
        }
    }
}
