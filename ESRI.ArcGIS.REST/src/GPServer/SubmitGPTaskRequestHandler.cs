/*
 * Handles a geoprocessing task request, either submitting it as an asynchronous job or running it
 * synchronously. ProcessQueryParameter routes each query parameter: env:outSR and env:processSR
 * become spatial references, names that match a tool parameter are converted into GPValues in
 * userInputs, and anything else goes to the base class. ValidateRequest drives the work after
 * parameters are read. It rejects the call if the service's execution type forbids it, then calls
 * SubmitJob or ExecuteTask. Both of those build options, environment properties and the ordered
 * input values through GetTaskParameters, and stop if Errors is non-empty. The job id or execution
 * result is stored for the formatter chosen by GetFormatter, and for an html submit a redirect to
 * the job page is built.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GPServer
{
  internal class SubmitGPTaskRequestHandler : GPTaskRequestHandler
  {
    #region Member variables

    /// <summary>
    /// Filled in only by SubmitJob from the proxy; it stays null if submission never reaches the
    /// server, and the html redirect checks for that.
    /// </summary>
    private string jobID;

    /// <summary>
    /// Raw env:outSR and env:processSR text as received, kept for the formatters even when parsing
    /// fails.
    /// </summary>
    private string outSrStr;
    private string outProcessStr;

    /// <summary>
    /// Parsed env:outSR; GetTaskParameters puts it on GPResultOptions.SpatialReference, and it is
    /// null when the parameter was not given.
    /// </summary>
    private SpatialReference outSR;
    /// <summary>
    /// Parsed env:processSR; when non-null it becomes the single "SpatialReference" entry of the
    /// environment property set.
    /// </summary>
    private SpatialReference outProcessSR;

    /// <summary>
    /// Converted values keyed by the tool's own parameter name; only non-null values are added, and
    /// Dictionary.Add throws if the same parameter arrives twice.
    /// </summary>
    private Dictionary<string, GPValue> userInputs = new Dictionary<string, GPValue>();
    /// <summary>
    /// Raw strings for every matched parameter, including empty ones and ones whose conversion
    /// failed.
    /// </summary>
    private Dictionary<string, string> userInputsStr = new Dictionary<string, string>();
    /// <summary>
    /// Cache for TaskUsesInputParams; null means it has not been computed yet.
    /// </summary>
    private bool? usesInputParams = null;

    private bool isAsyncRequest;
    private GPResult executeResult;

    /// <summary>
    /// Set by ExecuteTask for kmz output with one encodable output parameter.
    /// </summary>
    private bool kmzEmbedded;

    #endregion

    #region Constructor

    public SubmitGPTaskRequestHandler(HttpContext context, string folder, string GPServiceName, string taskName, bool asyncRequest)
      : base(context, folder, GPServiceName, taskName)
    {
      isAsyncRequest = asyncRequest;
    }

    #endregion

    #region Public properties

    /// <summary>
    /// Computed once on first read by scanning ToolInfo.ParameterInfo for any input-direction
    /// parameter, then cached. ValidateRequest uses it so a task with no inputs runs without user
    /// values.
    /// </summary>
    public bool TaskUsesInputParams
    {
      get
      {
        if (usesInputParams == null)
        {
          usesInputParams = false;
          foreach (GPParameterInfo p in ToolInfo.ParameterInfo)
          {
            if (p.Direction == esriGPParameterDirection.esriGPParameterDirectionInput)
            {
              usesInputParams = true;
              break;
            }
          }
        }

        return (bool)usesInputParams;
      }
    }

    public Dictionary<string, GPValue> UserInputs
    {
      get { return userInputs; }
    }

    public Dictionary<string, string> UserInputsStr
    {
      get { return userInputsStr; }
    }

    public string JobID
    {
      get { return jobID; }
    }

    public string OutSrStr
    {
      get { return outSrStr; }
    }

    public string OutProcessStr
    {
      get { return outProcessStr; }
    }

    public bool IsAsyncRequest
    {
      get { return isAsyncRequest; }
    }

    public GPResult ExecuteResult
    {
      get { return executeResult; }
    }

    public bool KmzEmbedded
    {
      get { return kmzEmbedded; }
    }

    #endregion

    #region Overriden members

    /// <summary>
    /// An asynchronous submit has no task output to cache, and kmz is always re-executed; only
    /// synchronous non-kmz results use DYNAMIC caching.
    /// </summary>
    public override ResponseCacheMode ResponseCacheMode
    {
      get
      {
        if (isAsyncRequest)  // no output for async request
          return ResponseCacheMode.NONE;
        else if (Format == "kmz") // always re-execute if format is kmz
          return ResponseCacheMode.NONE;
        else
          return ResponseCacheMode.DYNAMIC;
      }
    }

    public override string HelpPage
    {
      get
      {
        return (isAsyncRequest) ?
            RestConfig.Help.GPService.Submit :
            RestConfig.Help.GPService.Execute;
      }
    }

    #endregion

    #region Overriden methods

    protected override ResponseFormatter GetFormatter()
    {
      switch (Format)
      {
        case "html":
          return new SubmitGPTaskHtmlFormatter(this);
        case "json":
          return new SubmitGPTaskJsonFormatter(this);
        case "amf":
          return new SubmitGPTaskAmfFormatter(this);
        case "kmz":
          // The document name comes from the tool's display name with spaces and slashes turned
          // into underscores, for example "My Tool/v2" becomes "My_Tool_v2". A null or empty
          // display name gives "results".
          string docName = (!string.IsNullOrEmpty(ToolInfo.DisplayName)) ? ToolInfo.DisplayName.Replace(' ', '_').Replace('/', '_') : "results";
          return new SubmitGPTaskKmzFormatter(this, docName);
        default:
          // unknown format - use the generic Html formatter but with an error added
          var bestGuessFormatter = new SubmitGPTaskHtmlFormatter(this);
          bestGuessFormatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
          return bestGuessFormatter;
      }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (String.Compare(name, "env:outSR", true) == 0)
      {
        outSrStr = value;
        outSR = RequestHandlerUtils.GetSpatialReference("env:outSR", value, this, false);
      }
      else if (String.Compare(name, "env:processSR", true) == 0)
      {
        outProcessStr = value; 
        outProcessSR = RequestHandlerUtils.GetSpatialReference("env:processSR", value, this, false);
      }
      else
      {
        // With no ToolInfo the loop runs over an empty array, so every name falls through to the
        // base class. A match needs the incoming name to equal the lowercased parameter name, for
        // example "input_features" for a parameter called "Input_Features".
        foreach (GPParameterInfo param in (ToolInfo == null ? new GPParameterInfo[0] : ToolInfo.ParameterInfo))
        {
          string paramName = param.Name;
          if (paramName.ToLower() == name)
          {
            // The raw string is recorded before conversion, so it is kept even if
            // SetInputParameter then reports an error.
            userInputsStr.Add(paramName, value);
            SetInputParameter(param, value);
            return;
          }
        }

        base.ProcessQueryParameter(name, value);
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// An empty value takes the parameter's default, which may be null, and then nothing is stored.
    /// A non-empty value is converted; a null result or any exception adds an invalid-value error
    /// instead of a value. MatchingETagException is the one exception allowed to propagate.
    /// </summary>
    private void SetInputParameter(GPParameterInfo param, string value)
    {
      GPValue gpValue = null;
      if (String.IsNullOrEmpty(value))  // use the default value
      {
        gpValue = param.Value;
      }
      else
      {
        try
        {
          gpValue = GPUtils.ConvertToGPValue(param, value);
          if (gpValue == null)
            Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), param.Name));
        }
        catch (MatchingETagException e)
        {
          throw e;  // Let it be handled properly
        }
        catch (Exception e)
        {
          Errors.Add(string.Format(GetString("Rest_InvalidParameterValue"), param.Name));
          Errors.Add(e.Message);
        }
      }
      if (gpValue != null)
        userInputs.Add(param.Name, gpValue);
    }

    /// <summary>
    /// Input errors from parsing or from GetGPValues stop the submission before the proxy is
    /// created; otherwise the proxy returns the job id and is disposed by the using block.
    /// </summary>
    internal void SubmitJob()
    {
      GPResultOptions options;
      PropertySet envProps;
      GPValue[] valArray;
      GetTaskParameters(out options, out envProps, out valArray);
      if (Errors.Count > 0)
        return;
      using (GPServerProxy proxy = GetProxy())
      {
        jobID = proxy.SubmitJob(ToolInfo.Name, valArray, options, envProps);
      }
    }

    /// <summary>
    /// Like SubmitJob, it returns without calling the server when Errors is non-empty. Otherwise it
    /// adjusts the result format and transport for the requested response format before executing.
    /// </summary>
    internal void ExecuteTask()
    {
      GPResultOptions options;
      PropertySet envProps;
      GPValue[] valArray;
      GetTaskParameters(out options, out envProps, out valArray);
      if (Errors.Count > 0)
        return;

      if (Format == "kmz")
      {
        // kmz responses ask the server for KML.
        options.Format = "KML";

        // see if kmzEmbedded is set to true if there is only one output that is a RecordSet or RasterData (i.e. an encodable output)
        if (OutputParameters.Count == 1)
        {
          string dataTypeName = OutputParameters[0].DataType;
          if (dataTypeName == typeof(GPFeatureRecordSetLayer).Name ||
              dataTypeName == typeof(GPRasterDataLayer).Name ||
              dataTypeName == typeof(GPRasterData).Name)
          { 
            kmzEmbedded = true;
            // Binary transport replaces the object-reference default set in GetTaskParameters.
            options.TransportType = esriGDSTransportType.esriGDSTransportBinary;
            options.TransportTypeSpecified = true;
          }
        }
      }

      // html and kmz are left alone here, so html keeps the default options.Format and kmz keeps
      // "KML".
      switch(Format)
      {
        case "json":
          options.Format = "JSON";
          break;
        case "amf":
          options.Format = "AMF";
          break;
      }


      using (GPServerProxy proxy = GetProxy())
      {
        executeResult = proxy.Execute(ToolInfo.Name, valArray, options, envProps);
      }
    }

    /// <summary>
    /// Every call densifies features and defaults to object-reference transport. envProps stays
    /// null unless a process spatial reference was parsed.
    /// </summary>
    private void GetTaskParameters(out GPResultOptions options, out PropertySet envProps, out GPValue[] valArray)
    {
      options = new GPResultOptions();
      options.DensifyFeatures = true;
      options.DensifyFeaturesSpecified = true;
      options.TransportType = esriGDSTransportType.esriGDSTransportObjectRef;
      options.TransportTypeSpecified = true;
      
      options.SpatialReference = outSR;
      
      envProps = null;
      if (outProcessSR != null)
      {
        envProps = new PropertySet();
        PropertySetProperty prop = new PropertySetProperty();
        prop.Key = "SpatialReference";
        prop.Value = outProcessSR;
        envProps.PropertyArray = new PropertySetProperty[] { prop };
      }

      List<GPValue> l = GetGPValues();
      // An empty list gives a zero-length array, never null.
      valArray = (l.Count > 0) ? l.ToArray() : new GPValue[0];
    }

    /// <summary>
    /// Values follow the order of input parameters in ToolInfo.ParameterInfo, and output parameters
    /// are skipped. A required input that was not supplied uses its default, or records an error if
    /// it has none. An optional input that was not supplied adds null to keep positions aligned.
    /// For example, with required A (default 5) and optional C both not supplied, the list is [5,
    /// null].
    /// </summary>
    private List<GPValue> GetGPValues()
    {
      List<GPValue> values = new List<GPValue>();
      foreach (GPParameterInfo param in ToolInfo.ParameterInfo)
      {
        if (param.Direction == esriGPParameterDirection.esriGPParameterDirectionInput)
        {
          bool required = param.ParamType == esriGPParameterType.esriGPParameterTypeRequired;
          string paramName = param.Name;
          // An input the user never supplied is null: SetInputParameter adds only non-null values.
          GPValue userValue;
          userInputs.TryGetValue(paramName, out userValue);
          GPValue defaultValue = param.Value;
          if (required && userValue == null)
          {
            if (defaultValue != null)
            {
              values.Add(defaultValue);
            }
            else
            {
              Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), paramName));
            }
          }
          else
            values.Add(userValue);
        }
      }

      return values;
    }

    /// <summary>
    /// Does nothing more when the service or tool information is unavailable. The task runs only if
    /// it has no inputs, or at least one input was converted and no error was recorded. A request
    /// with no parameters for a task that has inputs, such as a bare form view, therefore runs
    /// nothing.
    /// </summary>
    internal void ValidateRequest()
    {
      // An unavailable service or task is an error recorded already.
      if (GPServiceInfo == null || ToolInfo == null)
        return;
      // A synchronous-only service rejects submitJob, and an asynchronous-only service rejects
      // execute, each with 400.
      if (IsAsyncRequest)
      {
        // If 'Submit Job' is not allowed, throw the exception
        if (this.ExecutionType == esriExecutionType.esriExecutionTypeSynchronous)
          throw new RestException(GetString("Rest_SubmitJobNotAllowed"), null, System.Net.HttpStatusCode.BadRequest);

        if (!TaskUsesInputParams || (UserInputs.Count > 0 && Errors.Count == 0))
        {
          try
          {
            SubmitJob();

            // if format is html, redirect to the job page
            if (Format == "html" && JobID != null)
            {
              // The URL is cut just before the last "submitJob", matched without regard to case,
              // and "jobs/<id>" is appended, for example ".../MyTask/submitJob?a=1" becomes
              // ".../MyTask/jobs/<id>". If the URL does not contain "submitJob", LastIndexOf gives
              // -1, Substring throws, and the catch below reports a submit error.
              StringBuilder redirectUrlSb = new StringBuilder(this.RawUrl.Substring(0, this.RawUrl.LastIndexOf("submitJob", StringComparison.CurrentCultureIgnoreCase)));
              redirectUrlSb.AppendFormat("{0}/{1}", "jobs", this.JobID);

              // The first added query parameter uses "?" and any later one uses "&".
              string appender = "?";
              if (!string.IsNullOrEmpty(this.Callback))
              {
                // double encode it so that unencoded at client-side and re-encode by js escape would give the correct result
                redirectUrlSb.AppendFormat("{0}{1}={2}", appender, "callback", Context.Server.UrlEncode(this.Callback));
                appender = "&";
              }
              // The token is carried over only when one exists and reports itself valid.
              if (this.Token != null && this.Token.IsValid())
              {
                redirectUrlSb.AppendFormat("{0}{1}={2}", appender, "token", Token.ToString());
              }

              this.RedirectUrl = redirectUrlSb.ToString();
            }
          }
          catch (MatchingETagException e)
          {
            throw e;  // Let it be handled properly
          }
          catch (Exception e)
          {
            // Any other failure, including from the redirect building, becomes a 500 RestException
            // wrapping the original.
            throw new RestException(GetString("Rest_ErrorSubmittingJob"), e, System.Net.HttpStatusCode.InternalServerError);
          }
        }
      }
      else
      {
        // If 'Run Task' is not allowed, throw the exception
        if (this.ExecutionType == esriExecutionType.esriExecutionTypeAsynchronous)
          throw new RestException(GetString("Rest_ExecuteNotAllowed"), null, HttpStatusCode.BadRequest);

        if (!TaskUsesInputParams || (UserInputs.Count > 0 && Errors.Count == 0))
        {
          try
          {
            ExecuteTask();
          }
          catch (MatchingETagException e)
          {
            throw e;  // Let it be handled properly
          }
          catch (Exception e)
          {
            // The execute error text includes the inner exception's message after the localized
            // prefix.
            throw new RestException(GetString("Rest_ErrorExecutingTask") + ". " + e.Message, e, System.Net.HttpStatusCode.InternalServerError);
          }
        }
      }
    }

    #endregion
  }
}
