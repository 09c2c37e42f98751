using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;

using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.ServerManager;
using ESRI.ArcGIS.Manager.ServerManager;


namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// This class is used to generate UI html to configure the WFS extension in the webpage.
    /// </summary>
    class WFSExtensionConfigurator : IServerObjectExtensionConfigurator
    {
        private NameValueCollection _props;
        private HtmlInputRadioButton rbProperties = new HtmlInputRadioButton();
        private HtmlInputRadioButton rbCapabiltiesFile = new HtmlInputRadioButton();
        private TextBox txtPathToCustomGetCapabilitiesFiles = new TextBox();
        private TextBox txtWFSNamespace = new TextBox();
        private TextBox txtWFSPrefix = new TextBox();
        private CheckBox ckboxEnableTransactions = new CheckBox();

        private bool isCustomGetCapabilities;
        private string _servicesEndPoint;
        private string _serviceName;

        #region IServerObjectExtensionConfigurator Members

        /// <summary>
        /// Creates the HTML fragment showing the properties of the server object configuration.
        /// </summary>
        /// <param name="serverContext">The server context that this extension is a member of.</param>
        /// <param name="ServerObjectProperties">The server object's properties to render all property values from. This includes
        ///                                      "indexFlags", "treeID", "name", "maximumRecords" and other elements.</param>
        /// <param name="ExtensionProperties">The properties of the extension. This includes properties
        ///                                   such as "endPoint" and "name" as well as all custom properties
        ///                                   belonging to the extension</param>
        /// <param name="InfoProperties">Contains additional informational properties describing the
        ///                              extension, such as the role allowed to access this extension.</param>
        /// <param name="isEnabled">Indicates whether the server object is Enabled or not.</param>
        /// <param name="servicesEndPoint">End point where services are served from.</param>
        /// <param name="serviceName">Name of the service currently being configured.</param>
        /// <param name="serviceTypeName">Type of service currently being configured.</param>
        /// <returns>The extension properties panel as HTML.</returns>
        public string LoadConfigurator(IServerContext serverContext, NameValueCollection ServerObjectProperties,
                                       NameValueCollection ExtensionProperties, NameValueCollection InfoProperties, bool isEnabled, string servicesEndPoint, string serviceName, string serviceTypeName)
        {
            // The collection is kept by reference, so GeneratePropertiesTable reads the same
            // values SetExtensionProperties saw.
            _props = ExtensionProperties;
            // Stored before SetExtensionProperties runs because the default namespace is built
            // from these two fields.
            _servicesEndPoint = servicesEndPoint;
            _serviceName = serviceName;
            // Must run before the panel is generated: it sets isCustomGetCapabilities and the text
            // box values that the rendering reads.
            SetExtensionProperties(ExtensionProperties);

            return (GenerateExtensionPropertyPanel());
        }

        /// <summary>
        /// Defines the unique id's of the properties you wish to have loaded into the client model.
        /// Load any properties in SupportingJavaScript to be read back in the SaveProperties.
        /// </summary>
        public List<string> HtmlElementIds
        {
            get
            {
                List<string> controlIds = new List<string>();
                // Each id here must match an id written into the panel HTML, or the client will
                // not send that value back to SaveProperties.
                controlIds.Add("WFSExtensionConfigurator_rbProperties");
                controlIds.Add("WFSExtensionConfigurator_rbCapabiltiesFile");
                controlIds.Add("txtPathToCustomGetCapabilitiesFiles");
                // These two ids have no matching element in the panel this class renders.
                controlIds.Add("WFSExtensionConfigurator_SLDFromDisk");
                controlIds.Add("WFSExtensionConfigurator_SLDFromURL");
                controlIds.Add("txtWFSNamespace");
                controlIds.Add("txtWFSPrefix");
                controlIds.Add("ckboxEnableTransactions");

                // The typed property ids come from the same name list GeneratePropertiesTable
                // uses, so the two stay in step.
                string[] propNames = Constants.GetWFSPropertyNames();
                foreach (string propName in propNames)
                {
                    controlIds.Add(string.Format("WFSExtensionConfigurator_Property_{0}", propName));
                }
                return controlIds;
            }
        }

        /// <summary>
        /// Provide any client side JavaScript to read back the properties as defined from HtmlControlIds
        /// </summary> 
        public string SupportingJavaScript
        {
            get
            {
                // Option 0 shows the typed properties div and hides the file div; any other index
                // does the reverse. The div ids must match those set in
                // GenerateExtensionPropertyPanel.
                return @"
                    ExtensionConfigurator.WFSExtensionConfigurator_RadioOption_OnClick = function(elem, optionIndex)
                    {
                        if(optionIndex == 0)
                        {
                            document.getElementById('WFSExtensionConfigurator_prop_div').style.display = '';
                            document.getElementById('WFSExtensionConfigurator_file_div').style.display = 'none';
                        }
                        else
                        {
                            document.getElementById('WFSExtensionConfigurator_prop_div').style.display = 'none';
                            document.getElementById('WFSExtensionConfigurator_file_div').style.display = '';
                        }
                    }                    
                    ";
            }
        }

        /// <summary>
        /// Called when the Web page indicates the server extension should save its configuration in the given properties
        /// </summary>
        /// <param name="serverContext">The server context that this extension is a member of.</param>
        /// <param name="Request">A NameValueCollection of elements defined in HtmlControlIds.</param>
        /// <param name="isEnabled">Indicates whether the server object is Enabled or not.</param>
        /// <param name="ExtensionProperties">A NameValueCollection of properties that the extension uses to save its configuration.</param>
        /// <param name="InfoProperties">A NameValueCollection of information properties that the extension uses for reference and settings.</param>
        public void SaveProperties(IServerContext serverContext, NameValueCollection Request, bool isEnabled,
                                   out NameValueCollection ExtensionProperties, out NameValueCollection InfoProperties)
        {
            ExtensionProperties = new NameValueCollection();
            InfoProperties = new NameValueCollection();

            // See if the checkbox is checked, if it is them it means the user checked the Use Custom Capabilities File radio button
            bool CustomGetCapbilities = string.Compare(Request["WFSExtensionConfigurator_rbCapabiltiesFile"], "checked") == 0;
            if (CustomGetCapbilities == true)
            {
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "CustomGetCapabilities", "true", false);
            }
            else
            {
                // An empty value rather than "false" is stored; SetExtensionProperties treats
                // empty as unset and falls back to the typed properties option.
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "CustomGetCapabilities", String.Empty, false);
            }

            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "PathToCustomGetCapabilitiesFiles", Request["txtPathToCustomGetCapabilitiesFiles"], true);
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "AppSchemaURI", Request["txtWFSNamespace"], true);
            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "AppSchemaPrefix", Request["txtWFSPrefix"], true);

            // Same rule as the radio button: only "checked" turns transactions on, and anything
            // else stores an empty value.
            bool EnableTransaction = string.Compare(Request["ckboxEnableTransactions"], "checked") == 0;
            if (EnableTransaction == true)
            {
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "EnableTransactions", "true", false);
            }
            else
            {
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "EnableTransactions", String.Empty, false);
            }

            // Save each of the typed properties
            foreach (string tempStr in Request.Keys)
            {
                // Keys are matched by prefix, so a value saved here needs only a text box with an
                // id of the form WFSExtensionConfigurator_Property_{name}. For example,
                // WFSExtensionConfigurator_Property_Title is saved as Title.
                if (tempStr.StartsWith("WFSExtensionConfigurator_Property_"))
                {
                    string propValue = Request[tempStr];
                    string propName = tempStr.Replace("WFSExtensionConfigurator_Property_", string.Empty);
                    ExtensionHelper.SetExtensionProperty(ExtensionProperties, propName, propValue, true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Renders the WFS extension properties panel UI
        /// </summary>
        /// <returns>The extension properties panel as HTML.</returns>
        private string GenerateExtensionPropertyPanel()
        {
            // Create the main border table, to provide the border to the control
            HtmlGenericControl borderDiv = new HtmlGenericControl("div");
            
            // Create the radio button panels
            HtmlGenericControl radioButtonPanelDiv = new HtmlGenericControl("div");
            // This scrolling div holds both option panels; the namespace table is added outside
            // it, so it stays visible whichever option is chosen.
            radioButtonPanelDiv.Attributes["style"]= "width:458px; height: 285px; padding: 0px 0px 0px 0px; overflow:scroll;";

            // The two radio buttons share one name, so exactly one renders as checked, chosen by
            // isCustomGetCapabilities.
            string strChecked = isCustomGetCapabilities ? string.Empty : "checked=\"checked\"";
            string strRadioButton = String.Format("<input type=\"radio\" id=\"WFSExtensionConfigurator_rbProperties\" " +
                    "name=\"WFSExtensionConfigurator_rbProperties_Group\" {0} " +
                    "onclick=\"ExtensionConfigurator.WFSExtensionConfigurator_RadioOption_OnClick(this, 0);\">{1}</input>", strChecked, Resources.ManagerResources.ServiceWMSOption1);
            strChecked = isCustomGetCapabilities ? "checked=\"checked\"" : string.Empty;
            strRadioButton += String.Format("<input type=\"radio\" id=\"WFSExtensionConfigurator_rbCapabiltiesFile\" " +
                "name=\"WFSExtensionConfigurator_rbProperties_Group\" {0} " +
                "onclick=\"ExtensionConfigurator.WFSExtensionConfigurator_RadioOption_OnClick(this, 1);\">{1}</input>", strChecked, Resources.ManagerResources.ServiceWMSOption2);
            LiteralControl radioButtons = new LiteralControl(strRadioButton);

            radioButtonPanelDiv.Controls.Add(radioButtons);
            radioButtonPanelDiv.Controls.Add(new HtmlGenericControl("br"));

            // Create the panel to show when the Use Property Settings radio button is checked
            HtmlGenericControl propSetDiv = new HtmlGenericControl("div");

            // Create the panel to show when the Use Custom Configuration File
            HtmlGenericControl customPropSetDiv = new HtmlGenericControl("div");

            // Set/Hide the correct panels
            propSetDiv.Attributes["id"] = "WFSExtensionConfigurator_prop_div";
            // Both panels are always rendered and only one is hidden, so the client script can
            // switch between them without a reload.
            if (isCustomGetCapabilities == true)
            {
                propSetDiv.Style[HtmlTextWriterStyle.Display] = "none";
            }
            else
            {
                customPropSetDiv.Style[HtmlTextWriterStyle.Display] = "none";
            }
            propSetDiv.Controls.Add(GeneratePropertiesTable());
            radioButtonPanelDiv.Controls.Add(propSetDiv);

            customPropSetDiv.Attributes["id"] = "WFSExtensionConfigurator_file_div";
            customPropSetDiv.Controls.Add(new LiteralControl("<p>"));
            Label lbl = new Label();
            lbl.Text = Resources.ManagerResources.ServiceWFSLabel1;
            customPropSetDiv.Controls.Add(lbl);
            customPropSetDiv.Controls.Add(new LiteralControl("</p>"));
            customPropSetDiv.Controls.Add(new LiteralControl("<p>"));
            lbl = new Label();
            lbl.Text = Resources.ManagerResources.ServiceWFSLabel2;
            customPropSetDiv.Controls.Add(lbl);
            customPropSetDiv.Controls.Add(new LiteralControl("</p>"));
            lbl = new Label();
            lbl.Text = Resources.ManagerResources.ServiceWMSLabel3;
            customPropSetDiv.Controls.Add(lbl);
            txtPathToCustomGetCapabilitiesFiles.Attributes["id"] = "txtPathToCustomGetCapabilitiesFiles";
            txtPathToCustomGetCapabilitiesFiles.CssClass = "txtBox";
            customPropSetDiv.Controls.Add(txtPathToCustomGetCapabilitiesFiles);
            customPropSetDiv.Controls.Add(new LiteralControl("<br />"));
            lbl = new Label();
            lbl.Text = Resources.ManagerResources.ServiceWFSLabel4;
            customPropSetDiv.Controls.Add(lbl);
            radioButtonPanelDiv.Controls.Add(customPropSetDiv);

            borderDiv.Controls.Add(radioButtonPanelDiv);

            HtmlGenericControl namespaceDiv = new HtmlGenericControl();
            namespaceDiv.Attributes["style"] = "width:445px; padding: 2px 2px 0px 2px;";
            namespaceDiv.Controls.Add(GenerateNamespaceTable());
            borderDiv.Controls.Add(namespaceDiv);

            StringWriter tempStringWriter = new StringWriter();
            HtmlTextWriter tempHtmlTextWriter = new HtmlTextWriter(tempStringWriter);
            borderDiv.RenderControl(tempHtmlTextWriter);

            string result = tempStringWriter.ToString();
            tempStringWriter.Close();

            return result;
        }

        /// <summary>
        /// Creates the property table.
        /// </summary>
        /// <returns>The table containing all properities associated with the extension.</returns>
        private Table GeneratePropertiesTable()
        {
            Table tempTable = new Table();

            string[] propNames = Constants.GetWFSPropertyNames();
            foreach (string propName in propNames)
            {
                string text;
                TableRow row = new TableRow();

                TableCell cell = new TableCell();
                cell.Style[HtmlTextWriterStyle.Width] = "200px";
                Label lb = new Label();
                // Labels are looked up as resource "prop_{name}"; when no such resource exists the
                // raw property name is shown instead.
                string tempString = Resources.ManagerResources.ResourceManager.GetString(String.Format("prop_{0}", propName));
                text = (!string.IsNullOrEmpty(tempString)) ? tempString : propName;
                lb.Text = text;
                cell.Controls.Add(lb);
                row.Cells.Add(cell);

                cell = new TableCell();
                cell.Style[HtmlTextWriterStyle.Width] = "250px";
                TextBox txt = new TextBox();
                txt.Attributes["id"] = string.Format("WFSExtensionConfigurator_Property_{0}", propName);
                txt.CssClass = "txtBox";
                // Reads the stored value by plain property name; an absent key leaves the box
                // empty.
                txt.Text = _props[propName];
                cell.Controls.Add(txt);
                row.Cells.Add(cell);
                tempTable.Rows.Add(row);
            }

            return tempTable;
        }

        private Table GenerateNamespaceTable()
        {
            Table tempTable = new Table();
            TableRow row = new TableRow();

            // namespace row
            TableCell cell = new TableCell();
            Label lb = new Label();
            lb.Text= Resources.ManagerResources.WFSNamespace;
            cell.Controls.Add(lb);
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.Style[HtmlTextWriterStyle.PaddingLeft] = "5px";
            txtWFSNamespace.CssClass = "txtBox";
            txtWFSNamespace.Attributes["id"] = "txtWFSNamespace";
            cell.Controls.Add(txtWFSNamespace);
            row.Cells.Add(cell);
            tempTable.Rows.Add(row);

            // prefix row
            row = new TableRow();
            cell = new TableCell();
            lb = new Label();
            lb.Text = Resources.ManagerResources.WFSPrefix;
            cell.Controls.Add(lb);
            row.Cells.Add(cell);
            cell = new TableCell();
            cell.Style[HtmlTextWriterStyle.PaddingLeft] = "5px";
            txtWFSPrefix.CssClass = "txtBox";
            txtWFSPrefix.Attributes["id"] = "txtWFSPrefix";
            cell.Controls.Add(txtWFSPrefix);
            row.Cells.Add(cell);
            tempTable.Rows.Add(row);

            // enable tranasctions row
            row = new TableRow();
            cell = new TableCell();
            row.Cells.Add(cell);
            cell = new TableCell();
            // ID is set here, not Attributes["id"] as the text boxes use, so the id this control
            // renders with may differ from the one HtmlElementIds lists.
            ckboxEnableTransactions.ID = "ckboxEnableTransactions";
            ckboxEnableTransactions.Text = Resources.ManagerResources.WFSEnableTransactions;
            cell.Controls.Add(ckboxEnableTransactions);
            row.Cells.Add(cell);
            tempTable.Rows.Add(row);

            return tempTable;
        }

        /// <summary>
        /// Loads the existing extension properties, or sets the defaults if none exist.
        /// </summary>
        /// <param name="props">The properties defined for the extension.</param>
        private void SetExtensionProperties(NameValueCollection props)
        {
            SetDefaults();
            if (!string.IsNullOrEmpty(props["CustomGetCapabilities"]))
            {
                // bool.Parse accepts only "true" or "false" in any letter case and throws on other
                // text, so a stored value such as "yes" fails the whole load.
                isCustomGetCapabilities = bool.Parse(props["CustomGetCapabilities"]);
                if (isCustomGetCapabilities == true)
                {
                    rbCapabiltiesFile.Checked = true;
                    rbProperties.Checked = false;
                }
                else
                {
                    rbProperties.Checked = true;
                    rbCapabiltiesFile.Checked = false;
                }
            }
            txtPathToCustomGetCapabilitiesFiles.Text = props["PathToCustomGetCapabilitiesFiles"];
            string appSchemaStr = props["AppSchemaURI"];
            if (string.IsNullOrEmpty(appSchemaStr))
            {
                txtWFSNamespace.Text = _servicesEndPoint + _serviceName + "/MapServer/WFSServer";
            }
            else
            {
                txtWFSNamespace.Text = appSchemaStr;
            }
            // With no stored prefix, the service name is used as the prefix.
            txtWFSPrefix.Text = (string.IsNullOrEmpty(props["AppSchemaPrefix"])) ? _serviceName : props["AppSchemaPrefix"];
            string enableTransactionStr = props["EnableTransactions"];
            // Compared without regard to case, so "True" or "TRUE" also enable the checkbox.
            if (!string.IsNullOrEmpty(enableTransactionStr) && enableTransactionStr.ToLower() == "true") ckboxEnableTransactions.Checked = true;
            else ckboxEnableTransactions.Checked = false;
        }

        /// <summary>
        /// Sets the defaults for the extension.
        /// </summary>
        private void SetDefaults()
        {
            // Resets state first so that a missing CustomGetCapabilities property means the typed
            // properties option.
            isCustomGetCapabilities = false;
            rbProperties.Checked = true;
            rbCapabiltiesFile.Checked = false;
        }
    }
}
