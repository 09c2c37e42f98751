/*
 * Handles a .kmz upload and reports the outcome to the browser. The file name must have a .kmz
 * extension, and a file with the same name must not already exist in the KML physical directory.
 * The upload is saved after a write-permission demand, under impersonation. In every case where a
 * file was posted, a startup script calling either UploadSuccess or UploadFailure is registered;
 * when no file was posted, nothing is registered.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Security.Permissions;
using System.IO;
using Resources;
using ESRI.ArcGIS.Manager.Framework;


public partial class Modules_Services_ServiceInterfaces_KMLFileUpload : System.Web.UI.Page
{
	protected void btnUpload_Click(object sender, EventArgs e)
	{
		string msgtempl = String.Empty;
		string msg = String.Empty;

		if (this.uploadKMZ.HasFile)
		{
			string strFileName = uploadKMZ.FileName;
			// When validation fails, isFileValid has already put the failure text into msg.
			if (this.isFileValid(strFileName, out msg))
			{
				string webOutputDir = AGSInstanceUtil.GetKMLPhysicalPath();
				
				string strDestinationPath = Path.Combine(webOutputDir, strFileName);

				// Existing files are never overwritten; a name clash reports FileAlreadyExists
				// instead.
				if (!File.Exists(strDestinationPath))
				{
						WindowsVistaImpersonation Impersonation = new WindowsVistaImpersonation();
					
						try
						{
							#region Check for required permissions to save KML file at required path

							FileIOPermission writePermission;

							try
							{
                                // Permission is demanded on the full destination path before
                                // impersonating and saving.
                                writePermission = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.Write, strDestinationPath);
                                writePermission.Demand();
								Impersonation.Impersonate();
								uploadKMZ.SaveAs(strDestinationPath);
								msgtempl = String.Format("UploadSuccess('{0}');", ManagerResources.KmlFileUploadSuccess);
							}
							catch(System.UnauthorizedAccessException)
							{
								msg = Utility.MakeStringJavascriptSafe(String.Format(ManagerResources.InsufficientPrivilegeToAccess, strDestinationPath));
								msgtempl = String.Format("UploadFailure('{0}');",msg);
							}
							catch(System.Security.SecurityException)
							{
								msg = Utility.MakeStringJavascriptSafe(String.Format(ManagerResources.InsufficientPrivilegeToAccess, strDestinationPath));
								msgtempl = String.Format("UploadFailure('{0}');",msg);
							}
								#endregion
							catch (Exception ex)
							{
								// Any other failure is reported with the generic ErrUploadFailed
								// prefix followed by the escaped exception message.
								msg = ManagerResources.ErrUploadFailed + " " + Utility.MakeStringJavascriptSafe(ex.Message);
								msgtempl = String.Format("UploadFailure('{0}');", msg);
							}
						}
						finally
						{
							// Impersonation is undone whether the save succeeded, was refused, or
							// threw.
							Impersonation.UndoImpersonation();
						}
				}
				else
				{
					msgtempl = String.Format("UploadFailure('{0}');", ManagerResources.FileAlreadyExists);
				}
			}
			else
			{
				msgtempl = String.Format("UploadFailure('{0}');", msg);
				
			}
			ScriptManager.RegisterStartupScript(this, GetType(), "UploadStatus", msgtempl, true);
		}
	}

	private bool isFileValid(string fileName, out string message)
	{
		message = String.Empty;
		// The extension comparison ignores case, so a.KMZ passes while a.kml, or a name with no
		// extension, fails.
		if (String.Compare(Path.GetExtension(fileName), ".kmz",true) != 0)
		{
			message = ManagerResources.KMLInvalidkmz;
			return false;
		}
		return true;
	}
}
