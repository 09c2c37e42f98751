/*
 * A wizard page that collects the GIS server machine name and the web host name. The host defaults
 * to the local machine name. The boxes are exposed both as controls and as string properties.
 * ValidatePage requires a server name and stores the reason for ValidationError. Leaving the
 * server box empty shows a message and puts focus back.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WebPostInstall.Properties;

namespace WebPostInstall
{
	public partial class SOMPage : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Set only when validation fails, and never cleared.
        /// </summary>
        private String _validateError = "";

		public SOMPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

            lblSOM.Text = Resources.SOMLabel;
            lblSOM.Focus();

            lblWebHost.Text = Resources.WebHost;
            // The default host is the machine running the program. The user can overwrite it.
            txtWebHost.Text = System.Environment.MachineName;
        }

        /// <summary>
        /// Sets the help strings on load, after the constructor has set the label text.
        /// </summary>
        private void SOMPage_Load(object sender, EventArgs e)
        {
            lblSOM.Text = Resources.SOMLabel;
            helpProvider1.SetShowHelp(lblSOM, true);
            helpProvider1.SetHelpString(lblSOM, Resources.helpSOM);
            helpProvider1.SetShowHelp(txtSOM, true);
            helpProvider1.SetHelpString(txtSOM, Resources.helpSOM);
        }

        /// <summary>
        /// Expose the Reference for this Object so we can see what's going on...
        /// </summary>
        public TextBox SOMControl
        {
            get
            {
                return this.txtSOM;
            }
        }

        public TextBox HostControl
        {
            get
            {
                return this.txtWebHost;
            }
        }

        /// <summary>
        /// Expose the SOM, or SOCs text
        /// </summary>
        public String SOM
        {
            get
            {
                return this.txtSOM.Text;
            }
            set
            {
                this.txtSOM.Text = value;
            }
        }

        public String Host
        {
            get
            {
                return this.txtWebHost.Text;
            }
            set
            {
                this.txtWebHost.Text = value;
            }
        }

        /// <summary>
        /// Validates the Page.  If the contents are bad, provide a reason why.
        /// </summary>
        /// <returns></returns>
        public bool ValidatePage()
        {
            bool valid = true;
           
            // Only an empty box fails. A box holding only spaces passes.
            if (txtSOM.Text == "")
            {
                valid = false;
                _validateError = Resources.AValidEntryIsRequiredForTheArcGISServerInstance;
            }
           
            return valid;
        }

		public String ValidationError
		{
			get
			{
				return _validateError;
			}
		}

        private void txtSOM_Enter(object sender, EventArgs e)
        {
            // Selecting all on entry lets typing replace the current value.
            txtSOM.SelectAll();
        }

        private void txtSOM_Leave(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(txtSOM.Text))
            {
                MessageBox.Show(Resources.GISServerCannotBeBlank, Resources.ValidationError);
                // Each time the box is left empty the message appears again and focus returns to
                // the box.
                txtSOM.Focus();
            }
        }
	}
}
