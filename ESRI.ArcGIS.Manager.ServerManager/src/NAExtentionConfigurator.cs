/*
 * Builds the HTML editor for the NA server object extension settings and turns the values the
 * browser posts back into extension properties. LoadConfigurator keeps the incoming properties and
 * the server object's OutputDir, then SetExtensionProperties fills the unit, directory and
 * checkbox controls and applies saved values. After that, GenerateExtensionPropertyPanel renders
 * everything into one HTML string with a General tab and a Constraints tab. SupportingJavaScript
 * supplies the client functions that the rendered markup calls for tab switching, constraint-group
 * switching and number checks. HtmlElementIds lists the element ids that SaveProperties later
 * reads back from the request.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ServerManager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Web.UI;
using ESRI.ArcGIS.Manager.Framework.Web.TabbedPanelControl;
using ESRI.ArcGIS.ADF.ArcGISServer;
using Unit = System.Web.UI.WebControls.Unit;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// This class is used to create the editors used for configuring the Network Analyst Server configurations extension using 
    /// the Server Explorer on the Website. This Website provides an interface for administrators to manage ArcGIS Servers.
    /// </summary>
    public class NAExtentionConfigurator : IServerObjectExtensionConfigurator
    {
        #region member variables

        // Server name, Path to server services end point, current extension properties, current output directory
        private string _serviceName = "";
        private string _servicePath = "";
        private string _outputDirectory = "";
        /// <summary>
        /// Extension properties from the last LoadConfigurator call;
        /// GenerateConstraintGroupPropertiesTable reads it to prefill each constraint text box.
        /// </summary>
        private NameValueCollection _props;

        // Various UI elements to show various NA parameters.
        private DropDownList ddlOutputDir = new DropDownList();
        /// <summary>
        /// These controls are fields so SetExtensionProperties can set their values before
        /// GenerateExtensionPropertyPanel places them in the layout and renders them.
        /// </summary>
        private TextBox txtOutputPrecision = new TextBox();
        private TextBox txtForceHierarchyBeyond = new TextBox();
        private DropDownList dropDownOutputPrecision = new DropDownList();
        private DropDownList dropDownHierarchyBeyond = new DropDownList();
        private CheckBox chkAllowResultSave = new CheckBox();
        private CheckBox chkSaveResultsOnError = new CheckBox();
        private CheckBox chkRouteAllowTimeWindows = new CheckBox();

        // List to keep track of the HTML elements added; used by the JavaScript.
        public List<string> HtmlElementIds
        {
            get
            {
                // Each fixed id here equals the ID that GenerateExtensionPropertyPanel gives a
                // control, and SaveProperties reads the same names from the request, so all three
                // places must change together.
                List<string> lstIds = new List<string>();
                
                lstIds.Add("NAExtensionConfigurator_ddlOutputDirectory");
                lstIds.Add("NAExtensionConfigurator_txtOutputGeometryPrecision");
                lstIds.Add("NAExtensionConfigurator_ddlGeometryPrecision");
                lstIds.Add("NAExtensionConfigurator_txtForceHierarchyBeyond");
                lstIds.Add("NAExtensionConfigurator_ddlHierarchyBeyond");
                lstIds.Add("NAExtensionConfigurator_ckbAllowSavingResults");
                lstIds.Add("NAExtensionConfigurator_ckbSaveResultsOnError");
                lstIds.Add("NAExtensionConfigurator_ckbRouteAllowTimeWindows");
                
                // Adds one id per NA property name, using the same prefix that
                // GenerateConstraintGroupPropertiesTable puts on text box ids and that
                // SaveProperties strips off again.
                foreach (string paramName in Constants.GetNAPropertyNames())
                    lstIds.Add(String.Format("NAExtensionConfigurator_Property_{0}", paramName));

                return lstIds;
            }
        }
      
        #endregion

        #region IServerObjectConfigurator Members

        // ID for the table that keeps track of route constraints
        private const string Route_Constraints_Table_Id = "NAExtentionConfigurator_RouteConstraints";
        // ID for the table that keeps track of location allocation constraints
        private const string LocationAllocation_Constraints_Table_Id = "NAExtentionConfigurator_LocationAllocation_Constraints";
        // ID for the table that keeps track of closest facility constraints
        private const string ClosestFacility_Constraints_Table_Id = "NAExtentionConfigurator_ClosestFacility_Constraints";
        // ID for the table that keeps track of O-D cost matrix constraints
        private const string ODCostMatrix_Constraints_Table_Id = "NAExtentionConfigurator_ODCostMatrix_Constraints";
        // ID for the table that keeps track of service area constraints
        private const string ServiceArea_Constraints_Table_Id = "NAExtentionConfigurator_ServiceArea_Constraints";
        // ID for the table that keeps track of vehicle routing problem constraints
        private const string VRP_Constraints_Table_Id = "NAExtentionConfigurator_VRP_Constraints";
        //ID for the table that keeps track of route problems that allow time windowns
        private const string Route_Allow_Time_Windows_Row_Id = "NAExtensionConfigurator_RowRouteAllowTimeWindows";

        /// <summary>
        /// The JavaScript to be included from server to the client. 
        /// </summary>
        public string SupportingJavaScript
        {
            get
            {
                // The doubled braces are string.Format escapes for literal JavaScript braces.
                // Placeholders {1} to {6} are the six constraint row ids, {0} and {7} are the
                // route time-windows row, and {8} is the invalid-number message. ValidateInteger
                // accepts an optional minus sign followed by digits. ValidateNumber accepts an
                // optional plus sign, digits and an optional fraction, so "12.5" passes while "-3"
                // and ".5" are cleared after the error dialog. The group-change function hides
                // every row and then shows only the one chosen; the time-windows row comes back
                // only with the Route table.
                string javaScript = string.Format(@"
                        ExtensionConfigurator.ValidateInteger = function(txtBox) {{
                            var numCheck = /^-{{0,1}}\d+$/;
                            if(!numCheck.test(txtBox.value))
                            {{
                                ClientSideMessageDisplay.set_onOkHandler(onErrorOkCancel);
                                ClientSideMessageDisplay.set_OnCancelHandler(onErrorOkCancel);
                                ClientSideMessageDisplay.DisplayErrorMessageInModalDialog('client', '{8}', null);   
                                txtBox.value = '';
                            }}
                        }}
                           
                        ExtensionConfigurator.ValidateNumber = function(txtBox) {{
                            txtBox.value;
                            var numCheck = /^[+]?\d+(\.\d+)?$/;
                            if(!numCheck.test(txtBox.value))
                            {{
                                ClientSideMessageDisplay.set_onOkHandler(onErrorOkCancel);
                                ClientSideMessageDisplay.set_OnCancelHandler(onErrorOkCancel);
                                ClientSideMessageDisplay.DisplayErrorMessageInModalDialog('client', '{8}', null);   
                                txtBox.value = '';
                            }}
                       }}     
                       
                       ExtensionConfigurator.NAExtentionConfigurator_SelectedConstraintsGroupChange = function(elem)
                       {{
                            if(elem.options[elem.selectedIndex].value)
                            {{
                                document.getElementById('{0}').style.display = 'none';
                                document.getElementById('{1}').style.display = 'none';
                                document.getElementById('{2}').style.display = 'none';
                                document.getElementById('{3}').style.display = 'none';
                                document.getElementById('{4}').style.display = 'none';
                                document.getElementById('{5}').style.display = 'none';
                                document.getElementById('{6}').style.display = 'none';
                                document.getElementById('{7}').style.display = 'none';

                                if(elem.options[elem.selectedIndex].value == '{1}')
                                {{
                                    document.getElementById('{0}').style.display = '';
                                    document.getElementById('{1}').style.display = '';
                                }}
                                else if(elem.options[elem.selectedIndex].value == '{2}')
                                    document.getElementById('{2}').style.display = '';
                                else if(elem.options[elem.selectedIndex].value == '{3}')
                                    document.getElementById('{3}').style.display = '';
                                else if(elem.options[elem.selectedIndex].value == '{4}')
                                    document.getElementById('{4}').style.display = '';
                                else if(elem.options[elem.selectedIndex].value == '{5}')
                                    document.getElementById('{5}').style.display = '';
                                else if(elem.options[elem.selectedIndex].value == '{6}')
                                    document.getElementById('{6}').style.display = '';
                                else if(elem.options[elem.selectedIndex].value == '{7}')
                                    document.getElementById('{7}').style.display = '';
                            }}
                        }}

                        ExtensionConfigurator.NAExtentionnConfigurator_SelectedTabChange = function(tabIndex)
                        {{
                            document.getElementById('generalTabLayout').style.display = 'none';
                            document.getElementById('constraintsTabLayout').style.display = 'none';

                            if(tabIndex == 0)
                            {{
                                document.getElementById('btnNAGeneral').style.backgroundColor = '#DCDCDC';
                                document.getElementById('btnNAConstraints').style.backgroundColor = 'White';

                                document.getElementById('generalTabLayout').style.display = '';
                            }}
                            else
                            {{
                                document.getElementById('btnNAConstraints').style.backgroundColor = '#DCDCDC';
                                document.getElementById('btnNAGeneral').style.backgroundColor = 'White';

                                document.getElementById('constraintsTabLayout').style.display = '';
                            }}
                        }}", new object[] { 
                                Route_Allow_Time_Windows_Row_Id,
                                Route_Constraints_Table_Id, 
                                LocationAllocation_Constraints_Table_Id, 
                                ClosestFacility_Constraints_Table_Id, 
                                ODCostMatrix_Constraints_Table_Id,
                                ServiceArea_Constraints_Table_Id,
                                VRP_Constraints_Table_Id,
                                Route_Allow_Time_Windows_Row_Id,
                                Resources.ManagerResources.NAExtention_InvalidNumericValue});
                return javaScript;
            }
        }
        
        /// <summary>
        /// Function to create the NetworkAnalyst Server configuration editors.
        /// </summary>
        /// <param name="serverContext">Server Connection object.</param>
        /// <param name="ServerObjectProperties"> The current Server Object properties (includes properties not defined by the Server Object extension).</param>
        /// <param name="ExtensionProperties"> The current Server Object Extension properties.</param>
        /// <param name="InfoProperties">Information about the Network Analyst Server objects.</param>
        /// <param name="isEnabled">Is the extension current enabled?</param>
        /// <param name="servicesEndPoint">Services end point in current endpoint. Example: services/SOM/SOM.MapServer/WFSServer/WFSServer</param>
        /// <param name="serviceName">Sever name</param>
        /// <param name="serviceTypeName">Server type; MapServer, GlobeServer,...etc.</param>
        /// <returns></returns>
        public string LoadConfigurator(ESRI.ArcGIS.Server.IServerContext serverContext, NameValueCollection ServerObjectProperties,
            NameValueCollection ExtensionProperties, NameValueCollection InfoProperties, bool isEnabled, string servicesEndPoint, string serviceName, string serviceTypeName)
        {
            // These fields have to be set before SetExtensionProperties runs. SetDefaults reads
            // _outputDirectory, and the constraint tables built later read _props.
            _props = ExtensionProperties;
            _serviceName = serviceName;
            _servicePath = servicesEndPoint;
            // A missing or empty OutputDir is stored as an empty string. SetDefaults then finds no
            // list item with that text and leaves the directory list at its first entry.
            _outputDirectory = string.IsNullOrEmpty(ServerObjectProperties["OutputDir"]) ? string.Empty : ServerObjectProperties["OutputDir"];

            // Fills and selects the controls. It must run before rendering because the rendered
            // markup captures the control state at that moment.
            SetExtensionProperties(ExtensionProperties);

            // The returned string is the complete editor markup; the controls are never added to a
            // page.
            return GenerateExtensionPropertyPanel();
        }

       /// <summary>
       /// Function to save changes made in the UI.
       /// </summary>
       /// <param name="serverContext"> Server Connection object.</param>
       /// <param name="Request"> Input from the user. The Request object will contain one element for each of the input fields added to the html output.
       /// The name of the input element is used as a key to index the Request object. 
       /// These keys are also added to the string array that is returned by ExtensionInfo::HtmlElementNames. These elements are added to a global javascript variable which is included later. When the user clicks on the OK button we use this global javascript variable to get the values of the input elements and post them to the server. The ArcGIS server 
       /// manager will then call this object's "SaveProperties" function with this Request name-value pairs.</param>
       /// <param name="isEnabled">Is the extension current enabled?</param>
       /// <param name="ExtensionProperties">The Server Object Extension properties resulting based on user input.</param>
       /// <param name="InfoProperties">Information about the Network Analyst Server objects.</param>
        public void SaveProperties(ESRI.ArcGIS.Server.IServerContext serverContext, NameValueCollection Request, bool isEnabled, out NameValueCollection ExtensionProperties, out NameValueCollection InfoProperties)
        {
            // Both outputs start empty, so the result contains only the properties written below.
            // The info collection is returned without entries.
            ExtensionProperties = new NameValueCollection();
            InfoProperties = new NameValueCollection();
            
            // Set the value of OutputDir to "" if it is the same as the default value as set by Manager configuration.
            if (!String.IsNullOrEmpty(Request["NAExtensionConfigurator_ddlOutputDirectory"]) && string.Compare(Request["NAExtensionConfigurator_ddlOutputDirectory"], _outputDirectory, true) != 0)
            {
                // Reached only when the posted directory is non-empty and differs from the server
                // object's OutputDir, compared without regard to case. For example, a default of
                // "Out" and a selection of "OUT" fall to the else branch and store an empty
                // NALayerDir.
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "NALayerDir",
                Request["NAExtensionConfigurator_ddlOutputDirectory"], true);
            }
            else
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "NALayerDir", string.Empty, true);

            // The precision text is stored exactly as posted. The client-side ValidateNumber is
            // the only format check it gets.
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "DefaultOutputGeometryPrecision", 
                Request["NAExtensionConfigurator_txtOutputGeometryPrecision"], true);
            
            // A missing unit value skips the units property entirely. A present value that isn't
            // an integer makes int.Parse throw a FormatException.
            if(!string.IsNullOrEmpty(Request["NAExtensionConfigurator_ddlHierarchyBeyond"]))
            {
                int enumVal = int.Parse(Request["NAExtensionConfigurator_ddlHierarchyBeyond"]);
                // The "native units" entry posts the value of esriUnknownUnits, so choosing it
                // writes no ForceHierarchyBeyondDistanceUnits at all. A number outside the enum is
                // ignored the same way.
                if (Enum.IsDefined(typeof(esriUnits), enumVal) && enumVal != (int)esriUnits.esriUnknownUnits)
                {
                    // The property stores the enum member name, not its number. Choosing Meters
                    // posts (int)esriMeters, and the value saved is "esriMeters", which
                    // SetExtensionProperties parses back by name.
                    string esriUnit = Enum.GetName(typeof(esriUnits), enumVal);
                    if (!string.IsNullOrEmpty(esriUnit))
                        ExtensionHelper.SetExtensionProperty(ExtensionProperties, "ForceHierarchyBeyondDistanceUnits", esriUnit, false);
                }
            }

            // Stored as posted, like the precision text. Its unit is handled separately above.
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "ForceHierarchyBeyondDistance", 
                Request["NAExtensionConfigurator_txtForceHierarchyBeyond"], true);
            
            // Same handling as the hierarchy unit. Posted integer to enum name, with native or
            // unknown units leaving DefaultOutputGeometryPrecisionUnits unset.
            if(!string.IsNullOrEmpty(Request["NAExtensionConfigurator_ddlGeometryPrecision"]))
            {
                int enumVal = int.Parse(Request["NAExtensionConfigurator_ddlGeometryPrecision"]);
                if (Enum.IsDefined(typeof(esriUnits), enumVal) && enumVal != (int)esriUnits.esriUnknownUnits)
                {
                    string esriUnit = Enum.GetName(typeof(esriUnits), enumVal);
                    if (!string.IsNullOrEmpty(esriUnit))
                        ExtensionHelper.SetExtensionProperty(ExtensionProperties, "DefaultOutputGeometryPrecisionUnits", esriUnit, false);
                }
            }
            
            // The posted value must equal "checked" exactly, case included. A missing key gives
            // null, which never compares equal, so an absent checkbox saves "false".
            bool allowSave = string.Compare(Request["NAExtensionConfigurator_ckbAllowSavingResults"], "checked") == 0;
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "AllowSaveLayerOnServer",
                    allowSave ? "true" : "false", false);

            // Same exact-match rule: anything other than "checked", including no value, saves
            // "false".
            bool alwaysSave = string.Compare(Request["NAExtensionConfigurator_ckbSaveResultsOnError"], "checked") == 0;
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "SaveLayerOnServerWhenError", alwaysSave ? "true" : "false", false);
           
            // The Route time-windows checkbox on the Constraints tab follows the same "checked"
            // rule.
            bool allowTimeWindows = string.Compare(Request["NAExtensionConfigurator_ckbRouteAllowTimeWindows"], "checked") == 0;
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "Route_AllowTimeWindows", allowTimeWindows ? "true" : "false", false);
            
            // Picks up every constraint text box. Its id carries the prefix that
            // GenerateConstraintGroupPropertiesTable and HtmlElementIds add.
            foreach (string key in Request.Keys)
                if (key.StartsWith("NAExtensionConfigurator_Property_"))
                {
                    string val = Request[key];
                    // Removing the prefix gives back the original NA property name. For
                    // "NAExtensionConfigurator_Property_" followed by a name, only that name is
                    // left as the key.
                    string name = key.Replace("NAExtensionConfigurator_Property_", String.Empty);
                    ExtensionHelper.SetExtensionProperty(ExtensionProperties, name, val, true);
                }
        }


        #endregion 

        #region Private functions

        /// <summary>
        /// Function called at startup to populate the UI with the current settings.
        /// </summary>
        private void SetExtensionProperties(NameValueCollection props)
        {
            // The lists are filled first because SetDefaults and the code below select items by
            // value or text, which needs the items to exist.
            PopulateUnitsDropDownList(dropDownOutputPrecision);
            PopulateUnitsDropDownList(dropDownHierarchyBeyond);
            
            // Gets filled with the server's output directories, and may end up empty.
            PopulateOutputDirectoriesDropDownList(ddlOutputDir);
            // Defaults are applied before the stored properties, so any property present below
            // overrides them. A property that is missing or empty leaves its default in place.
            SetDefaults();

            // Get the current output directory.
            string dir = props["NALayerDir"];
            // An empty NALayerDir, which SaveProperties writes when the default directory is
            // chosen, keeps the default selection made by SetDefaults.
            if (!String.IsNullOrEmpty(dir))
            {
                // FindByText needs an exact text match. A stored directory that isn't in the
                // current server list leaves the default selected.
                ListItem item = ddlOutputDir.Items.FindByText(dir);
                if (item != null)
                    ddlOutputDir.SelectedIndex = ddlOutputDir.Items.IndexOf(item);
            }

            // A missing value becomes an empty text box instead of null.
            string textVal = string.IsNullOrEmpty(props["DefaultOutputGeometryPrecision"]) ?
                string.Empty : props["DefaultOutputGeometryPrecision"];
            txtOutputPrecision.Text = textVal;

            string unitVal;

            // The stored units are enum member names, the form SaveProperties writes. The list
            // item value is the enum's integer, so the name is parsed and then converted to its
            // number.
            if ((!String.IsNullOrEmpty(props["DefaultOutputGeometryPrecisionUnits"])))
            {
                unitVal = props["DefaultOutputGeometryPrecisionUnits"];
                // Enum.IsDefined with a string matches member names case-sensitively. An unknown
                // name leaves the list at native units.
                if (Enum.IsDefined(typeof(esriUnits), unitVal))
                {
                    // For "esriMeters" this selects the item whose value is (int)esriMeters, which
                    // is the Meters entry.
                    esriUnits esriUnit = (esriUnits)Enum.Parse(typeof(esriUnits), unitVal);
                    dropDownOutputPrecision.SelectedValue = ((int)esriUnit).ToString();
                }
            }

            // The hierarchy distance and its unit are loaded the same way as the precision pair
            // above.
            textVal = string.IsNullOrEmpty(props["ForceHierarchyBeyondDistance"]) ?
                string.Empty : props["ForceHierarchyBeyondDistance"];
            txtForceHierarchyBeyond.Text = textVal;
            if ((!String.IsNullOrEmpty(props["ForceHierarchyBeyondDistanceUnits"])))
            {
                unitVal = props["ForceHierarchyBeyondDistanceUnits"];
                if (Enum.IsDefined(typeof(esriUnits), unitVal))
                {
                    esriUnits esriUnit = (esriUnits)Enum.Parse(typeof(esriUnits), unitVal);
                    dropDownHierarchyBeyond.SelectedValue = ((int)esriUnit).ToString();
                }
            }

            // Any non-empty value other than "false" in any case counts as checked. "False"
            // unchecks the box, while "yes" checks it.
            if (!String.IsNullOrEmpty(props["AllowSaveLayerOnServer"]))
            {
                // SaveProperties writes only "true" or "false", so this lenient check reads back
                // everything it stores.
                chkAllowResultSave.Checked = !(string.Compare(props["AllowSaveLayerOnServer"], "false", true) == 0);
            }
            if (!String.IsNullOrEmpty(props["SaveLayerOnServerWhenError"]))
            {
                chkSaveResultsOnError.Checked = !(string.Compare(props["SaveLayerOnServerWhenError"], "false", true) == 0);
            }
            if (!String.IsNullOrEmpty(props["Route_AllowTimeWindows"]))
            {
                chkRouteAllowTimeWindows.Checked = !(string.Compare(props["Route_AllowTimeWindows"], "false", true) == 0);
            }
        }

        /// <summary>
        /// Sets the baseline selections that saved properties may override. It relies on
        /// _outputDirectory being set and on both unit lists already holding their items.
        /// </summary>
        private void SetDefaults()
        {
            // Selects the server object's own OutputDir when it appears among the server
            // directories. Otherwise the list keeps its first item selected.
            ListItem item = ddlOutputDir.Items.FindByText(_outputDirectory);
            if (item != null)
                ddlOutputDir.SelectedIndex = ddlOutputDir.Items.IndexOf(item);

            // Baseline states when no property is stored: saving results allowed, saving on error
            // off, route time windows allowed.
            chkAllowResultSave.Checked = true;
            chkSaveResultsOnError.Checked = false;
            chkRouteAllowTimeWindows.Checked = true;
            
            // Both unit lists start on the native units entry, which SaveProperties never writes
            // as a property.
            dropDownOutputPrecision.SelectedValue = ((int)esriUnits.esriUnknownUnits).ToString();
            dropDownHierarchyBeyond.SelectedValue = ((int)esriUnits.esriUnknownUnits).ToString();

        }

        /// <summary>
        /// Generate the UI. Unique IDs are defined for each of the fields that are generated. The IDs of these fields will also be returned as part of 
        /// the "HtmlElementIds" and will be used to generated a JS array containing the IDs. This JS array will be used by the client to gets references to these
        /// fields. 
        /// </summary>
        /// <returns></returns>
        private string GenerateExtensionPropertyPanel()
        {
            // Outer scrolling container. Only this div is rendered at the end, so every control
            // must be added beneath it.
            HtmlGenericControl div = new HtmlGenericControl("div");
            div.Attributes["style"] = "width:448px; height:354px; padding: 5px 5px 5px 5px; overflow:scroll;";

            // One row with two header cells that act as tab buttons.
            Table tabHeaderContainers = new Table();
            tabHeaderContainers.ID = "tabHeadersContainer";
            tabHeaderContainers.CellSpacing = 0;
            tabHeaderContainers.CellPadding = 0;
            div.Controls.Add(tabHeaderContainers);
            TableRow tabHeaderRow = new TableRow();
            tabHeaderContainers.Rows.Add(tabHeaderRow);
            TableCell tabHeaderCell = new TableCell();
            tabHeaderRow.Cells.Add(tabHeaderCell);
            HtmlGenericControl tabHeader = new HtmlGenericControl("div");
            // The client tab function finds the headers by these ids and recolours them. General
            // starts grey because it is the tab shown first.
            tabHeader.ID = "btnNAGeneral";
            tabHeader.Attributes["class"] = "tabHeader";
            tabHeader.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#DCDCDC");
            tabHeader.InnerText = Resources.ManagerResources.NAExtention_General;
            // Index 0 shows the General layout and any other index shows the Constraints layout.
            // "return false" stops any default click action.
            tabHeader.Attributes["onclick"] = "ExtensionConfigurator.NAExtentionnConfigurator_SelectedTabChange(0);return false;";
            tabHeaderCell.Controls.Add(tabHeader);

            tabHeaderCell = new TableCell();
            tabHeaderRow.Cells.Add(tabHeaderCell);
            tabHeader = new HtmlGenericControl("div");
            tabHeader.ID = "btnNAConstraints";
            tabHeader.Attributes["class"] = "tabHeader";
            tabHeader.Style.Add(HtmlTextWriterStyle.MarginLeft, "2px");
            tabHeader.InnerText = Resources.ManagerResources.NAExtention_Constraints;
            tabHeader.Attributes["onclick"] = "ExtensionConfigurator.NAExtentionnConfigurator_SelectedTabChange(1);return false;";
            tabHeaderCell.Controls.Add(tabHeader);

            HtmlGenericControl divider = new HtmlGenericControl("div");
            divider.Attributes.Add("class", "hrDivBasic");
            divider.Style.Add(HtmlTextWriterStyle.Width, "420px");
            div.Controls.Add(divider);
           
            // NA General Tab
            HtmlGenericControl generalTab = new HtmlGenericControl("div");
            // The client tab function hides and shows the General tab by this id.
            generalTab.ID = "generalTabLayout";
            div.Controls.Add(generalTab);

            Table generalTable = new Table();
            generalTable.ID = "generalTabLayoutTop";
            generalTable.CellPadding = 8;
            generalTab.Controls.Add(generalTable);
            TableRow generalTableRow = new TableRow();
            generalTable.Rows.Add(generalTableRow);
            
            TableCell generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            Label textLabel = new Label();
            textLabel.Text = Resources.ManagerResources.NAExtention_OutputDirectory;
            textLabel.Width = new Unit(100, UnitType.Percentage);
            generalTableCell.Width = new Unit(130);
            generalTableCell.Controls.Add(textLabel);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            // Each control ID below matches an entry in HtmlElementIds and a request key read by
            // SaveProperties.
            ddlOutputDir.ID = "NAExtensionConfigurator_ddlOutputDirectory";
            ddlOutputDir.Width = new Unit(270);
            generalTableCell.Controls.Add(ddlOutputDir);


            generalTable = new Table();
            generalTable.ID = "generalTabLayoutBottom";
            generalTable.CellPadding = 8;
            generalTab.Controls.Add(generalTable);
            generalTableRow = new TableRow();
            generalTable.Rows.Add(generalTableRow);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            textLabel = new Label();
            textLabel.Text = Resources.ManagerResources.NAExtention_OutputGeometryPrecision;
            textLabel.Width = new Unit(210);
            generalTableCell.Controls.Add(textLabel);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            txtOutputPrecision.ID = "NAExtensionConfigurator_txtOutputGeometryPrecision";
            // Invalid text is cleared on the client after an error dialog, so the server receives
            // either a plain non-negative number or an empty string.
            txtOutputPrecision.Attributes["onchange"] = "ExtensionConfigurator.ValidateNumber(this);";
            generalTableCell.Controls.Add(txtOutputPrecision);
            txtOutputPrecision.Width = new Unit(55);
            generalTableCell.Controls.Add(new LiteralControl("&nbsp;"));
            // The unit list sits beside its text box, and its item values are esriUnits integers.
            dropDownOutputPrecision.ID = "NAExtensionConfigurator_ddlGeometryPrecision";
            dropDownOutputPrecision.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            generalTableCell.Controls.Add(dropDownOutputPrecision);
            dropDownOutputPrecision.Width = new Unit(120);

            generalTableRow = new TableRow();
            generalTable.Rows.Add(generalTableRow);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            textLabel = new Label();
            textLabel.Text = Resources.ManagerResources.NAExtention_ForceHierarchyBeyond;
            generalTableCell.Controls.Add(textLabel);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            txtForceHierarchyBeyond.ID = "NAExtensionConfigurator_txtForceHierarchyBeyond";
            txtForceHierarchyBeyond.Attributes["onchange"] = "ExtensionConfigurator.ValidateNumber(this);";
            generalTableCell.Controls.Add(txtForceHierarchyBeyond);
            txtForceHierarchyBeyond.Width = new Unit(55);
            generalTableCell.Controls.Add(new LiteralControl("&nbsp;"));
            dropDownHierarchyBeyond.ID = "NAExtensionConfigurator_ddlHierarchyBeyond";
            dropDownHierarchyBeyond.Style.Add(HtmlTextWriterStyle.VerticalAlign, "top");
            generalTableCell.Controls.Add(dropDownHierarchyBeyond);
            dropDownHierarchyBeyond.Width = new Unit(120);

            generalTableRow = new TableRow();
            generalTable.Rows.Add(generalTableRow);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            generalTableCell.ColumnSpan = 2;
            // The checkbox and its label share one cell spanning both columns.
            chkAllowResultSave.ID = "NAExtensionConfigurator_ckbAllowSavingResults";
            generalTableCell.Controls.Add(chkAllowResultSave);
            generalTableRow.Cells.Add(generalTableCell);
            textLabel = new Label();
            textLabel.Text = Resources.ManagerResources.NAExtention_AllowResultSaveInServer;
            generalTableCell.Controls.Add(textLabel);

            generalTableRow = new TableRow();
            generalTable.Rows.Add(generalTableRow);

            generalTableCell = new TableCell();
            generalTableRow.Cells.Add(generalTableCell);
            generalTableCell.ColumnSpan = 2;
            chkSaveResultsOnError.ID = "NAExtensionConfigurator_ckbSaveResultsOnError";
            generalTableCell.Controls.Add(chkSaveResultsOnError);
            generalTableRow.Cells.Add(generalTableCell);
            textLabel = new Label();
            textLabel.Text = Resources.ManagerResources.NAExtention_SaveResultOnError;
            generalTableCell.Controls.Add(textLabel);

            // NA Constraints Tab
            Table constraintsTable = new Table();
            // The client tab function shows this table by id. It starts hidden because General is
            // the first tab shown.
            constraintsTable.ID = "constraintsTabLayout";
            constraintsTable.CellPadding = 8;
            constraintsTable.Style.Add(HtmlTextWriterStyle.Display, "none");
            div.Controls.Add(constraintsTable);

            TableRow constraintsTableRow = new TableRow();
            constraintsTable.Rows.Add(constraintsTableRow);

            TableCell constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            // This selector is not listed in HtmlElementIds, so its value is never saved. Each
            // option value is a constraint row id that the client group-change function compares
            // against.
            DropDownList ddlConstraintsGroup = new DropDownList();
            ddlConstraintsGroup.ID = "ddlConstraintsGroup";
            ddlConstraintsGroup.Attributes["onchange"] = "ExtensionConfigurator.NAExtentionConfigurator_SelectedConstraintsGroupChange(this);return false;";
            constraintsTableCell.Controls.Add(ddlConstraintsGroup);
            ddlConstraintsGroup.Width = new Unit(300);
            // Filling the list selects Route, which matches the Route row being the only
            // constraint group left visible below.
            PopulateConstraintsGroupDropDownList(ddlConstraintsGroup);
            
            constraintsTableRow = new TableRow();
            // The Route row is the only group row without display:none, so it shows at first along
            // with the time-windows row.
            constraintsTableRow.ID = Route_Constraints_Table_Id;
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            Table constraintPropertyTable = GenerateConstraintGroupPropertiesTable("Route_");
            constraintsTableCell.Controls.Add(constraintPropertyTable);

            constraintsTableRow = new TableRow();
            constraintsTableRow.ID = LocationAllocation_Constraints_Table_Id;
            // Each remaining group row starts hidden until the selector picks its id.
            constraintsTableRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            constraintPropertyTable = GenerateConstraintGroupPropertiesTable("LocationAllocation_");
            constraintsTableCell.Controls.Add(constraintPropertyTable);

            constraintsTableRow = new TableRow();
            constraintsTableRow.ID = ClosestFacility_Constraints_Table_Id;
            constraintsTableRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            constraintPropertyTable = GenerateConstraintGroupPropertiesTable("ClosestFacility_");
            constraintsTableCell.Controls.Add(constraintPropertyTable);

            constraintsTableRow = new TableRow();
            constraintsTableRow.ID = ODCostMatrix_Constraints_Table_Id;
            constraintsTableRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            constraintPropertyTable = GenerateConstraintGroupPropertiesTable("ODCostMatrix_");
            constraintsTableCell.Controls.Add(constraintPropertyTable);

            constraintsTableRow = new TableRow();
            constraintsTableRow.ID = ServiceArea_Constraints_Table_Id;
            constraintsTableRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            constraintPropertyTable = GenerateConstraintGroupPropertiesTable("ServiceArea_");
            constraintsTableCell.Controls.Add(constraintPropertyTable);

            constraintsTableRow = new TableRow();
            constraintsTableRow.ID = VRP_Constraints_Table_Id;
            constraintsTableRow.Style.Add(HtmlTextWriterStyle.Display, "none");
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            constraintPropertyTable = GenerateConstraintGroupPropertiesTable("VRP_");
            constraintsTableCell.Controls.Add(constraintPropertyTable);
            
            constraintsTableRow = new TableRow();
            // This id is hidden and shown alongside the Route group by the client function.
            constraintsTableRow.ID = Route_Allow_Time_Windows_Row_Id;
            constraintsTable.Rows.Add(constraintsTableRow);

            constraintsTableCell = new TableCell();
            constraintsTableRow.Cells.Add(constraintsTableCell);
            // This checkbox lives on the Constraints tab but is read back by SaveProperties like
            // the General tab checkboxes.
            chkRouteAllowTimeWindows.ID = "NAExtensionConfigurator_ckbRouteAllowTimeWindows";
            constraintsTableCell.Controls.Add(chkRouteAllowTimeWindows);
            Label allowTimeWindowsLabel = new Label();
            allowTimeWindowsLabel.Text = Resources.ManagerResources.NAExtention_RouteAllowTimeWindows;
            constraintsTableCell.Controls.Add(allowTimeWindowsLabel);

            // Renders the control tree to a string, since the caller expects HTML text and no page
            // is involved.
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            div.RenderControl(htmlWriter);

            string html = stringWriter.ToString();
            stringWriter.Close();

            return html;
        }

        // Helper function to populate a drop down list with all esri units. 
        private void PopulateUnitsDropDownList(DropDownList list)
        {
            // Clearing first means repeated calls never duplicate entries.
            list.Items.Clear();
            list.Items.Add(new ListItem(Resources.ManagerResources.Centimeters, ((int)esriUnits.esriCentimeters).ToString()));
            list.Items.Add(new ListItem(Resources.ManagerResources.Feet, ((int)esriUnits.esriFeet).ToString()));
            list.Items.Add(new ListItem(Resources.ManagerResources.Inches, ((int)esriUnits.esriInches).ToString()));
            list.Items.Add(new ListItem(Resources.ManagerResources.Kilometers, ((int)esriUnits.esriKilometers).ToString()));
            list.Items.Add(new ListItem(Resources.ManagerResources.Meters, ((int)esriUnits.esriMeters).ToString()));
            list.Items.Add(new ListItem(Resources.ManagerResources.Miles, ((int)esriUnits.esriMiles).ToString()));
            // Native units is stored as esriUnknownUnits. SaveProperties treats that value as "no
            // unit property".
            list.Items.Add(new ListItem(Resources.ManagerResources.NativeUnits, ((int)esriUnits.esriUnknownUnits).ToString()));
            list.Items.Add(new ListItem(Resources.ManagerResources.Yards, ((int)esriUnits.esriYards).ToString()));
            // Index 6 is the native units entry: Centimeters 0, Feet 1, Inches 2, Kilometers 3,
            // Meters 4, Miles 5, Native 6, Yards 7.
            list.SelectedIndex = 6;
        }

        // Add list of solver constraints
        private void PopulateConstraintsGroupDropDownList(DropDownList list)
        {
            // Each option value is the id of the constraint row to show.
            list.Items.Clear();
            list.Items.Add(new ListItem(Resources.ManagerResources.NAExtention_ClosestFacility, 
                ClosestFacility_Constraints_Table_Id));
            list.Items.Add(new ListItem(Resources.ManagerResources.NAExtention_LocationAllocation,
                LocationAllocation_Constraints_Table_Id));
            list.Items.Add(new ListItem(Resources.ManagerResources.NAExtention_ODCostMatrix,
                ODCostMatrix_Constraints_Table_Id));
            list.Items.Add(new ListItem(Resources.ManagerResources.NAExtention_Route,
                Route_Constraints_Table_Id));
            list.Items.Add(new ListItem(Resources.ManagerResources.NAExtention_ServiceArea,
                ServiceArea_Constraints_Table_Id));
            list.Items.Add(new ListItem(Resources.ManagerResources.NAExtention_VehicleRoutingProblem,
                VRP_Constraints_Table_Id));
            // Index 3 is the Route entry, matching the only group row that is initially visible.
            list.SelectedIndex = 3;
        }

        // Helper function to populate a drop down list with all output directories on the server. 
        private void PopulateOutputDirectoriesDropDownList(DropDownList list)
        {
            list.Items.Clear();
            // If no directory manager is available, or it returns no output directories, the list
            // stays empty and nothing can be selected.
            IServerDirectoryManager serverDirectoryManager = ServerManagerFactory.GetServerDirectoryManager();
            if (serverDirectoryManager != null)
            {
                IServerDirectoryInfo[] serverDirectories = serverDirectoryManager.GetDirectories(DirectoryTypeEnum.Output);
                if (serverDirectories != null && serverDirectories.Length > 0)
                {
                    foreach (IServerDirectoryInfo serverDir in serverDirectories)
                    {
                        // The path serves as both text and value. SetDefaults and
                        // SetExtensionProperties match on this text, and SaveProperties receives
                        // it as the posted value.
                        list.Items.Add(new ListItem(serverDir.Path));
                    }
                }
            }
        }

        // Generate the UI for a constraint group properties. Use the specified filter to look for all Properties with 
        // the "groupPropertyFilter". 
        private Table GenerateConstraintGroupPropertiesTable(string groupPropertyFilter)
        {
            // The first row is a grey header with the Constraint and Max Value captions. Property
            // rows follow it.
            Table table = new Table();
            table.CellSpacing = 0;
            TableRow tableRow = new TableRow();
            tableRow.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#DCDCDC");
            TableCell tableCell = new TableCell();
            tableCell.HorizontalAlign = HorizontalAlign.Center;
            tableCell.Width = new Unit(250);
            Label textLabel = new Label();
            textLabel.Font.Italic = true;
            textLabel.Text = Resources.ManagerResources.NAExtention_Constraint;
            tableCell.Controls.Add(textLabel);
            tableRow.Cells.Add(tableCell);
            tableCell = new TableCell();
            tableCell.HorizontalAlign = HorizontalAlign.Center;
            textLabel = new Label();
            textLabel.Font.Italic = true;
            textLabel.Text = Resources.ManagerResources.NAExtention_MaxValue;
            tableCell.Controls.Add(textLabel);
            tableRow.Cells.Add(tableCell);
            table.Rows.Add(tableRow);

            TextBox textBox = new TextBox();

            // A property gets a row only if its name begins with the group prefix. Filtering the
            // same names with "Route_" and then "VRP_" splits them across the group tables.
            foreach (string Key in Constants.GetNAPropertyNames())
            {
                if (Key.StartsWith(groupPropertyFilter))
                {
                    tableRow = new TableRow();
                    tableCell = new TableCell();
                    textLabel = new Label();
                    // The label comes from a resource named "prop_" plus the property name, and
                    // the raw name is used when no such resource exists.
                    string label = Resources.ManagerResources.ResourceManager.GetString(String.Format("prop_{0}", Key));
                    textLabel.Text = !String.IsNullOrEmpty(label) ? label : Key;
                    tableCell.Controls.Add(textLabel);
                    tableRow.Cells.Add(tableCell);
                    tableCell = new TableCell();
                    tableCell.HorizontalAlign = HorizontalAlign.Left;
                    textBox = new TextBox();
                    // The id is set as a raw attribute using the same prefixed form as
                    // HtmlElementIds, and SaveProperties strips that prefix to recover the
                    // property name.
                    textBox.Attributes["id"] = String.Format("NAExtensionConfigurator_Property_{0}", Key);
                    // WEBSERVERMANAGER:Change For Validation of Max Value
                    textBox.Attributes["onchange"] = @"ExtensionConfigurator.ValidateNumber(this);";
                    // WEBSERVERMANAGER:End Fix Validate Max Value
                    textBox.CssClass = "txtBox";
                    textBox.Width = new Unit(150);
                    // Prefilled from the properties captured by LoadConfigurator. A property
                    // absent from them shows an empty box.
                    textBox.Text = _props[Key];
                    tableCell.Controls.Add(textBox);
                    tableRow.Cells.Add(tableCell);
                    table.Rows.Add(tableRow);
                }
            }
            // The caller puts this table into one group row of the Constraints tab.
            return table;
        }
        #endregion
    }
}
