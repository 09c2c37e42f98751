/*
 * Renders one table row per call for a list of providers: a radio button in the first cell and the
 * bold, HTML-encoded provider name in the second. A counter picks which provider each
 * InstantiateIn call renders and is then advanced, so calls must come in list order, one per
 * provider. The service name sets both the element ids and which client-side click handler the
 * button calls.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using Resources;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security.Controls
{
    public class ProviderSettingsItemTemplate : ITemplate
    {
        /// <summary>
        /// Index of the provider the next InstantiateIn call renders; it goes up by one after each
        /// row is added.
        /// </summary>
        private int m_ctr = 0;
        private string m_serviceName = string.Empty;
        private List<ProviderListItem> m_providers = null;

        public ProviderSettingsItemTemplate(string serviceName,
                                              bool memberProvider,
                                              List<ProviderListItem> providers)
        {
            m_ctr = 0;
            m_serviceName = serviceName;
            m_providers = providers;
        }

        public void InstantiateIn(Control container)
        {
            // A null or empty list adds nothing and leaves the counter unchanged.
            if (m_providers == null || m_providers.Count == 0)
                return;

            TableRow row = new TableRow();
            TableCell cell = new TableCell();

            HtmlInputRadioButton radioButton = new HtmlInputRadioButton();

            // Example: service name "role" with counter 2 gives the id rbcust_role_2.
            string id = string.Format("rbcust_{0}_{1}", m_serviceName, m_ctr);

            radioButton.Attributes["id"] = id;
            // All buttons share this name, so the browser lets only one be selected, while each id
            // stays unique per row.
            radioButton.Name = "grpStore";
            radioButton.Value = m_providers[m_ctr].ProviderName;

			if (m_serviceName.ToLower() == "role")
				radioButton.Attributes["onclick"] = "SecurityRoleType_OnRadioClicked(this);";
			else
				radioButton.Attributes["onclick"] = "SecurityStoreType_OnRadioClicked(this);";
			
            cell.Controls.Add(radioButton);

            row.Cells.Add(cell);

            cell = new TableCell();

            Label label = new Label();

            label.Font.Bold = true;
            label.Text = HttpUtility.HtmlEncode(m_providers[m_ctr].ProviderName);

            cell.Controls.Add(label);

            row.Cells.Add(cell);

            container.Controls.Add(row);

            m_ctr ++;
        }
    }
}
