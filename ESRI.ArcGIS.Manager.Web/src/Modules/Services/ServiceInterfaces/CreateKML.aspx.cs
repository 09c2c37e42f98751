/*
 * Lets a user build a KML network link through a client-side wizard and save it as a .kmz file. On
 * the first request, Page_Load shows either the wizard or a notice, depending on whether any
 * KML-capable services exist. On full page loads, Page_PreRender gives the wizard script the
 * button client IDs and an empty link as JSON. When the wizard finishes, FinishWizard turns the
 * callback arguments into a KMLLink and points its HRef at the chosen service. It then hands the
 * link to CreateKMLNetworkLink, which validates the name and writes the file under impersonation.
 * Any failure is sent back as a KmlWizard.OnFail script; success redirects to the management page.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Permissions;
using System.IO;
using Resources;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;


public partial class Applications_CreateKML : ManagerWebPage
{
	protected override string MenuItemId
	{
		get
		{
			return "ManageKMLNetworkLinks";
		}
	}

	protected override string PageTitle
	{
		get
		{
			return ManagerResources.CreateKMLHeader;
		}
	}

	protected void Page_PreRender(object sender, EventArgs e)
	{
		// Callbacks and partial postbacks skip this, so the client state is set up only on full
		// page requests.
		if (!Page.IsCallback && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
		{
			// A freshly constructed link serialized to JSON gives the wizard its starting values.
			KMLLink kmlLink = new KMLLink();
			string kmlToJson = kmlLink.ToJSON();
			// The client IDs go inside quotes, while placeholder 4 is inserted bare because the
			// JSON is meant to be a JavaScript object literal.
			string script =
				@"KmlWizard.btnNextClientID = '{0}';
                                           KmlWizard.btnPrevClientID = '{1}';
                                           KmlWizard.btnFinishWizardClientID = '{2}';
                                           KmlWizard.btnFinishClientID = '{3}';
                                           KmlWizard.KmlLinkInfo = {4};                                           
                                           ";
			script = string.Format(script, btnNext.ClientID, btnPrevious.ClientID, btnFinishWizard.ClientID, btnFinish.ClientID, kmlToJson);
			
			ScriptManager.RegisterStartupScript(this, GetType(), "ClientIDs", script, true);
		}
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		// The service lookup and the wizard/notice visibility switch run only on the first
		// request, not on postbacks.
		if (!IsPostBack)
		{
			// GetServices is called before HasKmlServices is read, so the check reflects the
			// services just retrieved.
			ServicesAndLayers.GetServices();

			if (!ServicesAndLayers.HasKmlServices)
			{
				divNoServices.Visible = true;
				wizard.Visible = false;
			}
			else
			{
				divNoServices.Visible = false;
				wizard.Visible = true;
			}
		}
	}

	protected void btnCancel_Click(object sender, EventArgs e)
	{
		Response.Redirect("~/Modules/Services/ServiceInterfaces/ManageKMLNetworkLinks.aspx");	
	}

	protected void FinishWizard(object sender, EventArgs e)
	{
		string script = string.Empty;
		
		CallbackButton btn = sender as CallbackButton;

		// The client supplies three callback arguments: the serialized link, the draw option and
		// the service name.
		string kmllink = btn.CallbackArguments["kmllink"];
		string drawOption = btn.CallbackArguments["drawoption"];
		string svcName = btn.CallbackArguments["servicename"];

		KMLLink kmlLink = new KMLLink(kmllink);
		// Any HRef carried in the serialized link is replaced by the URL built from the link's
		// external host name, the service name and the draw option.
		kmlLink.HRef = ServicesAndLayers.GetKmlServiceUrl(kmlLink.ExternalHostName, svcName, drawOption);

		try
		{
			CreateKMLNetworkLink(kmlLink);
		}
		catch (Exception ex)
		{
			// The exception text is escaped before being placed inside the single-quoted OnFail
			// argument; the return skips the redirect so the wizard stays open showing the error.
			string message = Utility.MakeStringJavascriptSafe(ex.Message); 

			string errScript = string.Format("KmlWizard.OnFail('{0}');",message);
			btn.CallbackResults.Add(new CallbackResult(null, null, "javascript", errScript));
			return;
		}
		Response.Redirect("~/Modules/Services/ServiceInterfaces/ManageKMLNetworkLinks.aspx");
	}

	
	
	/// <summary>
	/// Every failure here surfaces as an ApplicationException with a user-facing message, which
	/// FinishWizard turns into an OnFail script. Any other exception from the write also propagates
	/// to that same catch.
	/// </summary>
	private void CreateKMLNetworkLink(KMLLink kmlLink)
	{
		string status = string.Empty;
		if (!ValidateInputs(kmlLink, out status))
		{
			throw new ApplicationException(status);
		}

			// Create KML document.
			string kml = kmlLink.CreateKmlDocument();

			// Create KMZ file from KML doc.
			string kmzVirtualDir = AGSInstanceUtil.GetKMLVirtualPath();
		    string kmzDiskDir = AGSInstanceUtil.GetKMLPhysicalPath();

			// For a link named Roads, the file becomes the KML directory string followed by
			// Roads.kmz; ValidateInputs has already ruled out names carrying path parts.
			string kmzPath = kmzDiskDir + kmlLink.Name + ".kmz";

			#region Check for SecurityPermission - UnManagedCode

			SecurityPermission perm;
			try
			{
				// The unmanaged-code permission is demanded before impersonating, and a refusal
				// becomes the UnManagedCodePrivilege message.
				perm = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
				perm.Demand();
			}
			catch (System.Security.SecurityException)
			{
				throw new ApplicationException(ManagerResources.UnManagedCodePrivilege);
			}
			#endregion

			WindowsVistaImpersonation Impersonation = new WindowsVistaImpersonation();
			try
			{
				#region Check for required permissions to create and write file

				FileIOPermission filePermission;

				try
				{
                    // The write permission on the exact target path is demanded before
                    // impersonating; the KMZ is then written under the impersonated identity.
                    filePermission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Write, kmzPath);
                    filePermission.Demand();
					Impersonation.Impersonate();
					KmzFile kmz = new KmzFile(kmzPath);
					kmz.Kml = kml;
					kmz.WriteFile();
				}
				catch(System.UnauthorizedAccessException)
				{
					string errString = String.Format(ManagerResources.InsufficientPrivilegeToAccess, kmzPath);
					throw new ApplicationException(errString);
				}
				catch(System.Security.SecurityException)
				{
					string errString = String.Format(ManagerResources.InsufficientPrivilegeToAccess, kmzPath);
					throw new ApplicationException(errString);
				}
				#endregion
			}
			finally
			{
				// Runs even when the demand failed before Impersonate was reached, as well as
				// after a successful write.
				Impersonation.UndoImpersonation();
			}
		}

		/// <summary>
		/// Accepts only a non-empty name that equals its own Path.GetFileName, so a name such as
		/// sub\Roads (which reduces to Roads) is rejected. Both failures report the same KmlErrMsg2
		/// text.
		/// </summary>
		private bool ValidateInputs(KMLLink kmlLink, out string status)
		{
			status = string.Empty;

			if (string.IsNullOrEmpty(kmlLink.Name))
			{
				status = ManagerResources.KmlErrMsg2;
				return false;
			}
			if (kmlLink.Name != Path.GetFileName(kmlLink.Name))
			{
				status = ManagerResources.KmlErrMsg2;
				return false;
			}
			return true;
		}
	}
