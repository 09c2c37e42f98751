/*
 * Runs a server-directory admin page that lists, pages, adds, edits and deletes directories for
 * one directory type at a time. The first request fills the drop-downs and registers client
 * messages. Later actions arrive through CallbackButton handlers that read string callback
 * arguments ("dirtype", "pageNum" and others) and call managers from ServerManagerFactory:
 * IDirectoryManager for CatalogDirectory and IServerDirectoryManager for every other value. Each
 * successful action ends in RefreshDirectoryList, which renders the current page as HTML and sends
 * that same page to ServerDirectoriesUIManager.Directories as JSON, so the client-side list
 * matches the rows shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.ServerManager;

public class GISServer_Directories : ManagerWebPage
{
    /// <summary>
    /// Number of directories per page, used both to slice the list and to compute the page count
    /// sent to the header and footer templates.
    /// </summary>
    private const int pageSize = 20;

    protected void Page_Load(object sender, System.EventArgs e)
    {
        // The drop-downs are filled only on the first request; list items persist in view state,
        // so filling them again on postback would duplicate every entry.
        if (!IsPostBack)
        {
            LoadDropDowns();

            //Register the javascript for the page
            string Javascript = string.Format(@"                        
                        ServerDirectoriesUIManager.ConfirmDeleteMessage = '{0}';  
                        ServerDirectoriesUIManager.AddNewDirectoryMessage = '{1}';
                        ServerDirectoriesUIManager.EditExistingDirectoryMessage = '{2}';
                                                ",
                    Resources.ManagerResources.DirectoriesDeleteDirectoryQuestion, Resources.ManagerResources.AddNewServerDirectory,
                    Resources.ManagerResources.EditServerDirectory);            
            Page.ClientScript.RegisterStartupScript(GetType(), "PageJavascript", Javascript, true);
            // Returning false stops the LinkButton from posting back, so deletion is started by
            // the client-side script instead of a server click event.
            cmdDeleteDirectories.OnClientClick = "ServerDirectoriesUIManager.DeleteSelectedDirectories();return false;";
        }
    }

    #region ""Callback Functions""
    /// <summary>
    /// Reads the directory type and requested page from the callback arguments and returns the
    /// rebuilt listing. A missing "pageNum" becomes 0 through Convert.ToInt32, and non-numeric text
    /// throws, which this handler does not catch.
    /// </summary>
    protected void SwitchPageNumber(object sender, EventArgs e)
    {
        CallbackButton cb = sender as CallbackButton;
        // the directory type and page number are contained within the 
        // callback argument collection.
        DirectoryTypeEnum dirType = GetDirectoryTypeFromCallbackArgs(cb.CallbackArguments["dirtype"]);
        int pageNumber = Convert.ToInt32(cb.CallbackArguments["pageNum"]);
        cb.CallbackResults.CopyFrom(RefreshDirectoryList(pageNumber, dirType));
    }

    /// <summary>
    /// Does the same work as SwitchPageNumber; a separate handler lets another callback button bind
    /// to it.
    /// </summary>
    protected void SwitchDirectoryType(object sender, EventArgs e)
    {
        CallbackButton cb = sender as CallbackButton;
        // the directory type and page number are contained within the 
        // callback argument collection.
        DirectoryTypeEnum dirType = GetDirectoryTypeFromCallbackArgs(cb.CallbackArguments["dirtype"]);
        int pageNumber = Convert.ToInt32(cb.CallbackArguments["pageNum"]);
        cb.CallbackResults.CopyFrom(RefreshDirectoryList(pageNumber, dirType));
    }

    /// <summary>
    /// Adds or updates one directory described by the JSON in "dir", then returns the refreshed
    /// page plus a success call. Any exception thrown in the try block, including one from
    /// deserializing or from the refresh, is sent to the client as an update failure, and no
    /// refreshed list goes with it. A missing "isEdit" converts to false and takes the add path.
    /// </summary>
    protected void UpdateServerDirectories(object sender, EventArgs e)
    {
        CallbackButton cb = sender as CallbackButton;
        // the directory type, page number, and whether or not the page is being edited as
        // well as the serialized json object representing the directory to update.
        DirectoryTypeEnum dirType = GetDirectoryTypeFromCallbackArgs(cb.CallbackArguments["dirtype"]);
        int pageNumber = Convert.ToInt32(cb.CallbackArguments["pageNum"]);
        bool isEdit = Convert.ToBoolean(cb.CallbackArguments["isEdit"]);
        string serializedJsonDir = cb.CallbackArguments["dir"];
        JavaScriptSerializer ser = new JavaScriptSerializer();
        try
        {
            switch (dirType)
            {
                case DirectoryTypeEnum.CatalogDirectory:
                    DirectoryInfoBase catalogDir = ser.Deserialize<DirectoryInfoBase>(serializedJsonDir);
                    // If the JSON deserializes to null, nothing is saved, but the list is still
                    // refreshed and success is still reported.
                    if (catalogDir!=null)
                    {
                        IDirectoryManager localCatalogManager = ServerManagerFactory.GetDirectoryManager();
                        if (isEdit)
                        {
                            localCatalogManager.UpdateDirectory(catalogDir);
                        }
                        else
                        {
                            // The add limit is checked against the Type of the deserialized
                            // directory, not against the dirtype argument, and the exception
                            // message becomes the text shown to the user.
                            if (!localCatalogManager.CanAddDirectory(catalogDir.Type))
                                throw new Exception(Resources.ManagerResources.InputDirectoryLimitMessage);
                            localCatalogManager.AddDirectory(catalogDir);
                        }
                    }
                    break;
                
                default:
                    // Every type other than CatalogDirectory comes here, including the -1 returned
                    // for an unreadable dirtype.
                    ServerDirectoryInfo serverDir = ser.Deserialize<ServerDirectoryInfo>(serializedJsonDir);
                    IServerDirectoryManager serverDirMgr = ServerManagerFactory.GetServerDirectoryManager();
                    if (isEdit)
                    {
                        serverDirMgr.UpdateDirectory(serverDir);
                    }
                    else
                    {
                        if (!serverDirMgr.CanAddDirectory(serverDir.Type))
                            throw new Exception(Resources.ManagerResources.ServerDirectoryAddFailed);
                        serverDirMgr.AddDirectory(serverDir);
                    }
                    break;
            }

            cb.CallbackResults.CopyFrom(RefreshDirectoryList(pageNumber, dirType));
            cb.CallbackResults.Add(CallbackResult.CreateJavaScript("ServerDirectoriesUIManager.OnServerDirectoryOperationSuccess();"));
        }
        catch (Exception e1)
        {
            cb.CallbackResults.Add(GetDirectoryUpdateError(e1.Message));
        }        
    }

    /// <summary>
    /// Deletes the comma-separated names in "names". Empty items are dropped, so "a,,b" yields "a"
    /// and "b". If "names" is null or empty, the handler adds no callback results at all.
    /// </summary>
    protected void DeleteServerDirectories(object sender, EventArgs e)
    {
        CallbackButton cb = sender as CallbackButton;
        // the directory type, page to reload, and the string-array of directories to delete.
        DirectoryTypeEnum dirType = GetDirectoryTypeFromCallbackArgs(cb.CallbackArguments["dirtype"]);
        int pageNumber = Convert.ToInt32(cb.CallbackArguments["pageNum"]);
        string serializedDirsToDel = cb.CallbackArguments["names"];
        if (!string.IsNullOrEmpty(serializedDirsToDel))
        {
            string[] dirsToDelete = serializedDirsToDel.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries); 
            IServicesManager servicesManager = ServerManagerFactory.GetServicesManager();
            // Services are fetched once and passed to every in-use check, so each name is tested
            // against the same snapshot.
            IServiceInfo[] services = servicesManager.GetServices(null);
            switch (dirType)
            {
                case DirectoryTypeEnum.CatalogDirectory:
                    IDirectoryManager localCatalogManager = ServerManagerFactory.GetDirectoryManager();
                    // When deletion is not allowed for this type, the loop is skipped, yet the
                    // list is still refreshed and the error area cleared, so the client gets no
                    // message.
                    if (localCatalogManager.CanDeleteDirectory(dirType))
                    {
                        foreach (string name in dirsToDelete)
                        {
                            // Names are handled in order and the handler stops at the first one
                            // that is in use or fails. Names already deleted before it stay
                            // deleted, and in that case no refreshed list is sent.
                            if (localCatalogManager.IsDirectoryInUse(name, dirType, services))
                            {
                                cb.CallbackResults.Add(GetDirectoryDeleteError(Resources.ManagerResources.DirInUseMsg));
                                return;
                            }
                            else
                            {
                                try
                                {
                                    localCatalogManager.DeleteDirectory(name);
                                }
                                catch (Exception ex)
                                {
                                    cb.CallbackResults.Add(GetDirectoryDeleteError(ex.Message));
                                    return;
                                }
                            }
                        }
                    }
                    break;
                
                default:
                    IServerDirectoryManager serverDirMgr = ServerManagerFactory.GetServerDirectoryManager();
                    if (serverDirMgr.CanDeleteDirectory(dirType))
                    {
                      string name = string.Empty;
                        foreach (string name1 in dirsToDelete)
                        {
                            name = name1;
                            if (serverDirMgr.IsDirectoryInUse(name, dirType, services))
                            {
                                cb.CallbackResults.Add(GetDirectoryDeleteError(Resources.ManagerResources.DirInUseMsg));
                                return;
                            }
                            else
                            {
                                try
                                {
                                    serverDirMgr.DeleteDirectory(name);
                                }
                                catch (Exception ex)
                                {
                                    cb.CallbackResults.Add(GetDirectoryDeleteError(ex.Message));
                                    return;
                                }                                
                            }
                        }
                    }
                    break;
            }

            cb.CallbackResults.CopyFrom(RefreshDirectoryList(pageNumber, dirType));
            cb.CallbackResults.Add(CallbackResult.CreateJavaScript("ServerDirectoriesUIManager.ClearOperationError();"));
        }
    }
    #endregion ""Callback Functions""

    /// <summary>
    /// Builds the callback results for one page of one directory type: listing HTML for the panel,
    /// a call that sets the state of the add and delete links, and the JSON array of the page's
    /// directories. Page numbers are zero-based, as GetPagedListOfDirectories shows.
    /// </summary>
    private CallbackResultCollection RefreshDirectoryList(int pageNumber, DirectoryTypeEnum dirType)
    {
        CallbackResultCollection cb = new CallbackResultCollection();
        Repeater _listing = null;
        JavaScriptSerializer serializer = new JavaScriptSerializer();
        string serializedDirList = string.Empty;
        bool isLocalCatalogDir = false;
        string errorMessage = string.Empty;
        switch (dirType)
        {
            case DirectoryTypeEnum.CatalogDirectory:
                IDirectoryManager localCatalogMgr = ServerManagerFactory.GetDirectoryManager();
                IDirectoryInfo[] catDirs = localCatalogMgr.GetDirectories(dirType);
                // The requested page is passed through EnsureCorrectPagination with the item count
                // before slicing, and the returned number is what the header and footer display.
                pageNumber = ESRI.ArcGIS.Manager.Framework.Utility.EnsureCorrectPagination(catDirs.Length, pageSize, pageNumber);
                List<IDirectoryInfo> pagedCatDirs = GetPagedListOfDirectories(catDirs, pageSize, pageNumber);
                bool hasDirs = catDirs.Length > 0;
                
                int count = catDirs.Length;
                // Ceiling division: 45 directories give 45 / 20 = 2 with remainder 5, so 3 pages;
                // 40 give exactly 2.
                int pageCount = count / pageSize;
                pageCount = (count % pageSize) == 0 ? pageCount : pageCount + 1;
                _listing = new Repeater();
                _listing.ItemTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.DirectoryTemplate(pagedCatDirs);
                // The header and footer use the same template class; the final true or false
                // selects which one it renders.
                _listing.HeaderTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.DirectoryHeaderTemplate(hasDirs, pageNumber,
                    pageCount, pageSize, count, true);
                _listing.FooterTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.DirectoryHeaderTemplate(hasDirs, pageNumber,
                    pageCount, pageSize, count, false);
                _listing.DataSource = pagedCatDirs;
                _listing.DataBind();

                serializedDirList = serializer.Serialize(pagedCatDirs);
                isLocalCatalogDir = true;
                // Only the catalog branch sets this message and the "true" flag below; other types
                // send "false" and an empty message.
                errorMessage = Resources.ManagerResources.InputDirectoryLimitMessage;
                break;

            default:
                IServerDirectoryManager serverDirMgr = ServerManagerFactory.GetServerDirectoryManager();
                IServerDirectoryInfo[] dirs = serverDirMgr.GetDirectories(dirType);
                pageNumber = ESRI.ArcGIS.Manager.Framework.Utility.EnsureCorrectPagination(dirs.Length, pageSize, pageNumber);
                List<IServerDirectoryInfo> pagedDirs = GetPagedListOfDirectories(dirs, pageSize, pageNumber);
                bool hasDirectories = dirs.Length > 0;

                int totalcount = dirs.Length;
                int pagecount = totalcount / pageSize;
                pagecount = (totalcount % pageSize) == 0 ? pagecount : pagecount + 1;
                _listing = new Repeater();
                _listing.ItemTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.ServerDirectoryItemTemplate(pagedDirs);
                _listing.HeaderTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.ServerDirectoryHeaderFooterTemplate(hasDirectories, pageNumber,
                    pagecount, pageSize, totalcount, true);
                _listing.FooterTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.ServerDirectoryHeaderFooterTemplate(hasDirectories, pageNumber,
                    pagecount, pageSize, totalcount, false);
                _listing.DataSource = pagedDirs;
                _listing.DataBind();

                serializedDirList = serializer.Serialize(pagedDirs);
                break;
        }

        if (_listing != null)
        {
            // render the list
            System.IO.StringWriter sw = new System.IO.StringWriter();
            HtmlTextWriter htw = new HtmlTextWriter(sw);
            _listing.RenderControl(htw);
            // The rendered rows are wrapped in a fixed-id table, and the result replaces the inner
            // content of ServerDirectoriesListingPanel on the client.
            string panelContents = string.Format(@"<table id=""tblServerDirectoriesListingPanel"" cellpadding=""0"" cellspacing=""0"" width=""685px"">{0}</table>",
                sw.ToString());
            sw.Close();

            cb.Add(new CallbackResult(ServerDirectoriesListingPanel, "innercontent", panelContents));
        }

        string js = string.Format("EnableDisableAddDeleteDirectoryLinks('{0}', '{1}');",
            (isLocalCatalogDir == false)
                ? "false"
                : "true",
            errorMessage);
        cb.Add(new CallbackResult(null, null, "javascript", js));

        //register the list as a javascript array for the user interface manager.
        string directoriesjs = string.Format("ServerDirectoriesUIManager.Directories = {0};", serializedDirList);
        cb.Add(CallbackResult.CreateJavaScript(directoriesjs));

        return cb;
    }
    /// <summary>
    /// Copies one zero-based page of items. For pageNum 2, pageSize 20 and 45 items, startIndex is
    /// 40 and endIndex 60, and the loop stops at 45, giving 5 items. A start past the end gives an
    /// empty list. The parameter hides the pageSize constant.
    /// </summary>
    private List<T> GetPagedListOfDirectories<T>(T[] directories, int pageSize, int pageNum)
    {
        List<T> pagedDirs = new List<T>();
        int startIndex = pageNum * pageSize;
        int endIndex = startIndex + pageSize;
        int totalDirs = directories.Length;
        for (int i = startIndex; i < endIndex && i < totalDirs; i++)
        {
            pagedDirs.Add(directories[i]);
        }
        return pagedDirs;
    }
    private CallbackResult GetDirectoryDeleteError(string message)
    {
        // The message is escaped before it is placed inside the single-quoted JavaScript literal.
        message = ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(message);
        string js = string.Format("ServerDirectoriesUIManager.ShowOperationError('{0}');", message);
        return CallbackResult.CreateJavaScript(js);
    }
    /// <summary>
    /// Builds a call to the failure handler of the add and edit dialog, unlike delete errors, which
    /// go to ShowOperationError.
    /// </summary>
    private CallbackResult GetDirectoryUpdateError(string message)
    {
        message = ESRI.ArcGIS.Manager.Framework.Utility.MakeStringJavascriptSafe(message);
        string js = string.Format("ServerDirectoriesUIManager.OnServerDirectoryOperationFailure('{0}');", message);
        return CallbackResult.CreateJavaScript(js);
    }
    /// <summary>
    /// Option values are the integer values of DirectoryTypeEnum as strings, which
    /// GetDirectoryTypeFromCallbackArgs parses back on the server. Cleaning modes use the literal
    /// values "0", "1" and "2".
    /// </summary>
    private void LoadDropDowns()
    {
        #region ""System Directories""
        ddlServerDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.OutputDirectories, ((int)DirectoryTypeEnum.OutputDirectory).ToString()));
        ddlServerDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.CacheDirectories, ((int)DirectoryTypeEnum.CacheDirectory).ToString()));
        ddlServerDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.JobsDirectories, ((int)DirectoryTypeEnum.JobsDirectory).ToString()));
        ddlServerDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.IndexDirectories, ((int)DirectoryTypeEnum.IndexDirectory).ToString()));
        ddlServerDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.InputDirectory, ((int)DirectoryTypeEnum.CatalogDirectory).ToString()));
        // Changing the selection runs client script, which sends the new type back through a
        // callback rather than a postback.
        ddlServerDirectoryTypes.Attributes["onchange"] = "ServerDirectoriesUIManager.ChangeDirectoryType(this);";
        #endregion

        #region ""Directory Types""
        lstDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.Output, ((int)DirectoryTypeEnum.OutputDirectory).ToString()));
        lstDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.Cache, ((int)DirectoryTypeEnum.CacheDirectory).ToString()));
        lstDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.Jobs, ((int)DirectoryTypeEnum.JobsDirectory).ToString()));
        lstDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.Index, ((int)DirectoryTypeEnum.IndexDirectory).ToString()));
        lstDirectoryTypes.Items.Add(new ListItem(Resources.ManagerResources.Input, ((int)DirectoryTypeEnum.CatalogDirectory).ToString()));
        lstDirectoryTypes.Attributes["onchange"] = "ServerDirectoriesUIManager.ChangeInputType(this);";
        #endregion

        #region  "Cleaning Mode Types"
        lstCleaningModeTypes.Items.Add(new ListItem(Resources.ManagerResources.CleaningModeNoneText, "0"));
        lstCleaningModeTypes.Items.Add(new ListItem(Resources.ManagerResources.CleaningModeSlidingText, "1"));
        lstCleaningModeTypes.Items.Add(new ListItem(Resources.ManagerResources.CleaningModeAbsoluteText, "2"));
        #endregion
    }
    /// <summary>
    /// Turns the "dirtype" argument into a DirectoryTypeEnum. It returns -1 when the text is null
    /// or empty, not a defined value, or unparsable, so callers fall into their non-catalog
    /// branches.
    /// </summary>
    private DirectoryTypeEnum GetDirectoryTypeFromCallbackArgs(string dirTypeIndexStr)
    {
        DirectoryTypeEnum dirType = (DirectoryTypeEnum)(-1);
        try
        {
            if (!string.IsNullOrEmpty(dirTypeIndexStr))
            {
                int dirTypeIndex = -1;
                // When TryParse fails, dirTypeIndex becomes 0, so the IsDefined check then tests 0
                // and Enum.Parse decides on the raw text; any exception from Enum.Parse is
                // swallowed by the empty catch and -1 is returned.
                int.TryParse(dirTypeIndexStr, out dirTypeIndex);
                if (Enum.IsDefined(typeof(DirectoryTypeEnum), dirTypeIndex))
                    dirType = (DirectoryTypeEnum)Enum.Parse(typeof(DirectoryTypeEnum), dirTypeIndexStr);
            }
        }
        catch { }
        return dirType;
    }

  #region ""Controls Generated By ASP.NET""

    protected System.Web.UI.HtmlControls.HtmlHead Head1;

    protected System.Web.UI.ScriptManager ScriptManager1;

    protected ESRI.ArcGIS.Manager.Framework.Controls.CallbackButton btnSwitchPageNumber;

    protected ESRI.ArcGIS.Manager.Framework.Controls.CallbackButton btnChangeDirectoryType;

    protected ESRI.ArcGIS.Manager.Framework.Controls.CallbackButton btnEditDirectoryDetails;

    protected ESRI.ArcGIS.Manager.Framework.Controls.CallbackButton btnDeleteServerDirectories;

    protected System.Web.UI.WebControls.Image Image1;

    protected System.Web.UI.WebControls.HyperLink cmdEditDirectory;

    protected System.Web.UI.WebControls.Image Image9;

    protected System.Web.UI.WebControls.LinkButton cmdDeleteDirectories;

    protected System.Web.UI.WebControls.Label Label5;

    protected System.Web.UI.WebControls.DropDownList ddlServerDirectoryTypes;

    protected System.Web.UI.WebControls.Repeater dtlDirectories;

    /// <summary>
    /// Target of the listing HTML that RefreshDirectoryList sends as "innercontent".
    /// </summary>
    protected System.Web.UI.WebControls.Panel ServerDirectoriesListingPanel;

    protected System.Web.UI.WebControls.Label lblInformation;

    protected System.Web.UI.WebControls.Label lblErrorMessage;

    protected System.Web.UI.WebControls.Label Label3;

    protected System.Web.UI.WebControls.TextBox txtPath;

    protected System.Web.UI.WebControls.Label Label1;

    protected System.Web.UI.WebControls.DropDownList lstDirectoryTypes;

    protected System.Web.UI.WebControls.Label Label4;

    protected System.Web.UI.WebControls.TextBox txtUrl;

    protected System.Web.UI.WebControls.Label Label2;

    protected System.Web.UI.WebControls.TextBox txtDescription;

    protected System.Web.UI.WebControls.Label Label6;

    #region "Cleaning Mode Options"
    /// <summary>
    /// Filled with the three cleaning modes in LoadDropDowns.
    /// </summary>
    protected System.Web.UI.WebControls.DropDownList lstCleaningModeTypes;
    #endregion

    #region "Max Disk Usage Options"
    protected System.Web.UI.WebControls.Label Label7;

    protected System.Web.UI.WebControls.TextBox txtMaxFileAge;

    protected System.Web.UI.WebControls.Label Label8;
    #endregion

    protected System.Web.UI.WebControls.Label lblErrDirectoryOperation;

    protected System.Web.UI.WebControls.Button btnOk;

    protected System.Web.UI.WebControls.Button btnCancel;

    protected System.Web.UI.WebControls.Panel ServerDirectoryEditPanel;

    protected System.Web.UI.WebControls.Button btnDummyLaunchDialogButton;

    protected AjaxControlToolkit.ModalPopupExtender ServerDirectoryPopupExtender;

    protected System.Web.UI.HtmlControls.HtmlForm form1;

    /// <summary>
    /// Casts the request's Context.Profile to DefaultProfile for typed access.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(Context.Profile));
        }
    }
    
    /// <summary>
    /// Casts Context.ApplicationInstance to the application class generated from global.asax.
    /// </summary>
    protected ASP.global_asax ApplicationInstance {
        get {
            return ((ASP.global_asax)(Context.ApplicationInstance));
        }
    }
  #endregion
}
