/*
 * Lists the .kmz files in the KML physical directory twenty per page, and deletes the links the
 * user selects. On each full request, Page_Load tests whether that directory is writable by
 * creating a throwaway file under impersonation. If access is denied, the popup and the
 * create/delete buttons are switched to an insufficient-privileges panel, and the
 * IsUnauthorizedException flag set there stops Page_PreRender from wiring the delete confirmation.
 * The DeleteKMLFiles and SwitchPageNumber callbacks both finish with RefreshLinksList. That method
 * renders the current page of names as HTML and adds a script that updates KMLLinksUIManager.Links
 * with every name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Resources;
using System.Security.Principal;
using System.Security.Permissions;
using ESRI.ArcGIS.Manager.ServerManager;
using ESRI.ArcGIS.Manager.ServerManager.Controls;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Framework;
using System.IO;
using System.Web.Script.Serialization;
using AjaxControlToolkit;



public partial class Applications_ManageKMLNetworkLinks : ManagerWebPage
{
	private const int pageSize = 20;
	public string ExtenderName = string.Empty;
	/// <summary>
	/// Set by Page_Load and read later in Page_PreRender of the same request; a new page instance
	/// starts with it false.
	/// </summary>
	private bool IsUnauthorizedException = false;

	protected void Page_PreRender(object sender, EventArgs e)
	{
		if (!Page.IsCallback && !ScriptManager1.IsInAsyncPostBack)
		{
			if (!IsUnauthorizedException)
			{
				string script =
					string.Format(@"
                                KMLLinksUIManager.ConfirmDeleteMessage = '{0}';
                                        ", ManagerResources.KmlDeleteConfirm);
				Page.ClientScript.RegisterStartupScript(GetType(), "Startup", script, true);

				// Delete is wired to the confirmation flow only here; when access was denied,
				// Page_Load has already pointed it at the privileges popup.
				cmdDelete.OnClientClick = "KMLLinksUIManager.DeleteSelectedLinks();return false;";
			}
		}
	}

	protected void Page_Load(object sender, EventArgs e)
	{
		// Skipped on partial postbacks, so the write test and button wiring happen only on full
		// requests.
		if (!ScriptManager1.IsInAsyncPostBack)
		{
			#region Check for required permissions

			string outputDir = AGSInstanceUtil.GetKMLPhysicalPath();
			// A new GUID name keeps the probe file from colliding with an existing file.
			Guid guid = Guid.NewGuid();
			string testfile = guid.ToString() + ".dat";
			string testpath = Path.Combine(outputDir, testfile);
			WindowsVistaImpersonation Impersonation = new WindowsVistaImpersonation(false);
			FileStream fs = null;

			try
			{
				Impersonation.Impersonate();
				// The normal popup and button wiring are set before the probe. If the file open is
				// refused, the catch overwrites them with the privileges panel.
				KMLModalPopup.PopupControlID = "UploadKMLFilePanel";
				KMLModalPopup.OkControlID = "btnReturn";
				cmdPublish.OnClientClick = "KMLLinksUIManager.LaunchModalPopup();return false;";
				cmdCreate.OnClientClick = "KMLLinksUIManager.RedirectToCreateKMLLink();return false;";
				// OpenOrCreate with ReadWrite needs write access to the directory; an
				// UnauthorizedAccessException here is what marks the page as unauthorized.
				fs = new FileStream(testpath, FileMode.OpenOrCreate,FileAccess.ReadWrite);
			}
			catch (System.UnauthorizedAccessException)
			{
				IsUnauthorizedException = true;
				KMLModalPopup.PopupControlID = "KMLInsufficientPrivilegesPanel";
				KMLModalPopup.OkControlID = "btnOK";
				cmdDelete.OnClientClick = "KMLLinksUIManager.LaunchModalPopup();return false;";
				cmdCreate.OnClientClick = "KMLLinksUIManager.LaunchModalPopup();return false;";
			}
			finally
			{
				if (fs != null)
				{
					// The stream is closed before the delete below, so the probe file is no longer
					// held open.
					fs.Close();
				}
				Impersonation.UndoImpersonation();

				// Cleanup runs after impersonation is undone, and any error from it is ignored so
				// the page still loads.
				try
				{
					if (File.Exists(testpath))
						File.Delete(testpath); 
				}
				catch (Exception) { }
			}
		#endregion 
		}
	}


	protected void DeleteKMLFiles(object sender, EventArgs args)
	{
		CallbackButton btn = sender as CallbackButton;

		// Convert.ToInt32 turns a missing page number into 0 and throws on text that is not a
		// number.
		int pageNum = Convert.ToInt32(btn.CallbackArguments["pagenum"]);
		string names = btn.CallbackArguments["names"];

		if (!string.IsNullOrEmpty(names))
		{
			// Names arrive comma-separated, and empty entries such as those from a trailing comma
			// are dropped.
			string[] kmlLinks = names.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			string outputDir = AGSInstanceUtil.GetKMLPhysicalPath(); 

			try
			{
				for (int i = 0; i < kmlLinks.Length; i++)
				{
					// A name that contains path parts is skipped without any message.
					if (kmlLinks[i] != Path.GetFileName(kmlLinks[i]))
					{
						continue;
					}
					// For the name Roads, the target is the directory string followed by
					// Roads.kmz; names with no matching file are skipped.
					string filePath = String.Format("{0}{1}.kmz", outputDir, kmlLinks[i]);
					if (File.Exists(filePath))
					{
						#region Check for required permissions to delete file
						WindowsVistaImpersonation Impersonation = new WindowsVistaImpersonation();
						try
						{
							Impersonation.Impersonate();
							File.Delete(filePath);
						}
						catch(System.UnauthorizedAccessException)
						{
							// A refused delete adds an error result and moves on to the next name,
							// so several errors can be returned.
							btn.CallbackResults.Add(GetOperationErrorResult(ManagerResources.KmlErrMsg1));
						}
						finally
						{
							Impersonation.UndoImpersonation();
						}
						#endregion
					}
				}
				
				// The list is refreshed after the loop even if some deletes failed, so the page
				// shows what actually remains.
				btn.CallbackResults.CopyFrom(RefreshLinksList(pageNum));
			}
			catch
			{
				// Any other exception ends the loop, and only the error is returned, without a
				// refreshed list.
				btn.CallbackResults.Add(GetOperationErrorResult(ManagerResources.KmlErrMsg1));
			}
		}
	}

	protected void SwitchPageNumber(object sender, EventArgs args)
	{
		CallbackButton btn = sender as CallbackButton;

		int pageNum = Convert.ToInt32(btn.CallbackArguments["pagenum"]);

		btn.CallbackResults.CopyFrom(RefreshLinksList(pageNum));
	}


	/// <summary>
	/// Reads every .kmz file and rounds the page count up. For example, 45 files gives 45/20 = 2
	/// with remainder 5, so 3 pages; 40 files gives exactly 2; no files gives 0 pages and hides the
	/// paging option.
	/// </summary>
	private CallbackResultCollection RefreshLinksList(int pageNumber)
	{
		string kmlDir = AGSInstanceUtil.GetKMLPhysicalPath();

		CallbackResultCollection callbackColl = new CallbackResultCollection();

		List<string> jsLinks = new List<string>();

		//Populate the List to be passed to the pagination user control 
		DirectoryInfo outputDir = new System.IO.DirectoryInfo(kmlDir);
		FileInfo[] files = outputDir.GetFiles("*.kmz");
		foreach (FileInfo fl in files)
		{
			string kmlLink = System.IO.Path.GetFileNameWithoutExtension(fl.Name);
			jsLinks.Add(kmlLink);
		}

		bool displayPageOption = files.Length > 0;
		int totalFileCount = files.Length;
		int totalPageCount = totalFileCount / pageSize;
		totalPageCount = totalFileCount % pageSize == 0 ? totalPageCount : totalPageCount + 1;

		// The corrected page number is the one used for slicing and is also passed to the header
		// and footer.
		pageNumber = Utility.EnsureCorrectPagination(jsLinks.Count, pageSize, pageNumber);

		List<string> pagedLinks = GetPagedListOfLinks(jsLinks, pageSize, pageNumber);


		Repeater list = new Repeater();
		list.ItemTemplate = new KMLLinkItemTemplate(pagedLinks);
        // Header and footer share the same paging arguments and differ only in the final flag.
        list.HeaderTemplate = new KMLLinkHeaderFooterTemplate(displayPageOption, pageNumber, totalPageCount, pageSize, totalFileCount, true);
        list.FooterTemplate = new KMLLinkHeaderFooterTemplate(displayPageOption, pageNumber, totalPageCount, pageSize, totalFileCount, false);
		list.DataSource = pagedLinks;
		list.DataBind();

		StringWriter writer = new StringWriter();
		HtmlTextWriter htmlWriter = new HtmlTextWriter(writer);
		list.RenderControl(htmlWriter);

		string strList = string.Format(
				@"<table id=""KMLLinksListingLayout"" cellpadding=""0"" cellspacing=""0"" width=""550px"">{0}</table>", writer.ToString());
		 
		writer.Close();

			// The rendered table replaces the inner content of KMLLinksListingPanel on the client.
			callbackColl.Add(
				new CallbackResult(
					KMLLinksListingPanel, "innercontent", strList)
				);

		//Re-populate the jsLinks list to reflect the current update
		JavaScriptSerializer ser = new JavaScriptSerializer();
		// The client receives the full list of names, not just the current page, and any previous
		// operation error is cleared.
		string jsLinksJSON = ser.Serialize(jsLinks);
		string jsScript = string.Format("KMLLinksUIManager.Links = {0};KMLLinksUIManager.ClearOperationError();",
											jsLinksJSON);

		callbackColl.Add(
		   new CallbackResult(null, null, "javascript", jsScript));

		return callbackColl;
	}

	/// <summary>
	/// Copies one slice of the list, with page numbers counted from zero. For 45 links, page 2 has
	/// start 40 and end 60, but stops at 45, giving five names; a page past the end yields an empty
	/// list.
	/// </summary>
	private List<string> GetPagedListOfLinks(List<string> links, int pageSize, int pageNum)
	{
		List<string> pagedList = new List<string>();

		int startIndex = pageNum * pageSize;
		int endIndex = startIndex + pageSize;
		int totalLinks = links.Count;

		for (int i = startIndex; i < endIndex && i < totalLinks; i++)
		{
			pagedList.Add(links[i]);
		}
		return pagedList;

	}

	private CallbackResult GetOperationErrorResult(string message)
	{
		// The message is escaped because it is placed inside single quotes in the generated
		// script.
		message = Utility.MakeStringJavascriptSafe(message);

		string jscript =
			string.Format("KMLLinksUIManager.DisplayOperationError('{0}');", message);

		return new CallbackResult(null, null, "javascript", jscript);
	}
}
