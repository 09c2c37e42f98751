/*
 * Lists the local IIS websites whose port matches the port of a supplied instance, and lets the
 * user choose one row. Setting ArcGISInstances fills the grid through PopulateInstanceList, which
 * records the first match as the default choice. Each selection change then copies the chosen row
 * into siteInfo and arcGISInstance. On Load, an empty grid is swapped for the no-instances text,
 * and any parent control named btnOK is disabled, so the instance list must be set before Load for
 * its rows to count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.DirectoryServices;

namespace WebPostInstall
{
    public partial class SitePage : UserControl
    {

        WebsiteInformation siteInfo = new WebsiteInformation();
        string arcGISInstance = "";
        /// <summary>
        /// Each element is cast to KeyValuePair&lt;string, string&gt; of instance name and port, so
        /// any other element type throws.
        /// </summary>
        private ArrayList arcGISInstances;

        public SitePage()
        {
            InitializeComponent();

        }

        public ArrayList ArcGISInstances
        {
            get
            {
                return arcGISInstances;
            }
            set {
                // Rows are added to the grid without clearing rows already there.
                arcGISInstances = value;
                PopulateInstanceList();
            }
        }

        public WebsiteInformation SiteInformation
        {
            get
            {
                return siteInfo;
            }
            set 
            {
                // The selection handler writes into whichever object is held here, so a replaced
                // object receives later selections.
                siteInfo = value;
            }
        }

        public string ArcGISInstance
        {
            get
            {
                return arcGISInstance;
            }
        }

        private void SitePage_Load(object sender, EventArgs e)
        {
            helpProvider1.SetShowHelp(this.dataGridView1, true);
            helpProvider1.SetHelpString(this.dataGridView1, Properties.Resources.helpGISInstance);
            if(this.dataGridView1.Rows.Count <= 0)
            {
                this.txtBoxNoInstances.Visible = true;
                this.dataGridView1.Visible = false;
                // Searches every descendant of the parent, so a btnOK nested inside another
                // container is disabled too.
                Control[] c = this.Parent.Controls.Find("btnOK", true);
                foreach (Control p in c)
                {
                    p.Enabled = false;
                }
            }

        }


        private void PopulateInstanceList()
        {
            ArrayList websites = Util.GetIISWebsiteNames(Environment.MachineName);
            // A null instance list or no websites leaves the grid empty.
            if (this.arcGISInstances != null && websites != null && websites.Count > 0)
            {
                string port = "";
                for (int i = 0; i < websites.Count; i++)
                {
                    WebsiteInformation webSite = (WebsiteInformation)websites[i];
                    for (int j = 0; j < this.arcGISInstances.Count; j++)
                    {
                        KeyValuePair<string, string> pair = (KeyValuePair<string, string>)this.arcGISInstances[j];
                        port = pair.Value;
                        // Ports match only as exact strings, so one website matching two instances
                        // yields two rows.
                        if (port.Equals(webSite.Port))
                        {
                            string site = string.Format("{0} {1}{2}{3}", webSite.Name,
                                Properties.Resources.ParenthesesOpen, webSite.Port, Properties.Resources.ParenthesesClose);
                            // Cell order here fixes the indices that
                            // dataGridView1_SelectionChanged reads back.
                            string[] row = { pair.Key, site, webSite.Name, webSite.ID, webSite.Path, webSite.Header, webSite.IP };
                            this.dataGridView1.Rows.Add(row);

                            // If I haven't yet found a matching port in my
                            // ArcGIS Server configuration, set the first matching
                            // port as the chosen port.
                            if (this.dataGridView1.Rows.Count == 1)
                            {
                                this.arcGISInstance = pair.Key;
                                siteInfo = (WebsiteInformation)websites[i];
                            }
                        }
                    }
                }
            }
            // Select the first row
            if (this.dataGridView1.Rows.Count > 0)
            {
                this.dataGridView1.Rows[0].Selected = true;
            }
        }

        private void dataGridView1_SelectionChanged(object sender, EventArgs e)
        {
            string p = Properties.Resources.ParenthesesOpen;
            string par = Properties.Resources.ParenthesesClose;
            // No row is current, for example when the grid is empty.
            if (this.dataGridView1.CurrentCell == null) return;
            int i = this.dataGridView1.CurrentCell.RowIndex;
            DataGridViewRow row = this.dataGridView1.Rows[i];
            arcGISInstance = row.Cells[0].Value as string;
            string site = row.Cells[1].Value as string;
            // Element 1 is the text after the first open-parenthesis character; a website name
            // containing that character would shift the port out of this slot.
            string[] splitPort = site.Split(p.ToCharArray());
            siteInfo.Port = splitPort[1];
            siteInfo.Port = siteInfo.Port.TrimEnd(par.ToCharArray());
            siteInfo.Name = row.Cells[2].Value as string;
            siteInfo.ID = row.Cells[3].Value as string;
            siteInfo.Path = row.Cells[4].Value as string;
            siteInfo.Header = row.Cells[5].Value as string;
            siteInfo.IP = row.Cells[6].Value as string;
        }
    }
}
