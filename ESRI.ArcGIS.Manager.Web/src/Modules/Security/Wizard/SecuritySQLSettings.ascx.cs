/*
 * Lists the user databases on a SQL Server chosen in the wizard. ConnectServer builds a
 * trusted-security connection from the posted "providerinfo". While impersonating, BindDatabases
 * queries sysdatabases, renders the names into a select element that goes into pnlDatabases, and
 * appends a script call. That call carries the error text, whether any database was found and
 * whether trusted SQL applies. On a full render, the connect button's client ID is published for
 * the client script.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using System.Data.SqlClient;

using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.Framework;

public partial class Modules_Security_Wizard_SecuritySQLSettings : System.Web.UI.UserControl
{
    #region Callback Methods
        protected void Page_PreRender(object sender, EventArgs e)
        {
            if (!Page.IsCallback && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
            {
                string clientIdsScriptFormat = "SecurityWizard.btnConnectServerClientID = '{0}';";
                string script = string.Format(clientIdsScriptFormat, btnConnectServer.ClientID);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", script, true);
            }
        }

        protected void ConnectServer(object sender, EventArgs e)
        {
            CallbackButton cb = sender as CallbackButton;

            string providerinfo = cb.CallbackArguments["providerinfo"];
            ConnectionStringInfo info = new ConnectionStringInfo(providerinfo);
            ConnectionStringInfo dbInfo = new ConnectionStringInfo();
            // Only the name and connection string of the posted info are carried over. The query
            // and the trust check below both use this new object.
            dbInfo.ConnectionStringSettings = new ConnectionStringSettings(info.Name, info.ConnectionString);
            dbInfo.UseTrusted = true; //connect to database using trusted security

            WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation();
            try
            {
                impersonation.Impersonate();
                // The connection is opened inside BindDatabases, so it runs under the impersonated
                // identity.
                cb.CallbackResults.CopyFrom(BindDatabases(dbInfo));
            }
            finally
            {
                impersonation.UndoImpersonation();
            }
        }

        protected CallbackResultCollection BindDatabases(ConnectionStringInfo cs)
        {
            string conStr = cs.ConnectionString;

            HtmlSelect selectCtrl = new HtmlSelect();
            selectCtrl.Attributes["style"] = "width: 165px;";
            selectCtrl.ID = "lstDatabases";
            selectCtrl.Name = "lstDatabases";

            //Bind SQL databases
            string error = "";
            using (SqlConnection sqlCon = new SqlConnection())
            {
                // System databases are excluded and the rest are sorted by name. The name column
                // supplies both the text and the value of each option.
                string sqlquery = "SELECT * FROM sysdatabases WHERE name NOT IN ('master','tempdb','model','msdb') ORDER BY [NAME]";

                sqlCon.ConnectionString = conStr;
                try
                {
                    sqlCon.Open();
                    using (SqlCommand command = new SqlCommand(sqlquery, sqlCon))
                    {
                        // CloseConnection closes the connection along with the reader. The outer
                        // using still disposes the connection if an exception occurs first.
                        using (SqlDataReader dataReader = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            selectCtrl.DataSource = dataReader;
                            selectCtrl.DataTextField = "name";
                            selectCtrl.DataValueField = "name";
                            selectCtrl.DataBind();
                            dataReader.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in connecting, querying or binding is kept as escaped text
                    // instead of being thrown. The markup and the finish call are still sent, with
                    // an empty list.
                    error = Utility.MakeStringJavascriptSafe(ex.Message);
                }
            }

            System.IO.StringWriter writer = new System.IO.StringWriter();
            HtmlTextWriter markupWriter = new HtmlTextWriter(writer);
            // The select is rendered into a string so it can be returned as markup in the callback
            // result rather than added to the page's control tree.
            selectCtrl.RenderControl(markupWriter);

            string markup = writer.ToString();
            writer.Close();

            CallbackResultCollection callbackResults = new CallbackResultCollection();
            callbackResults.Add(new CallbackResult(pnlDatabases, "innercontent", markup));

            int trustSQL = UseTrusted(cs) ? 1 : 0;
            // string.Format writes a null error as an empty string, so the client receives '' when
            // nothing failed. For example, two databases found on a local server yields ('', '1',
            // '1').
            string response = string.Format("SecuritySQLSettings_FinishConnectServer('{0}', '{1}', '{2}');", string.IsNullOrEmpty(error) ? null : error, selectCtrl.Items.Count > 0 ? 1 : 0, trustSQL);

            callbackResults.Add(new CallbackResult(null, null, "javascript", response));

            return callbackResults;

        }

        private bool UseTrusted(ConnectionStringInfo cs)
        {
            // The check is a case-insensitive substring test. A server such as "HOST\SQLExpress"
            // counts as trusted even when it is not local, and any other non-local server returns
            // false.
            if (cs.IsLocal || cs.Server.ToLower().Contains("\\sqlexpress"))
                return true;

            return false;
        }
    #endregion
}
