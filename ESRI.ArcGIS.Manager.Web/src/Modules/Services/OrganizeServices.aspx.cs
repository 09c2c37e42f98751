/*
 * Lists the services in one server folder and lets the user sort and page them, run start, stop,
 * restart, pause or delete commands on selected services, and create, delete or edit folders.
 * Page_Load builds the folder dropdown and protocol list on the first request. Page_PreRender then
 * emits startup script that gives the client ServicesManager object the control IDs, the folders
 * as JSON and the current folder, and that script drives the later callbacks. Each callback
 * handler reads its arguments from a CallbackButton, acts through the server manager interfaces
 * and returns rendered HTML fragments and JavaScript as CallbackResult entries. The current folder
 * and page number live in session state, while the folder list is cached per request in _folders.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Framework.Controls;
using System.IO;

public partial class Services_OrganizeServices : ManagerWebPage, System.Web.SessionState.IRequiresSessionState
{
#region Class Members
    /// <summary>
    /// Maps the client's "operation" text to an action in ExecuteCommand. Start is also the
    /// fallback when the text matches no case.
    /// </summary>
    private enum CommandType
    {
        Start = 0,
        Stop,
        Restart,
        Pause,
        Delete
    };

    /// <summary>
    /// Read from the ServicesPageCount app setting, or 10 when it is absent. Convert.ToInt32 throws
    /// FormatException on a non-numeric setting. The value must be positive because RefreshServices
    /// divides by it when counting pages.
    /// </summary>
    private int PageSize = ConfigurationManager.AppSettings["ServicesPageCount"] != null ?
                           Convert.ToInt32(ConfigurationManager.AppSettings["ServicesPageCount"]) : 10;

    /// <summary>
    /// Assigned in Page_Load on every request, including callbacks, so that RefreshServices and
    /// ExecuteCommandOnServices can use it.
    /// </summary>
    IServicesManager servicesManager = null;

    /// <summary>
    /// The session value is kept as a string. RefreshServices splits it on ':' and treats a
    /// positive number before the colon as an override of the requested page.
    /// </summary>
    private const string PageNumberSessionKey = "PageNumber";
    
    /// <summary>
    /// Backing cache for CurrentFolderName. Null means the folder has not been resolved yet in this
    /// request; an empty string means the root folder.
    /// </summary>
    private string _CurrentFolderName = null;

    /// <summary>
    /// Per-request cache behind FoldersList. RefreshFolders resets it to null so that a folder just
    /// created or deleted shows up in the list.
    /// </summary>
    private List<IFolderInfo> _folders = null;
#endregion

#region Page Events
    protected void Page_Load(object sender, EventArgs e)
    {
        // Fetched before the IsPostBack check because the callback handlers also rely on it.
        servicesManager = ServerManagerFactory.GetServicesManager();

        if (!IsPostBack)
        {
            // An empty name means the root folder. The label then shows the host plus the
            // localized Root text, which matches RootFolderText.
            if (string.IsNullOrEmpty(CurrentFolderName))
            {
                CurrentFolder.Text = string.Format("{0} ({1})",
                                ServerManagerFactory.GetSOMServerHost(), Resources.ManagerResources.Root);
            }
            else
            {
                CurrentFolder.Text = string.Format("{0}", CurrentFolderName);
            }

            // Writes the resolved folder back to session so that later callbacks and
            // FolderLockType see it. A folder taken from the query string therefore replaces
            // whatever folder was stored before.
            UserCurrentFolder = CurrentFolderName;

            // Must come after the session folder is set, because the lock type checks permissions
            // on UserCurrentFolder.
            imgFolderPermissions.ImageUrl = FolderLockIconUrl;

            //Load Repeater
            lstFolders.DataSource = FoldersList;
            // The template receives the same list object; FoldersList is cached, so this second
            // access does not query the server again.
            lstFolders.ItemTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.FolderItemTemplate(FoldersList);
            lstFolders.DataBind();

            LoadProtocolsDropDown();
        }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        // Runs only on a full page render, so the onclick handlers and startup script are not
        // emitted again during callbacks or partial updates.
        if (!Page.IsCallback && !ScriptManager1.IsInAsyncPostBack)
        {
            string alreadyExistsMessage = Resources.ManagerResources.InvalidNameMessage;
            // The message is placed inside a single-quoted JavaScript string argument below.
            alreadyExistsMessage = Utility.MakeStringJavascriptSafe(alreadyExistsMessage);

            // The popup's OK action calls the client AddNewFolder with the textbox, error label
            // and callback button IDs plus three messages, passed in this argument order.
            NewFolderPopupExtender.OnOkScript = string.Format("ServicesManager.AddNewFolder('{0}','{1}','{2}','{3}','{4}','{5}');"
                                                             , txtNewFolder.ClientID
                                                             , lblErrFolderName.ClientID
                                                             , btnNewFolderOkCallback.ClientID
                                                             , Resources.ManagerResources.FolderAlreadyExists
                                                             , alreadyExistsMessage
                                                             , Resources.ManagerResources.FolderNameRequired);

            bool securityEnabled = ServerSecurityHelper.IsSecurityEnabled();

            cmdDeleteFolder.Attributes["onclick"] = string.Format("ServicesManager.DeleteCurrentSelectedFolder(this, '{0}');return false;", Resources.ManagerResources.DeleteFolderConfirmation);
            cmdDelete.Attributes["onclick"] = string.Format("if(confirm('{0}'))ServicesManager.DeleteSelectedServices();return false;", Resources.ManagerResources.ServicesDeleteServicesConfirmation);
            imgDropDown.Attributes["onclick"] = string.Format("return toggleDropdown(this, '{0}');", pnlDropdown.ClientID);
            // The security state is passed to the client as 1 or 0.
            cmdPermissions.Attributes["onclick"] = string.Format("ServicesManager.ShowFolderPermissions('{0}');return false;", securityEnabled ? 1 : 0);

            // The client identifies the root folder by its display text, not by an empty name.
            string folderName = string.IsNullOrEmpty(CurrentFolderName) ? RootFolderText : CurrentFolderName;

            // Placeholders {0} to {12} are filled by position in the String.Format call below, so
            // the argument order there must match. Any literal JavaScript braces added to this
            // template would have to be doubled.
            string jsScript = @"
                                                var imgDropdownClientID = '{0}';
                                                var pnlDropdownClientID = '{1}';
                                                var deleteButtonClientID = '{2}';
                                                var txtBoxCurrentFolderClientID = '{3}';
                                                var WebProtocolDropDownClientID = '{4}';
                                                var imgFolderPermissionsClientID = '{5}';
                                                var imgPermissionsContextMenuClientID = '{6}';
                                                ServicesManager.Folders = {7};
                                                ServicesManager.RootFolderNodeText = '{8}';
                                                ServicesManager.CurrentFolderName = '{9}';
                                                ServicesManager.ShowServicesInFolder('{10}' , true);
                                                ServicesManager.WebServicesRoot = '{11}';
                                                ServicesManager.RefreshingServicesMessage = '{12}';                                                
                                                ServicesManager.AddPopupEventHandlers();                                                 
                                               ";
            // Text values go through JavaScriptStringEncode. FoldersListAsJSON is inserted
            // unquoted as a JavaScript object literal.
            string jScript = String.Format(jsScript, imgDropDown.ClientID, pnlDropdown.ClientID, cmdDeleteFolder.ClientID, CurrentFolder.ClientID, ddlProtocols.ClientID, imgFolderPermissions.ClientID, imgPermissionsContextMenu.ClientID, FoldersListAsJSON, HttpUtility.JavaScriptStringEncode(RootFolderText), HttpUtility.JavaScriptStringEncode(CurrentFolderName), HttpUtility.JavaScriptStringEncode(folderName), AGSInstanceUtil.GetServicesRoot(), Resources.ManagerResources.RefreshingServicesMessages);
            // Registered under the key "ClientIDs", so it is emitted once per page type.
            ScriptManager.RegisterStartupScript(this, GetType(), "ClientIDs", jScript, true);
        }
    }
#endregion

#region Callback Events

    /// <summary>
    /// this callback event handler refreshes the services in the folder with the new page number
    /// </summary>
    /// <param name="folder"></param>
    /// <param name="pageSize"></param>
    /// <param name="pageNumber"></param>
    /// <returns></returns>
    private CallbackResultCollection RefreshServices(string folder, int pageSize, int pageNumber, string sortExpression)
    {
        // Returned empty when the request is neither a callback nor an async postback.
        CallbackResultCollection callbackResults = new CallbackResultCollection();

        if (Page.IsCallback || ScriptManager1.IsInAsyncPostBack)
        {
            // All services in the folder are fetched; sorting and paging happen in memory
            // afterwards.
            IServiceInfo[] serviceInfos = servicesManager.GetServices(folder);
            Repeater rptrServicesInfo = new Repeater();

            // Check to see if there is an override to page number
            string PageNumberAr = (string)Session[PageNumberSessionKey];
            // The session value must already exist; the callback handlers store it before calling
            // here. For example, "3:x" splits into two parts, so page 3 replaces the requested
            // page and "3" is stored back. A plain "2" splits into one part, leaving the requested
            // page unchanged.
            string[] PageNumberArr = PageNumberAr.Split(new char[] { ':' });
            if (PageNumberArr.Length > 1)
            {
                if (Convert.ToInt32(PageNumberArr[0]) > 0)
                {
                    pageNumber = Convert.ToInt32(PageNumberArr[0]);
                    Session[PageNumberSessionKey] = PageNumberArr[0];
                }
            }

            // Ensure valid Pagination
            pageNumber = Utility.EnsureCorrectPagination(serviceInfos.Length,
                                                         pageSize, 
                                                         pageNumber);

            // Sorting comes before paging so that each page is a slice of the sorted order. Pages
            // are zero-based: page 0 holds items 0 to pageSize-1.
            List<IServiceInfo> sortedList = GetSortedListOfServices(serviceInfos, sortExpression);
            List<IServiceInfo> pagedList = GetPagedListOfServices(sortedList, pageSize, pageNumber);

            IExtensionManager extensionManager = ServerManagerFactory.GetExtensionManager();
            // The server object types are passed to the item template along with the page of
            // services.
            List<IServerObjectType> serverObjectTypesList = extensionManager.GetServerObjectTypes();
            rptrServicesInfo.DataSource = pagedList;

            string serviceFolder = string.Empty;
            // Uses the path of the first user directory, if there is one. Any failure is swallowed
            // and serviceFolder stays empty.
            try
            {
                IDirectoryManager Dm = ServerManagerFactory.GetDirectoryManager();
                IDirectoryInfo[] arrayRootUserDirectory = Dm.GetDirectories(DirectoryTypeEnum.UserDirectory);
                string rootPath = string.Empty;
                if (arrayRootUserDirectory?.Length > 0) serviceFolder = arrayRootUserDirectory[0].Path;
            }
            catch
            {
            }

            rptrServicesInfo.ItemTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.ServicesInfoItemTemplate(pagedList, folder, serverObjectTypesList, serviceFolder);
            // Tells the header and footer templates whether there are any rows.
            bool isPageListNotEmpty = (pagedList.Count != 0);

            // Data for header and footer templates
            int NumServices = serviceInfos.Length;
            // Ceiling division. For example, 25 services with a page size of 10 gives 2, and the
            // remainder of 5 raises it to 3 pages; 0 services gives 0 pages.
            int NumPages = NumServices / pageSize;
            NumPages = ((NumServices % pageSize) != 0) ? NumPages + 1 : NumPages;
            // The final argument, true, builds the header, and false builds the footer on the next
            // line.
            rptrServicesInfo.HeaderTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.ServicesInfoHeaderFooterTemplate(isPageListNotEmpty, pageNumber, NumPages, PageSize, NumServices, true);
            rptrServicesInfo.FooterTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.ServicesInfoHeaderFooterTemplate(isPageListNotEmpty, pageNumber, NumPages, PageSize, NumServices, false);

            // Bind the repeater and render it
            rptrServicesInfo.DataBind();

            // The repeater is not in the page's control tree, so it is rendered directly into a
            // string.
            StringWriter htmlSW = new StringWriter();
            HtmlTextWriter htmlTW = new HtmlTextWriter(htmlSW);
            rptrServicesInfo.RenderControl(htmlTW);

            // Form the final results to be sent on client
            string innerHTML = string.Format(@"<table id=""tblServicesPanel"" cellpadding=""0"" cellspacing=""0"" width=""97%"">{0}</table>", htmlSW.ToString());
            htmlSW.Close();

            // The client replaces the inner content of ServicesPanel with the new table.
            callbackResults.Add(new CallbackResult(ServicesPanel, "innercontent", new object[] { innerHTML }));
        }

        return callbackResults;
    }

    /// <summary>
    /// Pager callback. The page is stored in session as a plain number before refreshing, so
    /// RefreshServices finds no colon and uses the requested page.
    /// </summary>
    protected void ChangePageForServicesDisplayed(Object sender, EventArgs args)
    {
        // Get Callback arguments
        CallbackButton callbackBtn = sender as CallbackButton;
        string folderName = callbackBtn.CallbackArguments["foldername"];
        string pageNum = callbackBtn.CallbackArguments["pagenumber"];
        string sortExpression = callbackBtn.CallbackArguments["sortexpression"];
        // Convert.ToInt32 returns 0 for a null argument and throws FormatException on non-numeric
        // text.
        int currentPageNum = Convert.ToInt32(pageNum);

        Session[PageNumberSessionKey] = pageNum;

        callbackBtn.CallbackResults.CopyFrom(RefreshServices(folderName, PageSize, currentPageNum, sortExpression));
    }

    /// <summary>
    /// Switches to the folder sent by the client, renders its services and then tells the client to
    /// update the lock icon for that folder.
    /// </summary>
    protected void ShowServicesInFolder(Object sender, EventArgs args)
    {
        CallbackButton callbackBtn = sender as CallbackButton;
        
        // Get Callback arguments
        string folderName = callbackBtn.CallbackArguments["foldername"];
        string pageNum = callbackBtn.CallbackArguments["pagenumber"];
        string sortExpression = callbackBtn.CallbackArguments["sortexpression"];
        int currentPageNum = Convert.ToInt32(pageNum);

        // Seeds the page number only when the session has none, because RefreshServices reads the
        // value unconditionally.
        if (Session[PageNumberSessionKey] == null)
        {
            Session.Add(PageNumberSessionKey, pageNum);
        }

        // Set before FolderLockType is read below, since the lock type checks permissions on the
        // session folder.
        UserCurrentFolder = folderName;

        callbackBtn.CallbackResults.CopyFrom(RefreshServices(folderName, PageSize, currentPageNum, sortExpression));

        string jsFuncUpdateFolderLockIcon = string.Format("updateFolderLockIcon('{0}');", FolderLockType);
        callbackBtn.CallbackResults.Add(new CallbackResult(null, null, "javascript", new object[] { jsFuncUpdateFolderLockIcon }));
    }

    /// <summary>
    /// Deletes the named folder and makes the root current. An empty name does nothing. The refresh
    /// also re-renders the root's services.
    /// </summary>
    protected void DeleteFolder(Object sender, EventArgs e)
    {
        CallbackButton senderButton = sender as CallbackButton;

        // Get the Callback Arguments
        string folderName = senderButton.CallbackArguments["foldername"];

        if (!string.IsNullOrEmpty(folderName))
        {
            // Get a reference to the IFolderManager implementation class instance
            IFolderManager folderManager = ServerManagerFactory.GetFolderManager();

            // Delete the specified folder on the server
            folderManager.DeleteFolder(folderName);

            // Clear Session for Current Folder
            UserCurrentFolder = string.Empty;

            // Re-generate the list of folders and send them on client
            senderButton.CallbackResults.CopyFrom(RefreshFolders(isCurrentFolderDeleted: true));
        }
    }

    /// <summary>
    /// Saves the encryption flag and web protocol sent as a JSON dictionary under "folderprops".
    /// Update failures are logged and not reported to the client.
    /// </summary>
    protected void SaveFolderProperties(Object sender, EventArgs e)
    {
        CallbackButton senderButton = sender as CallbackButton;

        // Get the Callback Arguments
        string folderName = senderButton.CallbackArguments["foldername"];

        // The client sends the root's display text; the folder manager identifies the root by an
        // empty name.
        if (folderName.CompareTo(RootFolderText) == 0)
        {
            folderName = string.Empty;
        }
        string folderPropertiesAr = senderButton.CallbackArguments["folderprops"];
        var jss = new JavaScriptSerializer();
        // The JSON must contain the keys WebEncrypted and WebProtocol, or the dictionary lookups
        // below throw.
        var FolderProperties = jss.DeserializeObject(folderPropertiesAr) as Dictionary<string, Object>;
        bool WebEncryptedValue = Convert.ToBoolean(FolderProperties["WebEncrypted"]);
        string WebProtocolValue = Convert.ToString(FolderProperties["WebProtocol"]);

        ServiceCatalogMessageFormatEnum WebProtocolEnum = ServiceCatalogMessageFormatEnum.None;

        // The protocol is parsed only for the root folder; other folders are saved with None.
        // WebProtocolValue must be an enum member name, as produced by LoadProtocolsDropDown.
        if (string.IsNullOrEmpty(folderName))
        {
            WebProtocolEnum = (ServiceCatalogMessageFormatEnum)Enum.Parse(typeof(ServiceCatalogMessageFormatEnum), WebProtocolValue);
        }

        try
        {
            IFolderManager folderManager = ServerManagerFactory.GetFolderManager();

            folderManager.UpdateFolderInfo(folderName, WebProtocolEnum, WebEncryptedValue);
        }
        catch (Exception ex)
        {
            LogManager.LogMessage((ex.Message + " " + ex.StackTrace), LogType.Error);
        }
    }

    /// <summary>
    /// Validates the new folder name, creates the folder, refreshes the folder list and makes the
    /// new folder current. Any failure is shown next to the popup's error label through
    /// DisplayFolderCreationError.
    /// </summary>
    protected void btnNewFolderOk_Click(object sender, EventArgs e)
    {
        CallbackButton callbackBtn = sender as CallbackButton;

        // Get the Callback Arguments
        string folderName = callbackBtn.CallbackArguments["newfolder"];

        bool createFolderFlag = true;
        string errorMsg = string.Empty;

        // A whitespace-only name gets the "name required" message.
        if (folderName.Trim().Length == 0)
        {
            createFolderFlag = false;
            errorMsg = Resources.ManagerResources.FolderNameRequired;
        }

        if (createFolderFlag)
        {
            // Check if the new folder name is valid
            Regex r = new Regex(@"[^\/:*?'&quot;<>|\s]+");
            // A name that fails the pattern gets the invalid-name message instead.
            if (!r.IsMatch(folderName))
            {
                createFolderFlag = false;
                errorMsg = Resources.ManagerResources.InvalidNameMessage;
            }
        }

        if (createFolderFlag)
        {
            // Get a reference to the IFolderManager implementation class instance
            try
            {
                // If any call in this block throws, the folder list is not refreshed and the
                // session folder keeps its previous value.
                IFolderManager folderManager = ServerManagerFactory.GetFolderManager();

                // Create a new folder on the server
                folderManager.CreateFolder(folderName);

                // Re-generate the list of folders and send them on client
                callbackBtn.CallbackResults.CopyFrom(RefreshFolders(isCurrentFolderDeleted: false));

                // Set the Session for Current Folder
                UserCurrentFolder = folderName;
            }
            catch (Exception ex)
            {
                // The server's exception text is encoded so it can sit inside a JavaScript string
                // argument.
                string jsFuncAlert = string.Format("ServicesManager.DisplayFolderCreationError('{0}','{1}');", HttpUtility.JavaScriptStringEncode(ex.Message), lblErrFolderName.ClientID);
                callbackBtn.CallbackResults.Add(new CallbackResult(null, null, "javascript", new object[] { jsFuncAlert }));
            }
        }
        else
        {
            // Shows the resource message chosen by the checks above.
            string jsFuncAlert = string.Format("ServicesManager.DisplayFolderCreationError('{0}','{1}');", errorMsg, lblErrFolderName.ClientID);
            callbackBtn.CallbackResults.Add(new CallbackResult(null, null, "javascript", new object[] { jsFuncAlert }));
        }
    }

    /// <summary>
    /// Reloads the folders from the server, renders them into pnlDropdown and sends SyncFolders
    /// with the JSON list. When the current folder was deleted, it also renders the root's first
    /// page sorted by Name and asks the client to show the root.
    /// </summary>
    private CallbackResultCollection RefreshFolders(bool isCurrentFolderDeleted)
    {
        CallbackResultCollection callbackResults = new CallbackResultCollection();

        // Clearing the cache makes the next FoldersList access query the server again.
        _folders = null;

        // Load Repeater
        Repeater repeater = new Repeater();

        repeater.DataSource = FoldersList;
        repeater.ItemTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.FolderItemTemplate(FoldersList);
        repeater.DataBind();

        // Render table containing the folders list
        StringWriter htmlSW = new StringWriter();
        HtmlTextWriter htmlTW = new HtmlTextWriter(htmlSW);
        repeater.RenderControl(htmlTW);

        string innerHTML = string.Format(@"<table width=""94%""><tbody>{0}</tbody></table>", htmlSW.ToString());

        string deletedCurrentFolder = isCurrentFolderDeleted ? "true" : "false";

        string listOfFoldersInJSON = this.FoldersListAsJSON;
        string jsFunc = "", refreshServicesScript = "";

        if (isCurrentFolderDeleted)
        {
            // The empty name selects the root folder, and page 0 is the first page.
            callbackResults.CopyFrom(RefreshServices(folder: string.Empty, 
                                                     pageSize: PageSize,
                                                     pageNumber: 0,
                                                     sortExpression: "Name"));

            refreshServicesScript = string.Format("ServicesManager.ShowServicesInRoot('{0}')", CurrentFolder.ClientID);
        }

        jsFunc = string.Format("ServicesManager.SyncFolders({0});",
                                listOfFoldersInJSON, innerHTML);

        // Appended directly after SyncFolders, whose call already ends with ';'.
        jsFunc += refreshServicesScript;

        // The panel content is added before the script, so the new folder HTML is in place when
        // the script runs.
        callbackResults.Add(new CallbackResult(pnlDropdown, "innercontent", new object[] { innerHTML }));
        callbackResults.Add(new CallbackResult(null, null, "javascript", new object[] { jsFunc }));

        return callbackResults;
    }

    /// <summary>
    /// Runs one command on the services selected on the current page, then always re-renders the
    /// page. Even after a failure, the list therefore shows the statuses as they now are.
    /// </summary>
    protected void ExecuteCommand(Object sender, EventArgs e)
    {
        CallbackButton callbackBtn = sender as CallbackButton;

        // Get the Callback Arguments
        string folderName = callbackBtn.CallbackArguments["foldername"];

        string commandText = callbackBtn.CallbackArguments["operation"];

        //
        // Handle "Sort" options
        //
        string sortExpression = callbackBtn.CallbackArguments["sortexpression"];

        //
        // Handle CommandOnServices at this stage
        //
        CommandType commandType = CommandType.Start;
        // Any unrecognized operation leaves commandType as Start.
        switch (commandText)
        {
            case "start":
                commandType = CommandType.Start;
                break;
            case "stop":
                commandType = CommandType.Stop;
                break;
            case "restart":
                commandType = CommandType.Restart;
                break;
            case "pause":
                commandType = CommandType.Pause;
                break;
            case "delete":
                commandType = CommandType.Delete;
                break;
        }

        //
        // Handle Page
        //
        int pageNumber = Convert.ToInt32(callbackBtn.CallbackArguments["pagenumber"]);

        // Stored as a plain number, so RefreshServices applies no override.
        HttpContext.Current.Session[PageNumberSessionKey] = callbackBtn.CallbackArguments["pagenumber"];

        //
        // Get the names of the services on which we are to execute the command
        //
        string serviceNames = callbackBtn.CallbackArguments["names"];

        // Each name is Name_TypeName, matching the key built in ExecuteCommandOnServices. Empty
        // entries are dropped, so "S1_T1,,S2_T2" yields two names.
        string[] names = serviceNames.Split(new char[] { ',' } , StringSplitOptions.RemoveEmptyEntries);
        List<string> servicesList = new List<string>(names);

        
        try
        {
            // An exception stops the loop partway through; services already handled stay changed.
            ExecuteCommandOnServices(folderName, pageNumber, servicesList , commandType , sortExpression);
        }
        catch (System.Exception ex)
        {
            string exMessage = ex.Message;
            // The command's enum name is inserted into the localized failure message.
            string commandTypeToString = Enum.GetName(typeof(CommandType), commandType);
            string formattedMessage = string.Format(Resources.ManagerResources.ServiceCommandFailed, commandTypeToString, exMessage);
            formattedMessage = Utility.MakeStringJavascriptSafe(formattedMessage);

            callbackBtn.CallbackResults.Add(CallbackResult.CreateJavaScript(
                string.Format("ClientSideMessageDisplay.DisplayErrorMessageInModalDialog('client', '{0}', null);", formattedMessage)));
        }

        callbackBtn.CallbackResults.CopyFrom(RefreshServices(folderName, PageSize, pageNumber, sortExpression));
    }

    


#endregion

#region Web Methods and Event Handlers

    /// <summary>
    /// Strips the folder from the name of the folder
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    protected string stripName(string name)
    {
        // Returns the text after the last '/'. For example, "Folder/Svc" gives "Svc", and a name
        // with no slash is returned unchanged.
        int index = name.LastIndexOf('/');
        if (index > -1)
        {
            return name.Substring(index + 1);
        }
        else
        {
            return name;
        }
    }

    #endregion


#region Private Methods

    /// <summary>
    /// Populate the Protocols DropDown
    ///     This is done explicitly here for ordering the items in the desired order
    /// </summary>
    private void LoadProtocolsDropDown()
    {
        // Clearing first means repeated calls do not add duplicate items.
        ddlProtocols.Items.Clear();

        // Items follow the order of Enum.GetNames, which is the order of the underlying values.
        // Each item's value is the enum name, which SaveFolderProperties parses back into the
        // enum.
        string[] enumNames = Enum.GetNames(typeof(ServiceCatalogMessageFormatEnum));

        foreach (var enumName in enumNames)
        {
            // The caption is looked up under the resource key formed by the enum name plus
            // "Caption".
            string localizedEnumValue = (string)GetGlobalResourceObject("ManagerResources", enumName + "Caption");

            ddlProtocols.Items.Add(new ListItem(localizedEnumValue, enumName));
        }
    }


    /// <summary>
    /// Fetches the root's info using an empty name and relabels it with the display text shown to
    /// the client. SaveFolderProperties turns that text back into an empty name.
    /// </summary>
    private IFolderInfo GetRootFolderInfo()
    {
        IFolderManager folderManager = ServerManagerFactory.GetFolderManager();
        // Retrieve the information about the folder for which the string param is blank
        IFolderInfo folderInfo = folderManager.GetFolderInfo(string.Empty);
        folderInfo.FolderName = RootFolderText;

        return folderInfo;
    }

    /// <summary>
    /// Zero-based slice of the sorted list. For example, page 2 with a page size of 10 covers
    /// indices 20 to 29, capped at the list count; a page past the end returns an empty list.
    /// </summary>
    private List<IServiceInfo> GetPagedListOfServices(List<IServiceInfo> sortedList, int pageSize, int pageNum)
    {
        List<IServiceInfo> pagedList = new List<IServiceInfo>();

        int index = pageNum * pageSize;
        int upperBoundInd = index + pageSize;
        int maxInd = sortedList.Count;

        for (int i = index; i < upperBoundInd && i < maxInd; i++)
        {
            pagedList.Add(sortedList[i]);
        }

        return pagedList;
    }

    /// <summary>
    /// Copies the services into a list and sorts them by the first token of a "Field[,DESC]"
    /// expression, such as "Status,DESC". An unknown field leaves the list in server order.
    /// </summary>
    List<IServiceInfo> GetSortedListOfServices(IServiceInfo[] serviceInfos, string sortExpression)
    {
        List<IServiceInfo> list = new List<IServiceInfo>();

        // convert the Array type to a List so that the List has a Sort(..) method which
        // allows us to specify the Sorting Function

        int length = serviceInfos.Length;

        for (int i = 0; i < length; i++)
        {
            list.Add(serviceInfos[i]);
        }

        string[] sortArgs = sortExpression.Split(new Char[] { ',' });

        if (sortArgs.Length > 0)
        {
            switch (sortArgs[0].ToString())
            {
                case "Name":
                    list.Sort(ServicesComparer.ServiceInfoNameSorter);
                    break;

                case "Type":
                    list.Sort(ServicesComparer.ServiceInfoTypeSorter);
                    break;

                case "Status":
                    list.Sort(ServicesComparer.ServiceInfoStatusSorter);
                    break;

                case "Instances":
                    list.Sort(ServicesComparer.ServiceInfoInstancesSorter);
                    break;
            }

            if ((sortArgs.Length > 1) && (sortArgs[1] != null))
            {
                if (sortArgs[1].ToString() == "DESC")
                {
                    // Reversing the ascending sort gives descending order, and this runs even when
                    // the field was unknown.
                    list.Reverse();
                }
            }
        }
        
        return list;
    }


    /// <summary>
    /// Rebuilds the same sorted page the client sees, so only selected services on that page are
    /// acted on. PageSize must match the page size RefreshServices uses to render the page.
    /// </summary>
    private void ExecuteCommandOnServices(string folderName, int PageNumber, List<string> SelectedItemNames, CommandType commandType , string sortExpression)
    {
        IServiceInfo[] serviceInfos = servicesManager.GetServices(folderName);
        List<IServiceInfo> sortedList = GetSortedListOfServices(serviceInfos, sortExpression);
        List<IServiceInfo> pagedList = GetPagedListOfServices(sortedList , PageSize , PageNumber);

        int length = pagedList.Count;
        for(int i = 0 ; i < length ; i++)
        {
            IServiceInfo serviceInfo = pagedList[i];

            // Selection keys join the service name and type name with '_', as the client sends
            // them.
            if (SelectedItemNames.Contains(serviceInfo.Name + "_" + serviceInfo.TypeName))
            {
                switch (commandType)
                {
                    case CommandType.Start:
                        // Only stopped or paused services are started.
                        if ((serviceInfo.Status == ServiceStatusEnum.Stopped) || (serviceInfo.Status == ServiceStatusEnum.Paused))
                        {
                            servicesManager.StartService(serviceInfo.Name, serviceInfo.TypeName);
                        }
                        break;

                    case CommandType.Stop:
                        if ((serviceInfo.Status == ServiceStatusEnum.Running) || (serviceInfo.Status == ServiceStatusEnum.Paused))
                        {
                            servicesManager.StopService(serviceInfo.Name, serviceInfo.TypeName);
                        }
                        break;

                    case CommandType.Restart:

                        // A running or starting service is stopped first; the start call then runs
                        // whatever the status.
                        if ((serviceInfo.Status == ServiceStatusEnum.Running) || (serviceInfo.Status == ServiceStatusEnum.Starting))
                        {
                            servicesManager.StopService(serviceInfo.Name, serviceInfo.TypeName);
                        }

                        servicesManager.StartService(serviceInfo.Name, serviceInfo.TypeName);
                        break;

                    case CommandType.Pause:
                        if (serviceInfo.Status == ServiceStatusEnum.Running)
                        {
                            servicesManager.PauseService(serviceInfo.Name, serviceInfo.TypeName);
                        }
                        break;

                    case CommandType.Delete:

                        // Already-deleted services are skipped without making any call.
                        if (serviceInfo.Status == ServiceStatusEnum.Deleted)
                        {
                            continue;
                        }
                        else if ((serviceInfo.Status == ServiceStatusEnum.Running) || (serviceInfo.Status == ServiceStatusEnum.Paused))
                        {
                            // Running or paused services are stopped before they are deleted.
                            servicesManager.StopService(serviceInfo.Name, serviceInfo.TypeName);
                        }
                        servicesManager.DeleteService(serviceInfo.Name, serviceInfo.TypeName);

                        break;
                }
            }
        }
    }

#endregion


#region Properties

    /// <summary>
    /// The "Folder" request value wins; if it is missing or empty, the session folder is used. The
    /// result is cached for the rest of the request.
    /// </summary>
    private string CurrentFolderName
    {
        get
        {
            if (_CurrentFolderName == null)
            {
                _CurrentFolderName = (Request["Folder"] != null) ? Convert.ToString(Request["Folder"]) : string.Empty;
                if (string.IsNullOrEmpty(_CurrentFolderName)) _CurrentFolderName = this.UserCurrentFolder;
            }

            return _CurrentFolderName;
        }
    }


    const string FolderSessionConst = "Session_Current_Folder";

    /// <summary>
    /// Returns an empty string when the session value is missing, empty or not a string, so empty
    /// always means the root folder.
    /// </summary>
    private string UserCurrentFolder
    {
        get
        {
            if (string.IsNullOrEmpty((Session[FolderSessionConst] as string))) 
                return string.Empty;
            else
                return (Session[FolderSessionConst] as string);
        }
        set
        {
            Session[FolderSessionConst] = value;
        }
    }


    /// <summary>
    /// Serialized again on each access, while the list itself comes from the cache.
    /// </summary>
    private string FoldersListAsJSON
    {
        get
        {
            // Serialize the foldersList object to a JSON object which can be rendered to the client
            JavaScriptSerializer javascriptSerializer = new JavaScriptSerializer();
            return javascriptSerializer.Serialize(FoldersList);
        }
    }


    /// <summary>
    /// Builds the icon path from the lock type: "locked", "unlocked" or "problem".
    /// </summary>
    private string FolderLockIconUrl
    {
        get
        {
            //service-locked, service-problem, service-unlocked
            return string.Format(@"~/Modules/Security/images/service-{0}_16x16.gif", FolderLockType);
        }
    }

    /// <summary>
    /// Returns "unlocked" when security is off, "problem" when security is on but the session
    /// folder lacks permissions, and otherwise "locked".
    /// </summary>
    private string FolderLockType
    {
        get
        {
            string lockType = "locked"; // We assume security is enabled

            if (!ServerSecurityHelper.IsSecurityEnabled())
                lockType = "unlocked";
            else if (!ServerSecurityHelper.HasPermissions(UserCurrentFolder, ""))
                lockType = "problem";

            return lockType;
        }
    }

    /// <summary>
    /// On first access, builds the root's info followed by one GetFolderInfo call per folder name
    /// from the server. The root is always the first entry.
    /// </summary>
    protected List<IFolderInfo> FoldersList
    {
        get
        {
            if (_folders == null)
            {
                // get list of folders from the server

                _folders = new List<IFolderInfo>();

                // Get a reference to the IFolderManager implementation class instance
                IFolderManager foldermanager = ServerManagerFactory.GetFolderManager();

                // Gets the names of all the folders on the server
                string[] folders = foldermanager.GetFolders();

                // Initialize the rootFolderInfo object
                IFolderInfo rootFolderInfo = GetRootFolderInfo();
                _folders.Add(rootFolderInfo);

                foreach (var folderName in folders)
                {
                    // Gets IFolderInfo objects which provides other information about the folder                    
                    IFolderInfo endFolderInfo = foldermanager.GetFolderInfo(folderName);
                    _folders.Add(endFolderInfo);
                }
            }

            return _folders;
        }
    }

    /// <summary>
    /// Computed on each call. It must equal the root label text and the root folder info's name,
    /// because folder names are compared against it.
    /// </summary>
    private string RootFolderText
    {
        get
        {
            string serverName = ServerManagerFactory.GetSOMServerHost();

            return string.Format("{0} ({1})", serverName, Resources.ManagerResources.Root);
        }
    }

#endregion
}
