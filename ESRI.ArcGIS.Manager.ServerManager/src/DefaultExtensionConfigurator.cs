/*
 * Builds an editing panel for a server object extension and reads it back. LoadConfigurator
 * records the extension's property names, keeps the info properties, and returns a rendered HTML
 * table with one labelled text box per property. HtmlElementIds lists those boxes' ids, and
 * SaveProperties reads the same ids from the request. Saving depends on the names stored by an
 * earlier load on the same instance; without one it returns no extension properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The panel for extensions without a configurator of their own: one text box per extension
    /// property, read back as it was typed.
    /// </summary>
    internal class DefaultExtensionConfigurator : IServerObjectExtensionConfigurator
    {
        /// <summary>
        /// Every box id and request key comes from this format, so a property named MaxRecords uses
        /// DefaultExtensionConfigurator_Property_MaxRecords in all three places.
        /// </summary>
        private const string IdFormat = "DefaultExtensionConfigurator_Property_{0}";

        private readonly List<string> _names = new List<string>();
        private NameValueCollection _info = new NameValueCollection();

        public string LoadConfigurator(IServerContext serverContext, NameValueCollection ServerObjectProperties,
            NameValueCollection ExtensionProperties, NameValueCollection InfoProperties, bool isEnabled, string servicesEndPoint, string serviceName, string serviceTypeName)
        {
            _names.Clear();
            // ExtensionProperties must not be null; its keys, in order, decide the rows and what
            // SaveProperties later reads.
            _names.AddRange(ExtensionProperties.AllKeys);
            _info = InfoProperties ?? new NameValueCollection();

            Table table = new Table();
            foreach (string name in _names)
            {
                TableRow row = new TableRow();
                TableCell cell = new TableCell();
                Label label = new Label();
                // A resource named prop_ plus the property name gives the label; a missing or
                // empty resource falls back to the name itself.
                string text = Resources.ManagerResources.ResourceManager.GetString(String.Format("prop_{0}", name));
                label.Text = !string.IsNullOrEmpty(text) ? text : name;
                cell.Controls.Add(label);
                row.Cells.Add(cell);

                cell = new TableCell();
                TextBox box = new TextBox();
                // Set as an attribute so the rendered id is exactly the format's output, the same
                // string HtmlElementIds returns and SaveProperties looks up.
                box.Attributes["id"] = string.Format(IdFormat, name);
                box.CssClass = "txtBox";
                box.Text = ExtensionProperties[name];
                box.Enabled = isEnabled;
                cell.Controls.Add(box);
                row.Cells.Add(cell);
                table.Rows.Add(row);
            }

            using (StringWriter writer = new StringWriter())
            {
                table.RenderControl(new HtmlTextWriter(writer));
                return writer.ToString();
            }
        }

        public List<string> HtmlElementIds
        {
            get { return _names.ConvertAll(name => string.Format(IdFormat, name)); }
        }

        public string SupportingJavaScript
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Reads the properties shown by the last LoadConfigurator back from the request; the info
        /// is kept as it was.
        /// </summary>
        public void SaveProperties(IServerContext serverContext, NameValueCollection Request, bool isEnabled,
            out NameValueCollection ExtensionProperties, out NameValueCollection InfoProperties)
        {
            ExtensionProperties = new NameValueCollection();
            foreach (string name in _names)
                ExtensionProperties[name] = Request[string.Format(IdFormat, name)] ?? string.Empty;
            InfoProperties = new NameValueCollection(_info);
        }
    }
}
