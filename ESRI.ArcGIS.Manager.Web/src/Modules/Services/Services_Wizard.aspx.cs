/*
 * Drives a multi-tab wizard page that either creates a new server service or edits an existing
 * one, with client-side script and server callbacks passing state back and forth. On the first
 * request, Page_Load builds or fetches the service description and keeps it in session. It then
 * registers startup script that gives the browser the serialized service, localized strings and
 * control client IDs. Each later callback reads arguments from the clicked callback button and
 * asks a services, extension, cache or map-document manager for data. It replies with javascript
 * results that the client runs. FinishWizard merges the client's JSON back into the session copy
 * and adds or updates the service, stopping and restarting a started or paused service around the
 * update.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers;

using ESRI.ArcGIS.Manager.Framework.Controls;

using Resources;

/// <summary>
/// Implementing IRequiresSessionState gives the page read/write session access, which every
/// property below needs because the service, its type, the folder and the radio index are kept in
/// session between requests.
/// </summary>
public class Modules_Services_ServiceWizard : ManagerWebPage, System.Web.SessionState.IRequiresSessionState
{
    /// <summary>
    /// Assigned at the start of every Page_Load, postbacks included, because page instances and
    /// their fields do not survive between requests.
    /// </summary>
    private IServicesManager servicesManager = null;

    /// <summary>
    /// Set alongside servicesManager on every request; the handlers shown here do not read it.
    /// </summary>
    private IArcGISServerManager serverManager = null;

    /// <summary>
    /// Rebuilt in CreateChildControls on every request; Page_PreRender publishes its ClientID to
    /// the client script.
    /// </summary>
    private GeodatabaseShareBrowser gdbBrowser = null;

    /// <summary>
    /// Share browser limited to .xml files; also recreated on every request, and its ClientID goes
    /// to ExtensionConfigurator.FileBrowserComponentID.
    /// </summary>
    private ShareBrowser sldBrowser = null;

    /// <summary>
    /// Session key read by UserCurrentFolder when the request carries no Folder value.
    /// </summary>
    private const string FolderSessionConst = "Session_Current_Folder";

    #region page controls
    /// <summary>
    /// These protected fields are filled by the page framework from the markup controls whose IDs
    /// match the field names.
    /// </summary>
    protected ScriptManager ScriptManager1;
    protected CallbackButton btnChangeServiceType;
    protected CallbackButton btnChangeServiceOption;
    protected CallbackButton btnRetrieveMapDataFrames;
    protected CallbackButton btnRetrieveMapActiveDataFrame;
    protected CallbackButton btnLoadSaveConfigurator;
    protected CallbackButton btnValidateServiceName;
    protected CallbackButton btnValidateResourceBeforeNext;
    protected CallbackButton btnValidateResourceBeforeFinish;
    protected CallbackButton btnValidateResourceOnEditBeforeChangeTab;
    protected CallbackButton btnFinishWizard;
    protected CallbackButton btnGetServiceSummary;
    protected CallbackButton btnGetTilingSchemeInfo;
    protected CallbackButton btnGetSuggestedScaleLevels;
    protected CallbackButton btnImageServiceParams;
    protected Services_UserControls_ServiceGeneral ServiceGeneralUC;
    protected AjaxControlToolkit.TabPanel General;
    protected Services_UserControls_ServiceParameters ServiceParametersUC;
    protected AjaxControlToolkit.TabPanel Parameters;
    protected Services_UserControls_ServiceCapabilities ServiceCapabilitesUC;
    protected AjaxControlToolkit.TabPanel Capabilities;
    protected Services_UserControls_ServicePooling ServicePoolingUC;
    protected AjaxControlToolkit.TabPanel Pooling;
    protected Services_UserControls_ServiceProcesses ServiceProcessesUC;
    protected AjaxControlToolkit.TabPanel Processes;
    protected Label Label50;
    protected Modules_Services_Wizard_ServiceCaching ServiceCachingUC;
    protected AjaxControlToolkit.TabPanel Caching;
    protected Label Label1;
    protected Label Label24;
    protected Label Label25;
    protected Label Label26;
    protected Label lblName;
    protected Label Label27;
    protected Label lblType;
    protected Label Label28;
    protected Label lblDescription;
    protected Label Label29;
    protected Label lblStartUpType;
    protected Label Label31;
    protected Panel literalParameters;
    protected Label Label30;
    protected Label Label9;
    protected Label lblWebEnabled;
    protected Label Label10;
    protected Label lblWebCapabilities;
    protected Panel literalCapabilities;
    protected Label Label32;
    protected Label Label4;
    protected Label lblIsPooled;
    protected Label Label5;
    protected Label lblMaxInstances;
    protected Label Label6;
    protected Label lblMinInstances;
    protected Label Label7;
    protected Label lblMaxUsageTime;
    protected Label Label8;
    protected Label lblMaxWaitTime;
    protected Label Label33;
    protected Label Label34;
    protected Label lblIsolationLevel;
    protected Label Label35;
    protected Label lblRecycleInterval;
    protected Label Label36;
    protected Label lblRecycleStartTime;
    protected Panel pnlServiceSummaryPanel;
    protected Label Label37;
    protected Label Label2;
    protected Label Label3;
    protected Panel StartOptionsPanel;
    protected AjaxControlToolkit.TabPanel Summary;
    protected AjaxControlToolkit.TabContainer ServiceWizardTabContainer;
    /// <summary>
    /// The Previous, Next and Finish buttons get onclick handlers in RegisterInitialJavascript that
    /// end in "return false", so clicking them runs client script instead of posting the form.
    /// </summary>
    protected Button btnPrevious;
    protected Button btnNext;
    protected Button btnFinish;
    protected Button btnCancel;
    protected Button btnBrowser;
    protected Panel browserPanel;
    protected AjaxControlToolkit.ModalPopupExtender browserModalDialogExtender;
    protected Button sldBrowserBtn;
    protected Panel sldBrowserPanel;
    protected AjaxControlToolkit.ModalPopupExtender sldBrowserModalDialogExtender;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    #endregion page controls

    #region properties

    // get from url whether it a new service or service edit
    private string StartupType
    {
        // A new service always reports Stopped; in edit mode the value comes from the session
        // service, so this throws if the session copy is gone.
        get
        {
            if (IsNewServiceWizard)
                return StartupTypeEnum.Stopped.ToString();
            else
                return CurrentService.StartupType.ToString();
        }

    }


    // get from url whether it a new service or service edit
    private bool IsNewServiceWizard
    {
        get
        {
            // HttpRequest's indexer looks the key up in the query string, form, cookies and server
            // variables, so a missing or empty "Service" value marks the wizard as creating a new
            // service.
            return string.IsNullOrEmpty(Request["Service"]);
        }

    }

    // get from url the service name if its an edit 
    private string ServiceName
    {
        get
        {
            // Yields an empty string rather than null when "Service" is absent, so callers can
            // call string methods on it.
            return string.IsNullOrEmpty(Request["Service"]) ? string.Empty : Request["Service"];
        }
    }

    // get from url the service type name if its an edit or new
    // if new service use it to create a new instance of service
    private string ServiceTypeName
    {
        get
        {
            // Falls back to "MapServer" when no Type is given, so a wizard opened without
            // parameters creates a map service.
            return string.IsNullOrEmpty(Request["Type"]) ? "MapServer" : Request["Type"];
        }
    }

    // service type, set whenever the service type dropdown is 
    // changed(saved for subsequent requests)
    private string ServiceType
    {
        get
        {
            // Null until Page_Load seeds it from ServiceTypeName on the first request;
            // ChangeServiceType overwrites it, and ValidateServiceName uses it for the
            // duplicate-name check.
            return Session["ServiceWizardServiceType"] as string;
        }
        set 
        {
            Session["ServiceWizardServiceType"] = value;
        }
    }

    //get from url the current user folder.
    private string CurrentFolder
    {
        get
        {
            // Empty string when the request has no Folder value, which lets UserCurrentFolder fall
            // through to session.
            return string.IsNullOrEmpty(Request["Folder"]) ? string.Empty : Request["Folder"];
        }
    }

    private string UserCurrentFolder
    {
        // Precedence is the request value, then the session value, then empty. For example,
        // Folder=Parcels gives "Parcels"; with no Folder and "Base" stored under
        // FolderSessionConst, the result is "Base".
        get
        {
            if (!string.IsNullOrEmpty(CurrentFolder))
                return CurrentFolder;
            else if(string.IsNullOrEmpty(Session[FolderSessionConst] as string))
                return string.Empty;
            else
                return Session[FolderSessionConst] as string;
        }
        set
        {
            Session[FolderSessionConst] = value;
        }
    }


    // current service configuration, creating a new service or editing one
    // set on page load
    private IServiceInfo CurrentService
    {
        get
        {
            // The "as" cast yields null both when the key is missing, for example after session
            // expiry, and when the stored object has another type; throwing here means callers
            // never receive null.
            IServiceInfo serviceInfo = Session["ServiceWizardCurrentService"] as IServiceInfo;
            if (null == serviceInfo)
                throw new System.ApplicationException("Unable to retrieve service information from session state");
            return serviceInfo;
        }
        set
        {
            Session["ServiceWizardCurrentService"] = value;
        }
    }

    private int RadioOption
    {
        get
        {
            // Defaults to 0 before TrackRadioOptionChange has stored anything; Convert.ToInt32
            // unboxes the stored int.
            object index = Session["RadioOption"];
            return (index == null) ? 0 : Convert.ToInt32(index);
        }
        set
        {
            Session["RadioOption"] = value;
        }
    }
    protected override string PageTitle
    {
        get
        {
            // A new service shows "<AddNewService> - <General>"; an edit shows "<Editing>
            // <ServiceName>" with the name taken from the request.
            if (IsNewServiceWizard)
            {
                return Resources.ManagerResources.AddNewService +" - "+ Resources.ManagerResources.General;
            }
            else
            {
                return ManagerResources.Editing + " " + ServiceName; 
            }
        }
    }

    #endregion properties

    #region event handlers
    protected override void CreateChildControls()
    {
        base.CreateChildControls();

        browserPanel.Controls.Clear(); //The clear is important as this function is called more than once, if you don't clear the file browser will load twice.
        
        gdbBrowser = new GeodatabaseShareBrowser();
        // A fixed ID keeps the browser's ClientID identical across requests, so the ID sent to the
        // client on the first request still matches on postbacks.
        gdbBrowser.ID = "gb";
        gdbBrowser.ShareHostName = ServerManagerFactory.GetSOMServerHost();
        // The extension list shown by the geodatabase browser comes from the provider's
        // publishable extensions, converted from a list to the array the control expects.
        gdbBrowser.BrowsableFileExtensions = ServerManagerFactory.GetFileExtensionProvider().GetPublishableFileExtensions().ToArray();
        //Add the controls to the dialog box
        browserPanel.Controls.Add(gdbBrowser);

        // Initialize the share browser with the properties - only show .xml files as we
        // dont need anything else
        sldBrowser = new ShareBrowser();
        sldBrowser.ID = "sldBrowser";
        sldBrowser.ShareHostName = ServerManagerFactory.GetSOMServerHost();
        sldBrowser.BrowsableFileExtensions = new[] { ".xml" };
        sldBrowserPanel.Controls.Add(sldBrowser); 
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Both managers are fetched before the first-request branch, so postbacks and callbacks
        // also get them.
        servicesManager = ServerManagerFactory.GetServicesManager();
        serverManager = ServerManagerFactory.GetArcGISServerManager();

        // Only the first GET builds the service and registers startup script; callbacks rely on
        // the session copy and on what the client already holds.
        if (!IsPostBack)
        {
            if (IsNewServiceWizard)
            {
                // A fresh, unsaved instance of the requested type becomes the session service that
                // FinishWizard later adds.
                CurrentService = servicesManager.CreateNewServiceInstance(ServiceTypeName);
                // The folder prefix is added only when a folder is known, the default name is
                // non-empty and it has no '/'. For example, folder "Parcels" and name "Map" give
                // "Parcels/Map", while a name "A/B" is kept as it is.
                if (!string.IsNullOrEmpty(UserCurrentFolder) && !string.IsNullOrEmpty(CurrentService.Name)
                    && CurrentService.Name.IndexOf('/') < 0)
                {
                    CurrentService.Name = string.Format("{0}/{1}", UserCurrentFolder, CurrentService.Name);
                }
                btnFinish.Text = Resources.ManagerResources.Finish;
                // The Caching tab is hidden for new services and stays visible when editing.
                Caching.Visible = false;
            }
            else
            {                
                // Appends ":E" to an existing PageNumber session value, for example "3" becomes
                // "3:E"; if no value is stored, nothing is created.
                if (Session["PageNumber"] != null)
                    Session["PageNumber"] = Session["PageNumber"] + ":E";
                // Loads the existing service by name and type from the request; a failure here
                // propagates out of Page_Load.
                CurrentService = servicesManager.GetService(ServiceName, ServiceTypeName);
                // A started service gets a "save and restart" label because FinishWizard stops and
                // restarts started services when committing edits.
                if (CurrentService.Status == ServiceStatusEnum.Started)
                {
                    btnFinish.Text = Resources.ManagerResources.SaveAndRestart;
                }
                else
                {
                    btnFinish.Text = Resources.ManagerResources.Save;
                }
                ServiceGeneralUC.lblServiceGeneral.Visible = false;
                // Edit mode hides the step navigation buttons and the general-step label.
                btnNext.Visible = btnPrevious.Visible = false;
            }
            // Seeds the session type from the request so ValidateServiceName checks duplicates
            // against the right type even if the dropdown is never changed.
            ServiceType = ServiceTypeName;
            LoadServiceTypeDropDown();
            // Must run after CurrentService is set above, because it serializes the session
            // service into the startup script.
            RegisterInitialJavascript();
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Runs only on the first request, after CreateChildControls has created the browsers, so
        // their ClientID values exist. Arguments {3} and {4} are inserted as raw array and object
        // literals, while the others are placed inside single quotes.
        if (!IsPostBack)
        {
            String clientids = string.Format(@"                                                                        
                        ServiceWizard.FileBrowserComponentID = '{0}'; 
                        ServiceWizard.ServiceTypeDropDownClientID = '{1}';   
                        ExtensionConfigurator.FileBrowserComponentID = '{2}';
                        ServiceWizard.ImageServerFileFormats = {3};
                        FileExtensionValidator.FileExtensionMapping = {4};
                        ExtensionConfigurator.LblAlwaysEnabled = '{5}';
                        ServiceWizard.InputDirectory = '{6}';
                        ",
                            gdbBrowser.ClientID,
                            ServiceGeneralUC.ServicesDropDown.ClientID,
                            sldBrowser.ClientID,
                            getImageServerFileFormats(),
                            getFileExtensionMapAsJSON(),
                            Resources.ManagerResources.LblAlwaysEnabled,
                            getInputDirectory()
                        );
            // Registered under the key "ClientIDs"; a second registration with the same type and
            // key on one page is ignored by ClientScriptManager.
            Page.ClientScript.RegisterStartupScript(GetType(), "ClientIDs", clientids, true);
        }
    }

    private string getFileExtensionMapAsJSON()
    {
        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
        // Serializes the provider's mapping from server object type to file extensions into a JSON
        // literal for FileExtensionValidator.
        return serializer.Serialize(ServerManagerFactory.GetFileExtensionProvider().GetServerObjectTypeFileExtensionMapping());
    }

    private string getImageServerFileFormats()
    {
        // Builds a JavaScript array literal by hand. For example, formats ".img" and ".tif" give
        // "['.img','.tif']", and an empty list gives "[]".
        StringBuilder sb = new StringBuilder("[");
        List<string> formats = ServerManagerFactory.GetFileExtensionProvider().GetFileExtensionsForServerObjectType("ImageServer");
        foreach (string format in formats)
        {
            // A length above 1 means at least one item follows the opening bracket, so the comma
            // goes before every item except the first.
            if (sb.Length > 1) sb.Append(",");
            sb.AppendFormat("'{0}'", format);
        }
        sb.Append("]");
        return sb.ToString();
    }

    private string getInputDirectory()
    {
        // Returns the first input directory, or an empty string when there is none or when any
        // call throws.
        try
        {
            IDirectoryManager directoryManager = ServerManagerFactory.GetDirectoryManager();
            var directories = directoryManager.GetDirectories(DirectoryTypeEnum.Input);
            if (directories != null && directories.Length > 0)
                return directories[0].Path.Replace("\\", "\\\\");
        }
        catch { }
        return string.Empty;
    }

    /// <summary>
    /// Switching type discards the session service and replaces it with a fresh instance of the new
    /// type, so earlier edits are not carried over. The new instance's JSON is sent back as
    /// ServiceWizard.ServiceInfo.
    /// </summary>
    protected void ChangeServiceType(object sender, EventArgs e)
    {
        CallbackButton btn = sender as CallbackButton;

        // Get the name of the service type we are switching to
        string serviceType = btn.CallbackArguments["serviceType"];
        
        // Kept in session so a later ValidateServiceName call checks name clashes against the
        // newly chosen type.
        ServiceType = serviceType;
        
        // Recreate the current service instance with the service type provided
        IServiceInfo newServiceInstance = servicesManager.CreateNewServiceInstance(serviceType);
        CurrentService = newServiceInstance;

        // serialize the object
        string stringtest = newServiceInstance.GetAsJSONString();

        // Call some JS back in the aspx with the current service serialized
        string script = string.Format("ServiceWizard.ServiceInfo = {0};", stringtest);

        btn.CallbackResults.Add(new CallbackResult(null,
                null, "javascript", script));
    }

    /// <summary>
    /// Stores the chosen radio index in session. When asked, it looks for a map service with the
    /// given name and tells the client which one was found, if any.
    /// </summary>
    protected void TrackRadioOptionChange(object sender, EventArgs e)
    { 
        CallbackButton btn = sender as CallbackButton;

        string option = btn.CallbackArguments["option"];
        string serviceName = btn.CallbackArguments["serviceName"];
        // Convert.ToBoolean returns false for a null string, so a missing retrieveMapService
        // argument skips the lookup.
        bool retrieveMapService = Convert.ToBoolean(btn.CallbackArguments["retrieveMapService"]);
        // An empty option leaves RadioOption unchanged and sends no callback result.
        if (!string.IsNullOrEmpty(option))
        {
            int newIndex = Convert.ToInt32(option);
            RadioOption = newIndex;

            // User switching off of Map ToolBox
            if (retrieveMapService)
            {
                // The default script, called without an argument, is what the client receives when
                // no matching map service is found.
                string script = "ServiceWizard.ShowMapServiceForGPService();";
                // otherwise check whether the name matches a map service
                try
                {
                    // Any exception from the lookup is swallowed, leaving the argument-less script
                    // in place.
                    IServiceInfo mapService = servicesManager.GetService(serviceName, "MapServer");
                    script =  string.Format("ServiceWizard.ShowMapServiceForGPService('{0}');",
                        Utility.MakeStringJavascriptSafe(mapService.Name));
                }
                catch
                {}
                btn.CallbackResults.Add(new CallbackResult(null, null,
                            "javascript", script));
            }
        }
            
    }

    /// <summary>
    /// Reads the data frame names of the map document at the given path and sends them to the
    /// client as one comma-joined string.
    /// </summary>
    protected void RetrieveDataFramesForMapDocument(object sender, EventArgs e)
    {
        CallbackButton btn = sender as CallbackButton;

        // Get the path of the map being selected
        string mapDocPath = btn.CallbackArguments["mappath"];

        // With no path, or when reading the document fails, only the re-enable result further
        // below is sent.
        if (!string.IsNullOrEmpty(mapDocPath))
        {
            try
            {
                //Get the provider object that retrieves info from the map document
                IMapDocumentInfoProvider mapInfoProvider = ServerManagerFactory.GetMapDocumentInfoProvider();

                //Get the data frame names from the mxd in a string list
                string[] dataFrames = mapInfoProvider.GetMapDataFrames(mapDocPath);

                // For example, frames "Layers" and "Inset" become "Layers,Inset" before being made
                // JavaScript-safe.
                string dataFramesString = string.Join(",", dataFrames);

                string script = string.Format("ServiceWizard.AddMapLayerDataFrames('{0}');",
                                            Utility.MakeStringJavascriptSafe(dataFramesString));

                btn.CallbackResults.Add(new CallbackResult(null, null,
                                        "javascript", script));
            }
            catch { }
        }

        // even if there are zero data frames, we must re-enable the map layer selection button
        btn.CallbackResults.Add(new CallbackResult(null,
                        null, "javascript", string.Format("$get('{0}').disabled=false;", ServiceParametersUC.ChangeDataFrameButton.ClientID)));
    }


    /// <summary>
    /// Retrieving active data frame -> primarily used for extract data task 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void  RetrieveActiveDataFrameForMapDocument(object sender, EventArgs e)
    {
        // Sends the document's active data frame into ServiceInfo.DataFrame on the client; on any
        // failure it returns without adding a result.
        CallbackButton btn = sender as CallbackButton;

        // Get the path of the map being selected
        string mapDocPath = btn.CallbackArguments["mappath"];

        if (!string.IsNullOrEmpty(mapDocPath))
        {
            try
            {
                //Get the provider object that retrieves info from the map document
                IMapDocumentInfoProvider mapInfoProvider = ServerManagerFactory.GetMapDocumentInfoProvider();

                //Get the value for selecting the active data frame from the mxd
                string activeDataFrameSelection = mapInfoProvider.GetMapActiveDataFrame(mapDocPath);

                // Update the DataFrame attribute
                string script = string.Format("ServiceWizard.ServiceInfo.DataFrame='{0}';",
                    Utility.MakeStringJavascriptSafe(activeDataFrameSelection));

                btn.CallbackResults.Add(new CallbackResult(null, null,
                                        "javascript", script));
            }
            catch { return; }
        }
    }

    /// <summary>
    /// Does two independent steps in one callback: it saves the properties posted for the
    /// previously shown extension into the session service, and it renders the property panel HTML
    /// and script for the newly selected extension. A final script then stores the saved values on
    /// the client and can start the wizard finish.
    /// </summary>
    protected void LoadSavePropertyConfigurator(object sender, EventArgs e)
    {
        IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();
        
        CallbackButton btn = sender as CallbackButton;

        // flag variables to be used
        string serviceCallBackName = btn.CallbackArguments["serviceName"];

        string serviceInfoName = serviceCallBackName;
        // The same folder-prefix rule as elsewhere: "Parcels" plus "Map" gives "Parcels/Map", and
        // names that already contain '/' are kept.
        if (!string.IsNullOrEmpty(UserCurrentFolder) && serviceCallBackName.IndexOf('/') < 0)
        {
            serviceInfoName = string.Format("{0}/{1}", UserCurrentFolder, serviceInfoName);
        }

        string serviceType = btn.CallbackArguments["serviceType"];
        string newExtName = btn.CallbackArguments["extensionTypeName"];
        string prevExtName = btn.CallbackArguments["prevExt"];

        bool prevExtEnabled = false;
        // Missing or empty flags default to false instead of being passed to Convert.ToBoolean.
        if (!string.IsNullOrEmpty(btn.CallbackArguments["prevExtEnabled"]))
            prevExtEnabled = Convert.ToBoolean(btn.CallbackArguments["prevExtEnabled"]);

        bool newExtEnabled = false;
        if (!string.IsNullOrEmpty(btn.CallbackArguments["enabled"]))
            newExtEnabled = Convert.ToBoolean(btn.CallbackArguments["enabled"]);

        string extensionStartupParams = btn.CallbackArguments["request"];

        string dirPath = ServerManagerFactory.GetSOMServerHost();

        // When finish is true, InitiateWizardFinish is appended last, so it runs after the
        // previous extension's properties are saved on the client.
        string callbackScript = 
            Convert.ToBoolean(btn.CallbackArguments["finish"]) ?
                "ServiceWizard.InitiateWizardFinish();" : string.Empty;

        System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        // Used the Dictionary object to convert the request.
        Dictionary<string, object> serverObjectPropertiesJSONDictionary =
            serializer.DeserializeObject(extensionStartupParams) as
            Dictionary<string, object>;

        // Flattens the posted panel values into the name/value form that
        // SaveExtensionPropertyPanel takes.
        NameValueCollection serverObjectrequest =
            JSONHelper.GetNameCollectionFromDictionaryObject
            (serverObjectPropertiesJSONDictionary);

        string servicesroot = AGSInstanceUtil.GetServicesRoot();
        // Empty collections by default; they are only replaced and serialized when a previous
        // extension is named.
        NameValueCollection updatedInfo = new NameValueCollection();
        NameValueCollection updatedProperties = new NameValueCollection();

        // 2 states of execution
        // 1) Save previously selected ext & load new ext panel

        // 1) Save previously selected ext to CurrentService -> when user selects another extension 
        //   or the save & load panel is called to add the current selections
        if (!string.IsNullOrEmpty(prevExtName))
        {
            // The extension is looked up in the session service, and the values returned by the
            // manager are written back to it, so the session copy reflects the panel before the
            // client is updated.
            IExtensionInfo extensionInfo = CurrentService.FindExtensionByName(prevExtName);
            updatedProperties = extMgr.SaveExtensionPropertyPanel(extensionInfo, prevExtEnabled, serverObjectrequest,
                 out updatedInfo, servicesroot, serviceInfoName, serviceType);

            // once the updated properties/info is retrieved from the UI, update the 
            // current extension. 
            extensionInfo.Properties = updatedProperties;
            extensionInfo.Info = updatedInfo;
        }

        // 2) Load new ext panel:
        string idsToMonitorAsJSON = string.Empty;
        if (!string.IsNullOrEmpty(newExtName))
        {
            IExtensionInfo newExt = CurrentService.FindExtensionByName(newExtName);
            // The manager returns the panel's HTML, its script and the IDs to watch, all built for
            // the current service name, type and services root.
            ExtensionPropertiesMessage message = extMgr.GetExtensionPropertyPanelHTML(newExt, newExtEnabled,
                servicesroot, serviceInfoName, serviceType);
            string html = message.html;

            //Pass the control html and the cooresponding Javascript.
            btn.CallbackResults.Add(new CallbackResult("div",
                "ExtensionPropertyPage", "innercontent", html));

            btn.CallbackResults.Add(new CallbackResult(null,
                null, "javascript", message.javascript));

            // Store the ids to monitor for the suggested service name.
            string idArrayToMonitorAsJSON = serializer.Serialize(message.ids);
            // Tells ExtensionConfigurator which panel element IDs to watch for the suggested
            // service name.
            idsToMonitorAsJSON = string.Format("ExtensionConfigurator.IDsToMonitor = {0};",
                            idArrayToMonitorAsJSON);
        }

        string scriptSavePreviousExtension = string.Empty;
        if (!string.IsNullOrEmpty(prevExtName))
        {
            // save the enabled extension's properties
            string updatedProperitiesAsJSON = JSONHelper.NameValueCollectionToJSONString(updatedProperties);
            string updatedInfoAsJSON = JSONHelper.NameValueCollectionToJSONString(updatedInfo);
            // Hands the saved properties and info to the client as JSON objects so its copy of the
            // extension matches the session copy.
            scriptSavePreviousExtension = string.Format("ExtensionConfigurator.SavePropertiesForExtension('{0}',{1},{2});",
                Utility.MakeStringJavascriptSafe(prevExtName), updatedProperitiesAsJSON, updatedInfoAsJSON);
        }

        // The order is watched IDs, then the save of the previous extension, then the finish
        // trigger. For example, with only a previous extension and finish=false, the script is
        // just the SavePropertiesForExtension call.
        string script = string.Format("{0}{1}{2}", idsToMonitorAsJSON,
            scriptSavePreviousExtension, callbackScript);

        btn.CallbackResults.Add(new CallbackResult(null,
                        null, "javascript", script));
    }

    /// <summary>
    /// Validates whether or not the service name is valid on every edit. This is also used
    /// as a prelim to moving on to the next step.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ValidateServiceName(object sender, System.EventArgs e)
    {
        // The checks run in order: empty name, invalid format, then an existing service of the
        // session type. Only a name that passes all three clears the error and moves the wizard to
        // the next step.
        CallbackButton btn = sender as CallbackButton;
        string name = btn.CallbackArguments["name"];
        string response = string.Empty;
        
        if (string.IsNullOrEmpty(name))
        {
            response = string.Format("ServiceWizard.DisplayServiceNameError('{0}');", Resources.ManagerResources.NameRequired);
        }
        else if (!ServiceNameValidator.isValidServiceName(name))
        {
            response = string.Format("ServiceWizard.DisplayServiceNameError('{0}');", Resources.ManagerResources.InvalidServiceName);
        }
        else
        {
            string somServerHost = ServerManagerFactory.GetSOMServerHost();
            string serviceName = name;
            string serviceType = ServiceType;
            // The duplicate check uses the session ServiceType, which follows the type dropdown,
            // rather than the type of the session service object.
            if (servicesManager.DoesServiceAlreadyExist(serviceName, serviceType))
            {
                string message = Resources.ManagerResources.ServiceResourceErrMsg3;
                // GeometryServer clashes get their own message; every other type uses
                // ServiceResourceErrMsg3.
                if (string.Compare(serviceType, "GeometryServer") == 0)
                {
                    message = Resources.ManagerResources.GeometryServiceExists;
                }
                message = Utility.MakeStringJavascriptSafe(message);
                response = string.Format("ServiceWizard.DisplayServiceNameError('{0}');", message);
            }
            else
            {
                response = "ServiceWizard.ClearServiceNameError();ServiceWizard.GoToNextStepWithDelay();";
            }
        }
        
        btn.CallbackResults.Add(new CallbackResult(null,
                null, "javascript", response));
    }

    /// <summary>
    /// Validate that the resource path entered in the text by the user really exists
    /// before moving on the next step
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">resourceFile Name</param>
    protected void ValidateResource(object sender, System.EventArgs e)
    {
        // The resource path is required unless the type is SearchServer, and its existence is
        // checked unless the type is SearchServer or GeocodeServer. For example, a MapServer with
        // an empty path gets the name error, while a GeocodeServer with a path that does not exist
        // passes.
        CallbackButton btn = sender as CallbackButton;
        string resourceFile = btn.CallbackArguments["resourceFileName"];
        string serviceType = btn.CallbackArguments["currentServiceType"];
        bool isEdit = Convert.ToBoolean(btn.CallbackArguments["isEdit"]);
        string response = string.Empty;

        if (string.IsNullOrEmpty(resourceFile) && serviceType != "SearchServer")
        {
            response = string.Format("ServiceWizard.ValidationError(DisplayResourceNameError);");
        }
        else if ((serviceType != "SearchServer" && serviceType != "GeocodeServer") && !DoesResourceFileExist(resourceFile))
        {
            //SearchServer don't require a resource file.
            response = string.Format("ServiceWizard.ValidationError(DisplayResourcePathError);");
        }
        else
        {
            // The ID of the button that fired chooses the follow-up: the next step, the finish, or
            // only clearing errors, as used when changing tabs in edit mode.
            if (btn.ID == "btnValidateResourceBeforeNext")
            {
                response = "ClearAllErrors();ServiceWizard.GoToNextStepWithDelay();";
            }
            else if (btn.ID == "btnValidateResourceBeforeFinish")
            {
                response = "ClearAllErrors();ServiceWizard.FinishWizardWithDelay();";
            }
            else
            {
                response = "ClearAllErrors()";
            }
        }

        btn.CallbackResults.Add(CallbackResult.CreateJavaScript(response));
        
    }


    /// <summary>
    /// Use this validation method to change image parameters when the resource is an iscdef file, 
    /// rather than a regular image file.  These parameters must be clearly marked until we have time
    /// to add validation logic for the acceptable values of these parameters with the more complicated 
    /// data.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void EnableDisableImageServiceParams(object sender, System.EventArgs e)
    {
        // For ImageServer only, collects the mosaic-definition limits of the resource and sends
        // them, with the image type, to ServiceParameters on the client. For any other type, an
        // empty script is returned.
        CallbackButton btn = sender as CallbackButton;
        string resourceFile = btn.CallbackArguments["resourceFileName"];
        string serviceType = btn.CallbackArguments["serviceType"];
        
        string allowedFields = string.Empty;
        string allowedMosaicMethods = string.Empty;
        string allowedCompressions = string.Empty;
        string availableItemMetadataLevels = string.Empty;
        string maxMosaicImageCount = string.Empty;
        string maxDownloadImageCount = string.Empty;
        string maxRecordCount = string.Empty;
        string defaultCompressionQuality = string.Empty;
        string script = string.Empty;
        string imageType = string.Empty;
        
        // Assigning null values to the "Out" parameters of GetMosaicDefinitionProperties 
        // method before calling it.
        object AllowedFieldsNamesArray = null;
        object AllowedFieldsValuesArray = null;
        
        if (serviceType == "ImageServer")
        {
            // if it is not an iscdef file 
            if (resourceFile.IndexOf(".iscdef", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                ILayerInfoProvider layerInfoProvider = ServerManagerFactory.GetLayerInfoProvider();
                layerInfoProvider.GetMosaicDefinitionProperties(resourceFile,
                    out AllowedFieldsNamesArray, out AllowedFieldsValuesArray, out imageType);
            }
            else
            {
                imageType = ".iscdef";
            }

            // These compression and quality values remain in place when no mosaic definition
            // arrays are returned.
            allowedCompressions = "None,JPEG,LZ77";
            // display everything if there is no mosaic definition
            defaultCompressionQuality = "75";

            // The provider returns two parallel arrays, names and values; each value is found by
            // the position of its name. For example, names ["AllowedFields","MaxRecordCount"] with
            // values ["A,B","1000"] give MaxRecordCount = "1000".
            if (AllowedFieldsNamesArray != null && AllowedFieldsValuesArray != null)
            {
                object[] daAvailableItemMetadataLevels = (object[])AllowedFieldsValuesArray;
                object[] daAvailableItemMetadataLevelsNames = (object[])AllowedFieldsNamesArray;

                allowedFields = daAvailableItemMetadataLevels[GetIndex("AllowedFields", daAvailableItemMetadataLevelsNames)].ToString();
                allowedMosaicMethods = daAvailableItemMetadataLevels[GetIndex("AllowedMosaicMethods", daAvailableItemMetadataLevelsNames)].ToString();
                allowedCompressions = daAvailableItemMetadataLevels[GetIndex("AllowedCompressions", daAvailableItemMetadataLevelsNames)].ToString();
                availableItemMetadataLevels = daAvailableItemMetadataLevels[GetIndex("AvailableItemMetadataLevels", daAvailableItemMetadataLevelsNames)].ToString();

                maxMosaicImageCount = daAvailableItemMetadataLevels[GetIndex("MaxMosaicImageCount", daAvailableItemMetadataLevelsNames)].ToString();
                maxDownloadImageCount = daAvailableItemMetadataLevels[GetIndex("MaxDownloadImageCount", daAvailableItemMetadataLevelsNames)].ToString();
                maxRecordCount = daAvailableItemMetadataLevels[GetIndex("MaxRecordCount", daAvailableItemMetadataLevelsNames)].ToString();
                defaultCompressionQuality = daAvailableItemMetadataLevels[GetIndex("DefaultCompressionQuality", daAvailableItemMetadataLevelsNames)].ToString();
            }

            
            script = string.Format(@"ServiceParameters.CompressionMethods = '{0}';
                                    ServiceParameters.MosaicMethods = '{1}';
                                    ServiceParameters.VisibleFields = '{2}';
                                    ServiceParameters.ItemMetadataLevels = '{3}';
                                    ServiceParameters.ImageType = '{4}';
                                    ServiceParameters.MaxMosaicImageCount = '{5}';
                                    ServiceParameters.MaxDownloadImageCount = '{6}';
                                    ServiceParameters.MaxRecordCount = '{7}';
                                    ServiceParameters.DefaultCompressionQuality = '{8}';",
                                    allowedCompressions,
                                    allowedMosaicMethods, 
                                    allowedFields,
                                    availableItemMetadataLevels,
                                    imageType,
                                    maxMosaicImageCount,
                                    maxDownloadImageCount,
                                    maxRecordCount,
                                    defaultCompressionQuality);

            // After the fields are set, these calls apply the image type and refill the resampling
            // and metadata-level lists on the client.
            script += "EnableDisableImageProperties('" + imageType + "');"; 
            script += "PopulateResamplingDropdown();";
            script += "PopulateItemMetadataLevels();";
        }

        btn.CallbackResults.Add(CallbackResult.CreateJavaScript(script));
    }
    
    /// <summary>
    /// Merges the client's JSON into the session service, then commits it. An edit is applied by
    /// update, with the service stopped and restarted if it was started or paused; a new service is
    /// added, with its folder prefix, and can be started. Any exception that reaches the outer
    /// catch is reported through OnPublishFail instead of OnSuccessfulPublish.
    /// </summary>
    protected void FinishWizard(object sender, System.EventArgs e)
    {
        string script = string.Empty;
        CallbackButton btn = sender as CallbackButton;

        string callbackResults = btn.CallbackArguments["service"];
        string serviceType = btn.CallbackArguments["serviceType"];
        bool isEdit = Convert.ToBoolean(btn.CallbackArguments["isEdit"]);
        bool start = Convert.ToBoolean(btn.CallbackArguments["start"]);
        string directorystring = btn.CallbackArguments["currentFolder"];

        System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        Dictionary<string, object> resultsJSONDictionary =
            serializer.DeserializeObject(callbackResults) as
            Dictionary<string, object>;
        IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();

        try
        {
            // Update the service definition with all the values changed
            CurrentService.GetFromJSONStringDictionary(resultsJSONDictionary, extMgr);
            if (isEdit)
            {
                
                // tweak caching info
                string name = CurrentService.Name;
                string type = CurrentService.TypeName;
                string cachedDirRetrieved = string.Empty;

                // Cache handling applies only to map services; other types go straight to the
                // commit.
                if (string.Compare(CurrentService.TypeName, "MapServer") == 0)
                {
                    IMapServicesCacheManager mapCacheMgr = ServerManagerFactory.GetMapServicesCacheManager();
                    bool tilingSchemeFileExists = false, serviceIsCached = false;
                    
                    // check if service is cached prior to edit, and save the tiling scheme if there
                    // is a tiling scheme file
                    mapCacheMgr.GetTilingSchemeInfoForMapService(name, out tilingSchemeFileExists, out serviceIsCached, false);

                    IMapServiceInfo mapServiceInfo = CurrentService as IMapServiceInfo;
                    
                    // if isCached - regenerate files as needed.
                    if (mapServiceInfo.IsCached && mapServiceInfo.TilingScheme != null)
                    {
                        // at this point, since isCached was selected, either
                        // we should get a existing cache dir for this service or we created 
                        // one based on the service name by appending the cache dir 
                        // with service name. once edit, we need to regenerate the cache dir
                        // files with the newly defined tyling scheme
                        string cacheDir = mapServiceInfo.SOMCacheDir;
                        // On failure, cachedDirRetrieved holds the text that is shown to the user
                        // in the alert further below.
                        bool success = mapCacheMgr.WriteCacheStateProperties(CurrentService.Name, cacheDir, mapServiceInfo.TilingScheme, out cachedDirRetrieved);

                        if (success)
                        {
                            // service was cached before, we need to create cache files for service
                            // - the utility method registered could not find a directory for this 
                            // service, just _alllayers was created with the hashcode, we need to 
                            // create cache files
                            if (!tilingSchemeFileExists)
                            {
                                if (mapServiceInfo.CacheOnDemand)
                                {
                                    btn.CallbackResults.Add(CallbackResult.CreateJavaScript(string.Format("alert('{0}');",
                                        ManagerResources.CachingMessage_OnDemand)));
                                }
                                else
                                {
                                    btn.CallbackResults.Add(CallbackResult.CreateJavaScript(string.Format("alert('{0}');",
                                        ManagerResources.CachingMessage_NotOnDemand)));
                                }
                            }
                        }
                        else
                        {
                            btn.CallbackResults.Add(CallbackResult.CreateJavaScript(string.Format("alert('{0}');",
                                cachedDirRetrieved)));
                        }
                    }

                }

                // commit all changes
                ServiceStatusEnum status = servicesManager.GetServiceStatus(name, type);
                try
                {
                    // A started service is stopped, updated, restarted and then given the
                    // running-time update. A paused service is stopped, updated, restarted and
                    // paused again. Any other status only gets the update.
                    if (status == ServiceStatusEnum.Started)
                    {
                        servicesManager.StopService(name, type);
                        servicesManager.UpdateService(CurrentService);
                        servicesManager.StartService(name, type);
                        servicesManager.UpdateServiceWhileRunning(CurrentService);
                    }
                    else if (status == ServiceStatusEnum.Paused)
                    {
                        servicesManager.StopService(name, type);
                        servicesManager.UpdateService(CurrentService);
                        servicesManager.StartService(name, type);
                        servicesManager.PauseService(name, type);
                    }
                    else
                    {
                        servicesManager.UpdateService(CurrentService);
                    }
                }
                catch(System.Exception ex)
                {
                    // Commit failures are reported as an alert, and the outer try still reaches
                    // OnSuccessfulPublish.
                    string exMessage = string.Format(Resources.ManagerResources.ServiceRestartFailed, ex.Message);
                    exMessage = Utility.MakeStringJavascriptSafe(exMessage);
                    string tmp = string.Format("alert('{0}');",exMessage);
                    btn.CallbackResults.Add(new CallbackResult(
                        null, null, "javascript", tmp));
                }
            }
            else
            {
                // The folder comes from the client's currentFolder argument and is applied only if
                // the name has no '/', for example "Parcels" plus "Roads" gives "Parcels/Roads".
                if (!string.IsNullOrEmpty(directorystring)
                    && !CurrentService.Name.Contains("/"))
                {
                    CurrentService.Name = string.Format("{0}/{1}", directorystring, CurrentService.Name);
                }
                servicesManager.AddService(CurrentService);
                // Starting is optional; the running-time update is applied only after a successful
                // start.
                if (start)
                {
                    servicesManager.StartService(CurrentService.Name, CurrentService.TypeName);
                    CurrentService.UpdateServiceWhileRunning();
                }
                else
                {
                    // A SearchServer that is not started is briefly started, updated while running
                    // and stopped again.
                    if (CurrentService.TypeName == "SearchServer")
                    {
                        servicesManager.StartService(CurrentService.Name, CurrentService.TypeName);
                        CurrentService.UpdateServiceWhileRunning();
                        servicesManager.StopService(CurrentService.Name, CurrentService.TypeName);
                    }
                }
            }
            // Reached only when no exception escaped the steps above, including on an edit whose
            // commit failure was caught by the inner catch.
            script = "ServiceWizard.OnSuccessfulPublish();";
        }
        catch (System.Exception ex)
        {
            string message = Utility.MakeStringJavascriptSafe(ex.Message);
            script = string.Format("ServiceWizard.OnPublishFail('{0}');",message);
        }

        btn.CallbackResults.Add(new CallbackResult(
            null, null, "javascript", script));
    }

    /// <summary>
    /// Builds a temporary service of the posted type from the client's JSON, leaving the session
    /// service untouched, and writes its values into the summary labels and lists. Free text such
    /// as the name and description is HTML-encoded before display.
    /// </summary>
    protected void GetServiceSummary(object sender, EventArgs e)
    {
        CallbackButton btn = sender as CallbackButton;

        string callbackResults = btn.CallbackArguments["service"];
        string serviceType = btn.CallbackArguments["serviceType"];

        System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        Dictionary<string, object> resultsJSONDictionary =
            serializer.DeserializeObject(callbackResults) as
            Dictionary<string, object>;

        IServiceInfo someServiceInfo = servicesManager.CreateNewServiceInstance(serviceType);
        IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();

        someServiceInfo.GetFromJSONStringDictionary(resultsJSONDictionary, extMgr);
        
        // Service Summary Panel
        //Name
        btn.CallbackResults.Add(new CallbackResult(lblName,
                "innercontent", HttpUtility.HtmlEncode(someServiceInfo.Name)));

        //Type
        btn.CallbackResults.Add(new CallbackResult(lblType,
                "innercontent", GetTypeDisplayName(someServiceInfo.TypeName)));

        //Description
        btn.CallbackResults.Add(new CallbackResult(lblDescription,
                "innercontent", HttpUtility.HtmlEncode(someServiceInfo.Description)));

        //Startup Type
        btn.CallbackResults.Add(new CallbackResult(lblStartUpType,
                "innercontent", someServiceInfo.StartupType.ToString()));

        // Parameters
        StringBuilder sbLiteralParameters = new StringBuilder();
        sbLiteralParameters.Append("<ul style='padding-left:0px; list-style-type:none'>");
        // Each property key is looked up as resource "prop_<key>"; for example, key "FilePath"
        // shows the "prop_FilePath" text if it exists, and otherwise "FilePath: <value>".
        foreach (string key in someServiceInfo.Properties.Keys)
        {
            
            string resourceKey = string.Format("prop_{0}", key);
            string displayKey = Resources.ManagerResources.ResourceManager.GetString(resourceKey);
            displayKey = !string.IsNullOrEmpty(displayKey) ? displayKey : key;

            sbLiteralParameters.Append("<li style='padding-left:15px'>");
            sbLiteralParameters.Append(HttpUtility.HtmlEncode(displayKey + ": " + someServiceInfo.Properties[key]));
            sbLiteralParameters.Append("</li>");
        }
        
        if (serviceType == "MapServer")
        {
            // NameValueCollection returns null for a missing key, hence the null check; the .msd
            // suffix test ignores case.
            string fileName = someServiceInfo.Properties["FilePath"];
            if (fileName != null && fileName.EndsWith(".msd", true, System.Globalization.CultureInfo.InvariantCulture))
            {
                string antiAliasingValue = "None";
                string textAntialiasingValue = "Force";
                IMapDocumentInfoProvider infoProvider = ServerManagerFactory.GetMapDocumentInfoProvider();
                // For .msd documents, the anti-aliasing settings are read from the file and added
                // as two more list items.
                infoProvider.GetAntiAliasingValuesForMsd(fileName, out antiAliasingValue,
                    out textAntialiasingValue);

                sbLiteralParameters.Append("<li style='padding-left:15px'>");
                sbLiteralParameters.Append(ManagerResources.AntiAliasingPrompt + " " + antiAliasingValue);
                sbLiteralParameters.Append("</li>");
                sbLiteralParameters.Append("<li style='padding-left:15px'>");
                sbLiteralParameters.Append(ManagerResources.TextAntiAliasingPrompt + " " + textAntialiasingValue);
                sbLiteralParameters.Append("</li>");
            }
        }
        //Parameters clean up
        sbLiteralParameters.Append("</ul>");
        btn.CallbackResults.Add(new CallbackResult(literalParameters,
                "innercontent", sbLiteralParameters.ToString()));

        // Capabilities
        //WebEnabled	
        btn.CallbackResults.Add(new CallbackResult(lblWebEnabled,
                "innercontent", someServiceInfo.WebEnabled.ToString()));
        
        //WebCapabilities	
        btn.CallbackResults.Add(new CallbackResult(lblWebCapabilities,
                "innercontent", HttpUtility.HtmlEncode(someServiceInfo.WebCapabilities)));
        
        //Extension	
        StringBuilder sbLiteralCapabilities = new StringBuilder();
        sbLiteralCapabilities.Append("<ul style='padding-left:0px; list-style-type:none'>");
        int extCount = someServiceInfo.Extensions.Count;
        // The loop starts at index 1, so the extension at index 0 is never listed; among the
        // others, only enabled extensions are shown, each with a nested list of its Info pairs.
        for (int i = 1; i < extCount; i++)
        {
            IExtensionInfo extInfo = someServiceInfo.Extensions[i];
            if (extInfo.Enabled)
            {
                string resourceKey = string.Format("prop_{0}", extInfo.TypeName);
                string displayKey = Resources.ManagerResources.ResourceManager.GetString(resourceKey);
                displayKey = !string.IsNullOrEmpty(displayKey) ? displayKey : extInfo.TypeName;

                sbLiteralCapabilities.Append("<li>");
                sbLiteralCapabilities.Append(HttpUtility.HtmlEncode(displayKey));
                sbLiteralCapabilities.Append("<ul style='padding-left:0px; margin-bottom:0; list-style-type:none'>");
                foreach (string key in extInfo.Info.Keys)
                {
                    resourceKey = string.Format("prop_{0}", key);
                    string dispKey = Resources.ManagerResources.ResourceManager.GetString(resourceKey);
                    dispKey = !string.IsNullOrEmpty(dispKey) ? dispKey : key;

                    sbLiteralCapabilities.Append("<li style='padding-left:15px'>");
                    sbLiteralCapabilities.Append(HttpUtility.HtmlEncode(dispKey + ": " + extInfo.Info[key]));
                    sbLiteralCapabilities.Append("</li>");
                }
                sbLiteralCapabilities.Append("</ul>");
                sbLiteralCapabilities.Append("</li>");
            }
        }
        sbLiteralCapabilities.Append("</ul>");
        btn.CallbackResults.Add(new CallbackResult(literalCapabilities,
                "innercontent", sbLiteralCapabilities.ToString()));

        // Pooling
        //IsPooled;
        btn.CallbackResults.Add(new CallbackResult(lblIsPooled,
                "innercontent", someServiceInfo.IsPooled.ToString()));

        //MaxInstances
        btn.CallbackResults.Add(new CallbackResult(lblMaxInstances,
                "innercontent", someServiceInfo.MaxInstances.ToString()));

        //MinInstances
        btn.CallbackResults.Add(new CallbackResult(lblMinInstances,
                "innercontent", someServiceInfo.MinInstances.ToString()));

        //MaxUsageTime
        btn.CallbackResults.Add(new CallbackResult(lblMaxUsageTime,
                "innercontent", someServiceInfo.UsageTimeout.ToString()));

        //MaxWaitTime
        btn.CallbackResults.Add(new CallbackResult(lblMaxWaitTime,
                "innercontent", someServiceInfo.WaitTimeout.ToString()));

        //Processes
        //IsolationLevel
        btn.CallbackResults.Add(new CallbackResult(lblIsolationLevel,
                "innercontent", someServiceInfo.IsolationLevel.ToString()));

        //RecycleInterval
        btn.CallbackResults.Add(new CallbackResult(lblRecycleInterval,
                "innercontent", someServiceInfo.RecycleInterval.ToString() + " " + ManagerResources.Seconds));

        //RecycleStartTime
        btn.CallbackResults.Add(new CallbackResult(lblRecycleStartTime,
                "innercontent", someServiceInfo.RecycleStartTime.ToString("t", System.Globalization.DateTimeFormatInfo.InvariantInfo)));
    }

    /// <summary>
    /// Fetches the tiling scheme of the named service and sends it to the client as JSON, together
    /// with whether a scheme file exists and whether the service is cached. Both flags are written
    /// as JavaScript true/false literals.
    /// </summary>
    protected void GetTilingSchemeInfo(object sender, System.EventArgs e)
    {
        CallbackButton btn = sender as CallbackButton;

        // Service name of the service for which to retrieve the tiling scheme, when editing a service
        string serviceName = btn.CallbackArguments["servicename"];

        // IMapServiceInfo -> parameters to retrieve tiling scheme
        // check if tiling scheme file exists.
        IMapServicesCacheManager mapCacheMgr = ServerManagerFactory.GetMapServicesCacheManager();
        bool tilingSchemeFileExists = false, serviceIsCached = false;
        
        // every time you select the link "Cache" on the left hand side panel the hashcode is generated
        // again -> so its good to retrieve the tilingscheme_info.xml file to figureout the 
        // randomly generated hash code
        ITilingSchemeInfo tileSchemeInfo = mapCacheMgr.GetTilingSchemeInfoForMapService(serviceName, out tilingSchemeFileExists, out serviceIsCached, true);

        System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        // JavaScriptSerializer turns a null scheme into the literal null, so the client receives
        // TilingScheme = null.
        string tileSchemeInfoAsJSON = serializer.Serialize(tileSchemeInfo);
        string tileSchemeFileExistsString = tilingSchemeFileExists ? "true" : "false";
        string serviceIsCachedString = serviceIsCached ? "true" : "false";

        // executes javascript to update the cached info checkbox in the UI
        string script = string.Format("TilingScheme = {0};ServiceCachedCheck({1},{2});",
                    tileSchemeInfoAsJSON, tileSchemeFileExistsString,serviceIsCachedString);
        
        btn.CallbackResults.Add(new CallbackResult(null,
                null, "javascript", script));
    }

    /// <summary>
    /// Retrieves the suggested cache scale levels for a map service
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void GetSuggestedScaleLevels(object sender, System.EventArgs e)
    { 
        // Asks the cache manager for suggested scales for the named map service and passes them to
        // OnSuggestedScaleLevelsLoad as a JSON array.
        CallbackButton btn = sender as CallbackButton;

        // Service name of the service for which to retrieve the general scales
        string mapServiceName = btn.CallbackArguments["servicename"];

        // IMapServiceInfo -> parameters to retrieve tiling scheme num levels
        string numStringVal = btn.CallbackArguments["numlevels"];
        int numLevels = 2;
        // int.TryParse sets numLevels to 0 when it fails, so the default is assigned again; for
        // example, "abc" or a missing argument gives 2 levels.
        if (!int.TryParse(numStringVal, out numLevels))
            numLevels = 2;

        IMapServicesCacheManager mapCacheMgr = ServerManagerFactory.GetMapServicesCacheManager();
        
        // suggested scale levels
        List<double> suggestedScaleLevels = mapCacheMgr.GetSuggestedCacheLevels(mapServiceName, numLevels);

        System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        string suggestedScalesAsJSON = serializer.Serialize(suggestedScaleLevels);
        
        // executes javascript to update the suggested scale levels in the UI
        string script = string.Format("OnSuggestedScaleLevelsLoad({0});", suggestedScalesAsJSON);

        btn.CallbackResults.Add(new CallbackResult(null,
                null, "javascript", script));
    }
    #endregion event handlers

    #region private helper methods
    
    /// <summary>
    /// Returns display name off of a service short name like GPServer.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private string GetTypeDisplayName(string name)
    {
        IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();
        List<IServerObjectType> serverObjs = extMgr.GetServerObjectTypes();
        // Returns the display name of the first server object type whose Name matches exactly,
        // comparing case-sensitively.
        return serverObjs.Find(o => o.Name.Equals(name)).DisplayName;
    }

    /// <summary>
    /// Utility function to get index of a string element in a string array
    /// </summary>
    /// <param name="name"></param>
    /// <param name="nameArray"></param>
    /// <returns></returns>
    private int GetIndex(string name, object[] nameArray)
    { 
        // A linear scan that compares each element's ToString with the name; it returns the first
        // match, or -1 when nothing matches.
        for(int i =0; i<nameArray.Length;i++)
        {
            if (name == nameArray[i].ToString())
                return i;
        }
        return -1;
    }

    private void LoadServiceTypeDropDown()
    {
        //Load the service types
        IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();
        List<IServerObjectType> serverObjectTypes = extMgr.GetServerObjectTypes();
        // Sorts with the types' default comparer, then binds DisplayName as the shown text and
        // Name as the value, so the selected value equals the type name sent back in callbacks.
        serverObjectTypes.Sort();
        DropDownList types = ServiceGeneralUC.ServicesDropDown;
        types.DataSource = serverObjectTypes;
        types.DataTextField = "DisplayName";
        types.DataValueField = "Name";
        types.DataBind();

        // Preselects the type from the request so the dropdown matches the service created or
        // loaded in Page_Load.
        ESRI.ArcGIS.Manager.Framework.Utility.SelectDropDownListItemByValue(types, ServiceTypeName);
        types.Attributes["onchange"] = "ServiceWizard.OnChangeServiceType(this);";
    }

    private void RegisterInitialJavascript()
    {
        //Register a click on the prev button
        btnPrevious.Attributes["onclick"] = "ServiceWizard.GoToPreviousStep();return false;";

        //Register a click on the next button
        btnNext.Attributes["onclick"] = "ServiceWizard.ValidateBeforeNextStep();return false;";

        //Register a click on the finish button
        btnFinish.Attributes["onclick"] = "ServiceWizard.ValidateBeforeFinish();return false;";

        System.Web.Script.Serialization.JavaScriptSerializer serializer =
            new System.Web.Script.Serialization.JavaScriptSerializer();

        // Requires CurrentService to be set in session already, which Page_Load does before
        // calling this method.
        string currentServiceJSON = CurrentService.GetAsJSONString();

        //flag observing whether or not the wizard is to create a new service or edit an existing one
        string isEditString = IsNewServiceWizard ? "false" : "true";

        // Serialize available server directories
        IServerDirectoryManager serverDirectoryManager = ServerManagerFactory.GetServerDirectoryManager();
        IServerDirectoryInfo[] serverDirectoryInfoArray =
            serverDirectoryManager.GetDirectories();
        string serverDirectoryInfoArrayAsJSON =
            serializer.Serialize(serverDirectoryInfoArray);

        // Service Name
        string serviceName = ServiceName;
        // In edit mode, the name from the request gets the folder prefix if it has no '/'. For a
        // new service, ServiceName is empty, so with folder "Parcels" the value becomes
        // "Parcels/".
        if (!string.IsNullOrEmpty(UserCurrentFolder) && serviceName.IndexOf('/') < 0)
        {
            serviceName = string.Format("{0}/{1}", UserCurrentFolder, serviceName);
        }

        // Items to register :
        // 1) CurrentServiceType: the type of current service
        // 2) ServiceInfo: serialized IServiceInfo object
        // 3) IsEditMode: flag to state whether or not it is a new or existing service
        string script = string.Format(@"
                        ServiceWizard.CurrentServiceType = '{0}';
                        ServiceWizard.ServiceInfo = {1};
                        ServiceWizard.IsEditMode = {2};
                        Constants.MapServicePrompt = '{3}';
                        Constants.GlobeServicePrompt = '{4}';
                        Constants.GDBInstruction = '{5}';
                        Constants.GeocodeServicePrompt = '{6}';
                        Constants.ImageServicePrompt = '{7}';
                        Constants.GPServicePrompt = '{8}';
                        Constants.GPToolboxOption = '{9}';
                        Constants.MapDocumentOption = '{10}';
                        Constants.GDBOption = '{11}';                        
                        Constants.GPToolboxPrompt = '{12}';
                        Constants.MapDocumentPrompt = '{13}';
                        Constants.GDBPrompt = '{14}';
                        Constants.GeoDataServicePrompt = '{15}';    
                        Constants.ActiveDataFrameString = '{16}';     
                        Constants.ImageReturnTypeMIMEOnly = '{17}';
                        Constants.ImageReturnTypeMIMEPlusURL = '{18}'; 
                        Constants.ServerDirectoryNone = '{19}';
                        ServiceWizard.ServerDirectories = {20};     
                        ServiceWizard.ServiceName = '{21}';   
                        ServiceWizard.ServicesRoot = '{22}'; 
                        Constants.ResourceNameRequired = '{23}';
                        Constants.JobDirRequired = '{24}';
                        Constants.CacheDirRequired = '{25}';    
                        Constants.EnableWebAccess = '{26}';
                        Constants.WebAccess = '{27}';   
                        ServiceWizard.CurrentFolder = '{28}';
                        Constants.ResourcePathInvalid = '{29}';
                        Constants.AddNewService = '{30}';
                        Constants.General = '{31}';
	                    Constants.Parameters = '{32}';
	                    Constants.Capabilities = '{33}';
	                    Constants.Pooling = '{34}';
	                    Constants.Processes = '{35}';
	                    Constants.Summary = '{36}';
                        Constants.MobileServicePrompt = '{37}';
                        Constants.GenericErrorMessage = '{38}';
                    ",
        Utility.MakeStringJavascriptSafe(ServiceTypeName), currentServiceJSON, isEditString,
        ManagerResources.MapDocumentPrompt, ManagerResources.GlobeDocumentPrompt, ManagerResources.ServiceParametersLabel3,
        ManagerResources.LocatorNamePrompt, ManagerResources.ImageDataSourcePrompt, ManagerResources.ServiceParametersLabel4,
        ManagerResources.ServiceParametersOption3, ManagerResources.ServiceParametersOption2,
        ManagerResources.ServiceParametersOption1, ManagerResources.ToolboxPrompt, ManagerResources.MapDocumentPrompt,
        ManagerResources.GeodatabasePrompt, ManagerResources.GeodatabasePrompt, ManagerResources.ActiveDataFrame,
        ManagerResources.MIMEOnly, ManagerResources.MIMEAndURL, ManagerResources.None, serverDirectoryInfoArrayAsJSON,
        Utility.MakeStringJavascriptSafe(serviceName), AGSInstanceUtil.GetServicesRoot(), ManagerResources.ServiceParametersErrMsg1, ManagerResources.ServiceParametersErrMsg2,
        ManagerResources.ServiceParametersErrMsg3, ManagerResources.EnableWebAccess, ManagerResources.WebAccess,
        Utility.MakeStringJavascriptSafe(UserCurrentFolder), ManagerResources.ServiceParametersErrMsg4,
        ManagerResources.AddNewService, ManagerResources.General, ManagerResources.Parameters, ManagerResources.Capabilities,
        ManagerResources.Pooling, ManagerResources.Processes, ManagerResources.Summary, ManagerResources.MobileServicePrompt,
        ManagerResources.GenericErrorMessage
        );

        // Registered under the key "StartupScript", which differs from the "ClientIDs" key used in
        // Page_PreRender, so both scripts are emitted.
        Page.ClientScript.RegisterStartupScript(GetType(), "StartupScript", script, true);
    }

    /// <summary>
    /// This function is used to ensure that the user has entered a valid resource path
    /// only then we would create the filebrowser with the resource path entered
    /// 
    /// Connection strings containing SERVER= are accepted as they are; for file and
    /// personal geodatabases and .sde connection files the path up to the extension is checked.
    /// 
    /// Only checking for GDBs, SDEs, MDBs and for everything else using methods 
    /// in File and Directory classes to verify they exist.
    /// </summary>
    /// <param name="resourceFileName"></param>
    /// <returns></returns>
    private bool DoesResourceFileExist(string resourceFileName)
    { 
        // Any value containing "SERVER=", in any case, is accepted without checking the file
        // system.
        if (resourceFileName.IndexOf("SERVER=", StringComparison.InvariantCultureIgnoreCase) > -1)
        {
            return true;  
        }
        else
        {
            int index = 0;
            string resourceDirectoryName=string.Empty;
            // Checks .gdb, then .mdb, then .sde, and uses the first occurrence of the first one
            // found; adding 4, the extension's length, keeps the path up to the extension. For
            // example, C:\data\city.gdb\roads is checked as C:\data\city.gdb.
            if ((index = resourceFileName.IndexOf(".gdb", StringComparison.InvariantCultureIgnoreCase)) > -1)
            {
                resourceDirectoryName = resourceFileName.Substring(0, index + 4);
            }
            else if ((index = resourceFileName.IndexOf(".mdb", StringComparison.InvariantCultureIgnoreCase)) > -1)
            {
                resourceDirectoryName = resourceFileName.Substring(0, index + 4);
            }
            else if ((index = resourceFileName.IndexOf(".sde", StringComparison.InvariantCultureIgnoreCase)) > -1)
            {
                resourceDirectoryName = resourceFileName.Substring(0, index + 4);
            }
            else
            {
                resourceDirectoryName = resourceFileName;
            }

            // Both tests are needed because a file geodatabase is a folder, while .mdb, .sde and
            // plain resources are files.
            return System.IO.Directory.Exists(resourceDirectoryName) || System.IO.File.Exists(resourceDirectoryName);
        }
    }

    #endregion private helper methods
}
