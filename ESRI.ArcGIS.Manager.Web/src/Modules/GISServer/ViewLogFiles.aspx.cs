/*
 * Serves a page that lists server log messages with paging, sorting, level, host and configuration
 * filters and a choice of visible columns, and that saves the server's log settings. Page_Load
 * gets the log manager and, on first load, fills the dropdowns and checkboxes and emits a startup
 * script that seeds the client-side LogRecordsUIManager. Client callbacks then reach RefreshLog,
 * which turns the callback arguments into filters for RefreshLogRecords. That method gets log XML
 * from the log manager or, when the manager reports no connection, by reading the log files on
 * disk. It loads the XML into a DataSet through logSchema, sorts and slices one page, and returns
 * the rendered HTML as a callback result. The log path is shared across requests through the
 * application item "DisconnectedSOMServerLogPath", which SaveLogSettings writes and
 * GetServerLogPath reads first.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.ServerManager;
using System.Runtime.InteropServices;
using System.Data;
using System.Text;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.ServerManager.Controls;
using System.IO;
using System.Xml;
using Microsoft.Win32;


/// <summary>
/// View Log Files page
/// </summary>
public partial class GISServer_ViewLogFiles : ManagerWebPage, System.Web.SessionState.IRequiresSessionState
{
    #region Constants

    /// <summary>
    /// Records per page: RefreshLogRecords uses it to count pages and GetPagedListOfLogRecords uses
    /// it to cut out one page.
    /// </summary>
    private const int pageSize = 10;

    // XML schema for loading log results into a DataTable so we can do easy paging and sorting.  Uses ColumnName="Msg_Text' in order to store the actual message content as if it were an element instead of an attribute (e.g. <Msg time="">Here's the text content of the element</Msg>)
    private const string logSchema  =   @"<?xml version=""1.0"" encoding=""utf-16""?>
<xs:schema id=""Log"" xmlns="""" xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:msdata=""urn:schemas-microsoft-com:xml-msdata"">
  <xs:element name=""Log"" msdata:IsDataSet=""true"" msdata:UseCurrentLocale=""true"">
    <xs:complexType>
      <xs:choice minOccurs=""0"" maxOccurs=""unbounded"">
        <xs:element name=""Msg"" nillable=""true"">
          <xs:complexType>
            <xs:simpleContent msdata:ColumnName=""Msg_Text"" msdata:Ordinal=""8"">
              <xs:extension base=""xs:string"">
                <xs:attribute name=""time"" type=""xs:string"" />
                <xs:attribute name=""type"" type=""xs:string"" />
                <xs:attribute name=""code"" type=""xs:string"" />
                <xs:attribute name=""target"" type=""xs:string"" />
                <xs:attribute name=""thread"" type=""xs:string"" />
                <xs:attribute name=""machine"" type=""xs:string"" />
                <xs:attribute name=""process"" type=""xs:string"" />
                <xs:attribute name=""elapsed"" type=""xs:string"" />
                <xs:attribute name=""methodName"" type=""xs:string"" />
                <xs:attribute name=""user"" type=""xs:string"" />
              </xs:extension>
            </xs:simpleContent>
          </xs:complexType>
        </xs:element>
      </xs:choice>
    </xs:complexType>
  </xs:element>
</xs:schema>";

    #endregion Constants

    #region Private Data
    /// <summary>
    /// Assigned at the start of Page_Load on every request, before any callback handler runs; it
    /// stays null when the factory throws NoSOMConnectionException.
    /// </summary>
    private ILogRecordsManager logManager = null;

    /// <summary>
    /// The fields below are filled from the server info by LoadDropDowns in connected mode and read
    /// back when Page_Load builds the startup script.
    /// </summary>
    private int _ServerLogFileSize; 
    private int _ServerLogLevel;
    private int _LogMaxFiles;
    private string _ServerLogPath;

    #endregion Private Data

    #region Properties

    public string ServerLogPath
    {
        get
        {
            // The getter returns the path as a JSON string literal, quotes and escapes included,
            // which is why the startup script inserts it without surrounding quotes; the setter
            // stores the raw path, and LoadDropDowns reads the field directly for the text box.
            System.Web.Script.Serialization.JavaScriptSerializer jsSer = new System.Web.Script.Serialization.JavaScriptSerializer();

            return jsSer.Serialize(_ServerLogPath);
        }
        set
        {
            _ServerLogPath = value;
        }
    }

    public int ServerLogFileSize
    {
        get
        {
            return _ServerLogFileSize;
        }
        set
        {
            _ServerLogFileSize = value;
        }
    }

    public int ServerLogLevel
    {
        get
        {
            return _ServerLogLevel;
        }
        set
        {
            _ServerLogLevel = value;
        }
    }

    public int LogMaxFiles
    {
        get
        {
            return _LogMaxFiles;
        }
        set
        {
            _LogMaxFiles = value;
        }
    }

    /// <summary>
    /// A string of 11 characters, one per log column, where '1' shows that column; the default
    /// shows the first six columns and hides the last five.
    /// </summary>
    private string LogColumnMask
    {
        get
        {
            const int numLogColumns = 11; 
            // The cookie is written by RefreshLogRecords after each refresh, so the mask last used
            // comes back on the next page load.
            HttpCookie cookie = Request.Cookies["logColumnsMask"];
            string mask = null;  
            if (cookie == null) // use the defaults out of memory
            {
                mask = "11111100000";
            }
            else 
            {
                // A cookie shorter than the column count falls back to the default instead of
                // leaving columns without a setting.
                if(cookie.Value.Length < numLogColumns)
                {
                    mask = "11111100000";
                }
                else 
                {
                    mask = cookie.Value;
                }
            }
            return mask;
        }
    }

    #endregion Properties

    #region Protected Methods

    /// &lt;summary&gt;
    /// Handles the Page_Load event of the Page control.
    /// &lt;/summary&gt;
    /// &lt;param name="sender"&gt;The source of the event.&lt;/param&gt;
    /// &lt;param name="e"&gt;The &lt;see cref="System.EventArgs"/&gt; instance containing the event data.&lt;/param&gt;
    protected void Page_Load(object sender, EventArgs e)
    {
        // NoSOMConnectionException from the factory or from LoadDropDowns switches the page to
        // disconnected mode in the catch block below.
        try
        {
            // Runs on postbacks and callbacks too, so RefreshLog and SaveLogSettings find the
            // manager already set.
            logManager = ServerManagerFactory.GetLogRecordsManager();
            if (!IsPostBack)
            {
                // Must run before the script is built, because it sets ServerLogPath,
                // ServerLogFileSize, ServerLogLevel and LogMaxFiles from the server info.
                LoadDropDowns(true);

                LoadLogColumnsCheckBoxes();

                // The mask goes in single quotes after escaping, while the log path uses the
                // already-quoted JSON form from the ServerLogPath getter.
                string script = string.Format(@"
                        LogRecordsUIManager.CurrentLogMask = '{0}';
                        LogRecordsUIManager.RefreshingLogMessage = '{1}';
                        LogRecordsUIManager.ServerLogFilePath = {2};
                        LogRecordsUIManager.ServerLogFileSize = {3};
                        LogRecordsUIManager.ServerLogLevel = {4};
                        LogRecordsUIManager.LogMaxFiles = {5};
                        ", Utility.MakeStringJavascriptSafe(LogColumnMask), Resources.ManagerResources.RefreshingLogMessage, ServerLogPath, ServerLogFileSize, ServerLogLevel, LogMaxFiles);

                // Registered only on the first request; later postbacks and callbacks do not
                // re-run it.
                Page.ClientScript.RegisterStartupScript(GetType(), "StartupScript", script, true);

                // this is the only button that will need to be specifically hooked up onclick to refresh the log
                // the pager and sorting will be more intrinsic because they're dynamically generated by ASP.
                btnRefresh.Attributes["onclick"] = "LogRecordsUIManager.OnBtnRefreshLog();return false;";
            }
        }
        catch (NoSOMConnectionException)
        {
            // Disconnected mode: the path comes from application state, Server.dat or the app
            // setting instead of the server.
            if (!IsPostBack)
            {
                string serverLogPath = GetServerLogPath();
                // The final character of the resolved path is dropped before the path goes into
                // the script.
                serverLogPath = serverLogPath.Substring(0, serverLogPath.Length - 1);
                // Backslashes are doubled so the path survives as a single-quoted JavaScript
                // string literal.
                serverLogPath = serverLogPath.Replace("\\", "\\\\");

                LoadDropDowns(false);

                LoadLogColumnsCheckBoxes();                
                
                // Only three client values are set here; size, level and maximum file count are
                // left out because there is no server info to read them from.
                string script = string.Format(@"
                        LogRecordsUIManager.CurrentLogMask = '{0}';
                        LogRecordsUIManager.RefreshingLogMessage = '{1}';
                        LogRecordsUIManager.ServerLogFilePath = '{2}';
                        ", Utility.MakeStringJavascriptSafe(LogColumnMask), Resources.ManagerResources.RefreshingLogMessage, serverLogPath);

                Page.ClientScript.RegisterStartupScript(GetType(), "StartupScript", script, true);

                // this is the only button that will need to be specifically hooked up onclick to refresh the log
                // the pager and sorting will be more intrinsic because they're dynamically generated by ASP.
                btnRefresh.Attributes["onclick"] = "LogRecordsUIManager.OnBtnRefreshLog();return false;";
            }
        }
    }

    /// &lt;summary&gt;
    /// Handles Click event of the Refresh button.
    /// &lt;/summary&gt;
    /// &lt;param name="sender"&gt;The source of the event.&lt;/param&gt;
    /// &lt;param name="e"&gt;The &lt;see cref="System.EventArgs"/&gt; instance containing the event data.&lt;/param&gt;
    protected void RefreshLog(object sender, EventArgs e)
    {
        // Every argument below is sent by the client script; pageNum is zero-based, as
        // GetPagedListOfLogRecords multiplies it by the page size.
        CallbackButton refreshButton = sender as CallbackButton;

        int pageNum = Convert.ToInt32(refreshButton.CallbackArguments["pageNum"]);
        string logMask = refreshButton.CallbackArguments["logMask"];
        string sort = refreshButton.CallbackArguments["sort"];
        string sortorder = refreshButton.CallbackArguments["sortorder"];

        // Get the level to filter on
        string logStringLevel = refreshButton.CallbackArguments["level"];
        LogLevelEnum logLevel = LogLevelEnum.LogLevelNone;  // Setting the initial logLevel to None will prevent the use of the ArcGIS default level which is LevelNormal
        if (!string.IsNullOrEmpty(logStringLevel))
        {
            // The level arrives as the numeric dropdown value, for example "2", and Enum.Parse
            // maps it to the enum member with that number; the raw string is also passed on for
            // the offline XPath filter.
            logLevel = (LogLevelEnum)Enum.Parse(typeof(LogLevelEnum), logStringLevel);
        }

        // Get the host to filter on
        string hostName = refreshButton.CallbackArguments["host"];

        // Get the configuration to filter on
        string configuration = refreshButton.CallbackArguments["config"];

        // Get the time options
        string option = refreshButton.CallbackArguments["option"];
        // Option codes come from LoadMessageOptionsDropDown: a letter followed by an optional
        // number, for example "H6" gives letter "H" and number "6", while "W" gives an empty
        // number.
        string optionLetter = option.Substring(0, 1);
        string optionNumber = option.Substring(1);
        DateTime startTime = DateTime.MinValue;
        int maxRecords = int.MaxValue;
        switch (optionLetter)
        {
            case "L": // last X messages
                // For example "L50" gives maxRecords 50 and leaves startTime at MinValue, so only
                // the count limits the result.
                maxRecords = int.Parse(optionNumber);
                break;
            case "H": // last X hours
                // For example "H6" gives a start time six hours before now and leaves maxRecords
                // at int.MaxValue, so only time limits the result.
                startTime = DateTime.Now.AddHours(-1 * int.Parse(optionNumber));
                break;
            case "W": // last week
                startTime = DateTime.Now.AddDays(-7);
                break;
            case "S": // since server started
                try
                {
                    IArcGISServerManager arcGISServerManager = ServerManagerFactory.GetArcGISServerManager();
                    IServerInfo serverInfo = arcGISServerManager.GetServerInfo(false, false, false);
                    startTime = serverInfo.StartTime;
                }
                catch (NoSOMConnectionException)
                {
                    // When the server cannot be reached, the start time is parsed from a string
                    // kept in application state under "DisconnectedSOMStartTime".
                    startTime = DateTime.Parse((string)HttpContext.Current.Application["DisconnectedSOMStartTime"]);
                }
                break;
        }

        // Get the Sort Expression
        string sortExpression = string.Empty;

        if (!string.IsNullOrEmpty(sort))
        {
            // Builds a DataView.Sort expression, for example sort "time" with sortorder "DESC"
            // gives "time DESC"; with no sort column the data keeps file order.
            sortExpression = string.Format("{0} {1}", sort, sortorder);
        }

        // The rendered page or navigation script is copied into the button's results so the client
        // receives it as the callback response.
        refreshButton.CallbackResults.CopyFrom(RefreshLogRecords(pageNum, logMask, sortExpression, logLevel, hostName, configuration, startTime, maxRecords,logStringLevel));
    }


    /// &lt;summary&gt;
    /// Handles Click event of the Save Log Settings button.
    /// &lt;/summary&gt;
    /// &lt;param name="sender"&gt;The source of the event.&lt;/param&gt;
    /// &lt;param name="e"&gt;The &lt;see cref="System.EventArgs"/&gt; instance containing the event data.&lt;/param&gt;
    protected void SaveLogSettings(object sender, EventArgs e)
    {
        CallbackButton saveButton = sender as CallbackButton;
        
        // Each check below adds one client error script and skips the save; they run in order:
        // empty path, non-numeric size, zero maximum files.
        string logpath = saveButton.CallbackArguments["logpath"];

        if (string.IsNullOrEmpty(logpath))
        {
            saveButton.CallbackResults.Add(GetLogPropertiesSaveOperationError(Resources.ManagerResources.LogPropertiesErrMsg1));
        }
        else
        {
            string logsize_Str = saveButton.CallbackArguments["logsize"];

            int logsize = 0;
            // TryParse leaves logsize at 0 and returns false on non-numeric input, which is
            // reported as an error instead of being saved.
            bool value = int.TryParse(logsize_Str, out logsize);

            if (!value)
            {
                saveButton.CallbackResults.Add(GetLogPropertiesSaveOperationError(Resources.ManagerResources.LogPropertiesErrMsg3));
            }
            else
            {
                int loglevel = Convert.ToInt32(saveButton.CallbackArguments["loglevel"]);

                int logMaxFiles = Convert.ToInt32(saveButton.CallbackArguments["logMaxFiles"]);

                try 
                {
                    // A zero maximum file count is rejected before UpdateLogSettings is called, so
                    // nothing is written.
                    if (logMaxFiles == 0)
                    {
                        saveButton.CallbackResults.Add(GetLogPropertiesSaveOperationError(Resources.ManagerResources.LogMaxFilesInvalidValueErrorMsg));
                        return;
                    }

                    logManager.UpdateLogSettings(logpath, logsize, loglevel,logMaxFiles);

                    // Cached so GetServerLogPath uses the new path first if the page later falls
                    // back to reading log files from disk.
                    HttpContext.Current.Application["DisconnectedSOMServerLogPath"] = logpath;

                    saveButton.CallbackResults.Add(new CallbackResult(null, null, "javascript", new object[] { "LogRecordsUIManager.OnLogSettingsSaveSuccess();" }));
                }
                catch (NoSOMConnectionException)
                {
                    saveButton.CallbackResults.Add(GetLogPropertiesSaveOperationError(Resources.ManagerResources.LogPropertiesDisconnectedSOMErrorMsg));
                }
                catch (Exception ex)
                {
                    saveButton.CallbackResults.Add(GetLogPropertiesSaveOperationError(ex.Message));
                }
            }
        }
    }

    #endregion Protected Methods

    #region Private Methods

    /// <summary>
    /// Every save failure goes through here: the message is escaped for a single-quoted JavaScript
    /// string and wrapped in a call to the client error handler.
    /// </summary>
    private CallbackResult GetLogPropertiesSaveOperationError(string message)
    {
        message = Utility.MakeStringJavascriptSafe(message);
        string script = string.Format("LogRecordsUIManager.OnLogSettingsSaveError('{0}');", message);

        return new CallbackResult(null, null, "javascript", new object[] { script });
    }

    /// <summary>
    /// Returns an empty collection when no log text is obtained, and a single navigation script
    /// when the server reports no SOC; otherwise it returns one panel update holding the rendered
    /// table.
    /// </summary>
    private CallbackResultCollection RefreshLogRecords(int pageNumber, string logColumnMask, string sortExpression, LogLevelEnum level, string hostName, string configuration, DateTime startTime, int maxRecords, string levelString)
    {
        CallbackResultCollection results = new CallbackResultCollection();

        /*
         * Display the logs.  Get the full log data, load it into a dataview so we can get page size, do paging and sorting
         * then create a repeater which will be assigned our custom paging template and an instance of LogRecordsItemTemplate
         * to provide the items.  Take the repeater and render it into a string and output it to the log records panel.
         */
        bool forceDisconnected = false;
        // Stays empty when logManager is null, which skips the rendering block and returns no
        // results.
        string logText = string.Empty;

        try
        {
            // logManager is null in disconnected mode because Page_Load's factory call threw.
            if (logManager != null)
            {
                // The current time is the end of the range; maxRecords is int.MaxValue for the
                // time-based options.
                logText = logManager.GetLogRecords(level, hostName, configuration, startTime, DateTime.Now, maxRecords);
            }
        } 
        catch(NoSOMConnectionException)
        {
            // Rebuilds the same Log XML shape from the log files on disk so the rendering below
            // can treat both sources alike.
            GetLogRecordsInOfflineMode(out logText, startTime, maxRecords, levelString);            
        }
        catch (COMException ex)
        {
            // Only COM errors with this one error code are handled here; all others are rethrown
            // below.
            if (ex.ErrorCode == -2147467259) 
            {
                // A message containing "No SOC" sends the client to the host machines page and
                // ends the refresh without rendering any log data.
                if (ex.Message.Contains("No SOC")) 
                {
                    results.Add(CallbackResult.CreateJavaScript("top.ManagerApplication.LoadPageForMenuItem('GISServer','ViewHostMachines');"));
                    return results;
                }
                
                // An empty Log document still renders the header and footer, and forceDisconnected
                // tells the header template to show the disconnected state.
                logText = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Log>\r\n</Log>\r\n";

                forceDisconnected = true;
            }
            else
            {
                // Rethrows with the original stack trace kept.
                throw;
            }
        }

        if (!string.IsNullOrEmpty(logText)) 
        {
            DataSet dataSet = new DataSet();
            // Loading the schema first guarantees the Msg table and its columns exist, including
            // Msg_Text, which holds the element's text content.
            dataSet.ReadXmlSchema(new System.IO.StringReader(logSchema));
            // ReadSchema mode makes the XML use the loaded schema instead of inferring one, so a
            // Log element with no messages still yields an empty table.
            dataSet.ReadXml(new System.IO.StringReader(logText), System.Data.XmlReadMode.ReadSchema); // read schema together with data to handle empty results

            bool hasData = true;
            int totalRecords = 0;
            // With no rows, totalRecords stays 0 and hasData false, which the header and footer
            // templates receive.
            if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
            {
                hasData = false;
            }
            else
            {
                totalRecords = dataSet.Tables[0].Rows.Count;
            }

            // determine how many pages there are in the dataset
            int pages = (totalRecords / pageSize);
            // Rounds the page count up: 23 records give 2 full pages plus 1 partial, 3 in total,
            // while 20 records give exactly 2.
            pages = ((totalRecords % pageSize) != 0) ? pages + 1 : pages;

            // Sorting the DefaultView, not the table, means the paging below reads the rows in
            // sorted order.
            if (!string.IsNullOrEmpty(sortExpression)) dataSet.Tables[0].DefaultView.Sort = sortExpression;

            // make sure the page number is within range
            pageNumber = Utility.EnsureCorrectPagination(totalRecords, pageSize, pageNumber);

            // Pages are cut from the sorted view after the page number has been corrected against
            // the record count.
            List<LogRecord> records = GetPagedListOfLogRecords(dataSet.Tables[0].DefaultView, pageSize, pageNumber);

            Repeater repeater = new Repeater();

            // Add our custom template to display the items with formatting
            repeater.ItemTemplate = new LogRecordsItemTemplate(records, logColumnMask);
            // Header and footer share one template class; the boolean selects header or footer,
            // and only the header receives forceDisconnected.
            repeater.HeaderTemplate = new LogRecordsHeaderFooterTemplate(hasData, pageNumber, pages, pageSize, totalRecords, true, logColumnMask, forceDisconnected);
            repeater.FooterTemplate = new LogRecordsHeaderFooterTemplate(hasData, pageNumber, pages, pageSize, totalRecords, false, logColumnMask, false);
            repeater.DataSource = records;
            repeater.DataBind();

            // Render the repeater out into the html
            StringWriter sw = new StringWriter();
            HtmlTextWriter output = new HtmlTextWriter(sw);
            repeater.RenderControl(output);
            // The repeater emits rows only, so the output is wrapped in a table element before
            // being sent.
            string htmlOutput = String.Format("<table cellpadding=\"0\" cellspacing=\"0\" width=\"95%\">{0}</table>", sw.ToString());
            sw.Close();

            // Replaces the inner content of LogRecordsListingPanel on the client with the rendered
            // table.
            results.Add(new CallbackResult(LogRecordsListingPanel, "innercontent", new object[] { htmlOutput }));

            // Set up a page cookie for the ordering of user-selected columns in the log records pane
            HttpCookie cookie = new HttpCookie("logColumnsMask", logColumnMask);
            // The column mask persists for 31 days, and LogColumnMask reads it back on later page
            // loads.
            cookie.Expires = DateTime.Now.Add(new TimeSpan(31, 0, 0, 0));
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        return results;
    }


    /// <summary>
    /// logText is an out parameter, so it is assigned on both branches, even just before the
    /// redirect.
    /// </summary>
    private void GetLogRecordsInOfflineMode(out string logText, DateTime startTime, int maxRecords, string levelString)
    {
        List<string> logFileNamesList = new List<string>();

        string serverLogPath = GetServerLogPath();

        // A path that cannot be resolved or does not exist sends the user to the not-connected
        // page with a message id instead of showing logs.
        if (string.IsNullOrEmpty(serverLogPath) || !System.IO.Directory.Exists(serverLogPath))
        {
            logText = string.Empty;
            Response.Redirect("~/NotConnected.aspx?msgId=ServerLogPathNotFound");
        }
        else
        {
            // Picks only files that can hold messages from startTime on, then reads them newest
            // first.
            logFileNamesList = GetLogFileNamesList(serverLogPath, startTime);
            logText = GetLogRecordsForDisconnectedSOM(levelString, startTime, maxRecords, logFileNamesList);            
        }
    }

    /// <summary>
    /// Resolves the log directory in priority order: the path cached in application state by
    /// SaveLogSettings, then the LogPath in Server.dat, then the configured app setting.
    /// </summary>
    private string GetServerLogPath()
    {
        string serverLogPath = string.Empty;

        // Application state holds an object, so it is checked for null before ToString is called.
        if (HttpContext.Current.Application["DisconnectedSOMServerLogPath"] != null)
        {
            serverLogPath = HttpContext.Current.Application["DisconnectedSOMServerLogPath"].ToString();
        }

        // An empty string at each stage moves on to the next source.
        if (string.IsNullOrEmpty(serverLogPath))
        {
            serverLogPath = GetServerLogPathFromDisk();
            if (string.IsNullOrEmpty(serverLogPath))
            {
                serverLogPath = AppSettings.DisconnectedSOMServerLogPath.ToString();
            }
        }

        return serverLogPath;
    }

    /// <summary>
    /// Returns an empty string, which makes GetServerLogPath use the app setting, when the server
    /// host is another machine, when the file holds no LogPath line, or when any step throws.
    /// </summary>
    private string GetServerLogPathFromDisk()
    {
        try
        {
            // Server.dat is read only when the server host name equals this machine's name,
            // because the install directory comes from the local registry.
            if (ServerManagerFactory.GetSOMServerHost().ToString() == Environment.MachineName.ToString())
            {
                // With ReadSubTree permission, CreateSubKey opens the key if it exists, or creates
                // it, for reading.
                RegistryKey localMachine = Registry.LocalMachine.CreateSubKey("SOFTWARE\\ESRI\\ArcGIS", RegistryKeyPermissionCheck.ReadSubTree);
                string installDir = localMachine.GetValue("InstallDir").ToString();
                // The path is built from the InstallDir registry value plus the fixed relative
                // location of Server.dat.
                string serverDataPath = installDir + @"\server\system\Server.dat";
                string line = string.Empty;
                StreamReader readerSource = new StreamReader(serverDataPath);
                // Tabs are stripped from each line, and the first line holding both LogPath tags
                // returns the text between them; for example "\t\t<LogPath>X</LogPath>" returns
                // "X".
                while (!readerSource.EndOfStream)
                {
                    line = readerSource.ReadLine();
                    line = line.Replace("\t", "");
                    if (line.Contains("<LogPath>") && line.Contains("</LogPath>")) 
                    {
                        line = line.Replace("<LogPath>", "");
                        line = line.Replace("</LogPath>", "");
                        return line ;
                    }
                }
            }
            return string.Empty;
        }
        catch (Exception)
        {
            // Any failure, such as a missing registry value or file, gives an empty result so the
            // next fallback is tried.
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds a Log document matching logSchema from the files returned by GetLogFileNamesList.
    /// maxRecords at or below 100 means a count option (L25, L50, L100), which stops after that
    /// many matching messages; larger values mean a time option, where messages before startTime
    /// are dropped.
    /// </summary>
    private string GetLogRecordsForDisconnectedSOM(string levelString, DateTime startTime, int maxRecords, List<string> fileNameList)
    {
        string logText = string.Empty;

        StringBuilder allLogRecords = new StringBuilder();

        int startRecordCount = 0;

        bool fileReadCompleted = false;

        string inputString = string.Empty;
        allLogRecords.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Log>\r\n");

        // The list is sorted oldest first, so walking it backwards reads the newest file first.
        for (int i = (fileNameList.Count -1) ; i >= 0 ; i--)
        {            
            string fullFileName = fileNameList[i].ToString();

            FileStream fs = new FileStream(fullFileName, FileMode.Open, FileAccess.Read);
            StreamReader reader = new StreamReader(fs);

            // A log file holds a sequence of Msg elements with no single root, so it is wrapped in
            // RootMsg to make it loadable as one XML document.
            inputString = "<RootMsg>";
            inputString += reader.ReadToEnd();
            inputString += "</RootMsg>";

            // Load the inputString into an XMLdoc
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced in a log file are not
            // resolved while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(inputString);

            // Get the RootNode
            XmlNode xmlRootNode = xmlDoc.DocumentElement;

            // Create the XPath expression
            string xPath = ConstructXPath(levelString);

            // Get the qualifying nodes
            XmlNodeList qualifyingNodes = xmlRootNode.SelectNodes(xPath);
            // Walking the nodes backwards takes each file's newest messages first, so a count
            // limit keeps the most recent ones; for example L25 stops after the 25 newest matches
            // across all files.
            for (int j = qualifyingNodes.Count - 1 ; j >= 0; j--)
            {
                if (!FilterMessagesOnTime(startTime, maxRecords, qualifyingNodes.Item(j)))
                {
                    allLogRecords.Append(qualifyingNodes.Item(j).OuterXml.ToString());
                    allLogRecords.Append("\n");
                }

                // In count mode FilterMessagesOnTime never excludes a node, so every counted node
                // has been appended, and the break ends the file loop too through
                // fileReadCompleted.
                if (maxRecords <= 100)
                {
                    startRecordCount = startRecordCount + 1;
                    if (startRecordCount >= maxRecords)
                    {
                        fileReadCompleted = true;
                        break;
                    }
                }           
            }
            // The reader is disposed after each file before the next one is opened.
            reader.Dispose();
            if (fileReadCompleted) break;
        }
        allLogRecords.Append("</Log>\r\n");

        logText = allLogRecords.ToString();

        return logText;
    }

    private string ConstructXPath(string levelString)
    {
        string xPath = string.Empty;
        xPath = "/RootMsg/Msg";
        // Each level selects messages of exactly that type, not that type and all more severe
        // types.
        switch (levelString)
        {
            case "1":
                xPath += "[@type = 'ERROR']";
                break;
            case "2":
                xPath += "[@type = 'Normal']";
                break;
            case "3":
                xPath += "[@type = 'Info1']";
                break;
            case "4":
                xPath += "[@type = 'Info2']";
                break;
            case "5":
                xPath += "[@type = 'Info3']";
                break;
            case "100":
                xPath += "[@type = 'Verbose']";
                break;
            default:
                break;
        }
        return xPath;
    }

    /// <summary>
    /// Returns true when the node must be left out, which can happen only for time options, meaning
    /// maxRecords above 100.
    /// </summary>
    private bool FilterMessagesOnTime(DateTime startTime, int maxRecords, XmlNode node)
    {
        string time = node.Attributes["time"].Value.ToString();
        DateTime recordTime;
        // The time attribute must match this format exactly, with "T" taken literally, or
        // ParseExact throws.
        recordTime = DateTime.ParseExact(time, "yyyy-MM-ddTHH:mm:ss", null);

        // Count options leave startTime at MinValue, so the time test is skipped for them.
        if (maxRecords > 100)
        {
            if (recordTime < startTime)
            {
                return true;
            }           
        } 
        return false;
    }

    /// <summary>
    /// Selects the log files to read for startTime, sorted by name. Files whose name stamp is after
    /// startTime are all kept, plus the newest file stamped at or before startTime, because that
    /// file may still hold messages written after startTime.
    /// </summary>
    private List<string> GetLogFileNamesList(string path, DateTime startTime)
    {
        List<string> logFileNames = new List<string>();
        string coveringFileName = null;
        DateTime coveringFileTime = DateTime.MinValue;
        string[] FileNames = Directory.GetFiles(path);
        
        foreach (string fullFileName in FileNames)
        {
            // Only .dat files are read; any name that also contains ".bak" is skipped.
            if (fullFileName.Contains(".dat") && !fullFileName.Contains(".bak"))
            {
                string shortFileName = fullFileName.Replace("Server", "");
                shortFileName = shortFileName.Replace("-", "");
                shortFileName = shortFileName.Replace(".dat", "");
                // After "Server", "-" and ".dat" are removed, the last 14 characters of the path
                // must be a yyyyMMddHHmmss stamp, or ParseExact throws.
                shortFileName = shortFileName.Substring(shortFileName.Length - 14);
                DateTime fileDateTime = DateTime.ParseExact(shortFileName, "yyyyMMddHHmmss", null);
                // Formatting and reparsing drops sub-second precision, so startTime compares at
                // the same second precision as the file stamps.
                startTime = DateTime.Parse(startTime.ToString("yyyy-MM-ddTHH:mm:ss"));
                // With a MinValue start time, as for count options, every file is newer and no
                // covering file is chosen.
                if (fileDateTime > startTime)
                {
                    logFileNames.Add(fullFileName);    
                }                
                else if (coveringFileName == null || fileDateTime > coveringFileTime)
                {
                    // Tracks the latest stamp among the files at or before startTime; only that
                    // one is added after the loop.
                    coveringFileName = fullFileName;
                    coveringFileTime = fileDateTime;
                }
            }      
        }
        // No covering file exists when every file is newer than startTime or when no file
        // qualifies.
        if (coveringFileName != null)
        {
            logFileNames.Add(coveringFileName);
        }
        // An ordinal string sort of full paths puts names that differ only in their stamp in
        // chronological order, oldest first.
        logFileNames.Sort();        
        return logFileNames;
    }

    /// <summary>
    /// Copies one zero-based page of the view into LogRecord objects; for example pageNum 2 with
    /// pageSize 10 takes rows 20 to 29, stopping early at the end of the view.
    /// </summary>
    private List<LogRecord> GetPagedListOfLogRecords(System.Data.DataView records, int pageSize, int pageNum)
    {
        List<LogRecord> pageResult = new List<LogRecord>();

        // A page past the end yields an empty list, because the loop stops at totalCount.
        int firstRecord = pageNum * pageSize;
        int lastRecord = firstRecord + pageSize;
        int totalCount = records.Count;
        string[] logColumnNames = Constants.GetLogColumnHeaders();

        for (int i = firstRecord; i < lastRecord && i < totalCount; i++)
        {
            LogRecord record = new LogRecord();
            for (int j = 0; j < logColumnNames.Length; ++j)
            {
                string colName = logColumnNames[j];
                // Fields are filled in the order of the column header names, and each name must
                // exist as a column in the view or the row indexer throws.
                record.LogRecordFields[j] = Convert.ToString(records[i][colName]);
            }

            pageResult.Add(record);
        }

        return pageResult;
    }

    /// <summary>
    /// Filters use ddlLevel, where the empty value means all levels; settings use ddlLogLevel,
    /// where "0" means none. Both use the numeric values that RefreshLog and ConstructXPath expect.
    /// </summary>
    private void LoadDropDowns(bool IsSOMConnected)
    {
        #region Load dropdowns for Messages and Detail Level

        // Clearing first keeps a repeated call from duplicating entries.
        ddlLevel.Items.Clear();
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.AllLevels, string.Empty));
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelError, "1"));
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelNormal, "2", true));
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelInfoSimple, "3"));
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelInfoStandard, "4"));
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelInfoDetailed, "5"));
        ddlLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelVerbose, "100"));
        ddlLevel.Attributes["onchange"] = "LogRecordsUIManager.ConstrainOnLevel(this);";

        // ddlLogLevel is the level saved by SaveLogSettings and is filled even when disconnected.
        ddlLogLevel.Items.Clear();
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelNone, "0"));
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelError, "1"));
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelNormal, "2", true));
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelInfoSimple, "3"));
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelInfoStandard, "4"));
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelInfoDetailed, "5"));
        ddlLogLevel.Items.Add(new ListItem(Resources.ManagerResources.LogLevelVerbose, "100"));

        #endregion

        // Connected mode queries services, host machines and server info from the server; any of
        // these calls can throw NoSOMConnectionException back to Page_Load.
        if (IsSOMConnected)
        {
            IArcGISServerManager serverManager = ServerManagerFactory.GetArcGISServerManager();
            IHostMachinesManager hostMachinesMgr = ServerManagerFactory.GetHostMachinesManager();
            IServicesManager servicesManager = ServerManagerFactory.GetServicesManager();
            IServiceInfo[] services = servicesManager.GetServices(null);

            ddlConfiguration.Items.Clear();
            ddlConfiguration.Items.Add(new ListItem(Resources.ManagerResources.LogFileOptionAllConfig, string.Empty));
            foreach (IServiceInfo service in services)
            {
                ddlConfiguration.Items.Add(new ListItem(service.NameAndType, service.NameAndType));
            }
            ddlConfiguration.Attributes["onchange"] = "LogRecordsUIManager.ConstrainOnConfiguration(this);";

            IMachineInfo[] machines = hostMachinesMgr.GetMachines();

            ddlHost.Items.Clear();
            ddlHost.Items.Add(new ListItem(Resources.ManagerResources.LogFileOptionAllHosts, string.Empty));
            foreach (IMachineInfo machine in machines)
            {
                ddlHost.Items.Add(new ListItem(machine.Name, machine.Name));
            }
            ddlHost.Attributes["onchange"] = "LogRecordsUIManager.ConstrainOnHost(this);";

            // These property values are read by Page_Load's startup script right after this method
            // returns.
            IServerInfo serverInfo= serverManager.GetServerInfo(false,false,false);
            ServerLogPath = serverInfo.LogPath;
            ServerLogFileSize = serverInfo.LogSize;
            ServerLogLevel = serverInfo.LogLevel;
            LogMaxFiles = serverInfo.LogMaxFiles;
            txtLogFilePath.Text = _ServerLogPath;
            txtLogFileSize.Text = ServerLogFileSize.ToString();
            Utility.SelectDropDownListItemByValue(ddlLogLevel, ServerLogLevel.ToString());
            string logLevel = ServerLogLevel.ToString();
            // Server level 0 (none) has no entry in the filter list, so the filter falls back to
            // all levels.
            if (logLevel == "0")
                Utility.SelectDropDownListItemByValue(ddlLevel, string.Empty);
            else
                Utility.SelectDropDownListItemByValue(ddlLevel, logLevel);
        }
        else
        {
            // This is a potential fix, to prevent an exception when the manager is launched, if the SOM is down & the AGS site is not Secure.
            ddlConfiguration.Items.Add(new ListItem(Resources.ManagerResources.LogFileOptionAllConfig, string.Empty));
            ddlHost.Items.Add(new ListItem(Resources.ManagerResources.LogFileOptionAllHosts, string.Empty));  
        }

        // load message options after hosts and configurations so we can constrain them.
        LoadMessageOptionsDropDown(); 
    }

    /// <summary>
    /// Adds one checkbox per log column, then ticks them from the saved mask; it runs only on the
    /// first page load, and items are appended without clearing.
    /// </summary>
    private void LoadLogColumnsCheckBoxes()
    {
        const int maxNumLogColumns = 11;

        // Header text comes from global resources named LogColumn0 to LogColumn10.
        for (int i = 0; i < maxNumLogColumns; ++i)
        {
            string colName = string.Format("LogColumn{0}", i);
            string colHeader = HttpContext.GetGlobalResourceObject("ManagerResources", colName) as string;
            cblColumns.Items.Add(new ListItem(colHeader));
        }

        // Commas are removed so the mask is read as one flag character per column.
        string mask = LogColumnMask;
        mask = mask.Replace(",", string.Empty);

        // A mask longer than the column count is cut at 11, and a shorter one leaves the remaining
        // boxes unchecked.
        for (int i = 0; i < mask.Length && i < maxNumLogColumns; ++i)
        {
            cblColumns.Items[i].Selected = (mask[i] == '1');
        }
    }

    /// <summary>
    /// Fills the time/count option list with the codes RefreshLog parses: L is a message count, H a
    /// number of hours, W the last week and S since the server started.
    /// </summary>
    private void LoadMessageOptionsDropDown()
    {
        // The numbers after L are all 100 or below, matching the count mode in
        // GetLogRecordsForDisconnectedSOM; larger values would be treated as time options there.
        string[] possibleOptions = { "L25", "L50", "L100", "H1", "H6", "H12", "H24", "W", "S" };
        
        ddlMessageOptions.Items.Clear();
        foreach (string option in possibleOptions)
        {
            string optionLetter = option.Substring(0, 1);
            string optionNumber = option.Substring(1);

            string text = null;
            switch (optionLetter)
            {
                case "L":
                    text = string.Format(Resources.ManagerResources.LogOptionL, optionNumber);
                    break;
                case "H":
                    // Among these options, only "H1" ends in "1", so it alone gets the singular
                    // one-hour text.
                    if (optionNumber.EndsWith("1"))
                    {
                        text = Resources.ManagerResources.LogOptionH1;
                    }
                    else
                    {
                        text = string.Format(Resources.ManagerResources.LogOptionH, optionNumber);
                    }
                    break;
                case "W":
                    text = Resources.ManagerResources.LogOptionW;
                    break;
                case "S":
                    text = Resources.ManagerResources.LogOptionS;
                    break;
            }

            // The option code is the item value, which the client sends back as the "option"
            // callback argument.
            ddlMessageOptions.Items.Add(new ListItem(text, option));
        }
        ddlMessageOptions.Attributes["onchange"] = "LogRecordsUIManager.ConstrainOnOption(this);";    
    }

    #endregion Private Methods

}
