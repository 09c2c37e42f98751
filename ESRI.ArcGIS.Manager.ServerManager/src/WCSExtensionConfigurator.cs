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
    /// This class is used to generate UI html to configure the WCS extension in the webpage.
    /// </summary>
    class WCSExtensionConfigurator : IServerObjectExtensionConfigurator
    {
        private NameValueCollection _props;
        private HtmlInputRadioButton rbProperties = new HtmlInputRadioButton();
        private HtmlInputRadioButton rbCapabiltiesFile = new HtmlInputRadioButton();
        private TextBox txtPathToCustomGetCapabilitiesFiles = new TextBox();
        private string _serviceName = "";
        private string _servicePath = "";
        private string _serviceTypeName = "";

        private bool isCustomGetCapabilities;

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
            // The collection is kept by reference; SetExtensionProperties writes defaults into it,
            // and the properties table shows them.
            _props = ExtensionProperties;
            _serviceName = serviceName;
            // Stored before SetExtensionProperties, which builds the default OnlineResource from
            // these fields.
            _servicePath = servicesEndPoint;
            _serviceTypeName = serviceTypeName;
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
                // As in the WFS list, the custom file path id is listed here, since
                // SaveProperties reads it.
                controlIds.Add("WCSExtensionConfigurator_rbProperties");
                controlIds.Add("WCSExtensionConfigurator_rbCapabiltiesFile");
                controlIds.Add("txtPathToCustomGetCapabilitiesFiles");

                string[] propNames = Constants.GetWCSPropertyNames();
                foreach (string propName in propNames)
                {
                    controlIds.Add(string.Format("WCSExtensionConfigurator_Property_{0}", propName));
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
                return @"
                    ExtensionConfigurator.WCSExtensionConfigurator_RadioOption_OnClick = function(elem, optionIndex)
                    {
                        if(optionIndex == 0)
                        {
                            document.getElementById('WCSExtensionConfigurator_prop_div').style.display = '';
                            document.getElementById('WCSExtensionConfigurator_file_div').style.display = 'none';
                        }
                        else
                        {
                            document.getElementById('WCSExtensionConfigurator_prop_div').style.display = 'none';
                            document.getElementById('WCSExtensionConfigurator_file_div').style.display = '';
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
            bool CustomGetCapbilities = string.Compare(Request["WCSExtensionConfigurator_rbCapabiltiesFile"], "checked") == 0;
            if (CustomGetCapbilities == true)
            {
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "CustomGetCapabilities", "true", false);
            }
            else
            {
                ExtensionHelper.SetExtensionProperty(ExtensionProperties, "CustomGetCapabilities", String.Empty, false);
            }

            ExtensionHelper.SetExtensionProperty(ExtensionProperties, "PathToCustomGetCapabilitiesFiles", Request["txtPathToCustomGetCapabilitiesFiles"], true);

            foreach (string attr in Request.Keys)
            {
                // Every key with this prefix is saved under the name that follows it, for example
                // WCSExtensionConfigurator_Property_Fees becomes Fees.
                if (attr.StartsWith("WCSExtensionConfigurator_Property_"))
                {
                    string propValue = Request[attr];
                    string propName = attr.Replace("WCSExtensionConfigurator_Property_", string.Empty);
                    ExtensionHelper.SetExtensionProperty(ExtensionProperties, propName, propValue, true);
                }
            }
        }
        #endregion

        /// <summary>
        /// Renders the WCS extension properties panel UI
        /// </summary>
        /// <returns>The extension properties panel as HTML.</returns>
        private string GenerateExtensionPropertyPanel()
        {
            // Create the main border table, to provide the border to the control
            HtmlGenericControl borderDiv = new HtmlGenericControl("div");
            // Here the border div itself scrolls, as there is no separate namespace section below
            // it.
            borderDiv.Attributes["style"] = "width:458px; height:364px; padding: 0px 0px 0px 0px; overflow:scroll;";

            // Create the radio button panels
            string strChecked = isCustomGetCapabilities ? string.Empty : "checked=\"checked\"";
            string strRadioButton = String.Format("<input type=\"radio\" id=\"WCSExtensionConfigurator_rbProperties\" " +
                    "name=\"WCSExtensionConfigurator_rbProperties_Group\" {0} " +
                    "onclick=\"ExtensionConfigurator.WCSExtensionConfigurator_RadioOption_OnClick(this, 0);\">{1}</input>", strChecked, Resources.ManagerResources.ServiceWMSOption1);

            strChecked = isCustomGetCapabilities ? "checked=\"checked\"" : string.Empty;
            strRadioButton += String.Format("<input type=\"radio\" id=\"WCSExtensionConfigurator_rbCapabiltiesFile\" " +
                "name=\"WCSExtensionConfigurator_rbProperties_Group\" {0} " +
                "onclick=\"ExtensionConfigurator.WCSExtensionConfigurator_RadioOption_OnClick(this, 1);\">{1}</input>", strChecked, Resources.ManagerResources.ServiceWMSOption2);
            LiteralControl radioButtons = new LiteralControl(strRadioButton);

            borderDiv.Controls.Add(radioButtons);
            borderDiv.Controls.Add(new HtmlGenericControl("br"));

            // Create the panel to show when the Use Property Settings radio button is checked
            HtmlGenericControl propSetDiv = new HtmlGenericControl("div");

            // Create the panel to show when the Use Custom Configuration File
            HtmlGenericControl customPropSetDiv = new HtmlGenericControl("div");

            // Set/Hide the correct panels
            propSetDiv.Attributes["id"] = "WCSExtensionConfigurator_prop_div";
            if (isCustomGetCapabilities == true)
            {
                propSetDiv.Style[HtmlTextWriterStyle.Display] = "none";
            }
            else
            {
                customPropSetDiv.Style[HtmlTextWriterStyle.Display] = "none";
            }
            propSetDiv.Controls.Add(GeneratePropertiesTable());
            borderDiv.Controls.Add(propSetDiv);

            customPropSetDiv.Attributes["id"] = "WCSExtensionConfigurator_file_div";
            customPropSetDiv.Controls.Add(new LiteralControl("<p>"));
            Label lbl = new Label();
            lbl.Text = Resources.ManagerResources.ServiceWCSLabel1;
            customPropSetDiv.Controls.Add(lbl);
            customPropSetDiv.Controls.Add(new LiteralControl("</p>"));
            customPropSetDiv.Controls.Add(new LiteralControl("<p>"));
            lbl = new Label();
            lbl.Text = Resources.ManagerResources.ServiceWCSLabel2;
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
            lbl.Text = Resources.ManagerResources.ServiceWCSLabel4;
            customPropSetDiv.Controls.Add(lbl);
            borderDiv.Controls.Add(customPropSetDiv);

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

            string[] propNames = Constants.GetWCSPropertyNames();
            foreach (string propName in propNames)
            {
                string text;
                TableRow row = new TableRow();

                TableCell cell = new TableCell();
                cell.Style[HtmlTextWriterStyle.Width] = "200px";
                Label lb = new Label();
                string tempString = Resources.ManagerResources.ResourceManager.GetString(String.Format("prop_{0}", propName));
                text = (!string.IsNullOrEmpty(tempString)) ? tempString : propName;
                lb.Text = text;
                cell.Controls.Add(lb);
                row.Cells.Add(cell);

                cell = new TableCell();
                cell.Style[HtmlTextWriterStyle.Width] = "250px";
                TextBox txt = new TextBox();
                txt.Attributes["id"] = string.Format("WCSExtensionConfigurator_Property_{0}", propName);
                txt.CssClass = "txtBox";
                // Also shows the defaults that SetExtensionProperties wrote into the same
                // collection.
                txt.Text = _props[propName];
                cell.Controls.Add(txt);
                row.Cells.Add(cell);
                tempTable.Rows.Add(row);
            }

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
                // bool.Parse throws on anything other than "true" or "false" in any letter case.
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
            // These defaults change the caller's ExtensionProperties collection itself, not a
            // copy.
            if (string.IsNullOrEmpty(props["Name"])) props["Name"] = _serviceName.Replace('/', '_');
            // Slashes in a folder-qualified name become underscores, for example "folder/roads"
            // becomes "folder_roads".
            if (string.IsNullOrEmpty(props["Title"])) props["Title"] = _serviceName.Replace('/', '_');
            if (string.IsNullOrEmpty(props["Fees"])) props["Fees"] = Resources.ManagerResources.None;
            if (string.IsNullOrEmpty(props["AccessConstraints"])) props["AccessConstraints"] = Resources.ManagerResources.None;
            if (string.IsNullOrEmpty(props["OnlineResource"])) props["OnlineResource"] = String.Format("{0}/{1}/{2}/{3}", _servicePath.TrimEnd('/'), _serviceName, _serviceTypeName, "WCSServer");
        }

        /// <summary>
        /// Sets the defaults for the extension.
        /// </summary>
        private void SetDefaults()
        {
            isCustomGetCapabilities = false;
            rbProperties.Checked = true;
            rbCapabiltiesFile.Checked = false;
        }
    }
}
