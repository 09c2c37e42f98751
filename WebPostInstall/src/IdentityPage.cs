/*
 * A wizard page that collects a service account, either a new local account or an existing domain
 * account. It keeps one WebUser for each mode and swaps the text boxes' contents between them when
 * the radio buttons change, so each mode remembers its own entries. CurrentWebUser refreshes the
 * selected object from the boxes on every read. ValidatePage only checks that the two passwords
 * match. ValidateLogin defers to Util, and both record their failure text for ValidationError.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using WebPostInstall.Properties;

namespace WebPostInstall
{
	public partial class IdentityPage : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Holds the entries for the existing-account mode (rbDomain).
        /// </summary>
        private WebUser _existingWebUser;
        /// <summary>
        /// Holds the entries for the new-local-account mode (rbLocal).
        /// </summary>
        private WebUser _newWebUser;
        private String _validateError = "";

		public IdentityPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            
            // Both objects exist from construction on. The setters below reject null, so the
            // handlers and getters never dereference null.
            _existingWebUser = new WebUser();
            _newWebUser = new WebUser();

            helpProvider1.SetShowHelp(rbLocal, true);
            helpProvider1.SetHelpString(rbLocal, Resources.helpNewLocal);

            helpProvider1.SetShowHelp(rbDomain, true);
            helpProvider1.SetHelpString(rbDomain, Resources.helpExistingAccount);

            helpProvider1.SetShowHelp(lblUID, true);
            helpProvider1.SetHelpString(lblUID, Resources.helpUID);
            helpProvider1.SetShowHelp(txtUID, true);
            helpProvider1.SetHelpString(txtUID, Resources.helpUID);

            helpProvider1.SetShowHelp(lblPWD, true);
            helpProvider1.SetHelpString(lblPWD, Resources.helpPWD);
            helpProvider1.SetShowHelp(txtPWD, true);
            helpProvider1.SetHelpString(txtPWD, Resources.helpPWD);

            helpProvider1.SetShowHelp(lblConfirmPwd, true);
            helpProvider1.SetHelpString(lblConfirmPwd, Resources.HelpConfirmPWD);
            helpProvider1.SetShowHelp(txtConfirmPWD, true);
            helpProvider1.SetHelpString(txtConfirmPWD, Resources.HelpConfirmPWD);

            txtUID.Focus();
		}

		public TextBox UIDControl
		{
			get
			{
                return this.txtUID;
			}
		}

        public TextBox PWDControl
        {
            get
            {
                return this.txtPWD;
            }
        }

        public TextBox ConfirmPWDControl
        {
            get
            {
                return this.txtConfirmPWD;
            }
        }

        public WebUser ExistingWebUser
        {
            get
            {
                return _existingWebUser;
            }
            set
            {
                // A null assignment is ignored, and the current object stays.
                if (value != null)
                {
                    _existingWebUser = value;
                }
            }
        }

        /// <summary>
        /// True means the new-local-account mode. Setting true checks rbLocal, and setting false
        /// checks rbDomain.
        /// </summary>
        public bool IsNewAccount
        {
            get
            {
                return this.rbLocal.Checked;
            }
            set
            {
                if (value)
                {
                    this.rbLocal.Checked = value;
                }
                else
                {
                    this.rbDomain.Checked = true;
                }
            }
        }

        /// <summary>
        /// The current state of the page...
        /// </summary>
        public WebUser CurrentWebUser
        {
            get
            {
                // Each read reparses the box. Because ParseUser leaves Domain alone when there is
                // no backslash, typing "CORP\a" and later "b" gives "CORP\b".
                if (rbLocal.Checked)
                {
                    _newWebUser.ParseUser(this.txtUID.Text);
                    _newWebUser.Password = this.txtPWD.Text;
                  
                    return _newWebUser;
                }
                else
                {
                    _existingWebUser.ParseUser(this.txtUID.Text);
                    _existingWebUser.Password = this.txtPWD.Text;

                    return _existingWebUser;
                }
            }
        }

        public WebUser NewWebUser
        {
            get
            {
                return _newWebUser;
            }
            set
            {
                if (value != null)
                {
                    _newWebUser = value;
                }
            }
        }

        /// <summary>
        /// Also copies the password into the confirm box, so IsPasswordConfirmed holds right after
        /// the swap.
        /// </summary>
        private void setWebUser(WebUser user)
        {
            txtUID.Text = user.ToUser();
            txtPWD.Text = user.Password;
            txtConfirmPWD.Text = user.Password;
        }

		/// <summary>
		/// Two empty passwords pass, because only equality is checked. On success the previous
		/// error text is left as it was.
		/// </summary>
		public bool ValidatePage()
		{
            bool valid = IsPasswordConfirmed;

            if (!valid)
            {
                _validateError = Resources.PasswordsDoNotMatch;
                return false;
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

		public bool IsPasswordValid
		{
			get
			{
				bool valid = true;

				// False only for an empty box. Nothing else about the password is checked.
				if (this.txtPWD.TextLength < 1)
					valid = false;

				return valid;
			}
		}

		public bool IsPasswordConfirmed
		{
			get
			{
				// Exact, case-sensitive comparison of the two boxes.
				return this.txtConfirmPWD.Text == this.txtPWD.Text;
			}
		}

        private void IdentityPage_Load(object sender, EventArgs e)
        {
            lblExtDesc.Text = Resources.newLocalExtDesc;
            lblExtDesc.Visible = true;
            lblUID.Text = Resources.UID;
            lblPWD.Text = Resources.PWD;
            lblConfirmPwd.Text = Resources.ConfirmPWD;
            rbDomain.Text = Resources.DomainUser;
            rbLocal.Text = Resources.NewLocalUser;
            lblExample.Text = Resources.UIDExample;
            lblDesc.Text = Resources.domainDesc;
        }

        /// <summary>
        /// When this mode is selected, its stored entries fill the boxes. When it is left, the
        /// boxes are saved back into _newWebUser.
        /// </summary>
        private void rbLocal_CheckedChanged_1(object sender, EventArgs e)
        {
            if (rbLocal.Checked)
            {
                lblDesc.Text = Resources.domainDesc;
                lblExtDesc.Text = Resources.newLocalExtDesc;
                lblExtDesc.Visible = true;
                setWebUser(_newWebUser);
            }
            else
            {
                _newWebUser.ParseUser(this.txtUID.Text);
                _newWebUser.Password = this.txtPWD.Text;
            }
        }

        /// <summary>
        /// Works like rbLocal_CheckedChanged_1, but for _existingWebUser.
        /// </summary>
        private void rbDomain_CheckedChanged_1(object sender, EventArgs e)
        {
            if (rbDomain.Checked)
            {
                lblDesc.Text = Resources.domainDesc;
                setWebUser(_existingWebUser);
            }
            else
            {
                lblDesc.Text = Resources.domainDesc;
                _existingWebUser.ParseUser(this.txtUID.Text);
                _existingWebUser.Password = this.txtPWD.Text;
            }
        }

        /// <summary>
        /// Copies Util's error text so that ValidationError reports why the login failed.
        /// </summary>
        public bool ValidateLogin(WebUser user)
        {
            bool result = Util.ValidateLogin(user);
            if (!result) { _validateError = Util.ValidateError; }
            return result;
        }

        private void lblExtDesc_TextChanged(object sender, EventArgs e)
        {

        }

        private void txtPWD_Validating(object sender, CancelEventArgs e)
        {
            MessageBox.Show(Resources.Validating);
        }

        private void txtPWD_Leave(object sender, EventArgs e)
        {
            // Only warns. Focus is not pulled back, so the page can still be left with an empty
            // password.
            if (txtPWD.TextLength < 1)
            {
                MessageBox.Show(this, Resources.NoPasswordWasSpecified, Resources.PasswordValidation, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void IdentityPage_Leave(object sender, EventArgs e)
        {

        }

        private void txtConfirmPWD_Leave(object sender, EventArgs e)
        {
            // Same check as the password box, but with a Warning icon instead of Hand.
            if (txtConfirmPWD.TextLength < 1)
            {
                MessageBox.Show(this, Resources.NoPasswordWasSpecified, Resources.PasswordValidation, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
	}
}
