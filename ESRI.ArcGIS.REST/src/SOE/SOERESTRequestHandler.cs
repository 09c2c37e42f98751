/*
 * Handles REST requests to a server object extension that runs under a map service. The
 * constructor fetches the extension's JSON schema and capabilities through a RestDcomProxy and
 * builds URI templates from that schema. It rejects the URL with status 400 when no template
 * matches. The URL path then yields a resource name and an operation name, the query string or
 * form yields a JSON operation input, and AGS-REST- headers yield a request property string.
 * Result passes all of these to the extension in one GetResponse call and caches the bytes.
 */
namespace ESRI.ArcGIS.REST.SOE
{
    using System;
    using System.Web;
    using System.Text;
    using System.Net;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Web.Script.Serialization;

    using ESRI.ArcGIS.Server;
    using ESRI.ArcGIS.ADF.Web;
    using ESRI.ArcGIS.Geometry;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    using ESRI.ArcGIS.esriSystem;

    class SOERESTRequestHandler : ESRI.ArcGIS.REST.MapServer.MapServerRequestHandler
    {
        private string requestPropertiesString = string.Empty;

        private string soeSchema;
        private string soeName;

        /// <summary>
        /// Response bytes and the response-properties JSON that GetResponse returns through its out
        /// parameter. Both stay null until Result runs.
        /// </summary>
        private byte[] responseData;
        private string responsePropertiesString;
        private IDictionary<String, object> responseProperties;

        private string caps;
        private string resourceName = String.Empty;
        private String operationName = String.Empty;
        private string outputFormat = string.Empty;
        private string operationInput = string.Empty;
        private ResourceSchema schemaObject;
        private UriTemplateTable validURIs;
        /// <summary>
        /// Matches of the request URL against URITemplates, set once in the constructor. Only the
        /// first match is used.
        /// </summary>
        Collection<UriTemplateMatch> urlMatchResults;
        Dictionary<string, string> requestedResourceInfo;

        public SOERESTRequestHandler(System.Web.HttpContext context, string folder, string serviceType, string serviceName,
            string extensionName)
            : base(context, folder, serviceName)
        {
            // soeName must be set before GetProxy runs, because each proxy is created for this
            // extension name.
            this.soeName = extensionName;

            using (RestDcomProxy restDcomServer = GetProxy())
            {
                // The trailing slash is trimmed so that URLs with and without it match the same
                // template.
                String soeUrl = context.Request.Url.AbsoluteUri.TrimEnd(new char[] { '/' });

                // The schema is stored before URITemplates is read on the next line, because
                // building the templates parses this schema through SchemaObject.
                this.soeSchema = restDcomServer.GetSchema();
                this.urlMatchResults = this.URITemplates.Match(new Uri(soeUrl));

                if (urlMatchResults.Count == 0) //Not valid URL
                    throw new RestException("Invalid URL", null, HttpStatusCode.BadRequest);

                this.caps = restDcomServer.Capabilities;
            }
        }

        /// <summary>
        /// Each call creates a new proxy for this map service and extension on the configured
        /// server. Callers dispose it with using.
        /// </summary>
        RestDcomProxy GetProxy()
        {
            RestDcomProxy proxy = new RestDcomProxy(RestConfig.GISServer.ServerName, Identity, MapServiceName, "MapServer", soeName);
            return proxy;
        }
        
        /// <summary>
        /// Rebuilt on every read from responsePropertiesString, which is set only once Result has
        /// run; an empty string gives an empty dictionary. A Content-Type entry is added from
        /// OutputFormat when the extension supplied none.
        /// </summary>
        internal IDictionary<String, object> ResponseProperties
        {
            get
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                responseProperties = new Dictionary<string, object>();

                if (!string.IsNullOrEmpty(responsePropertiesString))
                {
                    responseProperties = jsonSerializer.DeserializeObject(responsePropertiesString) as IDictionary<string, object>;
                }

                if (!responseProperties.Keys.Contains("Content-Type"))
                {
                    SetContentType(responseProperties);
                }

                return responseProperties;
            }
        }

        public string Schema
        {
            get
            {
                return this.soeSchema;
            }
        }

        public string SOEName
        {
            get
            {
                return this.SchemaObject.Name;
            }
        }

        /// <summary>
        /// Called only when the key is missing, so the lookup throws and the catch adds a default.
        /// json gets text/plain, amf gets application/x-amf, and anything else gets
        /// application/octet-stream. Because OutputFormat maps pjson and a missing f to json,
        /// f=pjson ends up with text/plain; charset=utf-8.
        /// </summary>
        private void SetContentType(IDictionary<string, object> responseProperties)
        {
            string contentType = "text/plain; charset=utf-8";        // Default
            string amfContentType = "application/x-amf";                     // AMF
            string binaryContentType = "application/octet-stream";  // Binary

            try
            {
                string ct = responseProperties["Content-Type"] as string;

                if (String.IsNullOrEmpty(ct))
                    throw new Exception();
            }
            catch
            {
                if (OutputFormat.ToLower() == "json") 
                    responseProperties.Add("Content-Type", contentType);
                else if (OutputFormat.ToLower() == "amf")
                    responseProperties.Add("Content-Type", amfContentType);
                else
                    responseProperties.Add("Content-Type", binaryContentType);
            }
        }

        /// <summary>
        /// Maps each resource name in ResourceName to the numeric segment that follows it, or to
        /// null. For example, layers/3/features gives {layers: 3, features: null}. The dictionary
        /// is built once and cached, and it is null when no template matched. A repeated name makes
        /// Add throw.
        /// </summary>
        public Dictionary<string, string> RequestedResourceInfo
        {
            get
            {
                if (requestedResourceInfo == null)
                {
                    if (URLMatchResult == null) return null;

                    string[] rList = ResourceName.Split(new char[] { '/' });
                    requestedResourceInfo = new Dictionary<string, string>();
                    string key = rList[0];

                    foreach (string s in rList)
                    {
                        if (RestUtils.IsNumeric(s))
                        {
                            requestedResourceInfo[key] = s;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(s))
                            {
                                requestedResourceInfo.Add(s, null);
                            }

                            key = s;
                        }
                    }
                }

                return requestedResourceInfo;
            }
        }

        public string Capabilities
        {
            get
            {
                return this.caps;
            }
        }

        public UriTemplateMatch URLMatchResult
        {
            get
            {
                if (this.urlMatchResults != null && this.urlMatchResults.Count > 0)
                    return this.urlMatchResults[0];

                return null;
            }
        }

        /// <summary>
        /// The path's segments after MapServer/ (exts, the extension, its resources, the operation):
        /// on Mono UriTemplateMatch.RelativePathSegments holds only the bound values.
        /// </summary>
        private IList<string> RelativePathSegments
        {
            // Takes the text after the first /MapServer/, drops empty segments and unescapes each
            // one. For example, .../MapServer/exts/E/layers/3 gives [exts, E, layers, 3].
            // Recomputed on every read.
            get
            {
                string path = URLMatchResult.RequestUri.AbsolutePath;
                int start = path.IndexOf("/MapServer/", StringComparison.OrdinalIgnoreCase) + "/MapServer/".Length;
                return path.Substring(start).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
            }
        }

        /// <summary>
        /// Built once: each header whose name starts with AGS-REST- (a case-sensitive test) is
        /// added as name=value, pairs are joined with ';', and the request Content-Type is always
        /// appended last. For example, header AGS-REST-X: 1 on a JSON POST gives
        /// AGS-REST-X=1;Content-Type=application/json.
        /// </summary>
        public string RequestProperties
        {
            get
            {
                if (string.IsNullOrEmpty(requestPropertiesString) && URLMatchResult != null)
                {
                    NameValueCollection postItems = Context.Request.Headers;
                    StringBuilder sb = new StringBuilder();

                    for (int i = 0; i < postItems.Count; i++)
                    {
                        string key = postItems.GetKey(i);

                        if (key.StartsWith("AGS-REST-"))
                        {
                            if (sb.Length > 0) sb.Append(";");
                            sb.Append(key);
                            sb.Append("=");

                            sb.Append(postItems[i]);
                        }
                    }

                    if (sb.Length > 0) sb.Append(";");
                    sb.AppendFormat("Content-Type={0}", Context.Request.ContentType);
                    requestPropertiesString = sb.ToString();
                }

                return requestPropertiesString;
            }
        }

        /// <summary>
        /// Turns the GET query string or POST form into a JSON object string, skipping f and
        /// coercing each value. For example, ?a=1&amp;b=true&amp;c=x&amp;f=json gives
        /// {"a":1,"b":true,"c":"x"}. Other methods or no fields leave it empty, and a non-empty
        /// result is cached.
        /// </summary>
        public string OperationInput
        {
            get
            {
                if (string.IsNullOrEmpty(operationInput) && URLMatchResult != null)
                {
                    JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                    IDictionary<string, object> operationInputObj = new Dictionary<string, object>();
                    NameValueCollection nameValues;

                    if (Context.Request.HttpMethod == "GET")
                    {
                        // As the request decodes them: on Mono UriTemplateMatch.QueryParameters leaves '+' undecoded.
                        nameValues = Context.Request.QueryString;
                    }
                    else if (Context.Request.HttpMethod == "POST")
                    {
                        nameValues = Context.Request.Form;
                    }
                    else
                        nameValues = null;

                    if (nameValues != null && nameValues.Count > 0)
                    {
                        foreach (string key in nameValues.Keys)
                        {
                            if (key != "f")
                                operationInputObj.Add(key, CoerceOperationParamValue(nameValues[key]));
                        }

                        operationInput = jsonSerializer.Serialize(operationInputObj);
                    }
                }

                return operationInput;
            }
        }

        /// <summary>
        /// Tries each shape in turn: empty gives null, exactly true or false gives a boolean, text
        /// wrapped in [ ] or { } is parsed as JSON, then a long, then a double, and otherwise the
        /// string itself. The boolean test is case-sensitive. When JSON parsing fails, a warning is
        /// logged and the later checks still run.
        /// </summary>
        private static object CoerceOperationParamValue(string jsonValue)
        {
            if (string.IsNullOrEmpty(jsonValue)) return null;

            // boolean
            if (jsonValue == "true" || jsonValue == "false") return Boolean.Parse(jsonValue);

            // jsonArray
            if (jsonValue.StartsWith("[") && jsonValue.EndsWith("]"))
                try
                {
                    var ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    var value = ser.DeserializeObject(jsonValue);
                    return value;
                }
                catch
                {
                    REST.Logger.Warn("Unable to coerce operation parameter to JSONObject");
                }

            //jsonObject
            if (jsonValue.StartsWith("{") && jsonValue.EndsWith("}"))
                try
                {
                    var ser = new System.Web.Script.Serialization.JavaScriptSerializer();
                    return ser.DeserializeObject(jsonValue) as IDictionary<string, object>;
                }
                catch
                {
                    REST.Logger.Warn("Unable to coerce operation parameter to JSONObject");
                }

            // int
            if (RestUtils.IsInteger(jsonValue)) return long.Parse(jsonValue);

            // double
            if (RestUtils.IsNumber(jsonValue)) return double.Parse(jsonValue);

            // string
            return jsonValue;
        }

        /// <summary>
        /// Recomputed on every read from f in the query string for GET or the form for POST. A
        /// missing f, json and pjson all become json. When an operation is named, a format that the
        /// schema does not list for it also falls back to json, so f=amf on a json-only operation
        /// returns json.
        /// </summary>
        public string OutputFormat
        {
            get
            {
                if (Context.Request.HttpMethod == "GET")
                {
                    outputFormat = Context.Request.QueryString["f"];
                }
                else if (Context.Request.HttpMethod == "POST")
                {
                    outputFormat = Context.Request.Form["f"];
                }

                //Check if the output format is json, then default everything to json after checking the value. 
                if (string.IsNullOrEmpty(outputFormat) || string.Compare(outputFormat, "json", true) == 0 || string.Compare(outputFormat, "pjson", true) == 0)
                    outputFormat = "json";

                if (!string.IsNullOrEmpty(this.SOEOperation))
                {
                    Operation soeOperation = this.SchemaObject.FindOperation(this.SOEOperation);

                    bool validFormat = soeOperation != null && soeOperation.Formats.Contains(outputFormat.ToLower());

                    if (!validFormat)
                        outputFormat = "json";
                }

                return outputFormat;
            }
        }
        /// <summary>
        /// Taken from the last path segment when that segment is neither a schema resource nor an
        /// integer, then cached. [exts, E, layers, find] gives find when find is not a resource,
        /// while [exts, E, layers, 3] gives empty. The setter overrides it.
        /// </summary>
        public string SOEOperation
        {
            get
            {
                if (string.IsNullOrEmpty(operationName) && this.URLMatchResult != null)
                {
                    int endIdx = RelativePathSegments.Count;
                    bool isResource = SchemaObject.Contains(RelativePathSegments[endIdx - 1]);

                    int n;
                    bool isNumeric = int.TryParse(RelativePathSegments[endIdx - 1], out n);

                    if (!isResource && !isNumeric)
                        operationName = RelativePathSegments[endIdx - 1];
                }

                return operationName;
            }

            set
            {
                operationName = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read. It is empty when the last segment equals SOEName, ignoring case.
        /// Otherwise it joins the segments after exts and the extension name, and appends the last
        /// segment only if it is a resource or an integer; if not, that segment is stored as the
        /// operation name instead. [exts, E, layers, 3] gives layers/3, and [exts, E, layers, find]
        /// gives layers.
        /// </summary>
        public string ResourceName
        {
            get
            {
                if (URLMatchResult != null)
                {
                    int endIdx = RelativePathSegments.Count;
                    string lastSegment = RelativePathSegments[endIdx - 1];
                    bool isSOE = String.Compare(this.SOEName, lastSegment, true) == 0;
                    StringBuilder sb = new StringBuilder();

                    if (isSOE)
                        return string.Empty;

                    bool isResource = SchemaObject.Contains(lastSegment);

                    for (int i=2; i<endIdx-1;i++)
                    {
                        sb.Append('/').Append(RelativePathSegments[i]);
                    }

                    int n;
                    bool isNumeric = int.TryParse(lastSegment, out n);

                    if (isResource || isNumeric)
                        sb.Append('/').Append(lastSegment);
                    else
                        operationName = RelativePathSegments[endIdx - 1];

                    resourceName = sb.ToString();
                }
                else
                {
                    // Reached only when no template matched; the error goes out with status 500.
                    throw new RestException(this.GetString("Rest_InvalidURL"), null, System.Net.HttpStatusCode.InternalServerError);
                }

                return this.resourceName.TrimStart(new char[] { '/' });
            }
        }

        /// <summary>
        /// Parsed with a JSONReader from the schema text fetched in the constructor on first use,
        /// then cached.
        /// </summary>
        public ResourceSchema SchemaObject
        {
            get
            {
                if (schemaObject == null)
                {
                    JSONReader serJsonReader = new JSONReaderClass();

                    serJsonReader.ReadFromString(this.Schema);
                    schemaObject = SchemaUtil.JsonToResourceSchema(serJsonReader);
                }
                return schemaObject;
            }
        }

        /// <summary>
        /// Looks up the extension's own schema when ResourceName is empty, and otherwise the last
        /// key of RequestedResourceInfo. For example, layers/3 looks up layers.
        /// </summary>
        public ResourceSchema CurrentSchema
        {
            get
            {
                return this.SchemaObject.FindResource(string.IsNullOrEmpty(ResourceName) ? this.SOEName : 
                    RequestedResourceInfo.Keys.Last());
            }
        }

        /// <summary>
        /// Built once on the base address {services path}/{map service}/MapServer/.
        /// SchemaUtil.SchemaToURIs then fills it with templates under /exts taken from the
        /// extension schema.
        /// </summary>
        public UriTemplateTable URITemplates
        {
            get
            {
                if (validURIs == null)
                {
                    string baseUrl = string.Format("{0}/{1}/MapServer/", ServicesApplicationPath, MapServiceName);
                    validURIs = new UriTemplateTable(new Uri(baseUrl));

                    ResourceSchema serviceSchema = this.SchemaObject;
                    SchemaUtil.SchemaToURIs("/exts", serviceSchema, ref this.validURIs);
                }

                return validURIs;
            }
        }

        /// <summary>
        /// False when no operation is named. Otherwise the current resource's schema says whether
        /// the operation accepts only POST.
        /// </summary>
        public bool IsPostOnly()
        {
            bool isPost = false;

            if (!String.IsNullOrEmpty(this.SOEOperation))
            {
                isPost = this.CurrentSchema.FindOperation(this.SOEOperation).IsPostOnly;
            }
           
            return isPost;
        }

        /// <summary>
        /// schema, json and pjson share the JSON formatter and html gets the HTML page. Every other
        /// format goes to SOERESTResponseFormatter.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            if (string.Compare(Format, "schema", true) == 0 ||
                    string.Compare(Format, "json", true) == 0 ||
                    String.Compare(Format, "pjson", true) == 0)
            {
                return new SOERESTJsonFormatter(this);
            }
            else if (String.Compare(Format, "html", true) == 0)
            {
                return new SOEHtmlFormatter(this);
            }
            else
            {
                return new SOERESTResponseFormatter(this);
            }
        }

        /// <summary>
        /// Resource requests always pass. For an operation, the empty-query GET check comes first,
        /// so a bare GET to a POST-only operation returns false rather than 405. Any other non-POST
        /// call to a POST-only operation raises 405.
        /// </summary>
        public override bool CanExecute()
        {
            bool isOperation = !string.IsNullOrEmpty(this.SOEOperation);
            bool isPostNeeded = this.IsPostOnly();
            bool methodAllowed = (Context.Request.HttpMethod == "POST");
            bool isGet = Context.Request.HttpMethod == "GET";

            if (isOperation)
            {
                if (isGet && Context.Request.QueryString.Count == 0) //If a GET request has no QS, then return an error
                {
                    return false;
                }
                else  if (isPostNeeded && !methodAllowed)
                {
                    throw new RestException(String.Format("'{0}' operation support POST http method only.", this.SOEOperation),
                        null, System.Net.HttpStatusCode.MethodNotAllowed);
                }
            }        

            return true;
        }

        /// <summary>
        /// Calls the extension once and caches the bytes. The same call fills
        /// responsePropertiesString, so ResponseProperties reflects the extension's own values only
        /// after Result has been read.
        /// </summary>
        public byte[] Result
        {
            get
            {
                if (responseData == null)
                {
                    using (RestDcomProxy restDcomServer = this.GetProxy())
                    {
                        responseData =

                        restDcomServer.GetResponse(this.caps, this.ResourceName, this.SOEOperation, this.OperationInput,
                            this.OutputFormat, this.RequestProperties, out this.responsePropertiesString);
                    }
                }

                return responseData;
            }
        }
    }
}
