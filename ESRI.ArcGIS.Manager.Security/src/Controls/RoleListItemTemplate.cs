/*
 * Builds the table rows that list roles, one role per call. Each role gets a visible row with an
 * expand image and the role name, plus edit and delete controls when roles are not Windows groups.
 * A hidden sibling row under it lists the role's members. Each InstantiateIn call takes the next
 * entry of the role list through the shared counter m_ctr, so calls must arrive once per role and
 * in list order. Members come from the role provider built in the constructor or, for Windows
 * roles, from machine or domain groups through SecurityHelper.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.Security.Controls
{
	/// <summary>
	/// Used to create each role listing row.
	/// </summary>
	public class RoleListItemTemplate : ITemplate
	{
		private List<string> m_roles;
		/// <summary>
		/// Index of the role the next InstantiateIn call renders; it also numbers the element ids,
		/// so "Members_Select_3" belongs to the fourth role in the list.
		/// </summary>
		private int m_ctr = 0;
		private RoleProvider m_roleProvider = null;
		/// <summary>
		/// Read once at construction; it decides both which cells a row gets and where
		/// GetUsersInRole looks up members.
		/// </summary>
		private bool m_useWindowsRoles = SecurityHelper.UseWindowsRoles();
		/// <summary>
		/// Only consulted for Windows roles: true makes member lookup use the machine's domain
		/// instead of the local machine.
		/// </summary>
		private bool m_domain = false;

		public RoleListItemTemplate( List<string> roles, bool domain )
		{
			m_domain = domain;

			// Need the list of roles
			m_roles = roles;	
			m_ctr = 0;
			m_roleProvider = new RoleHelper(AGSInstanceUtil.GetSecurityPhysicalPath(), AGSInstanceUtil.GetSecurityVirtualPath());
		}

		public void InstantiateIn(Control container)
		{
			// Drops any prefix up to the first backslash, so "SRV\Editors" becomes "Editors"; with
			// no backslash IndexOf gives -1 and the whole name is kept.
			string roleName = m_roles[m_ctr].Substring(m_roles[m_ctr].IndexOf("\\") + 1);

			// skip internal roles
			if (roleName == "?" || roleName == "*" || roleName == "@")
			{
				// The counter still advances so the next call reads the next role and ids keep
				// matching list positions; nothing is added to the container.
				m_ctr++;
				return;
			}

			// Create a primary row for the Role
			TableRow row = new TableRow();
			row.Attributes["style"] = "vertical-align:middle;";
			TableCell cell = new TableCell();
			cell.CssClass = "list-item";

			// Expand image cell
			Image img = new Image();
			img.Attributes["id"] = string.Format("RoleList_Image_{0}", m_ctr);
			img.ImageUrl = "~/Framework/images/expand.gif";
			img.Attributes["style"] = "cursor:pointer; vertical-align:middle;";
			// The handler receives the id of the hidden detail table created below
			// ("DetailRow_n"), the element it toggles.
			img.Attributes["onclick"] = string.Format("toggleDetail(this, '{0}')", string.Format("DetailRow_{0}", m_ctr));
			cell.Controls.Add(img);

			// Role Name
			Label lbl = new Label();
			lbl.Attributes["id"] = string.Format("RoleName_Label_{0}", m_ctr);
			lbl.CssClass = "field";
			lbl.Text = System.Web.HttpUtility.HtmlEncode(roleName);
			cell.Controls.Add(lbl);

			row.Cells.Add(cell);


			if (!m_useWindowsRoles)
			{
				cell = new TableCell();
				cell.CssClass = "list-item";
				cell.Attributes["cellpadding"] = "3px";
				HyperLink link = new HyperLink();
				link.Attributes["id"] = string.Format("Edit_HyperLink_{0}", m_ctr);
				link.ImageUrl = "~/Framework/images/edit_16x16.png";
				// The edit link carries the full role name, prefix included, not the trimmed
				// display name.
				link.NavigateUrl = string.Format("~/Modules/Security/Role.aspx?Role={0}", System.Web.HttpUtility.UrlEncode(m_roles[m_ctr]));
				link.ToolTip = Resources.ManagerResources.Edit;
				cell.Controls.Add(link);

				row.Cells.Add(cell);


				// add the remove image
				cell = new TableCell();
				cell.CssClass = "list-item";
				cell.Attributes["cellpadding"] = "3px";
				img = new Image();
				img.Attributes["id"] = string.Format("Delete_Button_{0}", m_ctr);
				img.Attributes["style"] = "cursor:pointer;";
				img.ImageUrl = "~/Framework/images/delete_16x16.png";
				img.ToolTip = Resources.ManagerResources.Delete;
				// The confirm dialog gates the deleteRole call, and the trailing return false
				// cancels the image's default click handling either way.
				img.Attributes["onclick"] = 
					string.Format(
					"if(confirm(\"{0}\")) {{ deleteRole('{1}'); }} return false;",
					Resources.ManagerResources.ConfirmRemoveRole,
					System.Web.HttpUtility.UrlEncode(m_roles[m_ctr]));
					
				cell.Controls.Add(img);

				row.Cells.Add(cell);
			}

			container.Controls.Add(row);

			// Create a sibling row of detailed info for the Role
			row = new TableRow();
			cell = new TableCell();
			// Spans the primary row's cells so the details stretch under the whole role line.
			cell.ColumnSpan = 5;

			// Container table
			Table tbl = new Table();
			tbl.Attributes["id"] = string.Format("DetailRow_{0}", m_ctr);
			// Starts collapsed; only the expand image's toggleDetail call reveals it.
			tbl.Attributes["style"] = "display: none;";

			// Members header
			TableRow tr = new TableRow();
			TableCell td = new TableCell();
			
			lbl = new Label();
			lbl.Attributes["id"] = string.Format("UsersIn_Label{0}", m_ctr);
			lbl.Text = Resources.ManagerResources.Members;

			td.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"));
			td.Controls.Add(lbl);
			tr.Cells.Add(td);
			tbl.Rows.Add(tr);

			// Users in selection list
			tr = new TableRow();
			td = new TableCell();
			System.Web.UI.HtmlControls.HtmlSelect select = new System.Web.UI.HtmlControls.HtmlSelect();
			select.Attributes["id"] = string.Format("Members_Select_{0}", m_ctr);
			select.Size = 5;
			select.Attributes["style"] = "width:275px;border-style:none;";

			select.DataSource = GetUsersInRole(m_roles[m_ctr]);
			select.DataBind();

			td.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;"));
			td.Controls.Add(select);
			tr.Cells.Add(td);
			tbl.Rows.Add(tr);


			cell.Controls.Add(tbl);
			row.Cells.Add(cell);
			container.Controls.Add(row);

			// Advances only after every id for this role is written, so both rows share one index.
			m_ctr++;
		}

		/// <summary>
		/// Gathers member names for the role and strips any "DOMAIN\" prefix from each, so the list
		/// shows bare names as the role label does.
		/// </summary>
		private List<string> GetUsersInRole(string roleName)
		{
			List<string> users = new List<string>();

			string[] userList;
			if (!m_useWindowsRoles)
				userList = m_roleProvider.GetUsersInRole(roleName);
			else
			{
				string domainName = Environment.MachineName;
				// For a domain, the group is looked up on the domain the local machine belongs to,
				// as resolved by SecurityHelper.GetDomainName.
				if( m_domain )
					domainName = SecurityHelper.GetDomainName(Environment.MachineName);

				userList = SecurityHelper.GetUsersInGroup(roleName, domainName);
			}

			foreach (string name in userList)
			{
				string user = name.Substring(name.IndexOf("\\") + 1);
				users.Add(user);
			}

			return users;
		}
	}
}
