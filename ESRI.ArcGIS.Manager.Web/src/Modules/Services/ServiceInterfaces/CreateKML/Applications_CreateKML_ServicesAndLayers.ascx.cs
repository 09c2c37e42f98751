using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Resources;
using ESRI.ArcGIS.Manager.Framework;
using ASP;
using ESRI.ArcGIS.Manager.Framework.WebControls;
using ESRI.ArcGIS.Manager.Web.SeamlessPage;
using ESRI.ArcGIS.Manager.Web.Diagnostics;
using ESRI.ArcGIS.Manager.Web.Security;
using ESRI.ArcGIS.Manager.Web;
using ESRI.ArcGIS.Manager.Web.Theme;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Common.Model.ViewModel;
using ESRI.ArcGIS.Manager.ServerManager.Wizards;
using ESRI.ArcGIS.Manager.ServerManager.ServerManagerUtility;

/// <summary>
/// User Control to that displays the UI for the Services and Layers tab
/// </summary>
public partial class Applications_CreateKML_ServicesAndLayers : System.Web.UI.UserControl
{
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    protected global_asax ApplicationInstance
    {
        get { return ((global_asax)(Context.ApplicationInstance));  }
    }

    /// <summary>
    /// Inform the client about the ids of the controls used by the script
    /// </summary>
    protected void Page_PreRender(object sender, System.EventArgs e)
    {
        // Only when we are not in a callback
        if (!this.Page.IsCallback && !ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
        {
            // These assign to variables without declaring them, so they are expected to exist
            // already in the client script or become globals.
            string kmlLinkInfoIds = @"btnShowLayersForServiceClientID = '{0}';
                                         tvLayersClientID = '{1}';
                                         ddlServicesClientID = '{2}';                                         
                                         ";

            string clientids = String.Format(kmlLinkInfoIds, this.btnShowLayersForService.ClientID,
                                                            this.trvLayers.ClientID,
                                                            this.ddlServices.ClientID
                                                            );

            // Startup script runs after the page's controls are rendered, so the ids refer to
            // elements that already exist.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", clientids, true);
            // Set only on full page requests; the attribute then persists through view state on
            // later postbacks.
            this.ddlServices.Attributes["onchange"] = "ServicesAndLayersTab_ServiceChanged(this);";
        }
    }


    protected void Page_Load(object sender, EventArgs e)
    {
        // The service list, handler and layer tree are built only once; postbacks keep them
        // through view state.
        if (!IsPostBack)
        {
            GetServices();

            LoadDropDowns();

            // Showing layers for the 1st service
            ShowLayers(this.ddlServices.SelectedIndex);
        }
    }

    /// <summary>
    ///  Returns true if atleast one of the MapServer choosen to expose as KML is configured with
    ///  KML capability
    /// </summary>
    public bool HasKmlServices
    {
        // The list holds only started services with the KmlServer extension enabled, so an empty
        // list means nothing can be published.
        get { return this.ddlServices.Items.Count > 0; }
    }

    /// <summary>
    /// Returns the drawing options based on the index provided
    /// 0 -> Composite Image
    /// 1 -> Vectors as Raster
    /// 2 -> Vector kml of vector and image
    /// </summary>
    public string GetSelectedDrawOption(int drawOptionIdx)
    {
        // Any index other than 0, 1 or 2 yields an empty string, leaving the URL ending in "?".
        string momentOptions = "";

        switch (drawOptionIdx)
        {
            case 0:
                momentOptions += "Composite=true";
                break;
            case 1:
                momentOptions += "Composite=false&VectorsToRasters=true";
                break;
            case 2:
                momentOptions += "Composite=false";
                break;
        }
        return momentOptions;
    }

    /// <summary>
    /// Based on the parameters provided, builds the kml url
    /// </summary>
    public string GetKmlServiceUrl(string host, string serviceNameIdx, string drawOptionIdx)
    {
        UriBuilder src = new UriBuilder(AGSInstanceUtil.GetServicesRoot());
        // An empty host falls back to the default host name, keeping the scheme, port and path of
        // the services root.
        src.Host = String.IsNullOrEmpty(host) ? KMLLink.GetHostName() : host;

        // The index refers to the current list items; a value outside the list throws.
        string serviceName = ddlServices.Items[Convert.ToInt32(serviceNameIdx)].Value.ToString();
        string kmlServiceUrl = src.Uri + serviceName + "/MapServer/KmlServer";

        // Append the draw options
        kmlServiceUrl += "?";
        kmlServiceUrl += GetSelectedDrawOption(Convert.ToInt32(drawOptionIdx));

        bool allLayersSelected = true;
        List<string> layerIDs = new List<string>();
        BuildSelectedLayers(trvLayers.Nodes, layerIDs, ref allLayersSelected);
        // An empty string tells the caller no layer is checked, even though the draw options were
        // already appended.
        if (layerIDs.Count == 0)
            return "";

        // LayerIDs is added only when some node is unchecked; with everything checked the service
        // default of all layers applies. Example: leaves 2 and 5 checked give "&LayerIDs=2,5".
        if (!allLayersSelected)
            kmlServiceUrl += "&LayerIDs=" + String.Join(",", layerIDs.ToArray());


        return kmlServiceUrl;
    }

    /// <summary>
    /// Get all mapservers configured to be exported as kml
    /// </summary>
    public void GetServices()
    {
        IServicesManager sMgr = ServerManagerFactory.GetServicesManager();
        // Asks for map services that carry the KmlServer extension; the started and enabled checks
        // below filter further.
        IServiceInfo[] serviceInfos = sMgr.GetServices(null, "MapServer", "KmlServer");

        this.ddlServices.Items.Clear();

        foreach (IServiceInfo info in serviceInfos)
        {
            // Stopped services are left out because no KML can be served from them.
            if (info.Status == ServiceStatusEnum.Started)
            {
                IExtensionInfo exInfo = info.FindExtensionByName("KmlServer");

                // FindExtensionByName must return non-null here, or this line throws.
                if (exInfo.Enabled)
                {
                    // Add the service name in the services ddl
                    this.ddlServices.Items.Add(new ListItem(info.Name, info.Name));
                }
            }
        }
    }


    protected void ShowLayersForService(object sender, EventArgs e)
    {
        // Show the layers and the centroid of the chosen service
        CallbackButton btn = sender as CallbackButton;
        int serviceItemIdx = Convert.ToInt32(btn.CallbackArguments["servicename"]);

        // A negative index means no service is selected on the client, so nothing is sent back.
        if (serviceItemIdx < 0)
            return;

        ShowLayers(serviceItemIdx);

        // Refresh queues the tree's client update into its own callback results, which are copied
        // to the button below.
        this.trvLayers.Refresh();

        btn.CallbackResults.CopyFrom(this.trvLayers.CallbackResults);
        // Centroid values are sent in the same response so the client updates the tree and map
        // centre together.
        btn.CallbackResults.CopyFrom(GetCentroid(serviceItemIdx));
    }


    /// <summary>
    /// Load the set of DropDownLists for this tab.
    /// </summary>
    private void LoadDropDowns()
    {
        if (ddlServices.Items.Count > 0)
            this.ddlServices.Attributes["onchange"] = "ServiceChanged(this);";
    }


    /// <summary>
    /// Set the centroid for the service passed
    /// </summary>
    CallbackResultCollection GetCentroid(int serviceNameIdx)
    {
        string serviceName = ddlServices.Items[serviceNameIdx].Value.ToString();
        IMapDocumentInfoProvider mProv = ServerManagerFactory.GetMapDocumentInfoProvider();

        double longitude, latitude, range;
        // Longitude, latitude and range are written into the client as quoted strings in the
        // current culture format, so the decimal separator follows the server culture.
        mProv.GetCentroidValues(serviceName, out longitude, out latitude, out range);

        string jsCode = String.Format("KmlWizard.KmlLinkInfo.Longitude='{0}';KmlWizard.KmlLinkInfo.Latitude='{1}';KmlWizard.KmlLinkInfo.Range='{2}';",
                                      longitude.ToString(), latitude.ToString(), range.ToString());

        // Create an instance of CallbackResultCollection class.
        CallbackResultCollection result = new CallbackResultCollection();

        // Create a JavaScript that will be executed by the client after the 
        // callback to the server has completed, then add it to the collection.
        result.Add(CallbackResult.CreateJavaScript(jsCode));

        return result;
    }


    private void AddLayers(TreeViewPlusNodeCollection nodes, ILayerInfo[] layers)
    {
        foreach (ILayerInfo layerInfo in layers)
        {
            int layerID = layerInfo.ID;
            TreeViewPlusNode node = new TreeViewPlusNode(layerID.ToString(), layerInfo.Name);
            node.ShowCheckBox = true;
            // Every layer starts checked, matching the all layers default of the KML URL.
            node.Checked = true;
            nodes.Add(node);

            // Groups expand and recurse so every nested layer gets its own checkbox.
            if (layerInfo.ChildLayers != null)
            {
                node.Expanded = true;
                AddLayers(node.Nodes, layerInfo.ChildLayers);
            }
        }
    }


    private void ShowLayers(int serviceNameIdx)
    {
        // With no services the index would be out of range.
        if (this.ddlServices.Items.Count <= 0) return;

        string serviceName = ddlServices.Items[serviceNameIdx].Value.ToString();

        // Extract layer properties
        IMapDocumentInfoProvider mProv = ServerManagerFactory.GetMapDocumentInfoProvider();

        // Resetting the tree view
        this.trvLayers.Nodes.Clear();

        // Any failure while reading the layers is swallowed and leaves the tree empty, which makes
        // GetKmlServiceUrl return an empty string.
        try
        {
            ILayerInfo[] layerInfos = mProv.GetKmlLayers(serviceName);

            // Clear the tree view & set the layers of this new service
            this.trvLayers.Nodes.Clear();
            AddLayers(this.trvLayers.Nodes, layerInfos);
        }
        catch { }
    }


    /// <summary>
    /// This recursive function loops through all nodes of the tree and builds up a list of 
    /// checked layer ids
    /// </summary>
    private void BuildSelectedLayers(TreeViewPlusNodeCollection nodes, List<string> layerIDs, ref bool allLayersSelected)
    {
        foreach (TreeViewPlusNode node in nodes)
        {
            // A checked group contributes only its checked leaves; a group's own id is never
            // added.
            if (node.Checked)
            {
                // Check for children as well
                if (node.Nodes != null && node.Nodes.Count > 0)
                    BuildSelectedLayers(node.Nodes, layerIDs, ref allLayersSelected);
                else
                    layerIDs.Add(node.Value.ToString());
            }
            else
                allLayersSelected = false;
        }
    }


    protected void Layers_NodeChecked(object sender, TreeViewPlusNodeEventArgs e)
    {
        // Children always follow the clicked node before the parents are adjusted.
        CheckChildren(e.Node.Nodes, e.Node.Checked);

        TreeViewPlusNode refreshNode = e.Node;

        // If pressed node is checked, make sure all parents are checked as well
        if (e.Node.Checked)
        {
            TreeViewPlusNode parent = e.Node.Parent as TreeViewPlusNode;
            while (parent != null)
            {
                if (!parent.Checked)
                {
                    parent.Checked = true;
                    // The highest changed ancestor is refreshed, since refreshing it also redraws
                    // the nodes beneath it.
                    refreshNode = parent;
                }
                parent = parent.Parent as TreeViewPlusNode;
            }
        }
        // Else check to see if all sibling nodes are un-checked & if so
        // then update the parent node - if the parent node is checked
        else
        {
            TreeViewPlusNode parent = e.Node.Parent as TreeViewPlusNode;
            while (parent != null)
            {
                // If a sibling node is checked, no need to modify further
                bool allSiblingNodesUnChecked = true;
                // Looks at all children of this parent, the clicked node included, which is
                // already unchecked.
                foreach (TreeViewPlusNode node in parent.Nodes)
                {
                    if (node.Checked)
                    {
                        allSiblingNodesUnChecked = false;
                        break;
                    }
                }

                if (allSiblingNodesUnChecked && parent.Checked)
                {
                    // A parent is cleared only once none of its children is checked, and the walk
                    // then goes up a level to test the grandparent.
                    parent.Checked = false;
                    refreshNode = parent;
                }

                parent = parent.Parent as TreeViewPlusNode;
            }
        }

        // Need to refresh the client-side controls with the changes made on
        // the server side.
        refreshNode.Refresh();
    }


    private void CheckChildren(TreeViewPlusNodeCollection nodes, bool nodeChecked)
    {
        foreach (TreeViewPlusNode childNode in nodes)
        {
            childNode.Checked = nodeChecked;

            if (childNode.Nodes != null && childNode.Nodes.Count > 0)
                CheckChildren(childNode.Nodes, nodeChecked);

        }
    }

}
