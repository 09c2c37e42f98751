/*
 * Code-behind for a server-manager page that lists host machines a page at a time and lets the
 * user add, edit and delete them and register or unregister an image server host and a JPIP server
 * host. On the first request, Page_Load and Page_PreRender push localized strings and any
 * already-registered server details into the client-side HostMachinesUIManager object. Later
 * actions arrive as CallbackButton callbacks, and each handler answers by adding CallbackResult
 * entries, mostly JavaScript calls back into HostMachinesUIManager. RefreshHostsList rebuilds the
 * listing HTML and the client's machine array after every paging step and every successful change,
 * so the page always shows the current server state.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Framework;

public partial class GISServer_ViewHostMachines : ManagerWebPage
{
    /// <summary>
    /// Filled in by Page_Load on every request, postbacks and callbacks included, because every
    /// callback handler below uses these managers.
    /// </summary>
    private IHostMachinesManager machinesManager = null;
    private IImageServerManager imgServerManager = null;
    /// <summary>
    /// Rows per listing page, used by RefreshHostsList for both slicing and the page-count
    /// arithmetic.
    /// </summary>
    private const int pageSize = 20;

    #region WebPage Events

    protected void Page_Load(object sender, EventArgs e)
    {
        machinesManager = ServerManagerFactory.GetHostMachinesManager();
        imgServerManager = ServerManagerFactory.GetImageServerManager();

        if (!IsPostBack)
        {
            // Each placeholder sits inside a single-quoted JavaScript literal, so the resource
            // text becomes a string value on HostMachinesUIManager; this script is registered only
            // on the initial GET.
            string pageJavascript = @"
                        HostMachinesUIManager.UnlimitedCapacityString = '{0}';   
                        HostMachinesUIManager.ConfirmDeleteMessage = '{1}';  
                        HostMachinesUIManager.AddNewHostMessage = '{2}';
                        HostMachinesUIManager.EditHostMessage = '{3}';
                                                ";
            pageJavascript = String.Format(pageJavascript,
                Resources.ManagerResources.Unlimited,
                Resources.ManagerResources.HostMachinesDeleteQuestion,
                Resources.ManagerResources.AddHostMachine,
                Resources.ManagerResources.EditHostDetailsHeader);
           
            Page.ClientScript.RegisterStartupScript(this.GetType(), "PageJavascript", pageJavascript, true);
            // Returning false stops the normal form postback, so these buttons act only through
            // the client-side manager, which issues the callbacks.
            btnOk.OnClientClick = "HostMachinesUIManager.OnOkClick();return false;";
            cmdDeleteMachines.OnClientClick = "HostMachinesUIManager.DeleteSelectedMachines();return false;"; 
       }
    }

    protected void Page_PreRender(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            // Registered in PreRender rather than Load; like the Load script, it is emitted only
            // on the first request and not on postbacks.
            string registerstrings = @"
                                                    HostMachinesUIManager.RegisterImageServerMsg = '{0}';
                                                    HostMachinesUIManager.UnRegisterImageServerMsg = '{1}';
                                                    HostMachinesUIManager.ConfirmUnRegisterMsg = '{2}';
                                                    HostMachinesUIManager.RegisterJPIPServerMsg = '{3}';
                                                    HostMachinesUIManager.UnRegisterJPIPServerMsg = '{4}';
                                                    HostMachinesUIManager.ConfirmUnRegisterJPIPServerMsg = '{5}';";
            registerstrings = String.Format(registerstrings, Resources.ManagerResources.RegisterImageServer,
                 Resources.ManagerResources.UnRegisterImageServer,
                 Resources.ManagerResources.ConfirmUnregister,
                 Resources.ManagerResources.RegisterJPIPServer,
                 Resources.ManagerResources.UnRegisterJPIPServer,
                 Resources.ManagerResources.ConfirmUnRegisterJPIPServerMsg);
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "strings", registerstrings, true);

            //get the image server
            IImageServerHost imageserver = imgServerManager.GetRegisteredImageServerHostDetails();
            if (imageserver != null)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string strImageServer = serializer.Serialize(imageserver);
                string imageregJs = string.Format(@"
                                    HostMachinesUIManager.ImageServer = {0};
                                    HostMachinesUIManager.IsImageServerHostRegistered = true;                                                                      
                                    ", strImageServer);

                ClientScript.RegisterClientScriptBlock(this.GetType(), "RegisterImgServer", imageregJs, true);
            }

            // Same pattern as the image server block, using its own script key so that both blocks
            // can be registered on one page.
            IJPIPServerHost jpipserver = imgServerManager.GetRegisteredJPIPServerHostDetails();
            if (jpipserver != null)
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                string strJPIPServer = serializer.Serialize(jpipserver);
                string jpipregJs = string.Format(@"
                                    HostMachinesUIManager.JPIPServer = {0};
                                    HostMachinesUIManager.IsJPIPServerHostRegistered = true;                                                                      
                                    ", strJPIPServer);

                ClientScript.RegisterClientScriptBlock(this.GetType(), "RegisterJPIPServer", jpipregJs, true);
            }
        }

    }
    #endregion

    #region Paging Logic

    /// <summary>
    /// Callback for the pager; it re-renders the listing for the requested zero-based page number,
    /// which RefreshHostsList may then adjust.
    /// </summary>
    protected void SwitchPageNumber(object sender, EventArgs args)
    {
        CallbackButton btn = sender as CallbackButton;
        int pageNum = Convert.ToInt32(btn.CallbackArguments["pageNum"]);
        btn.CallbackResults.CopyFrom(RefreshHostsList(pageNum));
    }

    #endregion

    #region HostMachine Update Management

    /// <summary>
    /// Handles both add and edit from one dialog, with isAdd choosing which manager call runs, and
    /// reports failures through OnHostMachineOperationFailure.
    /// </summary>
    protected void UpdateHostDetails(object sender, EventArgs args)
    {
        CallbackButton btn = sender as CallbackButton;

        string machineName = btn.CallbackArguments["name"];
        string capacity = btn.CallbackArguments["capacity"];
        string description = btn.CallbackArguments["description"];
        int pageNum = Convert.ToInt32(btn.CallbackArguments["pageNum"]);
        bool isAdd = Convert.ToBoolean(btn.CallbackArguments["isAdd"]);

        // Capacity is checked first, so a request with capacity "abc" and an empty name reports
        // only the invalid-capacity message.
        int newCapacity = 0;
        if (!int.TryParse(capacity, out newCapacity))
        {
            btn.CallbackResults.Add(GetHostMachineUpdateError(Resources.ManagerResources.InvalidCapacity));
            return;
        }
        if (String.IsNullOrEmpty(machineName))
        {
            btn.CallbackResults.Add(GetHostMachineUpdateError(Resources.ManagerResources.HostRequired));
            return;
        }
        // "localhost" is refused only when the SOM host machine already appears in the list,
        // compared without regard to case; otherwise it is accepted like any other name.
        if (string.Compare(machineName, "localhost", true) == 0 && isSOMAlreadyInList())
        {
            btn.CallbackResults.Add(GetHostMachineUpdateError(Resources.ManagerResources.CannotAddLocalhost));
            return;
        }

        try
        {
            if (isAdd)
            {
                machinesManager.AddMachine(machineName, newCapacity, description);
            }
            else
            {
                machinesManager.UpdateMachine(machineName, newCapacity, description);
            }
            // The list is refreshed only after a successful add or update; on an exception, the
            // client receives just the error message and keeps its current listing.
            btn.CallbackResults.CopyFrom(RefreshHostsList(pageNum));
            btn.CallbackResults.Add(CallbackResult.CreateJavaScript("HostMachinesUIManager.OnHostMachineOperationSuccess();"));
        }
        catch (Exception ex)
        {
            btn.CallbackResults.Add(GetHostMachineUpdateError(ex.Message));
        }
    }

    /// <summary>
    /// Walks the full machine list and returns true at the first name equal, ignoring case, to the
    /// SOM server host; a null list counts as not present.
    /// </summary>
    private bool isSOMAlreadyInList()
    {
        string somhost = ServerManagerFactory.GetSOMServerHost();

        ESRI.ArcGIS.Manager.ServerManager.IMachineInfo[] machines = machinesManager.GetMachines();
        if (machines != null)
        {
            foreach (IMachineInfo machine in machines)
            {
                if (string.Compare(machine.Name, somhost, true) == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Takes a comma-separated list of names; when the string is null or empty, no callback result
    /// is added at all.
    /// </summary>
    protected void DeleteHostMachines(object sender, EventArgs args)
    {
        CallbackButton btn = sender as CallbackButton;
        
        string machines = btn.CallbackArguments["names"];
        int pageNum = Convert.ToInt32(btn.CallbackArguments["pageNum"]);
        string error = String.Empty;

        if (!String.IsNullOrEmpty(machines))
        {
            // Empty entries are dropped, so "a,,b," deletes only "a" and "b".
            string[] machineArr = machines.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string machine in machineArr)
            {
                try
                {
                    machinesManager.DeleteMachine(machine);
                }
                catch (Exception ex)
                {
                    // Deletion stops at the first failure; machines deleted before it stay
                    // deleted, while later names in the list are never attempted.
                    error = ex.Message;
                    break;
                }
            }
           
            // The listing is refreshed only when every delete succeeded; after a failure, the
            // client just shows the escaped error text.
            if (String.IsNullOrEmpty(error))
            {
                btn.CallbackResults.CopyFrom(RefreshHostsList(pageNum));
                btn.CallbackResults.Add(CallbackResult.CreateJavaScript("HostMachinesUIManager.ClearOperationError();"));
            }
            else
            {
                error = Utility.MakeStringJavascriptSafe(error);
                btn.CallbackResults.Add(CallbackResult.CreateJavaScript(
                    string.Format("HostMachinesUIManager.ShowOperationError('{0}');", error)));
            }
        }
        
    }

    #endregion

    #region ImageServer Registration Management
   
    /// <summary>
    /// Registers or unregisters the image server host, depending on the operation argument.
    /// </summary>
    protected void ImageServerOperation(object sender, EventArgs args)
    {
        CallbackButton btn = sender as CallbackButton;

        string operation = btn.CallbackArguments["operation"];
        string host = btn.CallbackArguments["host"];
        string port = btn.CallbackArguments["port"];

        string errorMsg = String.Empty;
        string jsToExecute = String.Empty;   

        // A missing host ends the request before any manager call, for both register and
        // unregister.
        if (String.IsNullOrEmpty(host))
        {
            jsToExecute = string.Format("HostMachinesUIManager.OnImageServerRegistrationFailure('{0}');", Resources.ManagerResources.HostRequired);
            btn.CallbackResults.Add(CallbackResult.CreateJavaScript(jsToExecute));
            return;
        }

        // The comparison ignores case; any other operation value, null included, falls through to
        // the unregister branch.
        if (string.Compare(operation, "Register", true) == 0)
        {
            // TryParse sets p to 0 when it fails, so the default is assigned again: a blank or
            // non-numeric port such as "" registers on 3982.
            int p = 3982;
            if (!int.TryParse(port, out p))
                p = 3982;

            if (imgServerManager.RegisterImageServerHost(host, p, out errorMsg))
            {
                jsToExecute = "HostMachinesUIManager.OnImageServerRegistrationSuccess();"; 
            }
            else
            {
                // A failed registration shows the generic resource message, not the errorMsg
                // returned by the manager, whereas a failed unregistration below does show
                // errorMsg.
                string msg = Resources.ManagerResources.ImageServerRegistrationFailed;
                msg = Utility.MakeStringJavascriptSafe(msg);
                jsToExecute = string.Format("HostMachinesUIManager.OnImageServerRegistrationFailure('{0}');", msg);                
            }
        }
        else //unregister
        {
            if (imgServerManager.UnRegisterImageServerHost(host, out errorMsg))
            {
                jsToExecute = "HostMachinesUIManager.OnImageServerUnRegistrationSuccess();";
            }
            else
            {
                errorMsg = Utility.MakeStringJavascriptSafe(errorMsg);
                jsToExecute = string.Format("HostMachinesUIManager.OnImageServerUnRegistrationFailure('{0}');", errorMsg);                
            }
        }
       
        btn.CallbackResults.Add(ESRI.ArcGIS.Manager.Framework.Controls.CallbackResult.CreateJavaScript(jsToExecute));
    }

    #endregion

    #region JPIPServer Registration Management

    /// <summary>
    /// Same structure as ImageServerOperation, but registration also passes a user name and
    /// password through, and there is no default port.
    /// </summary>
    protected void JPIPServerOperation(object sender, EventArgs args)
    {
        CallbackButton btn = sender as CallbackButton;

        string operation = btn.CallbackArguments["operation"];
        string host = btn.CallbackArguments["host"];
        string port = btn.CallbackArguments["port"];
        string userName = btn.CallbackArguments["userName"];
        string password = btn.CallbackArguments["password"];

        string errorMsg = String.Empty;
        string jsToExecute = String.Empty;

        if (String.IsNullOrEmpty(host))
        {
            jsToExecute = string.Format("HostMachinesUIManager.OnJPIPServerRegistrationFailure('{0}');", Resources.ManagerResources.HostRequired);
            btn.CallbackResults.Add(CallbackResult.CreateJavaScript(jsToExecute));
            return;
        }

        if (string.Compare(operation, "Register", true) == 0)
        {
            bool success = false;
            // Registration succeeds only when the port parses and is greater than zero and the
            // manager call returns true; for example, "0" or "abc" skips the manager call and
            // reports the generic failure message.
            int jpipport = -1;
            if (int.TryParse(port, out jpipport))
            {
                if (jpipport > 0 && imgServerManager.RegisterJPIPServerHost(host, jpipport, userName, password, out errorMsg))
                {
                    jsToExecute = "HostMachinesUIManager.OnJPIPServerRegistrationSuccess();";
                    success = true;
                }
            }
            if (!success)
            {
                string msg = Resources.ManagerResources.JPIPServerRegistrationFailed;
                msg = Utility.MakeStringJavascriptSafe(msg);
                jsToExecute = string.Format("HostMachinesUIManager.OnJPIPServerRegistrationFailure('{0}');", msg);                
            }
        }
        else //unregister
        {
            // Unregistering uses only the host; port and credentials are ignored on this path.
            if (imgServerManager.UnRegisterJPIPServerHost(host, out errorMsg))
            {
                jsToExecute = "HostMachinesUIManager.OnJPIPServerUnRegistrationSuccess();";
            }
            else
            {
                errorMsg = Utility.MakeStringJavascriptSafe(errorMsg);
                jsToExecute = string.Format("HostMachinesUIManager.OnJPIPServerUnRegistrationFailure('{0}');", errorMsg);                
            }
        }

        btn.CallbackResults.Add(ESRI.ArcGIS.Manager.Framework.Controls.CallbackResult.CreateJavaScript(jsToExecute));
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Builds the callback results that redraw the listing: one that replaces the inner content of
    /// HostMachinesListingPanel with rendered HTML, and one JavaScript result that replaces
    /// HostMachinesUIManager.Machines.
    /// </summary>
    private CallbackResultCollection RefreshHostsList(int pageNumber)
    {        
        CallbackResultCollection results = new CallbackResultCollection();
        
        ESRI.ArcGIS.Manager.ServerManager.IMachineInfo[] machinesList = machinesManager.GetMachines();
       
        // The requested page number is replaced by the value from Utility.EnsureCorrectPagination,
        // given the total count and page size, and that value drives both the slice and the header
        // and footer.
        pageNumber = Utility.EnsureCorrectPagination(machinesList.Length, pageSize, pageNumber);
        List<ESRI.ArcGIS.Manager.ServerManager.IMachineInfo> pagedSitesList = GetPagedListOfMachines(machinesList, pageSize, pageNumber);

        int totalRecords = machinesList.Length;
        // Ceiling division: 45 machines give 45 / 20 = 2 with a remainder of 5, so 3 pages; 40
        // give exactly 2; 0 give 0 pages and hasRecords false.
        int totalpages = totalRecords / pageSize;
        totalpages = totalRecords % pageSize != 0 ? totalpages + 1 : totalpages;
        bool hasRecords = machinesList.Length > 0;

        // The Repeater is created in memory, never added to the page, bound to just the current
        // slice, and rendered to a string for the callback.
        Repeater repeaterList = new Repeater();
        repeaterList.ItemTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.MachineInfoItemTemplate(pagedSitesList);
        repeaterList.HeaderTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.MachineInfoHeaderFooterTemplate(hasRecords, pageNumber, totalpages, pageSize, totalRecords, true);
        repeaterList.FooterTemplate = new ESRI.ArcGIS.Manager.ServerManager.Controls.MachineInfoHeaderFooterTemplate(hasRecords, pageNumber, totalpages, pageSize, totalRecords, false);
        repeaterList.DataSource = pagedSitesList;
        repeaterList.DataBind();

        System.IO.StringWriter sw = new System.IO.StringWriter();
        System.Web.UI.HtmlTextWriter htw = new System.Web.UI.HtmlTextWriter(sw);
        repeaterList.RenderControl(htw);

        // Despite its name, error holds the rendered listing HTML wrapped in the table element
        // that the client expects.
        string error = string.Format("<table id=\"tblHostMachinesListingPanel\" cellpadding=\"0\" cellspacing=\"0\" width=\"610px\">{0}</table>", sw.ToString());
        sw.Close();
        results.Add(new CallbackResult(HostMachinesListingPanel, "innercontent", new object[] { error }));

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        // Only the current page's machines are sent, so the client array matches the rows on
        // screen rather than the whole list.
        string jsonString = serializer.Serialize(pagedSitesList);
        string strHostList = string.Format(@"HostMachinesUIManager.Machines = {0}",jsonString);
        results.Add(CallbackResult.CreateJavaScript(strHostList));

        return results;
    }

    /// <summary>
    /// Pages are zero-based: page 2 with size 20 covers indexes 40 to 59, clipped to the array, so
    /// with 45 machines it returns indexes 40 to 44, five items; a page past the end yields an
    /// empty list.
    /// </summary>
    private List<ESRI.ArcGIS.Manager.ServerManager.IMachineInfo> GetPagedListOfMachines(ESRI.ArcGIS.Manager.ServerManager.IMachineInfo[] sites, int pageSize, int pageNum)
    {
        List<ESRI.ArcGIS.Manager.ServerManager.IMachineInfo> pagedList = new List<ESRI.ArcGIS.Manager.ServerManager.IMachineInfo>();
        int startIndex = pageNum * pageSize;

        int endIndex = startIndex + pageSize;
        int arrayLength = sites.Length;
        for (int index = startIndex; index < endIndex && index < arrayLength; index++)
            pagedList.Add(sites[index]);
        return pagedList;
    }


    /// <summary>
    /// Escapes the message for a single-quoted JavaScript literal and wraps it in the shared
    /// failure callback, used for both validation errors and manager exceptions.
    /// </summary>
    private CallbackResult GetHostMachineUpdateError(string message)
    {
        message = Utility.MakeStringJavascriptSafe(message);
        string jsToExec = String.Format("HostMachinesUIManager.OnHostMachineOperationFailure('{0}');", message);
        return CallbackResult.CreateJavaScript(jsToExec);
    }

    #endregion

}
