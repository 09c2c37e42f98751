namespace WebPostInstall
{
    partial class SOMPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SOMPage));
            this.lblSOM = new System.Windows.Forms.Label();
            this.txtSOM = new System.Windows.Forms.TextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.txtWebHost = new System.Windows.Forms.TextBox();
            this.lblWebHost = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblSOM
            // 
            resources.ApplyResources(this.lblSOM, "lblSOM");
            this.lblSOM.Name = "lblSOM";
            // 
            // txtSOM
            // 
            resources.ApplyResources(this.txtSOM, "txtSOM");
            this.txtSOM.Name = "txtSOM";
            this.helpProvider1.SetShowHelp(this.txtSOM, ((bool)(resources.GetObject("txtSOM.ShowHelp"))));
            this.txtSOM.Leave += new System.EventHandler(this.txtSOM_Leave);
            this.txtSOM.Enter += new System.EventHandler(this.txtSOM_Enter);
            // 
            // txtWebHost
            // 
            this.helpProvider1.SetHelpString(this.txtWebHost, resources.GetString("txtWebHost.HelpString"));
            resources.ApplyResources(this.txtWebHost, "txtWebHost");
            this.txtWebHost.Name = "txtWebHost";
            this.helpProvider1.SetShowHelp(this.txtWebHost, ((bool)(resources.GetObject("txtWebHost.ShowHelp"))));
            // 
            // lblWebHost
            // 
            resources.ApplyResources(this.lblWebHost, "lblWebHost");
            this.lblWebHost.Name = "lblWebHost";
            this.helpProvider1.SetShowHelp(this.lblWebHost, ((bool)(resources.GetObject("lblWebHost.ShowHelp"))));
            // 
            // SOMPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.txtWebHost);
            this.Controls.Add(this.lblWebHost);
            this.Controls.Add(this.txtSOM);
            this.Controls.Add(this.lblSOM);
            this.Name = "SOMPage";
            this.Load += new System.EventHandler(this.SOMPage_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblSOM;
        private System.Windows.Forms.TextBox txtSOM;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.TextBox txtWebHost;
        private System.Windows.Forms.Label lblWebHost;
    }
}
