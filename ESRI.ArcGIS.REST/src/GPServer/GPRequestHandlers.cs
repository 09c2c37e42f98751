/*
 * Serves a geoprocessing job and its individual input or result parameters. GPJobRequestHandler
 * contacts the server the first time any job property is read, fetching status, results, inputs
 * and messages in one pass. Query parameters, including returnMessages, must therefore be
 * processed before that first read. GPParameterRequestHandler narrows this to one named parameter:
 * it fetches the parameter with its own proxy, fetches it again when the requested format changes,
 * and may switch to binary transport to embed data in KMZ output. Both handlers choose a formatter
 * from the format string and otherwise fall back to HTML carrying an invalid-format exception.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;
using System.Net;

namespace ESRI.ArcGIS.REST.GPServer
{
    internal class GPJobRequestHandler : GPTaskRequestHandler
    {
        private string jobID;
        /// <summary>
        /// Set only by CheckJob and null before it runs.
        /// </summary>
        private esriJobStatus? jobStatus;
        private GPResult result;
        private GPValue[] inputValues;
        private JobMessage[] jobMessages;
        private bool checkedJob;
        /// <summary>
        /// Defaults to true; ProcessQueryParameter may override it.
        /// </summary>
        private bool returnMessages = true;

        public GPJobRequestHandler(HttpContext context, string folder, string GPServiceName, string taskName, string jobID)
            : base(context, folder, GPServiceName, taskName)
        {
            this.jobID = jobID;
        }

        public string JobID
        {
            get { return jobID; }
        }

        public esriJobStatus JobStatus
        {
            get
            {
                EnsureJobChecked();
                return jobStatus.Value;
            }
        }

        public GPResult Result
        {
            get
            {
                EnsureJobChecked();
                return result;
            }
        }

        public GPValue[] JobInputs
        {
            get 
            {
                EnsureJobChecked();
                return inputValues; 
            }
        }

        public JobMessage[] JobMessages
        {
            get
            {
                EnsureJobChecked();
                return jobMessages;
            }
        }

        public bool ReturnMessages
        {
            get
            {
                EnsureJobChecked();
                return returnMessages;
            }
        }

        /// <summary>
        /// Sets checkedJob before calling CheckJob, so the server is queried at most once per
        /// handler, even if CheckJob throws part way through.
        /// </summary>
        private void EnsureJobChecked()
        {
            if (!checkedJob)
            {
                checkedJob = true;
                CheckJob();
            }
        }

        /// <summary>
        /// The name is matched ignoring case. An unparseable value sets returnMessages to false,
        /// because TryParse writes false on failure; for example, "returnMessages=yes" gives false.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (0 == string.Compare(name, "returnMessages", true))
            {
                bool.TryParse(value, out returnMessages);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        /// <summary>
        /// Order of calls: status first; on success, results (only when the task has outputs) and
        /// then inputs; then messages if requested. All calls share one proxy, disposed at the end.
        /// </summary>
        private void CheckJob()
        {
            using (GPServerProxy proxy = GetProxy())
            {
                try
                {
                    jobStatus = proxy.GetJobStatus(JobID);
                }
                catch (MatchingETagException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new RestException(ex.Message, ex, HttpStatusCode.InternalServerError);
                }

                if (jobStatus == esriJobStatus.esriJobSucceeded)
                {
                    // result stays null when the task declares no output parameters.
                    if (OutputParameters.Count > 0)
                    {
                        GPResultOptions resultOptions = new GPResultOptions();
                        resultOptions.DensifyFeatures = true;
                        resultOptions.TransportType = esriGDSTransportType.esriGDSTransportSOAP;
                        resultOptions.TransportTypeSpecified = true;

                        // Requests every output by name; outputs "A" and "B" give ["A","B"].
                        string[] outputParams = new string[OutputParameters.Count];
                        for (int i = 0; i < OutputParameters.Count; i++)
                        {
                            outputParams[i] = OutputParameters[i].Name;
                        }

                        result = proxy.GetJobResult(JobID, outputParams, resultOptions);
                    }

                    try
                    {
                        string[] inputParams = new string[InputParameters.Count];
                        for (int i = 0; i < InputParameters.Count; i++)
                        {
                            inputParams[i] = InputParameters[i].Name;
                        }

                        inputValues = proxy.GetJobInputValues(JobID, inputParams);
                    }
                    catch (MatchingETagException ex)
                    {
                        throw ex;
                    }
                    catch
                    {
                        jobMessages = null;
                        Errors.Add(String.Format(GetString("Rest_UnableToGetJobInputs"), TaskName, JobID));
                    }
                }

                // Skipped when returnMessages is false, leaving jobMessages null.
                if(returnMessages)
                {
                    try
                    {
                        jobMessages = proxy.GetJobMessages(JobID);
                    }
                    catch (MatchingETagException ex)
                    {
                        throw ex;
                    }
                    catch
                    {
                        jobMessages = null;
                        Errors.Add(String.Format(GetString("Rest_UnableToGetJobMessages"), TaskName, JobID));
                    }
                }
            }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.GPService.Job; }
        }

        /// <summary>
        /// The format is matched exactly and case-sensitively; null or any other value falls
        /// through to the HTML formatter with an invalid-format exception.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            string fmt;

            if ((fmt = Format) != null)
            {
                switch (fmt)
                {
                    case "html": return new GPJobHtmlFormatter(this);
                    case "json": return new GPJobJsonFormatter(this);
                    case "kmz": 
                    {
                        // Builds the KMZ name from the tool display name with spaces and slashes
                        // replaced, so "Buffer Points/Lines" gives "Buffer_Points_Lines"; an empty
                        // name gives "results".
                        string n = !string.IsNullOrEmpty(ToolInfo.DisplayName) ? ToolInfo.DisplayName.Replace(' ','_').Replace('/','_') : "results";
                        GPJobKmlFormatter f = new GPJobKmlFormatter(this, n);
                        return f;
                    }
                }
            }

            return new GPJobHtmlFormatter(this)
            {
                RestException = RequestHandlerUtils.GetInvalidFormatException()
            };
        }

        /// <summary>
        /// KMZ responses are not cached; all other formats are dynamic.
        /// </summary>
        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                if (Format == "kmz")
                    return ResponseCacheMode.NONE;

                return ResponseCacheMode.DYNAMIC;
            }
        }
    }

    /// <summary>
    /// paramRequestType selects whether the named parameter comes from the job's inputs or its
    /// results.
    /// </summary>
    internal class GPParameterRequestHandler : GPJobRequestHandler
    {
        private string paramRequestType;
        private string paramName;
        private GPValue param;
        public GPParameterInfo paramInfo;
        private int? minLodPixels;
        private int? maxLodPixels;

        private bool kmzEmbedded;

        private string returnType = "";
        private string lastRequestedFormat = "";

        public GPParameterRequestHandler(HttpContext context, string folder, string GPServiceName, 
            string taskName, string jobID, string paramRequestType, string paramName)
            : base(context, folder, GPServiceName, taskName, jobID)
        {
            this.paramRequestType = paramRequestType;
            this.paramName = paramName;
        }

        public string ParamRequestType
        {
            get { return paramRequestType; }
        }

        public string ParamName
        {
            get { return paramName; }
        }

        public GPValue Parameter
        {
            get
            {
                // Retrieve or re-retrieve the parameter if we don't have it already,
                // or if the requested format is different from what we did last time.
                if (param == null || 0 != string.Compare(Format, lastRequestedFormat, false))
                {
                    param = GetParameter();
                    lastRequestedFormat = string.Copy(Format);
                }
                return param;
            }
        }

        public bool KmzEmbedded { get { return this.kmzEmbedded; } }

        /// <summary>
        /// Matches "inputs" and "results" exactly and case-sensitively, unlike HelpPage, which
        /// ignores case. Any other value, an unsucceeded job or a null response gives null. Only
        /// the first returned value is used, since one name is requested.
        /// </summary>
        private GPValue GetParameter()
        {
            if (paramRequestType == "inputs")
            {
                GPValue[] input;
                using (GPServerProxy proxy = GetProxy())
                {
                    input = proxy.GetJobInputValues(JobID, new string[] { paramName });
                }

                if (input != null)
                    return input[0];
            }
            else if (paramRequestType == "results")
            {
                // Reading JobStatus runs the base CheckJob if it has not run yet, which also
                // fetches results, inputs and messages.
                if (JobStatus == esriJobStatus.esriJobSucceeded)
                {
                    GPResultOptions options = new GPResultOptions();
                    options.DensifyFeatures = true;
                    options.TransportType = esriGDSTransportType.esriGDSTransportSOAP;
                    options.TransportTypeSpecified = true;

                    if (this.Format == "kmz")
                    {
                        // Sets KML output for kmz requests. Data is embedded only when no result
                        // map service exists and the type is a feature record set or raster;
                        // kmzEmbedded is set as a side effect and never reset to false here.
                        options.Format = "KML";
                        // If a result map is available we don't embed the data in the KMZ.  It's just
                        // wasted KMZ space if the client isn't looking at our map.
                        if (string.IsNullOrEmpty(this.ResultMapServerName))
                        {
                            switch (this.ParameterInfo.DataType)
                            {
                                // For these data types we can embed the data in the KMZ so that the output is more likely to 
                                // work as a stand-alone file across applications.
                                case "GPFeatureRecordSetLayer":
                                case "GPRasterDataLayer":
                                case "GPRasterData":
                                    this.kmzEmbedded = true;
                                    options.TransportType = esriGDSTransportType.esriGDSTransportBinary;
                                    options.TransportTypeSpecified = true;
                                    break;
                            }
                        }
                    }
                    // json and amf set the matching server format; other formats leave
                    // options.Format unset with SOAP transport.
                    if (this.Format == "json")
                    {
                        options.Format = "JSON";
                    }
                    if (this.Format == "amf")
                    {
                        options.Format = "AMF";
                    }

                    GPResult result;
                    using (GPServerProxy proxy = GetProxy())
                    {
                        result = proxy.GetJobResult(JobID, new string[] { paramName }, options);
                    }

                    if (result != null && result.Values != null)
                        return result.Values[0];
                }
            }

            return null;
        }

        public string ReturnType
        {
            get { return returnType; }
        }

        /// <summary>
        /// Finds the entry by exact name in ToolInfo.ParameterInfo and caches it; when none
        /// matches, it stays null and the search repeats on each read.
        /// </summary>
        public GPParameterInfo ParameterInfo
        {
            get
            {
                if (paramInfo == null)
                {
                    foreach (GPParameterInfo pInfo in ToolInfo.ParameterInfo)
                    {
                        if (pInfo.Name == paramName)
                        {
                            paramInfo = pInfo;
                            break;
                        }
                    }
                }
                return paramInfo;
            }
        }

        public int? MinLodPixels
        {
            get { return minLodPixels; }
        }

        public int? MaxLodPixels
        {
            get { return maxLodPixels; }
        }

        public override string HelpPage
        {
            get
            {
                if (0 == string.Compare(paramRequestType, "inputs", true))
                {
                    return RestConfig.Help.GPService.Input;
                }
                else if (0 == string.Compare(paramRequestType, "results", true))
                {
                    return RestConfig.Help.GPService.Result;
                }

                return base.HelpPage;
            }
        }

        /// <summary>
        /// "returntype" must match exactly in lower case, while the LOD names ignore case. An
        /// unparseable LOD value leaves the earlier value, null by default.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (name == "returntype")
            {
                returnType = value;
            }
            else if (0 == string.Compare(name, "minLodPixels", true))
            {
                int check;
                if (int.TryParse(value, out check))
                {
                    minLodPixels = check;
                }
            }
            else if (0 == string.Compare(name, "maxLodPixels", true))
            {
                int check;
                if (int.TryParse(value, out check))
                {
                    maxLodPixels = check;
                }
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            string fmt;

            if ((fmt = Format) != null)
            {
                switch (fmt)
                {
                    case "html": return new GPParameterHtmlFormatter(this);
                    case "json": return new GPParameterJsonFormatter(this);
                    case "amf": return new GPParameterAmfFormatter(this);
                    case "image": return new GPParameterImageFormatter(this);
                    case "kmz":
                        {
                            // This local hides the field of the same name. The KMZ name uses the
                            // parameter name with spaces and slashes replaced, "param" when that
                            // name is empty, and null when no parameter info is found.
                            string paramName = null;
                            if (ParameterInfo != null)
                                paramName = !string.IsNullOrEmpty(ParameterInfo.Name) ? ParameterInfo.Name.Replace(' ', '_').Replace('/', '_') : "param";
                            GPParameterKmzFormatter f = new GPParameterKmzFormatter(this, paramName);
                            return f;
                        }
                }
            }

            return new GPParameterHtmlFormatter(this)
            {
                RestException = RequestHandlerUtils.GetInvalidFormatException()
            };
        }

        /// <summary>
        /// As in the job handler, KMZ responses are never cached.
        /// </summary>
        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                if (Format == "kmz")
                    return ResponseCacheMode.NONE;

                return ResponseCacheMode.DYNAMIC;
            }
        }
    }
}
