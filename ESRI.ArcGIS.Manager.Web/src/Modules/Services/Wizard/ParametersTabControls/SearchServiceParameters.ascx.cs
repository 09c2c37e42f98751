/*
 * Drives the search-service parameters tab of the service wizard. CreateChildControls places a
 * share browser in browserPanel, and Page_Load calls EnsureChildControls first so that browser
 * exists before its ClientID is read. Page_Load also limits two text boxes to digit keys and
 * registers a script block. That block gives the client-side SearchServiceParameters object its
 * element IDs and localized error messages. GetRegisteredDataSources answers a callback for one
 * service name: it fetches data sources, indexing options and indexing status, serializes them to
 * JSON, and returns script that stores them and fills the form.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Profile;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.ServerManager.Controls;
using ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers;

using ESRI.ArcGIS.Manager.Framework.Controls;

public class Modules_Services_Wizard_ParametersTabControls_SearchServiceParameters : System.Web.UI.UserControl
{
    protected CallbackButton btnSearchServiceSettings;
    protected Label Label1;
    protected HtmlSelect ServiceWizard_ServiceParameters_SearchService_ddlIndexDirectory;
    protected Label Label7;
    protected Label Label3;
    protected TextBox txtRepeatIntervalInDays;
    protected Label Label5;
    protected Label Label4;
    protected TextBox txtFullIndexRepeatInterval;
    protected Label Label6;
    protected Label Label9;
    protected TextBox txtReindexRunAt;
    protected DropDownList ddlAMPM;
    protected Panel panelIndexingLayout;
    protected Label Label8;
    protected Button btnAdd;
    protected Button btnRemove;
    protected Panel panelRegisteredFoldersAndConnections;
    protected Label Label2;
    protected Label Label11;
    protected Label ItemsIndexed;
    protected Label Label13;
    protected Label IndexingStatus;
    protected Label Label15;
    protected Label NextIndexing;
    protected Label Label12;
    protected Label NextIndexingType;
    protected Panel IndexingStatusPanel;
    protected Label Label10;
    protected Panel SearchServiceParameters;
    protected Panel browserPanel;
    protected AjaxControlToolkit.ModalPopupExtender SearchServiceBrowserModalPopupExtender;
    protected AjaxControlToolkit.MaskedEditExtender MaskedEditExtender1;

    /// <summary>
    /// Stays null until CreateChildControls runs; Page_Load reads its ClientID, so that method must
    /// run first.
    /// </summary>
    private ShareBrowser shareBrowser = null;

    /// <summary>
    /// Casts the request's profile to DefaultProfile; if the profile is of another type the cast
    /// throws InvalidCastException.
    /// </summary>
    protected DefaultProfile Profile
    {
        get { return (DefaultProfile)Context.Profile; }
    }

    /// <summary>
    /// Same pattern for the application instance: the cast throws if the application object is not
    /// ASP.global_asax.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get { return (ASP.global_asax)Context.ApplicationInstance; }
    }  

    protected void Page_Load(object sender, EventArgs e)
    {
        // Forces CreateChildControls to run now; without it, shareBrowser could still be null when
        // its ClientID fills placeholder 13 below.
        EnsureChildControls();
        // The handler returns the client function's result, and a false return from onkeydown
        // makes the browser drop that keystroke.
        txtRepeatIntervalInDays.Attributes["onkeydown"] = "return ServiceWizard.OnKeyDownValidateDigit(event);";
        txtFullIndexRepeatInterval.Attributes["onkeydown"] = "return ServiceWizard.OnKeyDownValidateDigit(event);";

        // Placeholders 0 to 22 map in order to the arguments below, so adding or removing a value
        // means renumbering the rest. Each value lands inside single quotes and reaches the script
        // as a string. Placeholder 0 is a literal ID made of container names plus the select's ID,
        // not a ClientID lookup, so it must be kept in step with the naming containers.
        string strSearchServiceParametersBlock = string.Format(@"SearchServiceParameters.IndexDirectoryId = '{0}';
                                    SearchServiceParameters.RepeatIntervalInDaysId = '{1}';
                                    SearchServiceParameters.FullIndexRepeatIntervalId = '{2}';
                                    SearchServiceParameters.RepeatIntervalStartTimeId = '{3}';
                                    SearchServiceParameters.RegisteredFoldersAndConnectionsPanelId = '{4}';
                                    SearchServiceParameters.AMPMId = '{5}';
                                    SearchServiceParameters.SearchServiceSettingsId = '{6}';
                                    SearchServiceParameters.DataSourcesAddId = '{7}';
                                    SearchServiceParameters.DataSourcesRemoveId = '{8}';
                                    SearchServiceParameters.InvalidTimeErrorMsg = '{9}';
                                    SearchServiceParameters.InvalidIndexErrorMsg = '{10}';
                                    SearchServiceParameters.InvalidFullIndexErrorMsg = '{11}';
                                    SearchServiceParameters.InvalidIndexLocationErrorMsg = '{12}';
                                    SearchServiceParameters.FileBrowserComponentId = '{13}';
                                    SearchServiceParameters.BrowserModalPopupExtenderId = '{14}';
                                    SearchServiceParameters.SettingsDisabledMsg = '{15}';
                                    SearchServiceParameters.RemoveLastDataSourceMsg = '{16}';
                                    SearchServiceParameters.IndexingOptionsPanelId = '{17}';
                                    SearchServiceParameters.ItemsIndexedId = '{18}';
                                    SearchServiceParameters.IndexingStatusId= '{19}';
                                    SearchServiceParameters.NextScheduledIndexingId = '{20}';
                                    SearchServiceParameters.IndexingStatusPanelId = '{21}';
                                    SearchServiceParameters.NextScheduledIndexingTypeId = '{22}';",
                            "ServiceWizardTabContainer_Parameters_ServiceParametersUC_SearchServiceParameters_ServiceWizard_ServiceParameters_SearchService_ddlIndexDirectory",
                            txtRepeatIntervalInDays.ClientID,
                            txtFullIndexRepeatInterval.ClientID,
                            txtReindexRunAt.ClientID,
                            panelRegisteredFoldersAndConnections.ClientID,
                            ddlAMPM.ClientID,
                            btnSearchServiceSettings.ClientID,
                            btnAdd.ClientID,
                            btnRemove.ClientID,
                            Resources.ManagerResources.SearchServiceParameters_InvalidRepeatStartTime,
                            Resources.ManagerResources.SearchServiceParameters_InvalidRepeatIndexMinutesValue,
                            Resources.ManagerResources.SearchServiceParameters_InvalidFullIndexDaysValue,
                            Resources.ManagerResources.SearchServiceParameters_InvalidIndexLocationErrorMsg,
                            shareBrowser.ClientID,
                            SearchServiceBrowserModalPopupExtender.ClientID,
                            Resources.ManagerResources.SearchServiceParameters_SettingsDisabledMsg,
                            Resources.ManagerResources.SearchServiceParameters_RemoveLastDataSourceMsg,
                            // Data Indexing Options
                            panelIndexingLayout.ClientID,
                            ItemsIndexed.ClientID,
                            IndexingStatus.ClientID,
                            NextIndexing.ClientID,
                            IndexingStatusPanel.ClientID,
                            NextIndexingType.ClientID);                           

        // Page.ClientScript accepts one block per type and key, so a second registration under
        // "clientIDs" from this control type is ignored. The true argument wraps the text in
        // script tags.
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "clientIDs", strSearchServiceParametersBlock, true);
    }

    protected override void CreateChildControls()
    {
        base.CreateChildControls();

        // Clearing first leaves browserPanel holding one browser, even if this method runs again.
        browserPanel.Controls.Clear();

        shareBrowser = new ShareBrowser(true);
        // The fixed ID gives the browser a predictable ClientID across postbacks; that ID is the
        // one passed to the client as FileBrowserComponentId.
        shareBrowser.ID = "SearchServiceShareBrowser";
        // Only files with these three extensions are offered for browsing.
        shareBrowser.BrowsableFileExtensions = new string[] { ".sde", ".gdb", ".mdb" };
        shareBrowser.ShareHostName = ServerManagerFactory.GetSOMServerHost();
        shareBrowser.ServiceType = "SearchServer";
        browserPanel.Controls.Add(shareBrowser);
    }

    protected void GetRegisteredDataSources(object sender, EventArgs e)
    {
        // The handler expects the sender to be a CallbackButton; for any other sender,
        // callbackButton is null and the next line throws.
        CallbackButton callbackButton = sender as CallbackButton;
        // The service name comes from the client-supplied callback arguments under the key
        // "servicename".
        string servicename = callbackButton.CallbackArguments["servicename"];
        
        // All three queries below use the same service name, so the options and status describe
        // the service whose data sources are listed.
        ISearchServicesDataSourceManager dsManager = ServerManagerFactory.GetSearchServicesDataSourceManager();
        List<string> dsList = dsManager.GetDataSourcesForSearchService(servicename);
        IIndexingOptions indexingOptions = dsManager.GetIndexingOptionsForSearchService(servicename);
        IIndexingStatus indexingStatus = dsManager.GetIndexingStatusForSearchService(servicename);

        var serializer = new JavaScriptSerializer();
        // The serializer emits JSON text that is also a valid JavaScript literal. For example, a
        // list holding "a" and "b" becomes ["a","b"], and an empty list becomes [].
        string serializedDsList = serializer.Serialize(dsList);
        string serializedIndexingOptions = serializer.Serialize(indexingOptions);
        string serializedIndexingStatus = serializer.Serialize(indexingStatus);

        // The three assignments come before PopulateSearchServiceSettings so the client function
        // reads the newly fetched values. With an empty list, the script starts
        // "SearchServiceParameters.RegisteredFoldersAndConnections = [];".
        string initDataSources = string.Format("SearchServiceParameters.RegisteredFoldersAndConnections = {0};SearchServiceParameters.IndexingOptions = {1};SearchServiceParameters.IndexingStatus = {2};SearchServiceParameters.PopulateSearchServiceSettings();",
                                                serializedDsList, serializedIndexingOptions, serializedIndexingStatus);
        // The script goes back as a callback result of type "javascript", carrying the text built
        // above.
        callbackButton.CallbackResults.Add(new CallbackResult(null, null, "javascript", initDataSources));
    }
}
