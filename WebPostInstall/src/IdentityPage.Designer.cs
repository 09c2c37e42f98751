namespace WebPostInstall
{
    partial class IdentityPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IdentityPage));
            this.txtConfirmPWD = new System.Windows.Forms.TextBox();
            this.txtUID = new System.Windows.Forms.TextBox();
            this.rbDomain = new System.Windows.Forms.RadioButton();
            this.txtPWD = new System.Windows.Forms.TextBox();
            this.rbLocal = new System.Windows.Forms.RadioButton();
            this.lblUID = new System.Windows.Forms.Label();
            this.lblPWD = new System.Windows.Forms.Label();
            this.lblConfirmPwd = new System.Windows.Forms.Label();
            this.lblExtDesc = new System.Windows.Forms.TextBox();
            this.lblExample = new System.Windows.Forms.Label();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.lblDesc = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtConfirmPWD
            // 
            resources.ApplyResources(this.txtConfirmPWD, "txtConfirmPWD");
            this.txtConfirmPWD.Name = "txtConfirmPWD";
            this.txtConfirmPWD.Leave += new System.EventHandler(this.txtConfirmPWD_Leave);
            // 
            // txtUID
            // 
            resources.ApplyResources(this.txtUID, "txtUID");
            this.txtUID.Name = "txtUID";
            // 
            // rbDomain
            // 
            resources.ApplyResources(this.rbDomain, "rbDomain");
            this.rbDomain.Name = "rbDomain";
            this.rbDomain.UseVisualStyleBackColor = true;
            this.rbDomain.CheckedChanged += new System.EventHandler(this.rbDomain_CheckedChanged_1);
            // 
            // txtPWD
            // 
            resources.ApplyResources(this.txtPWD, "txtPWD");
            this.txtPWD.Name = "txtPWD";
            this.txtPWD.UseSystemPasswordChar = true;
            this.txtPWD.Leave += new System.EventHandler(this.txtPWD_Leave);
            // 
            // rbLocal
            // 
            resources.ApplyResources(this.rbLocal, "rbLocal");
            this.rbLocal.Checked = true;
            this.rbLocal.Name = "rbLocal";
            this.rbLocal.TabStop = true;
            this.rbLocal.UseVisualStyleBackColor = true;
            this.rbLocal.CheckedChanged += new System.EventHandler(this.rbLocal_CheckedChanged_1);
            // 
            // lblUID
            // 
            resources.ApplyResources(this.lblUID, "lblUID");
            this.lblUID.Name = "lblUID";
            // 
            // lblPWD
            // 
            resources.ApplyResources(this.lblPWD, "lblPWD");
            this.lblPWD.Name = "lblPWD";
            // 
            // lblConfirmPwd
            // 
            resources.ApplyResources(this.lblConfirmPwd, "lblConfirmPwd");
            this.lblConfirmPwd.Name = "lblConfirmPwd";
            // 
            // lblExtDesc
            // 
            resources.ApplyResources(this.lblExtDesc, "lblExtDesc");
            this.lblExtDesc.BackColor = System.Drawing.SystemColors.Control;
            this.lblExtDesc.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblExtDesc.Name = "lblExtDesc";
            this.lblExtDesc.ReadOnly = true;
            this.lblExtDesc.TabStop = false;
            this.lblExtDesc.TextChanged += new System.EventHandler(this.lblExtDesc_TextChanged);
            // 
            // lblExample
            // 
            resources.ApplyResources(this.lblExample, "lblExample");
            this.lblExample.Name = "lblExample";
            // 
            // lblDesc
            // 
            resources.ApplyResources(this.lblDesc, "lblDesc");
            this.lblDesc.BackColor = System.Drawing.SystemColors.Control;
            this.lblDesc.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lblDesc.CausesValidation = false;
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.ReadOnly = true;
            this.helpProvider1.SetShowHelp(this.lblDesc, ((bool)(resources.GetObject("lblDesc.ShowHelp"))));
            this.lblDesc.TabStop = false;
            // 
            // IdentityPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblDesc);
            this.Controls.Add(this.lblExample);
            this.Controls.Add(this.lblExtDesc);
            this.Controls.Add(this.txtConfirmPWD);
            this.Controls.Add(this.txtUID);
            this.Controls.Add(this.rbDomain);
            this.Controls.Add(this.txtPWD);
            this.Controls.Add(this.rbLocal);
            this.Controls.Add(this.lblUID);
            this.Controls.Add(this.lblPWD);
            this.Controls.Add(this.lblConfirmPwd);
            this.Name = "IdentityPage";
            this.Load += new System.EventHandler(this.IdentityPage_Load);
            this.Leave += new System.EventHandler(this.IdentityPage_Leave);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtConfirmPWD;
        private System.Windows.Forms.TextBox txtUID;
        private System.Windows.Forms.RadioButton rbDomain;
        private System.Windows.Forms.TextBox txtPWD;
        private System.Windows.Forms.RadioButton rbLocal;
        private System.Windows.Forms.Label lblUID;
        private System.Windows.Forms.Label lblPWD;
        private System.Windows.Forms.Label lblConfirmPwd;
        private System.Windows.Forms.TextBox lblExtDesc;
        private System.Windows.Forms.Label lblExample;
        private System.Windows.Forms.HelpProvider helpProvider1;
        private System.Windows.Forms.TextBox lblDesc;
    }
}
