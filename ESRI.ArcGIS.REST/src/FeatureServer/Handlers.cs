/*
 * Handles three feature-service REST operations on one layer or table: fetching a single feature
 * by its ID, deleting attachments, and applying adds, updates and deletes. Each handler collects
 * request parameters in ProcessQueryParameter overrides and reports readiness through CanExecute.
 * ExecuteRequest then opens a FeatureServerProxy from GetProxy, does the work, and stores the
 * outcome in internal fields that the formatter chosen by GetFormatter reads. Most failures are
 * logged and added to Errors rather than thrown, so the formatter can show them.
 * DeleteAttachmentsRequestHandler extends the single-feature handler and inherits its feature and
 * table IDs.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    /// <summary>
    /// Reads one feature, identified by featureID within the layer or table tableID, into result.
    /// </summary>
    internal class FeatureRequestHandler : FeatureLayerRequestHandler
    {
        internal int featureID;

        /// <summary>
        /// Filled by ExecuteRequest; it stays null if the query fails.
        /// </summary>
        internal QueryResult result;

        public FeatureRequestHandler(HttpContext context, string folder, string featureServiceName, int tableID, int featureID)
            : base(context, folder, featureServiceName, tableID)
        {
            this.featureID = featureID;
        }

        /// <summary>
        /// Only "html" and "json" are recognised here. Any other f value, including "pjson", yields
        /// the HTML page carrying a 400 Bad Request exception that names the format.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new FeatureHtmlFormatter(this);
                case "json":
                    return new FeatureJsonFormatter(this);
                default:
                    return new FeatureHtmlFormatter(this)
                    {
                        RestException = new RestException(String.Format(GetString("Rest_UnsupportedFormat"), Format),
                            null, HttpStatusCode.BadRequest)
                    };
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.FeatureService.Feature; }
        }

        public override bool CanExecute()
        {
            // Ready only when no parameter error has been recorded.
            return Errors.Count <= 0;
        }

        protected internal virtual void ExecuteRequest()
        {
            try
            {
                QueryFilter filter;
                // Time-aware layers get a TimeQueryFilter whose output time reference is the UTC
                // zone, so time values come back referenced to UTC.
                if (SupportsTime)
                {
                    TimeQueryFilter timeQueryFilter = new TimeQueryFilter();
                    filter = timeQueryFilter;
                    TimeReference timeReference = new TimeReference();
                    timeReference.TimeZoneNameID = "Etc/UTC";
                    timeQueryFilter.OutputTimeReference = timeReference;
                }
                else
                {
                    filter = new QueryFilter();
                }
                // Asks for every field of the feature.
                filter.SubFields = "*";
                //return a set of features matching this FID set.
                int[] fIDArray = new int[1] { featureID };
                // The query is restricted to a one-element FID set, so it targets just that
                // feature; for example, featureID 42 gives FIDArray {42}.
                filter.FIDSet = new FIDSet();
                filter.FIDSet.FIDArray = fIDArray;
            
                using (FeatureServerProxy proxy = GetProxy())
                {
                    ServiceDataOptions dataOptions = new ServiceDataOptions(); 
                    // The cast below expects a DataObjects payload; any other object type throws
                    // and lands in the general catch.
                    dataOptions.Format = "Native";                                
                    ServiceData sd = proxy.Query(tableID, "", filter, dataOptions);
                    DataObjects dObjs = (DataObjects)sd.Object;
                    result = new QueryResult();
                    // The returned data objects and their spatial reference are wrapped as a
                    // features-type QueryResult for the formatter.
                    result.resultType = queryResultType.features;
                    result.resultFeatures = dObjs.DataObjectArray;
                    result.spatialRef = dObjs.SpatialReference;
                }

            }
            catch (MatchingETagException ex)
            {
                // An ETag match is propagated to the caller instead of being recorded as an error.
                throw ex;
            }
            catch (Exception e)
            {
                // Any other failure is logged with its exception and recorded as an error, leaving
                // result null.
                string msg = String.Format(GetString("Rest_UnableToRetrieveFeature"), featureID);
                Logger.Error(msg, e);
                Errors.Add(msg);
            }
        }
    }

    /// <summary>
    /// Deletes the attachments listed in attachmentIds from the layer; the inherited feature ID
    /// appears only in the error message, not in the proxy call.
    /// </summary>
    internal class DeleteAttachmentsRequestHandler : FeatureRequestHandler
    {
        internal string inAttachmentIdsStr;
        internal int[] inAttachmentIds;

        internal EditResult[] deleteAttachmentResults;

        internal DeleteAttachmentsRequestHandler(HttpContext context, string folder, string featureServiceName, int tableID, int featureID)
            : base(context, folder, featureServiceName, tableID, featureID)
        {
            // ETag handling is turned off for this editing request.
            SuppressETag = true;
            // A service that cannot edit rejects the request by throwing during construction. A
            // layer without attachments only records an error, so CanExecute returns false.
            if (!FeatureServiceInfo.CanEdit)
            {
                throw RequestHandlerUtils.GetUnsupportedOperationException("Delete attachments");
            }
            if (!HasAttachments)
            {
                Errors.Add("The layer doesn't have attachments.");
            }
        }


        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new DeleteAttachmentsHtmlFormatter(this);
                case "json":
                    return new DeleteAttachmentsJsonFormatter(this);
                default:
                    return new DeleteAttachmentsHtmlFormatter(this)
                    {
                        RestException = new RestException(String.Format(GetString("Rest_UnsupportedFormat"), Format),
                            null, HttpStatusCode.BadRequest)
                    };
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.FeatureService.DeleteAttachment; }
        }

        /// <summary>
        /// The attachmentIds name matches case-insensitively. Its value is kept both as raw text,
        /// for the error message, and as parsed IDs. An empty value records a missing-parameter
        /// error, and any other parameter name goes to the base handler.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (String.Compare(name, "attachmentIds", true) == 0)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    inAttachmentIdsStr = value;
                    inAttachmentIds = GetFeatureIDs(value);
                }
                else
                {
                    Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "attachmentIds"));
                }
                return;
            }
            base.ProcessQueryParameter(name, value);
        }

        public override bool CanExecute()
        {
            // Also requires attachmentIds to have been parsed, so a request that never supplies it
            // is not executed.
            return Errors.Count <= 0 && (inAttachmentIds != null);
        }

        protected internal override void ExecuteRequest()
        {
            try
            {
                using (FeatureServerProxy proxy = GetProxy())
                {
                    // Only the table ID and attachment IDs reach the proxy; the returned results
                    // array is kept for the formatter.
                    deleteAttachmentResults = proxy.DeleteAttachments(tableID, inAttachmentIds);
                }
            }
            catch (Exception e)
            {
                // The message names the raw ID text, the feature and the table, so the log shows
                // exactly what was requested.
                string msg = String.Format(GetString("Rest_UnableToDeleteAttachments"),
                    inAttachmentIdsStr, featureID, tableID);
                Logger.Error(msg, e);
                Errors.Add(msg);
            }
        }
    }

    /// <summary>
    /// Sends the adds, updates and deletes for one layer or table to the feature service as a
    /// single TableEdit.
    /// </summary>
    internal class ApplyEditsRequestHandler : FeatureLayerRequestHandler
    {
        internal string inAddsStr;
        internal string inUpdatesStr;
        internal string inDeletesStr;
        internal DataObjects addFeatures;
        internal DataObjects updateFeatures;
        internal int[] deleteObjectIds;

        internal TableEditResult tableEditResult;

        internal ApplyEditsRequestHandler(HttpContext context, string folder, string featureServiceName, int layerID)
            : base(context, folder, featureServiceName, layerID)
        {
            // As with attachment deletion, ETags are suppressed and a non-editable service throws
            // during construction.
            SuppressETag = true;
            if (!FeatureServiceInfo.CanEdit)
            {
                throw RequestHandlerUtils.GetUnsupportedOperationException("Apply edits");
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.FeatureService.ApplyEdits; }
        }
        
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (String.Compare(name, "adds", true) == 0)  //将adds传进来的字符串用GetDataObjects(value)转化为数据对象，将添加的要素信息放到了addFeatures对象中
            {
                inAddsStr = value;
                addFeatures = GetDataObjects(value);
                return;
            }
            // updates is parsed the same way as adds; deletes is parsed as a list of object IDs.
            if (String.Compare(name, "updates", true) == 0)
            {
                inUpdatesStr = value;
                updateFeatures = GetDataObjects(value);
                return;
            }
            if (String.Compare(name, "deletes", true) == 0)
            {
                inDeletesStr = value;
                deleteObjectIds = GetFeatureIDs(value);
                return;
            }
            base.ProcessQueryParameter(name, value);
        }

        public override bool CanExecute()
        {
            if (Errors.Count > 0) return false;

            return (addFeatures != null || updateFeatures != null || deleteObjectIds != null); //三种操作之中，任意一种不为空即可进行更新
        }

        internal void ExecuteRequest()
        {
            // When no edits were supplied, a generic invalid-parameters error is recorded and
            // nothing is sent.
            if (!CanExecute())
            {
                Errors.Add(GetString("Rest_InvalidParameters"));
                return;
            }
            try
            {
                // GET is refused by throwing into the catch below. The recorded message is
                // therefore the generic apply-edits failure, and the GET-specific text appears
                // only in the logged exception.
                if (Context.Request.HttpMethod == "GET")
                {
                    throw new InvalidOperationException(GetString("Rest_GETIsInvalidMethod"));
                }
                using (FeatureServerProxy proxy = GetProxy())
                {
                    TableEdit[] tableEdit = new TableEdit[1];
                    tableEdit[0] = new TableEdit();
                    tableEdit[0].LayerOrTableID = tableID;
                    // Absent parts are replaced with empty collections so the TableEdit never
                    // carries nulls. For example, a request with only deletes=3,7 sends empty Adds
                    // and Updates and Deletes {3, 7}.
                    tableEdit[0].Adds = addFeatures == null ? CreateEmptyDataObjects() : addFeatures;
                    tableEdit[0].Updates = updateFeatures == null ? CreateEmptyDataObjects() : updateFeatures;
                    tableEdit[0].Deletes = deleteObjectIds == null ? new int[0] : deleteObjectIds;
                    TableEditResult[] tableEditResults = proxy.ApplyEdits(tableEdit);
                    // Only the first result is read, matching the single TableEdit sent; if it is
                    // null, tableEditResult stays null.
                    if (tableEditResults[0] != null)
                    {
                        tableEditResult = tableEditResults[0];
                    }
                }
            }
            catch (Exception e)
            {
                string msg = GetString("Rest_UnableToApplyEdits");
                Logger.Error(msg, e);
                Errors.Add(msg);
            }
        }

        private DataObjects CreateEmptyDataObjects()
        {
            return new DataObjects() { 
                DataObjectArray = new DataObject[0] 
            };
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new ApplyEditsHtmlFormatter(this);
                case "json":
                    return new ApplyEditsJsonFormatter(this);
                default:
                    // Unknown formats get the HTML page carrying the shared invalid-format
                    // exception.
                    return new ApplyEditsHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }
    }
}
