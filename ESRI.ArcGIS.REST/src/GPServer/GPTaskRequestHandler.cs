/*
 * Narrows the geoprocessing service handler to a single task named in the request. The constructor
 * runs after the base one and looks up the task only when the service itself produced no error, so
 * a missing service is reported once rather than twice. ToolInfo finds the task by exact
 * DisplayName match and keeps the result. InputParameters and OutputParameters split that task's
 * parameter list by direction, and each list is built only once. The styleUrl query parameter is
 * captured here, and every other parameter is passed to the base handler.
 */
using System.Collections.Generic;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST.GPServer
{
    internal class GPTaskRequestHandler : GPServerRequestHandler
    {
        private string taskName;
        private GPToolInfo toolInfo;
        private List<GPParameterInfo> outputParameters;
        private List<GPParameterInfo> inputParameters;
        private string styleUrl;


        public GPTaskRequestHandler(HttpContext context, string folder, string GPServiceName, string taskName)
            : base(context, folder,GPServiceName)
        {
            this.taskName = taskName;
            // Without the Errors.Count check, a missing service would add a second, task-level
            // error, because ToolInfo also returns null when GPServiceInfo is null.
            if (Errors.Count == 0 && ToolInfo == null)
            {
                string msg = string.Format(GetString("Rest_GPTaskNotAvailable"), taskName); 
                Errors.Add(msg);

            } 

        }
   

        public string TaskName
        {
            get { return taskName; }
        }

        /// <summary>
        /// The comparison is case-sensitive, and only the first matching task is used. The handler
        /// keeps what RestUtils.Copy returns for that task. When no task matches, the field stays
        /// null and the search runs again on the next access.
        /// </summary>
        public GPToolInfo ToolInfo
        {
            get {
                if (toolInfo == null && GPServiceInfo != null)
                {
                    foreach (GPToolInfo info in this.Tasks)
                    {
                        if (info.DisplayName == taskName)
                        {
                            toolInfo = RestUtils.Copy<GPToolInfo>(info);
                            break;
                        }
                    }
                }
                return toolInfo; 
            }
        }

        /// <summary>
        /// Every parameter whose direction is not input lands here, so this list and
        /// InputParameters together cover all of the task's parameters. Both lists require ToolInfo
        /// to be non-null.
        /// </summary>
        public List<GPParameterInfo> OutputParameters
        {
            get
            {
                if (outputParameters == null)
                {
                    outputParameters = new List<GPParameterInfo>();
                    foreach (GPParameterInfo param in ToolInfo.ParameterInfo)
                    {
                        if (param.Direction != esriGPParameterDirection.esriGPParameterDirectionInput)
                        {
                            outputParameters.Add(param);
                        }
                    }
                }
                return outputParameters;
            }
        }

        public List<GPParameterInfo> InputParameters
        {
            get
            {
                if (inputParameters == null)
                {
                    inputParameters = new List<GPParameterInfo>();
                    foreach (GPParameterInfo param in ToolInfo.ParameterInfo)
                    {
                        // Only the exact input direction counts, which mirrors the test in
                        // OutputParameters.
                        if (param.Direction == esriGPParameterDirection.esriGPParameterDirectionInput)
                        {
                            inputParameters.Add(param);
                        }
                    }
                }
                return inputParameters;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.GPService.Task;
            }
        }

        /// <summary>
        /// Stays null unless the query contained a styleUrl parameter.
        /// </summary>
        public string StyleUrl
        {
            get
            {
                return styleUrl;
            }
        }

        #region Protected Methods

       
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new GPTaskHtmlFormatter(this);
                case "json":
                    return new GPTaskJsonFormatter(this);
                default:
                    return new GPTaskHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

    

        /// <summary>
        /// The name match ignores case, so "STYLEURL=x" also sets styleUrl. If the parameter
        /// appears more than once, the last value processed wins.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "styleUrl", true /*ignorecase*/) == 0)
            {
                styleUrl = value;
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }


        #endregion
    }
}
