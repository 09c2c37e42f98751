/*
 * Renders each user as a pair of table rows. The first is a summary row with an expand icon, the
 * user name without its domain prefix and, depending on the authentication mode and provider,
 * email, last login, edit and delete cells. The second is a hidden detail row listing the user's
 * roles or groups. Each InstantiateIn call renders the user at the current counter and then
 * advances it. The same counter suffixes every element id, so an expand icon's toggleDetail call
 * targets the DetailRow table of the same user.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using Resources;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security.Controls
{
    public class UserListItemTemplate : ITemplate
    {
        private List<SecurityUser> m_users = new List<SecurityUser>();
        private RoleProvider m_roleProvider = null;
        /// <summary>
        /// Index of the user the next InstantiateIn call renders; calls must match list order, and
        /// an index past the end makes the List indexer throw.
        /// </summary>
        private int m_ctr = 0;
        /// <summary>
        /// These settings are read once when the template is created, so later mode changes do not
        /// affect rows rendered by this instance.
        /// </summary>
        private bool m_useWindowsRoles = SecurityHelper.UseWindowsRoles();
        private bool m_isWindowsAuth = SecurityHelper.IsWindowsAuth();
        /// <summary>
        /// When true, group lookup uses the domain name derived from the machine name instead of
        /// the local machine.
        /// </summary>
        private bool m_domain = false;
        private bool m_isADProvider = SecurityHelper.IsActiveDirectoryProvider();

        public UserListItemTemplate(List<SecurityUser> users, bool domain)
        {
            m_domain = domain;

            this.m_users = users;
            this.m_ctr = 0;
            // The role provider is only consulted when Windows roles are off.
            this.m_roleProvider = new RoleHelper(AGSInstanceUtil.GetSecurityPhysicalPath(), AGSInstanceUtil.GetSecurityVirtualPath());
        }

        public void InstantiateIn(Control container)
        {
            // OUTERMOST TABLE CELL

            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            
            row.Attributes["style"] = "vertical-align:middle;";
            cell.CssClass = "list-item";

            // row expander control
            
            Image imgExpand = new Image();
            
            imgExpand.Attributes["id"] = string.Format("UserList_Image_{0}", this.m_ctr);
            imgExpand.ImageUrl = "~/Framework/images/expand.gif";
            imgExpand.Attributes["style"] = "cursor:pointer; vertical-align:middle;";
            imgExpand.Attributes["onclick"] = string.Format("toggleDetail(this, '{0}')", string.Format("DetailRow_{0}", m_ctr));

            cell.Controls.Add(imgExpand);

            // username

            Label lblUsername = new Label();

            lblUsername.Attributes["id"] = string.Format("UserName_Label_{0}", this.m_ctr);
            lblUsername.CssClass = "field";
            
            // Drops everything up to and including the first backslash, so DOMAIN\jsmith shows as
            // jsmith. A name without a backslash gives IndexOf -1, so Substring(0) keeps it whole.
            string uname = m_users[m_ctr].UserName.Substring((m_users[m_ctr].UserName.IndexOf("\\") + 1));

            lblUsername.Text = HttpUtility.HtmlEncode(uname);

            cell.Controls.Add(lblUsername);

            row.Cells.Add(cell);

            // hide email and date when authentication mode is not default builtin mode
            if (!m_isWindowsAuth)
            {
                
                // EMAIL ADDRESS TABLE CELL
                
                cell = new TableCell();
                cell.CssClass = "list-item";

                HyperLink hlEmail = new HyperLink();

                hlEmail.Attributes["id"] = string.Format("MailTo_HyperLink_{0}", this.m_ctr);
                hlEmail.Target = "new";
                hlEmail.CssClass = "field";
                hlEmail.NavigateUrl = string.Format("mailto://{0}",m_users[m_ctr].Email);
                // A missing email gets a raw non-breaking space entity as text; real addresses are
                // HTML-encoded before display.
                hlEmail.Text = string.IsNullOrEmpty(m_users[m_ctr].Email) ? "&nbsp;" : HttpUtility.HtmlEncode(m_users[m_ctr].Email);

                cell.Controls.Add(hlEmail);

                row.Cells.Add(cell);

                // Active Directory providers stop after the email cell. Other providers add last
                // login, edit and delete cells, giving five cells in all.
                if (!m_isADProvider)
                {
                    // LAST LOGIN DATE TABLE CELL

                    cell = new TableCell();
                    cell.CssClass = "list-item";

                    lblUsername = new Label();

                    lblUsername.Attributes["id"] = string.Format("LastLogon_Label_{0}", this.m_ctr);
                    lblUsername.CssClass = "field";
                    lblUsername.Text = m_users[m_ctr].LastLoginDate.ToString();

                    cell.Controls.Add(lblUsername);

                    row.Cells.Add(cell);

                    // EDIT BUTTON TABLE CELL

                    cell = new TableCell();
                    cell.CssClass = "list-item";
                    cell.Attributes["cellpadding"] = "3px";

                    hlEmail = new HyperLink();
                    hlEmail.Attributes["id"] = string.Format("Edit_HyperLink_{0}", this.m_ctr);
                    hlEmail.ImageUrl = "~/Framework/images/edit_16x16.png";
                    // The full user name, including any domain prefix, is URL-encoded into the
                    // query string, unlike the shortened label.
                    hlEmail.NavigateUrl = string.Format("~/Modules/Security/User.aspx?User={0}", HttpUtility.UrlEncode(m_users[m_ctr].UserName));
                    hlEmail.ToolTip = Resources.ManagerResources.Edit;

                    cell.Controls.Add(hlEmail);

                    row.Cells.Add(cell);

                    // DELETE BUTTON TABLE CELL

                    cell = new TableCell();
                    cell.CssClass = "list-item";
                    cell.Attributes["cellpadding"] = "3px";

                    imgExpand = new Image();

                    imgExpand.Attributes["id"] = string.Format("Delete_Button_{0}", this.m_ctr);
                    imgExpand.Attributes["style"] = "cursor:pointer;";
                    imgExpand.ImageUrl = "~/Framework/images/delete_16x16.png";
                    imgExpand.ToolTip = Resources.ManagerResources.Delete;
                    // Doubled braces produce literal braces in the script. The URL-encoded full
                    // user name goes into the single-quoted deleteUser argument, and returning
                    // false cancels the click's default action.
                    imgExpand.Attributes["onclick"] = string.Format("if(confirm(\"{0}\")) {{ deleteUser('{1}'); }} return false;", Resources.ManagerResources.ConfirmRemoveUser, HttpUtility.UrlEncode(m_users[m_ctr].UserName));

                    cell.Controls.Add(imgExpand);
                    
                    row.Cells.Add(cell);
                }
            }

            container.Controls.Add(row);

            #region Details

            row = new TableRow();

            // OUTERMOST TABLE CELL
            cell = new TableCell();
            // Spans five columns, the widest layout the summary row can have.
            cell.ColumnSpan = 5;
            
            Table tblDetails = new Table();

            // This id equals the string this user's expand icon passes to toggleDetail; the table
            // starts hidden.
            tblDetails.Attributes["id"] = string.Format("DetailRow_{0}", m_ctr);
            tblDetails.Attributes["style"] = "display: none;";

            TableRow headerRow = new TableRow();

            TableCell labelCell = new TableCell();

            Label lblMemberOf = new Label();

            lblMemberOf.Attributes["id"] = string.Format("MemberOf_Label{0}", this.m_ctr);
            lblMemberOf.Text = Resources.ManagerResources.MemberOf;

            labelCell.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"));
            labelCell.Controls.Add(lblMemberOf);

            headerRow.Cells.Add(labelCell);

            tblDetails.Rows.Add(headerRow);

            TableRow dataRow = new TableRow();

            TableCell dataCell = new TableCell();

            // GROUPS SELECT
            HtmlSelect selGroups = new HtmlSelect();

            selGroups.Attributes["id"] = string.Format("Roles_Select_{0}", m_ctr);
            // Shows five entries at a time. It is bound to plain role-name strings, so each
            // option's text and value are the name itself.
            selGroups.Size = 5;
            selGroups.Attributes["style"] = "width:275px;border-style:none;";
            selGroups.DataSource = GetRolesForUser(m_users[m_ctr].UserName);
            selGroups.DataBind();

            dataCell.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"));

            dataCell.Controls.Add(selGroups);

            dataRow.Cells.Add(dataCell);

            tblDetails.Rows.Add(dataRow);

            cell.Controls.Add(tblDetails);

            row.Cells.Add(cell);

            container.Controls.Add(row);

            #endregion

            // Advanced only after both rows are built, so every id above shares this user's index.
            m_ctr++;
        }

        /// <summary>
        /// Returns the user's roles or groups with any domain prefix removed; a null lookup result
        /// yields an empty list.
        /// </summary>
        private List<string> GetRolesForUser(string userName)
        {
            List<string> roles = new List<string>();
            string[] roleArray = null;

            // Without Windows roles the role provider answers. Otherwise SecurityHelper returns
            // groups for the local machine or, when m_domain is set, for the derived domain.
            if (!m_useWindowsRoles)
                roleArray = this.m_roleProvider.GetRolesForUser(userName);
            else
            {
                string machinename = Environment.MachineName;

                if (m_domain)
                    machinename = SecurityHelper.GetDomainName(Environment.MachineName);

                roleArray = SecurityHelper.GetGroupsForUser(userName, machinename);
            }

            if (roleArray == null)
                return roles;

            string roleString = string.Empty;

            foreach(string role in roleArray)
            {
                // Same stripping as the user name: DOMAIN\Admins becomes Admins.
                roleString = role.Substring((role.IndexOf("\\") + 1));
                roles.Add(roleString);
            }

            return roles;
        }

    }
}
