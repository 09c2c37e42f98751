/*
 * Handles an add-features edit on one feature layer. The constructor rejects services that cannot
 * edit, and the features query parameter is parsed into DataObjects as parameters arrive.
 * ExecuteRequest then sends those parsed features to the feature server proxy and keeps the
 * returned edit results in addResults. Failures are logged and turned into entries in Errors
 * rather than thrown, so response formatters read Errors and addResults to build their output.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class AddFeaturesRequestHandler : FeatureLayerRequestHandler
    {
        /// <summary>
        /// Raw value of the features parameter as received, kept next to its parsed form in
        /// inFeatures.
        /// </summary>
        internal string inFeatureStr = null;
        internal DataObjects inFeatures = null;
        /// <summary>
        /// Edit results returned by the proxy; stays null until ExecuteRequest reaches the server
        /// without throwing.
        /// </summary>
        internal EditResult[] addResults = null;

        internal AddFeaturesRequestHandler(HttpContext context, string folder,
            string featureServiceName, int layerID)
            : base(context, folder, featureServiceName, layerID)
        {
            this.SuppressETag = true; // GET is only used for invalid method - no caching

            // Checked right after the base constructor, so a non-editable service fails before any
            // parameter is read.
            if (!this.FeatureServiceInfo.CanEdit)
            {
                throw RequestHandlerUtils.GetUnsupportedOperationException("Add features");
            }
        }

        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.FeatureService.AddFeatures;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Parameter names compare case-insensitively, so Features or FEATURES also match.
            if (string.Compare(name, "features", true) == 0) 
            {
                inFeatureStr = value;
                inFeatures = GetDataObjects(value);
            }
            else
            {                
                base.ProcessQueryParameter(name, value);
            }
        }

        public override bool CanExecute()
        {
            if (this.Errors.Count > 0)
            {
                return false;
            }
            // A request without a features parameter leaves inFeatures null, so execution is
            // refused even when Errors is empty.
            return (inFeatures != null); // Features not parsed until this point
        }

        protected override ResponseFormatter GetFormatter()
        {
            // Any format other than html or json falls through to an HTML formatter that carries
            // an invalid-format exception.
            switch (Format)
            {
                case "html":
                    return new AddFeaturesHtmlFormatter(this);
                case "json":
                    return new AddFeaturesJsonFormatter(this);                    
            }

            var formatter = new AddFeaturesHtmlFormatter(this);
            formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
            return formatter;
        }

        internal void ExecuteRequest()
        {
            if (!CanExecute())
            {
                this.Errors.Add(GetString("Rest_InvalidParameters"));
                return;
            }

            try
            {
                // Explicitly throw exception here to prevent invoker from updating the application status                
                if (this.Context.Request.HttpMethod == "GET") {
                    // This exception is caught just below and recorded as an add failure, so a GET
                    // never reaches the proxy.
                    throw new System.InvalidOperationException(GetString("Rest_GETIsInvalidMethod"));
                }

                // Add features
                using (FeatureServerProxy fsProxy = GetProxy())
                {
                    // The proxy is disposed when the using block ends, even if Add throws.
                    addResults = fsProxy.Add(tableID, inFeatures);
                }
            }
            catch (Exception e) {
                // Every failure, including the GET rejection above, is logged with its exception
                // but reported to the client only as this generic message.
                string message = GetString("Rest_UnableToAddFeatures");
                Logger.Error(message, e);                
                Errors.Add(message);
            }
        }
    }
}
