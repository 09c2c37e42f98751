namespace WebPostInstall
{
    partial class SitePage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SitePage));
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.InstanceName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PortNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.WebsiteName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.WebSiteId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MetabasePath = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PortHeader = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PortIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.txtBoxNoInstances = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.InstanceName,
            this.PortNumber,
            this.WebsiteName,
            this.WebSiteId,
            this.MetabasePath,
            this.PortHeader,
            this.PortIP});
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // InstanceName
            // 
            this.InstanceName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.InstanceName, "InstanceName");
            this.InstanceName.Name = "InstanceName";
            this.InstanceName.ReadOnly = true;
            // 
            // PortNumber
            // 
            this.PortNumber.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.PortNumber, "PortNumber");
            this.PortNumber.Name = "PortNumber";
            this.PortNumber.ReadOnly = true;
            // 
            // WebsiteName
            // 
            this.WebsiteName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.WebsiteName, "WebsiteName");
            this.WebsiteName.Name = "WebsiteName";
            this.WebsiteName.ReadOnly = true;
            // 
            // WebSiteId
            // 
            this.WebSiteId.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.WebSiteId, "WebSiteId");
            this.WebSiteId.Name = "WebSiteId";
            this.WebSiteId.ReadOnly = true;
            // 
            // MetabasePath
            // 
            this.MetabasePath.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.MetabasePath, "MetabasePath");
            this.MetabasePath.Name = "MetabasePath";
            this.MetabasePath.ReadOnly = true;
            // 
            // PortHeader
            // 
            this.PortHeader.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.PortHeader, "PortHeader");
            this.PortHeader.Name = "PortHeader";
            this.PortHeader.ReadOnly = true;
            // 
            // PortIP
            // 
            this.PortIP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.PortIP, "PortIP");
            this.PortIP.Name = "PortIP";
            this.PortIP.ReadOnly = true;
            // 
            // txtBoxNoInstances
            // 
            resources.ApplyResources(this.txtBoxNoInstances, "txtBoxNoInstances");
            this.txtBoxNoInstances.BackColor = System.Drawing.SystemColors.Control;
            this.txtBoxNoInstances.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtBoxNoInstances.Name = "txtBoxNoInstances";
            this.txtBoxNoInstances.ReadOnly = true;
            // 
            // SitePage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtBoxNoInstances);
            this.Controls.Add(this.dataGridView1);
            this.Name = "SitePage";
            this.Load += new System.EventHandler(this.SitePage_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn InstanceName;
        private System.Windows.Forms.DataGridViewTextBoxColumn PortNumber;
        private System.Windows.Forms.DataGridViewTextBoxColumn WebsiteName;
        private System.Windows.Forms.DataGridViewTextBoxColumn WebSiteId;
        private System.Windows.Forms.DataGridViewTextBoxColumn MetabasePath;
        private System.Windows.Forms.DataGridViewTextBoxColumn PortHeader;
        private System.Windows.Forms.DataGridViewTextBoxColumn PortIP;
        private System.Windows.Forms.TextBox txtBoxNoInstances;
    }
}
