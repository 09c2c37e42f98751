/*
 * A server-side step of a publishing wizard. On the first load it fills the folder drop-down, and
 * on full renders it pushes control client IDs and localized strings into page script. It also
 * answers two callback buttons. ValidateResource checks the resource path, service name and
 * folder, then builds a default service description whose extensions follow the resource's
 * capabilities and returns it to the client as JSON. FinishWizard takes that JSON back, fills in
 * type-specific paths and directories, then adds and starts the service, plus companion GPServer
 * and GeoDataServer services when those extensions were left enabled. Wherever a service path or
 * return URL is built, the label "host (Root)" stands for the root folder.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers;
using Resources;
using System.IO;
using System.Collections.Generic;
using System.Web.Script.Serialization;

public class Modules_Services_Wizard_PublishGISResource : System.Web.UI.UserControl
{
    /// <summary>
    /// Session key read through UserCurrentFolder; the string stored under it decides which folder
    /// showFolders preselects.
    /// </summary>
    const string FolderSessionConst = "Session_Current_Folder";

    /// <summary>
    /// Fields bound by ID to controls in the matching markup. Those whose ClientID is written into
    /// script in Page_PreRender must keep IDs that the client-side PublishWizard code expects.
    /// </summary>
    protected CallbackButton btnValidateGISResource;
    protected CallbackButton btnFinishWizard;
    protected Label Label1;
    protected Label Label2;
    protected System.Web.UI.WebControls.Image imgBrowse;
    protected Label lblResourceTip;
    protected Label Label3;
    protected Label Label4;
    protected Label Label5;
    protected DropDownList drlFolders;
    protected Button btnNext1;
    protected Button btnCancel;
    protected Label Label6;
    protected Label Label7;
    protected Button btnPrev2;
    protected Button btnNext2;
    protected Button btnCancel2;
    protected Label Label8;
    protected Button Button1;
    protected Button Button2;
    protected Button Button3;
    protected Panel PublishGISResourcePanel;
    protected Button btnBrowser;
    protected Panel browserPanel;
    /// <summary>
    /// Its ClientID is published as PublishWizard.FileBrowserModalExtenderID, so client script can
    /// show the file browser panel as a modal popup.
    /// </summary>
    protected AjaxControlToolkit.ModalPopupExtender browserModalDialogExtender;

    protected System.Web.Profile.DefaultProfile Profile
    {
        // Typed view of the current request's profile, obtained by casting Context.Profile.
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }
    /// <summary>
    /// Built anew in CreateChildControls on every request. Page_PreRender reads its ClientID, and
    /// ASP.NET ensures child controls exist before a control's PreRender runs.
    /// </summary>
    private GeodatabaseShareBrowser gdbBrowser = null;
    #region Private Properties

    private string UserCurrentFolder
    {
        get
        {
            // Returns an empty string when the session has no string under the key, so callers
            // such as showFolders can test Length without a null check.
            if (Session[FolderSessionConst] as string == null)
                return string.Empty;
            else
                return Session[FolderSessionConst] as string;
        }
        set
        {
            Session[FolderSessionConst] = value;
        }
    }

    #endregion

    #region Private Methods

    protected override void CreateChildControls()
    {
        // The panel is cleared before the browser is added, so a second call does not leave two
        // controls with the ID "gb". A fixed ID keeps the browser's ClientID the same from one
        // request to the next.
        base.CreateChildControls();

        // create a custom GdbFileBrowser to the server.
        browserPanel.Controls.Clear();
        gdbBrowser = new GeodatabaseShareBrowser();
        gdbBrowser.ID = "gb";
        gdbBrowser.ShareHostName = ServerManagerFactory.GetSOMServerHost();
        // Limits the browser to the same publishable extensions that are also sent to script as
        // PublishWizard.PublishableFileExtensions.
        gdbBrowser.BrowsableFileExtensions = ServerManagerFactory.GetFileExtensionProvider().GetPublishableFileExtensions().ToArray();
        browserPanel.Controls.Add(gdbBrowser);
    }
    protected void Page_Load(object sender, EventArgs e)
    {
        // ScriptManager.GetCurrent returns null when the page has no ScriptManager, which is why
        // it is tested before IsInAsyncPostBack is read.
        bool inAsyncPostBack = (ScriptManager.GetCurrent(Page) != null && ScriptManager.GetCurrent(Page).IsInAsyncPostBack);
        if (IsPostBack || inAsyncPostBack)
        {
            // no work necessary
        }
        else
        {
            // Only the first, non-postback request fills the list; on postbacks the items come
            // back from view state and the user's selection is kept.
            showFolders();
        }
       
    }
    protected void Page_PreRender(object sender, EventArgs e)
    {
        bool inAsyncPostBack = (ScriptManager.GetCurrent(Page) != null && ScriptManager.GetCurrent(Page).IsInAsyncPostBack);
        // Callbacks and partial updates skip this block, so the script globals are registered only
        // on full page renders.
        if (Page.IsCallback || inAsyncPostBack)
        {
            // no work necessary
        }
        else
        {
            // Clicking the browse image opens the file browser through the client-side
            // PublishWizard object.
            imgBrowse.Attributes["onclick"] = "PublishWizard.ShowFileBrowserComponent();";

            // Placeholders {0} to {12} are filled in order by the string.Format call below. Most
            // are wrapped in single quotes, so localized text is passed through
            // MakeStringJavascriptSafe first. {11} is left unquoted because it is already an array
            // literal such as ['.mxd','.msd'].
            string js = @"var g_drlFolderClientID = '{0}';
                                        g_btnValidateGISResourceClientID = '{1}';
                                        g_btnFinishWizardClientID = '{2}';
                                        g_btnNextBtnClientID = '{3}';
                                        PublishWizard.FileBrowserComponentID = '{4}';
                                        PublishWizard.FileBrowserModalExtenderID = '{5}';
                                        PublishWizard.ServicesRoot = '{6}';
                                        PublishWizard.PublishSummaryGISServicesText = '{7}';
                                        PublishWizard.PublishSummaryWebServicesText = '{8}';  
                                        PublishWizard._antiAliasingOptionPrompt = '{9}';
                                        PublishWizard._textAntiAliasingOptionPrompt = '{10}';                                      
                                        PublishWizard.PublishableFileExtensions = {11};
                                        PublishWizard.LblAlwaysEnabled = '{12}';
                                        ";

            // The argument order must match the placeholder numbers. For example, btnNext1's
            // ClientID is the fourth argument and lands in g_btnNextBtnClientID.
            js = string.Format(js, drlFolders.ClientID, btnValidateGISResource.ClientID, btnFinishWizard.ClientID, btnNext1.ClientID, gdbBrowser.ClientID, browserModalDialogExtender.ClientID, AGSInstanceUtil.GetServicesRoot(), ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(Resources.ManagerResources.PublishSummaryGISServicesString), ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(Resources.ManagerResources.PublishSummaryWebServicesString), ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(Resources.ManagerResources.AntiAliasingPrompt), ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(Resources.ManagerResources.TextAntiAliasingPrompt), getPublishableFileExtensionsAsJavascriptArray(), ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(Resources.ManagerResources.LblAlwaysEnabled));
            // The type and key pair identifies the block, and the final argument asks ASP.NET to
            // wrap the text in script tags.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "clientID", js, true);
        }
    }

    private string getPublishableFileExtensionsAsJavascriptArray()
    {
        // Builds a JavaScript array literal. Because the builder starts as "[" with length 1, a
        // comma is added only before the second and later entries. For example, {".mxd", ".msd"}
        // becomes "['.mxd','.msd']", and an empty list gives "[]".
        StringBuilder sb = new StringBuilder("[");
        List<string> publishableFileExtensions = ServerManagerFactory.GetFileExtensionProvider().GetPublishableFileExtensions();
        foreach (String ext in publishableFileExtensions)
        {
            if (sb.Length > 1)
                sb.Append(",");
            // Each extension is quoted as-is, without escaping.
            sb.AppendFormat("'{0}'",ext);
        }
        sb.Append("]");
        return sb.ToString();
    }

    private void showFolders()
    {
        // Rebuilds the list from scratch. Item 0 is always the root entry "host (Root)", which
        // serves as both text and value. ValidateService, FinishWizard and GetReturnUrl recognize
        // that exact label, case-insensitively, as the root folder.
        drlFolders.Items.Clear();
        string host = ServerManagerFactory.GetSOMServerHost();
        string rootText = host + " (" + Resources.ManagerResources.Root + ")";
        drlFolders.Items.Add(new ListItem(rootText, rootText));

        IFolderManager folderMgr = ServerManagerFactory.GetFolderManager();
        // Every folder reported by the folder manager follows the root item in the order returned;
        // the root label is not one of them.
        string[] folders = folderMgr.GetFolders();

        string currentFolder = UserCurrentFolder;

        foreach (string folder in folders)
        {
            ListItem li = new ListItem(folder, folder);
            // CompareTo uses a current-culture, case-sensitive comparison, so only an item
            // matching the session value in that sense is marked selected.
            if (folder.CompareTo(currentFolder) == 0)
                li.Selected = true;
            drlFolders.Items.Add(li);
        }

        // With no remembered folder the root item is selected. When the remembered folder is not
        // in the list, no item is explicitly marked.
        if (currentFolder.Length == 0)
            drlFolders.SelectedIndex = 0;
    }

    #endregion


    /// <summary>
    /// Callback for the validate button. Arguments are read by name, and the checks run in order:
    /// path given, path exists, name given, folder given, then name and folder rules. The first
    /// failure adds a single DisplayResourceError result and stops. On success it queues
    /// PublishWizard.OnValidationSuccess with the service type, a JSON service description and the
    /// disallowed capabilities.
    /// </summary>
    protected void ValidateResource(object sender, EventArgs e)
    {
        CallbackButton callbackButton = sender as CallbackButton;
        String serviceName = callbackButton.CallbackArguments["name"];
        String resourceFile = callbackButton.CallbackArguments["path"];
        String folderName = callbackButton.CallbackArguments["folder"];
        // Convert.ToBoolean turns a null argument into false, so a missing flag means "existing
        // folder".
        Boolean isNewFolder = Convert.ToBoolean(callbackButton.CallbackArguments["isNewFolder"]);

        // isRDS and isToolbox, together with the file path, let FileExtensionMap choose the
        // service type. serviceJSON is optional.
        Boolean isRDS = Convert.ToBoolean(callbackButton.CallbackArguments["isRDS"]);
        Boolean isToolbox = Convert.ToBoolean(callbackButton.CallbackArguments["isToolbox"]);
        String serviceJSON = callbackButton.CallbackArguments["serviceJSON"];

        if (string.IsNullOrEmpty(resourceFile))
        {
            callbackButton.CallbackResults.Add(DisplayResourceError(Resources.ManagerResources.ServiceResourceErrMsg1));
            return;
        }

        // The path is checked for existence before the service name, so a bad path is reported
        // even when the name is also missing.
        if (!DoesResourceFileExist(resourceFile))
        {
            callbackButton.CallbackResults.Add(DisplayResourceError(Resources.ManagerResources.ServiceParametersErrMsg4));
            return;
        }

        if (string.IsNullOrEmpty(serviceName))
        {
            callbackButton.CallbackResults.Add(DisplayResourceError(Resources.ManagerResources.ServiceResourceErrMsg2));
            return;
        }

        if (string.IsNullOrEmpty(folderName))
        {
            callbackButton.CallbackResults.Add(DisplayResourceError(Resources.ManagerResources.FolderNameRequired));
            return;
        }
        
        //get the service type
        String serviceType = FileExtensionMap.GetServiceType(resourceFile, isRDS, isToolbox);

        // check if service or folder name is valid/already used (for a new folder name)
        string error = ValidateService(serviceType, serviceName, isNewFolder, folderName);
            
        // ValidateService returns an empty string when everything passes; otherwise it returns the
        // localized message to show.
        if (!string.IsNullOrEmpty(error))
        {
            // Write out validation error
            callbackButton.CallbackResults.Add(DisplayResourceError(error));
            return;
        }

        // Exceptions from building the service description are turned into client errors: access
        // denial gets a dedicated message, and anything else shows the exception text.
        try
        {
            //get service info
            IServicesManager svcMgr = ServerManagerFactory.GetServicesManager();
            // A fresh instance carries the default extension list for this service type, and the
            // code below enables or disables entries in that list.
            IServiceInfo svcInfo = svcMgr.CreateNewServiceInstance(serviceType);

            string dataFrame = string.Empty;
            // Both initial values are replaced through the out arguments of
            // GetEnabledCapabilitiesForService.
            List<string> disallowedCapabilities = new List<string>();

            //get capabilities
            List<string> capabilities = GetEnabledCapabilitiesForService(serviceType, resourceFile, out dataFrame,
                out disallowedCapabilities);

            //enable/disable extensions based on default capabilities set
            if (string.Compare(serviceType, "MapServer") == 0) // set the data frame
            {
                // Map services add extension entries that depend on the document kind. An .mxd
                // gets GeoDataServer and GPServer entries, while an .msd gets only GeoDataServer
                // and also reports its anti-aliasing settings to the client. Both kinds set the
                // data frame returned by the capability lookup.
                IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();

                if (isMxd(resourceFile))
                {
                    string extType = "GeoDataServer";
                    IExtensionInfo extInfo = extMgr.CreateNewExtensionInfo(extType);
                    // The display name comes from a throwaway service instance of the extension's
                    // own type. It is looked up as that instance's extension whose name equals its
                    // type.
                    extInfo.DisplayName = svcMgr.CreateNewServiceInstance(extType).FindExtensionByName(extType).DisplayName;
                    svcInfo.Extensions.Add(extInfo);

                    extType = "GPServer";
                    extInfo = extMgr.CreateNewExtensionInfo(extType);
                    extInfo.DisplayName = svcMgr.CreateNewServiceInstance(extType).FindExtensionByName(extType).DisplayName;
                    svcInfo.Extensions.Add(extInfo);

                    ((IMapServiceInfo)svcInfo).DataFrame = dataFrame;
                }
                else if (isMsd(resourceFile))
                {
                    string extType = "GeoDataServer";
                    IExtensionInfo extInfo = extMgr.CreateNewExtensionInfo(extType);
                    extInfo.DisplayName = svcMgr.CreateNewServiceInstance(extType).FindExtensionByName(extType).DisplayName;
                    svcInfo.Extensions.Add(extInfo);
                    ((IMapServiceInfo)svcInfo).DataFrame = dataFrame;

                    IMapDocumentInfoProvider pro = ServerManagerFactory.GetMapDocumentInfoProvider();
                    string antiAliasingMode;
                    string textAntiAliasingMode;
                    pro.GetAntiAliasingValuesForMsd(resourceFile, out antiAliasingMode, out textAntiAliasingMode);

                    // The two mode strings are inserted into single-quoted literals as returned by
                    // the provider. This result is added ahead of the OnValidationSuccess result
                    // queued further down.
                    callbackButton.CallbackResults.Add(CallbackResult.CreateJavaScript(string.Format("PublishWizard._setAntiAliasingValuesForMsd('{0}','{1}');", antiAliasingMode, textAntiAliasingMode)));

                }
            }

            // The order matters. The first call turns off every extension except the one named
            // after the service type. The second then turns on each extension named in the
            // capabilities. For a MapServer with capabilities {"WMSServer"}, the result is
            // MapServer and WMSServer on and all others off. Reversing the calls would wipe out
            // the capability-based choices.
            DisableAllExtensionsForService(svcInfo);
            EnableExtensionsBasedOnCapabilities(svcInfo, capabilities);

            // For map documents, some extensions start unchecked even if a capability enabled
            // them. For a MapServer, the GeoDataServer entry is certain to exist at this point
            // because both the .mxd and .msd branches above added it.
            if (isMxd(resourceFile) || isMsd(resourceFile))
            {
                // in the map package, Feature Access service will be one of the options, beside WMSServer, WCSServer for MapServer
                if (string.Compare(serviceType, "MapServer") == 0)
                    svcInfo.FindExtensionByName("GeoDataServer").Enabled = false; // only when creating map service from mapdocument

                // Proper preselection of the extensions according to the choices in the map package. WCSServer/WFS(FeatureServer)/WMSServer are extensions.
                // However currently, in general, FeatureServer is not a extension which will cause an exception in CreateNewExtensionInfo.

                if (string.Compare(serviceType, "MapServer") == 0 || string.Compare(serviceType, "GeoDataServer") == 0)
                {

                    // WFSServer and WCSServer may be absent from this service type's extension
                    // list, hence the null tests before each one is disabled.
                    if (svcInfo.FindExtensionByName(("WFSServer")) != null) //feature service
                        svcInfo.FindExtensionByName("WFSServer").Enabled = false;

                    if (svcInfo.FindExtensionByName("WCSServer") != null)
                        svcInfo.FindExtensionByName("WCSServer").Enabled = false;

                }
            }

            // For example, {"Query","Data"} becomes "Query,Data", and an empty list gives an empty
            // string.
            string disallowedCapabilitiesString = string.Join(",", disallowedCapabilities.ToArray());

            // JSON already sent by the client takes precedence over svcInfo. It is parsed and
            // re-serialized, so JSON that cannot be parsed throws and is reported by the general
            // catch below. The result is inserted unquoted as the second argument, so the client
            // receives an object literal.
            if (!string.IsNullOrEmpty(serviceJSON))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string serviceJSONString = serializer.Serialize(serializer.DeserializeObject(serviceJSON));
                callbackButton.CallbackResults.Add(CallbackResult.CreateJavaScript(String.Format("PublishWizard.OnValidationSuccess('{0}',{1}, '{2}');", serviceType, serviceJSONString, disallowedCapabilitiesString)));
            }
            else
            {
                //create service info
                string serviceInfoJSONString = svcInfo.GetAsJSONString();
                // Without client JSON, the description built above, with its extension choices,
                // becomes that object literal.
                callbackButton.CallbackResults.Add(CallbackResult.CreateJavaScript(String.Format("PublishWizard.OnValidationSuccess('{0}',{1}, '{2}');", serviceType, serviceInfoJSONString, disallowedCapabilitiesString)));
            }
        }
        catch (UnauthorizedAccessException)
        {
            callbackButton.CallbackResults.Add(DisplayResourceError(Resources.ManagerResources.SOCHasNoAccess));
        }
        catch (Exception ex)
        {
            callbackButton.CallbackResults.Add(DisplayResourceError(ex.Message));
        }
    }

    /// <summary>
    /// Leaves enabled only the extension whose TypeName equals the service's own TypeName, using a
    /// culture-sensitive, case-sensitive comparison; every other extension is switched off.
    /// </summary>
    private void DisableAllExtensionsForService(ESRI.ArcGIS.Manager.ServerManager.IServiceInfo serviceInfo)
    {
        foreach (ESRI.ArcGIS.Manager.ServerManager.IExtensionInfo extInfo in serviceInfo.Extensions)
        {
            if (string.Compare(extInfo.TypeName, serviceInfo.TypeName) == 0)
            {
                extInfo.Enabled = true;//Publish Web Service always required
            }
            else
            {
                extInfo.Enabled = false;
            }
        }
    }

    private void EnableExtensionsBasedOnCapabilities(ESRI.ArcGIS.Manager.ServerManager.IServiceInfo serviceInfo,
        List<string> capabilities)
    {
        // Each capability name is looked up as an extension name. Names with no matching extension
        // are skipped, and extensions already enabled stay enabled.
        foreach (string capability in capabilities)
        {
            ESRI.ArcGIS.Manager.ServerManager.IExtensionInfo extInfo = serviceInfo.FindExtensionByName(capability);
            if (extInfo != null)
            {
                extInfo.Enabled = true;
            }
        }
    }

    /// <summary>
    /// Callback for the finish button. It consumes the serviceType and serviceJSON produced by
    /// ValidateResource, possibly after the client edited the JSON. The steps are: create the
    /// folder if it is new, qualify the name with the folder, rebuild the service from the JSON,
    /// apply type-specific settings, then add and start it. Companion GP and geodata services
    /// follow. Each add or start failure returns at once with an OnPublishFail result, after
    /// whatever was created before that point.
    /// </summary>
    protected void FinishWizard(object sender, EventArgs e)
    {
        CallbackButton btn = sender as CallbackButton;
        String serviceName = btn.CallbackArguments["name"];
        String resourceFile = btn.CallbackArguments["path"];
        String folderName = btn.CallbackArguments["folder"];
        String serviceJSON = btn.CallbackArguments["serviceJSON"];
        String serviceType = btn.CallbackArguments["serviceType"];
        // As in ValidateResource, a missing flag converts to false.
        Boolean isNewFolder = Convert.ToBoolean(btn.CallbackArguments["isNewFolder"]);

        Boolean isRDS = Convert.ToBoolean(btn.CallbackArguments["isRDS"]);

        IServicesManager svcMgr = ServerManagerFactory.GetServicesManager();
        IServerDirectoryManager serverDirMgr = ServerManagerFactory.GetServerDirectoryManager();
        IFolderManager folderMgr = ServerManagerFactory.GetFolderManager();


        // create the folder if this is a new one
        // (note: validation of whether folder already exists is done before this method is called)
        if (isNewFolder)
        {
            // The folder is created before any service is added, so a folder-qualified service
            // name has somewhere to live.
            folderMgr.CreateFolder(folderName);
        }

        // if no service name specified use maps name
        if (string.IsNullOrEmpty(serviceName))
            serviceName = Path.GetFileNameWithoutExtension(resourceFile);


        // formulate url
        string host = ServerManagerFactory.GetSOMServerHost();
        // An empty name first falls back to the resource file name; for example,
        // "C:\data\roads.mxd" gives "roads". A real folder then prefixes it, so folder "Transport"
        // gives "Transport/roads". An empty folder, or the root label compared case-insensitively,
        // leaves the name unqualified. ValidateService applies the same rule, so the checked name
        // matches the published one.
        if (string.Compare(folderName, host + " (" + Resources.ManagerResources.Root + ")", true) != 0 && !string.IsNullOrEmpty(folderName))
        {
            serviceName = folderName + "/" + serviceName;
        }


         //create the app service
        {
            
            //Create Service Info
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The "as" cast yields null when the JSON's top level is not an object.
            Dictionary<string, object> svcInfoDict = serializer.DeserializeObject(serviceJSON) as Dictionary<string, object>;

            IServiceInfo svcInfo = svcMgr.CreateNewServiceInstance(serviceType);
            IExtensionManager extMgr = ServerManagerFactory.GetExtensionManager();

            
            // The name is set after the JSON is loaded, so the folder-qualified name overrides any
            // name carried in the JSON. Publish defaults are applied after both.
            svcInfo.GetFromJSONStringDictionary(svcInfoDict, extMgr);
            svcInfo.Name = serviceName;
            svcInfo.SetPublishDefault();

            // These flags are set only in the MapServer branch, from enabled extensions. They
            // decide whether companion services are published after the main one.
            bool hasGPExtension = false;
            bool hasGDBExtension = false;

            string serviceTypeCapture = svcInfo.TypeName;
            // The switch uses the instance's TypeName, not the serviceType argument. Types without
            // a case get no extra setup.
            switch (serviceTypeCapture)
            {
                case "MapServer":
                    IMapServiceInfo mapServiceInfo = (svcInfo as IMapServiceInfo);
                    mapServiceInfo.FilePath = resourceFile;

                    // "::use_first" is a marker replaced by the first OUTPUT server directory's
                    // path and URL, with image results returned by URL. When no output directory
                    // exists, the paths are emptied and the return type becomes "MIME".
                    if (mapServiceInfo.OutputDir.Equals("::use_first"))
                    {
                        // use the directory based on server's appDir homeSettings. Else, this service start will break.
                        IServerDirectoryInfo[] outputDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.OUTPUT);
                        if (outputDirs != null && outputDirs.Length > 0)
                        {
                            mapServiceInfo.OutputDir = outputDirs[0].Path;
                            mapServiceInfo.VirtualOutputDir = outputDirs[0].Url;
                            mapServiceInfo.SupportedImageReturnTypes = "URL";
                        }
                        else
                        {
                            mapServiceInfo.OutputDir = string.Empty;
                            mapServiceInfo.VirtualOutputDir = string.Empty;
                            mapServiceInfo.SupportedImageReturnTypes = "MIME";
                        }

                    }

                    // Records whether the GP and geodata extensions are enabled, and fills
                    // endpoint properties for the OGC and KML extensions. For the name
                    // "Transport/roads" with services root R, the WFS schema URI becomes R +
                    // "Transport/roads/MapServer/WFSServer".
                    foreach (IExtensionInfo extension in svcInfo.Extensions)
                    {
                        if (extension.TypeName.Equals("GPServer"))
                        {
                            if (extension.Enabled) hasGPExtension = true;
                        }
                        else if (extension.TypeName.Equals("GeoDataServer"))
                        {
                            if (extension.Enabled) hasGDBExtension = true;
                        }
                        else if (extension.TypeName.Equals("WFSServer"))
                        {
                            // Properties are different from service properties. 
                            string outputValue = AGSInstanceUtil.GetServicesRoot() + mapServiceInfo.Name + "/" + mapServiceInfo.TypeName + "/WFSServer";
                            // Slashes become underscores, so "Transport/roads" gives the prefix
                            // "Transport_roads".
                            string appPrefixValue = svcInfo.Name.Replace("/", "_");
                            extension.Properties["AppSchemaURI"] = outputValue;
                            extension.Properties["AppSchemaPrefix"] = appPrefixValue;

                        }
                        else if (extension.TypeName.Equals("WMSServer"))
                        {
                            // use default values
                            extension.Properties["OnlineResource"] = AGSInstanceUtil.GetServicesRoot() + mapServiceInfo.Name + "/" + mapServiceInfo.TypeName + "/WMSServer";
                            // published as the map name
                            extension.Properties["Title"] = svcInfo.Name;
                            // The WMS title is the folder-qualified service name, and its layer
                            // name is always the fixed string "WMS".
                            extension.Properties["Name"] = "WMS";
                        }
                        else if (extension.TypeName.Equals("KmlServer"))
                        {
                            //KML now is a service. Before 10.0, the output was via a WMSServer extension. Then the extension.EnpointURL is mapped to the endpoint
                            string output = AGSInstanceUtil.GetServicesRoot() + mapServiceInfo.Name + "/" + mapServiceInfo.TypeName;
                            // The KML endpoint is the map service's own URL, R + name +
                            // "/MapServer", with no extension segment.
                            extension.Properties["EndPointURL"] = output;
                        }

                    }
                    // After the flags have been read, the GeoDataServer and GPServer entries are
                    // removed from the map service. If they were enabled, the blocks after
                    // StartService publish them as separate services of those types.
                    IExtensionInfo extret = svcInfo.FindExtensionByName("GeoDataServer");
                    if (extret != null)
                        svcInfo.Extensions.Remove(extret);
                    extret = svcInfo.FindExtensionByName("GPServer");
                    if (extret != null)
                        svcInfo.Extensions.Remove(extret);

                    break;
                case "GeocodeServer":
                    //Several service types require file paths to be split.
                    IGeocodeServiceInfo geocodeServiceInfo = (svcInfo as IGeocodeServiceInfo);
                    // A path containing "SERVER=" is treated as a connection string. The locator
                    // then takes serviceName, which by now includes any folder prefix.
                    if (resourceFile.IndexOf("SERVER=", StringComparison.InvariantCultureIgnoreCase) > -1)
                    {
                        geocodeServiceInfo.Locator = serviceName;
                        geocodeServiceInfo.LocatorWorkspaceConnectionString = resourceFile;
                    }
                    else
                    {
                        // The path is split at the last backslash. For example,
                        // "C:\loc\streets.loc" gives locator "streets" and workspace "C:\loc\",
                        // with a trailing backslash added only in the .loc case. "C:\loc\streets"
                        // gives "streets" and "C:\loc".
                        int lastSlashIndex = resourceFile.LastIndexOf('\\');
                        string fileName = resourceFile.Substring(lastSlashIndex + 1);
                        string path = resourceFile.Substring(0, lastSlashIndex);
                        // The first dot is used, so for "a.b.loc" the extension is read as
                        // "b.loc", and the file name is kept whole.
                        int dotIndex = fileName.IndexOf('.'); //File might not have an extension
                        if (dotIndex > -1)
                        {
                            string extension = fileName.Substring(dotIndex + 1);
                            if (extension.Equals("loc", StringComparison.InvariantCultureIgnoreCase))
                            {
                                fileName = fileName.Substring(0, dotIndex);
                                path += "\\";
                            }
                        }
                        geocodeServiceInfo.Locator = fileName;
                        geocodeServiceInfo.LocatorWorkspacePath = path;
                    }
                    break;
                case "GeoDataServer":
                    // Geodata services use the same "::use_first" output directory replacement as
                    // map services, without an image return type, and also set the WFS schema
                    // properties.
                    IGeoDataServiceInfo geoDataServiceInfo = (svcInfo as IGeoDataServiceInfo);
                    geoDataServiceInfo.FilePath = resourceFile;

                    if (geoDataServiceInfo.OutputDir.Equals("::use_first"))
                    {
                        // use the directory based on server's appDir homeSettings. Else, this service start will break.
                        IServerDirectoryInfo[] outputDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.OUTPUT);
                        if (outputDirs != null && outputDirs.Length > 0)
                        {
                            geoDataServiceInfo.OutputDir = outputDirs[0].Path;
                            geoDataServiceInfo.VirtualOutputDir = outputDirs[0].Url;
                        }
                        else
                        {
                            geoDataServiceInfo.OutputDir = string.Empty;
                            geoDataServiceInfo.VirtualOutputDir = string.Empty;
                        }
                    }

                    foreach (IExtensionInfo extension in svcInfo.Extensions)
                    {
                        if (extension.TypeName.Equals("WFSServer"))
                        {
                            string outputValue = AGSInstanceUtil.GetServicesRoot() + geoDataServiceInfo.Name + "/" + geoDataServiceInfo.TypeName + "/WFSServer";
                            string appPrefixValue = svcInfo.Name.Replace("/", "_");
                            extension.Properties["AppSchemaURI"] = outputValue;
                            extension.Properties["AppSchemaPrefix"] = appPrefixValue;

                        }
                    }

                    break;

                case "GlobeServer":
                    IGlobeServiceInfo globeServiceInfo = (svcInfo as IGlobeServiceInfo);
                    // Globe services only need the resource path.
                    globeServiceInfo.FilePath = resourceFile;
                    break;
                case "GPServer":
                    IGPServiceInfo gpServiceInfo = (svcInfo as IGPServiceInfo);
                    // The resource is the toolbox. Jobs and output directories each replace their
                    // own "::use_first" marker, from the JOB and OUTPUT directory lists
                    // respectively.
                    gpServiceInfo.ToolBox = resourceFile;

                    if (gpServiceInfo.JobsDir.Equals("::use_first"))
                    {
                        // use the directory based on server's appDir homeSettings. Else, this service start will break.
                        IServerDirectoryInfo[] jobsDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.JOB);
                        if (jobsDirs != null && jobsDirs.Length > 0)
                        {
                            gpServiceInfo.JobsDir = jobsDirs[0].Path;
                            gpServiceInfo.VirtualJobsDir = jobsDirs[0].Url;
                        }
                        else
                        {
                            gpServiceInfo.JobsDir = string.Empty;
                            gpServiceInfo.VirtualJobsDir = string.Empty;
                        }
                    }

                    if (gpServiceInfo.OutputDir.Equals("::use_first"))
                    {
                        // use the directory based on server's appDir homeSettings. Else, this service start will break.
                        IServerDirectoryInfo[] outputDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.OUTPUT);
                        if (outputDirs != null && outputDirs.Length > 0)
                        {
                            gpServiceInfo.OutputDir = outputDirs[0].Path;
                            gpServiceInfo.VirtualOutputDir = outputDirs[0].Url;
                        }
                        else
                        {
                            gpServiceInfo.OutputDir = string.Empty;
                            gpServiceInfo.VirtualOutputDir = string.Empty;
                        }
                    }
                    break;

                case "ImageServer":
                    // The resource counts as a mosaic when its extension matches,
                    // case-insensitively, any extension registered for ImageServer. A path with no
                    // extension matches nothing.
                    var imageServiceInfo = svcInfo as ImageServiceInfo;

                    //Get mosaic info
                    bool isMosaic = false;
                    List<string> RasterCatalogFileExtensions = ServerManagerFactory.GetFileExtensionProvider().GetFileExtensionsForServerObjectType("ImageServer");
                    
                    string fileExtension = Path.GetExtension(resourceFile);
                    foreach (string ext in RasterCatalogFileExtensions)
                    {
                        if (string.Compare(ext, fileExtension, true) == 0)
                        {
                            isMosaic = true;
                            break;
                        }
                    }
                    
                    //Get output directories
                    IServerDirectoryInfo[] imageOutputDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.OUTPUT);
                    // Unlike the other types, the image service always takes the first OUTPUT
                    // directory, whatever value its JSON held.
                    if (imageOutputDirs != null && imageOutputDirs.Length > 0)
                    {
                        imageServiceInfo.OutputDir = imageOutputDirs[0].Path;
                        imageServiceInfo.VirtualOutputDir = imageOutputDirs[0].Url;
                    }
                    else
                    {
                        imageServiceInfo.OutputDir = string.Empty;
                        imageServiceInfo.VirtualOutputDir = string.Empty;
                    }

                    //Handle dataset vs mosaic file path, no need to set Data Store Config, Managed Mosaic or Raster TYpe for Raster Catalog                    
                    bool isServiceBool = string.Compare(fileExtension, ".iscdef", true) == 0;
                    // Non-.iscdef mosaic or RDS resources are published by Path. Every other
                    // resource, including any .iscdef file, is published as a service definition.
                    // Each branch clears the other property.
                    if ((isMosaic || isRDS) && !isServiceBool)
                    {
                        imageServiceInfo.Path = resourceFile;
                        imageServiceInfo.ServiceDefinition = string.Empty;
                    }
                    else
                    {
                        imageServiceInfo.ServiceDefinition = resourceFile;
                        imageServiceInfo.Path = string.Empty;
                    }

                    //Set Managed mosaic dataset properties
                    string workspacePath = String.Empty;
                    string datasetName = String.Empty;
                    string isLocked = String.Empty;
                    string isMultidimensional = String.Empty;
                    string multidimensionalInfo = String.Empty;
                    string rasterTypeName = String.Empty;
                    // Filled by GetMosaicDefinitionProperties as two parallel object arrays, one
                    // of property names and one of values.
                    object mdProperties = null;
                    object mdValues = null;

                    // For non-.iscdef resources, each known property name is found in the names
                    // array by GetIndex, and the value at the same index is copied as a string.
                    // For example, names ["MaxRecordCount","AllowedFields"] with values [1000,"*"]
                    // set MaxRecordCount to "1000".
                    if (!isServiceBool)
                    {
                        ILayerInfoProvider lip = ServerManagerFactory.GetLayerInfoProvider();
                        lip.GetMosaicDefinitionProperties(resourceFile, out mdProperties, out mdValues, out multidimensionalInfo);
                        if (mdProperties != null && mdValues != null)
                        {
                            object[] mdValuesArray = (Object[])mdValues;
                            object[] mdProperitesArray = (Object[])mdProperties;
                            imageServiceInfo.AllowedFields = mdValuesArray[GetIndex("AllowedFields", mdProperitesArray)].ToString();
                            imageServiceInfo.AllowedMosaicMethods = mdValuesArray[GetIndex("AllowedMosaicMethods", mdProperitesArray)].ToString();
                            imageServiceInfo.AllowedCompressions = mdValuesArray[GetIndex("AllowedCompressions", mdProperitesArray)].ToString();
                            imageServiceInfo.AllowedItemMetadata = mdValuesArray[GetIndex("AllowedItemMetadata", mdProperitesArray)].ToString();
                            imageServiceInfo.MaxMosaicImageCount = mdValuesArray[GetIndex("MaxMosaicImageCount", mdProperitesArray)].ToString();
                            imageServiceInfo.MaxDownloadImageCount = mdValuesArray[GetIndex("MaxDownloadImageCount", mdProperitesArray)].ToString();
                            imageServiceInfo.MaxRecordCount = mdValuesArray[GetIndex("MaxRecordCount", mdProperitesArray)].ToString();
                            imageServiceInfo.DefaultCompressionQuality = mdValuesArray[GetIndex("DefaultCompressionQuality", mdProperitesArray)].ToString();
                        }
                    }

                    // Only enabled WCS and WMS extensions are touched. SetPublishDefault runs
                    // first, so the three WMS values written after it are the ones kept.
                    foreach (IExtensionInfo extension in svcInfo.Extensions)
                    {
                        if (extension.Enabled)
                        {
                            if (extension.TypeName.Equals("WCSServer") || extension.TypeName.Equals("WMSServer"))
                            {
                                //kmz enabled default values will be set in server Manager
                                extension.SetPublishDefault();

                                // use default values
                                if (extension.TypeName.Equals("WMSServer"))
                                {
                                    extension.Properties["OnlineResource"] = AGSInstanceUtil.GetServicesRoot() + imageServiceInfo.Name + "/" + imageServiceInfo.TypeName + "/WMSServer";
                                    extension.Properties["Title"] = svcInfo.Name;
                                    extension.Properties["Name"] = "WMS";
                                }

                            }

                        } // enabled
                    }// foreach extensions
                    break;
            }

                //create svc
            string status = string.Empty;
            // Failures are reported separately: adding uses PublishErrorMsg1 and starting uses
            // PublishErrorMsg2. The folder is passed along so the client also receives the return
            // URL.
            try
            {
                svcMgr.AddService(svcInfo);
            }
            catch (Exception ex)
            {
                status = ManagerResources.PublishErrorMsg1 + " " + ex.Message;
                btn.CallbackResults.Add(GetServiceCreationError(status, folderName));
                return;
            }

            // catch an error starting the service
            try
            {
                // The service is started under its folder-qualified name and its type.
                svcMgr.StartService(svcInfo.Name, svcInfo.TypeName);
            }
            catch (Exception ex)
            {
                status = ManagerResources.PublishErrorMsg2 + " " + ex.Message;
                btn.CallbackResults.Add(GetServiceCreationError(status, folderName));
                return;
            }


            //Auto start gp service if map service extension is enabled
            if (hasGPExtension)
            {
                //get service info
                IGPServiceInfo gpSvcInfo = svcMgr.CreateNewServiceInstance("GPServer") as IGPServiceInfo;
                // The companion GP service uses the same qualified name as the map service but a
                // different type. It points back to that map service and copies its data frame;
                // the cast holds because hasGPExtension is set only in the MapServer branch.
                gpSvcInfo.Name = serviceName;
                gpSvcInfo.SetPublishDefault();
                gpSvcInfo.MapFile = resourceFile;
                gpSvcInfo.MapServer = serviceName;
                gpSvcInfo.DataFrame = (svcInfo as IMapServiceInfo).DataFrame;

                // Jobs and output directories are taken from the first listed entries when any
                // exist; otherwise the instance's defaults are kept.
                IServerDirectoryInfo[] jobsDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.JOB);
                if (jobsDirs != null && jobsDirs.Length > 0)
                {
                    gpSvcInfo.JobsDir = jobsDirs[0].Path;
                    gpSvcInfo.VirtualJobsDir = jobsDirs[0].Url;
                }

                IServerDirectoryInfo[] outputDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.OUTPUT);
                if (outputDirs != null && outputDirs.Length > 0)
                {
                    gpSvcInfo.OutputDir = outputDirs[0].Path;
                    gpSvcInfo.VirtualOutputDir = outputDirs[0].Url;
                }

                try
                {
                    svcMgr.AddService(gpSvcInfo);
                }
                catch (Exception ex)
                {
                    status = ManagerResources.PublishErrorMsg1 + " " + ex.Message;
                    btn.CallbackResults.Add(GetServiceCreationError(status, folderName));
                    return;
                }
                try
                {
                    svcMgr.StartService(gpSvcInfo.Name, gpSvcInfo.TypeName);
                }
                catch (Exception ex)
                {
                    status = ManagerResources.PublishErrorMsg2 + " " + ex.Message;
                    btn.CallbackResults.Add(GetServiceCreationError(status, folderName));
                    return;
                }

            }

            //Auto start geodatabase service if map service extension is enabled
            if (hasGDBExtension)
            {
                //get service info
                IGeoDataServiceInfo gdbSvcInfo = svcMgr.CreateNewServiceInstance("GeoDataServer") as IGeoDataServiceInfo;
                // The companion geodata service also reuses the map service's name, document and
                // data frame. Its output directory follows the same "::use_first" rule as the
                // GeoDataServer case.
                gdbSvcInfo.Name = serviceName;
                gdbSvcInfo.SetPublishDefault();
                gdbSvcInfo.MapFile = resourceFile;
                gdbSvcInfo.DataFrame = (svcInfo as IMapServiceInfo).DataFrame;

                if (gdbSvcInfo.OutputDir.Equals("::use_first"))
                {
                    // use the directory based on server's homeSettings. Else, this service start will break.
                    IServerDirectoryInfo[] outputDirs = serverDirMgr.GetDirectories(DirectoryTypeEnum.OUTPUT);
                    if (outputDirs != null && outputDirs.Length > 0)
                    {
                        gdbSvcInfo.OutputDir = outputDirs[0].Path;
                        gdbSvcInfo.VirtualOutputDir = outputDirs[0].Url;
                    }
                    else
                    {
                        gdbSvcInfo.OutputDir = string.Empty;
                        gdbSvcInfo.VirtualOutputDir = string.Empty;
                    }
                }
                try
                {
                    svcMgr.AddService(gdbSvcInfo);
                }
                catch (Exception ex)
                {
                    status = ManagerResources.PublishErrorMsg1 + " " + ex.Message;
                    btn.CallbackResults.Add(GetServiceCreationError(status, folderName));
                    return;
                }
                try
                {
                    svcMgr.StartService(gdbSvcInfo.Name, gdbSvcInfo.TypeName);
                }
                catch (Exception ex)
                {
                    status = ManagerResources.PublishErrorMsg2 + " " + ex.Message;
                    btn.CallbackResults.Add(GetServiceCreationError(status, folderName));
                    return;
                }
            }
            
        }

        // On success, the client is sent to the service list for the target folder, using the URL
        // from GetReturnUrl escaped for a quoted literal.
        string returnJs = string.Format("PublishWizard.OnSuccessfulPublish('{0}');", ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(GetReturnUrl(folderName)));
        btn.CallbackResults.Add(new CallbackResult(null, null, "javascript",returnJs));
    }

    private int GetIndex(string name, Object[] nameArray)
    {
        for (int i = 0; i < nameArray.Length; i++)
        {
            // Linear search comparing each element's ToString with ordinal equality. It returns
            // the first matching index, or -1 when the name is absent.
            if (name == nameArray[i].ToString()) return i;
        }
        return -1;
    }

    private CallbackResult GetServiceCreationError(string errorMsg, string folder)
    {
        // Both the URL and the message are escaped, because each ends up inside single quotes in
        // the OnPublishFail call.
        string url = ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(GetReturnUrl(folder));

        errorMsg = ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(errorMsg);

        return new CallbackResult(null, null, "javascript",
            String.Format("PublishWizard.OnPublishFail('{0}','{1}');", errorMsg, url));
    }

    private string GetReturnUrl(string folder)
    {
        // For application path "/app" and folder "My Maps", the result is
        // "/app/Modules/Services/OrganizeServices.aspx?Folder=My+Maps". An empty folder or the
        // root label adds no query string.
        string url = Request.ApplicationPath + "/Modules/Services/OrganizeServices.aspx";

        string host = ServerManagerFactory.GetSOMServerHost();
        if (!string.IsNullOrEmpty(folder) && string.Compare(folder, host + " (" + Resources.ManagerResources.Root + ")", true) != 0)
            url += string.Format("?Folder={0}", HttpUtility.UrlEncode(folder));
        return url;
    }


    // Get enabled capabilities based on service type and resourcepath
    private List<string> GetEnabledCapabilitiesForService(string serviceType, string resourcePath, out string dataFrame, out List<string> disallowedCapabilities)
    {
        // Out parameters must be assigned on every path. Only MapServer consults the map document
        // provider, which fills dataFrame and disallowedCapabilities. Every other type returns the
        // freshly created empty list, so the caller's capability and disallowed lists are then the
        // same empty instance.
        dataFrame = string.Empty;
        disallowedCapabilities = new List<string>();

        switch (serviceType)
        {
            case "MapServer":
                List<string> capabilities = new List<string>();
                IMapDocumentInfoProvider pro = ServerManagerFactory.GetMapDocumentInfoProvider();
                if (isMsd(resourcePath))
                {
                    return pro.GetMsdMapCapabilities(resourcePath, out dataFrame, out disallowedCapabilities);
                }
                return pro.GetMapCapabilities(resourcePath, out dataFrame, out disallowedCapabilities);
            case "GeoDataServer":
            case "ImageServer":
                break;
        }

        return disallowedCapabilities;
    }
    /// <summary>
    /// Compares the last four characters case-insensitively, so "C:\maps\City.MXD" counts as an
    /// .mxd.
    /// </summary>
    private bool isMxd(string resourcePath) { return (String.Compare(resourcePath.Substring(resourcePath.Length - 4), ".mxd", true) == 0); }
    /// <summary>
    /// The same test for .msd. A name such as "x.msdx" or a connection string does not end in
    /// ".msd", so it yields false.
    /// </summary>
    private bool isMsd(string resourcePath) { return (String.Compare(resourcePath.Substring(resourcePath.Length - 4), ".msd", true) == 0); }

    // Determine if service name or folder name are valid and if service name is not already existent
    private string ValidateService(string serviceType, string serviceName, bool isNewFolder, string folderName)
    {
        // For a new folder, only the folder is checked: first that it does not already exist, then
        // that its name is valid. The service name's validity and duplicate checks are skipped on
        // this path.
        string bIsValidError = string.Empty;

        if (isNewFolder)
        {
            // validate folder name is not already used and that is valid
            if (FolderAlreadyExists(folderName))
            {
                return Resources.ManagerResources.FolderAlreadyExists;
            }
            if (!ServiceNameValidator.isValidFolderName(folderName))
            {
                return Resources.ManagerResources.InvalidFolderName;
            }
            return string.Empty;
        }

        // validate service name
        IServicesManager svcMgr = ServerManagerFactory.GetServicesManager();
        // For an existing folder, the name is qualified exactly as FinishWizard does it. Validity
        // is tested on the bare name, while the duplicate test uses the qualified name together
        // with the service type.
        string serviceNameWithFolder = serviceName;
        string host = ServerManagerFactory.GetSOMServerHost();

        if (string.Compare(folderName, host + " (" + Resources.ManagerResources.Root + ")", true) != 0 && !string.IsNullOrEmpty(folderName))
        {
            serviceNameWithFolder = folderName + "/" + serviceName;
        }

        if (!ServiceNameValidator.isValidServiceName(serviceName)) return Resources.ManagerResources.InvalidServiceName;
        if (svcMgr.DoesServiceAlreadyExist(serviceNameWithFolder, serviceType)) return Resources.ManagerResources.ServiceResourceErrMsg3;

        return string.Empty;
    }

    private bool FolderAlreadyExists(string folderName)
    {
        bool exists = false;
        IFolderManager folderMgr = ServerManagerFactory.GetFolderManager();
        string[] folders = folderMgr.GetFolders();

        foreach (string folder in folders)
        {
            // Names are compared case-insensitively, so "transport" matches an existing
            // "Transport". The loop stops at the first match.
            if (string.Compare(folder, folderName, true) == 0)
            {
                exists = true;
                break;
            }
        }

        return exists;
    }

    private CallbackResult DisplayResourceError(string errorMsg)
    {
        // The message is escaped because it is placed inside a single-quoted argument of
        // PublishWizard.DisplayResourceError.
        errorMsg = ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(errorMsg);

        return new CallbackResult(null, null, "javascript",
            String.Format("PublishWizard.DisplayResourceError('{0}');", errorMsg));
    }

    /// <summary>
    /// Connection strings are accepted without a check. Other paths are cut just after the first
    /// ".gdb", ".mdb" or ".sde" found case-insensitively, tried in that order. For example,
    /// "D:\data\city.gdb\roads" is checked as "D:\data\city.gdb". Paths without any of these are
    /// checked whole.
    /// </summary>
    private bool DoesResourceFileExist(string resourceFileName)
    {
        // if it is a database connection string then it always (assumed) exists
        if (resourceFileName.IndexOf("SERVER=", StringComparison.InvariantCultureIgnoreCase) > -1)
        {
            return true;
        }

        // else, the workspace can hang off a folder or file (gdb or mdn)
        // so strip off the file name and validate it exists

        int fileLoc;

        // if a workspace folder (file gdb or personal gdb) then strip off the file name after .gdb extension
        // note that .mdb and .sde names are assume to be file names, not folders. Rely on that the settings wizards also only allow paths to workspaces other than mdb and sde

        string checkFile;
        if ((fileLoc = resourceFileName.IndexOf(".gdb", StringComparison.InvariantCultureIgnoreCase)) > -1)
        {
            checkFile = resourceFileName.Substring(0, fileLoc + 4);
        }
        // else if a workspace folder (personal gdb) then strip off the file name after .mdb extension
        else if ((fileLoc = resourceFileName.IndexOf(".mdb", StringComparison.InvariantCultureIgnoreCase)) > -1)
        {
            checkFile = resourceFileName.Substring(0, fileLoc + 4);
        }
        // else if a workspace folder (sde) then strip off the file name after .sde extension
        else if ((fileLoc = resourceFileName.IndexOf(".sde", StringComparison.InvariantCultureIgnoreCase)) > -1)
        {
            checkFile = resourceFileName.Substring(0, fileLoc + 4);
        }
        else
        {
            checkFile = resourceFileName;
        }

        // Either a directory or a file satisfies the check, which covers folder-based file
        // geodatabases as well as single-file resources.
        return Directory.Exists(checkFile) || File.Exists(checkFile);
    }
}
