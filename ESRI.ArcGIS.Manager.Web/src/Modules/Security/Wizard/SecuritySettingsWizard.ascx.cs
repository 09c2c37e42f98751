/*
 * Drives the security settings wizard. On a full render it loads the current settings under
 * impersonation. It then emits them as JSON, together with button client IDs, page header titles
 * and an error message for the client script. When the wizard finishes, FinishWizard parses the
 * posted JSON, adjusts the role and token settings and saves them. It copies the security
 * configuration from the security site to the services, tokens, REST and every security-enabled
 * site, then answers with a success or failure script call. LocationString and its helpers turn
 * provider names into the text shown after a successful save.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Configuration;

using Resources;

using ESRI.ArcGIS.Manager;
using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Security;
using ESRI.ArcGIS.Manager.Security.Controls;
using ESRI.ArcGIS.Manager.Framework.Controls;

public partial class Modules_Security_Wizard_SecuritySettingsWizard : System.Web.UI.UserControl
{
    #region Callback Methods
       protected void Page_PreRender(object sender, EventArgs e)
        {
           if (!Page.IsCallback && !ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
           {
               // The settings object is created before the try block. If Load is denied, the empty
               // catch leaves it as newly constructed, and it is still serialized below.
               WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation();
               SecuritySettings settings = new SecuritySettings();

               try
               {
                   impersonation.Impersonate();
                   settings.Load();
               }
               catch (UnauthorizedAccessException ex)
               {
                   //pass
               }
               finally
               {
                   impersonation.UndoImpersonation();
               }

               // The JSON is inserted at {7} without quotes, so it becomes an object literal in
               // the script rather than a string.
               string securityinfo = settings.ToJSON();

               string clientIdsScriptFormat = @"SecurityWizard.btnLaunchSecuritySettingsWizardClientID = '{0}';
                                         SecurityWizard.btnPreviousClientID = '{1}';
                                         SecurityWizard.btnNextClientID = '{2}';
                                         SecurityWizard.btnFinishClientID = '{3}';
                                         SecurityWizard.btnCancelClientID = '{4}';
                                         SecurityWizard.btnFinishWizardClientID = '{5}';
                                         SecurityWizard.btnLaunchUnAuthorizedDialogClientID = '{6}';
                                         SecurityWizard.SecurityInfo = {7};";
               // The array order must match placeholders {0} to {7}, because each value lands in
               // the SecurityWizard field written beside its placeholder.
               object[] args = new object[8] { btnLaunchSecuritySettingsWizard.ClientID, btnPrevious.ClientID, btnNext.ClientID, btnFinish.ClientID, btnCancel.ClientID, btnFinishWizard.ClientID, btnLaunchUnAuthorizedDialog.ClientID, securityinfo };
               string script = string.Format(clientIdsScriptFormat, args);

               ScriptManager.RegisterStartupScript(this, this.GetType(), "ClientIDs", script, true);


               string headerTitlesScriptFormat = @"SecurityWizard.Page0Header = '{0}';
                                         SecurityWizard.Page1Header = '{1}';
                                         SecurityWizard.Page2Header = '{2}';
                                         SecurityWizard.Page3Header = '{3}';
                                         SecurityWizard.Page4Header = '{4}';
                                         SecurityWizard.Page5Header = '{5}';
                                         SecurityWizard.PageHeader = '{6}';";

               // The order must match Page0Header to PageHeader in headerTitlesScriptFormat. These
               // resource strings go inside single quotes without MakeStringJavascriptSafe, so a
               // quote in a translation would break the script.
               object[] headerTitles = new object[7] { ManagerResources.SecuritySettingsUserStoreHeader, 
                                                ManagerResources.SecurityStoreSQLUsersLabel, 
                                                ManagerResources.SecuritySettingsRoleStoreHeading, 
                                                ManagerResources.SecurityAuthenticationSettingsHeader, 
                                                ManagerResources.SecuritySMTPSettingsHeader, 
                                                ManagerResources.SecurityStoreSQLRolesLabel, 
                                                ManagerResources.SecuritySettingsHeader };

               string headerTitlesScript = string.Format(headerTitlesScriptFormat, headerTitles);

               ScriptManager.RegisterStartupScript(this, this.GetType(), "HeaderTitles", headerTitlesScript, true);

               string errorMessagesScriptFormat = "SecurityWizard.InvalidUser = '{0}';";
               string errorMessagesScript = string.Format(errorMessagesScriptFormat, ManagerResources.InvalidUser);

               ScriptManager.RegisterStartupScript(this, this.GetType(), "ErrorMsgs", errorMessagesScript, true);
           }
        }

        protected void FinishWizard(object sender, EventArgs e)
        {
            string response = "";
            CallbackButton cb = sender as CallbackButton;
            string securityinfo = cb.CallbackArguments["securityinfo"];

            SecuritySettings settings = new SecuritySettings(securityinfo);

            WindowsVistaImpersonation impersonation = new WindowsVistaImpersonation();
            ISite securitySite;

            try
            {
                // The security site is looked up before impersonation starts. It is the source of
                // every CopySecuritySettings call below.
                securitySite = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
                impersonation.Impersonate();

                //if forms auth, and we're using sql server for members, use same database for roles.
                if (settings.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Forms && settings.MembershipSettings.IsSql)
                {
                    // This overwrites whatever role connection and provider name came from the
                    // client.
                    settings.RoleSettings.ConnectionStringInfo = settings.MembershipSettings.ConnectionStringInfo;
                    settings.RoleSettings.Name = "AspNetSqlRoleProvider";
                }

                // The settings are saved before the copies that follow, which all take the
                // security site as their source.
                settings.Save();
                //Save the settings to all of the sites and services
                WebConfigHelper.CopySecuritySettings(securitySite, AGSInstanceUtil.GetWebApplicationForServicesDirectory());
                WebConfigHelper.CopySecuritySettings(securitySite, AGSInstanceUtil.GetWebApplicationForTokensDirectory());
                WebConfigHelper.CopySecuritySettings(securitySite, AGSInstanceUtil.GetWebApplicationForRestDirectory());
                SaveApps(securitySite);

                //Final rules for Tokens enabled true/false:
                //1) If authentication mode = Windows and Role = Xml, then Tokens is false
                //2) If Membership = Sql and Role = Sql, then Tokens is true
                //3) If authentication mode = Forms and Membership = Xml and Role = Sql, then Tokens = true.
                bool recommendedTokens = false;
                // When no branch matches, EnableTokens keeps the posted value and
                // recommendedTokens stays false. For example, Windows authentication with non-SQL
                // membership and SQL roles fails all three tests.
                if (settings.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Windows && !settings.RoleSettings.IsSql)
                {
                    settings.EnableTokens = false;
                    recommendedTokens = true; //Not the best option, but tokens depends on a user store other than windows!
                }
                else if (settings.MembershipSettings.IsSql && settings.RoleSettings.IsSql)
                {
                    settings.EnableTokens = true;
                    recommendedTokens = true;
                }
                else if ((settings.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Forms && !settings.MembershipSettings.IsSql) && settings.RoleSettings.IsSql)
                {
                    settings.EnableTokens = true;
                    recommendedTokens = true;
                }

                //Additional settings that should be copied to other sites
                SecurityHelper.UpdatePasswordPage(settings.SmtpSettings.FromAddress);
                // The token flag is applied only after the security settings have been copied to
                // the sites above.
                SecurityHelper.EnableTokens(settings.EnableTokens);
                
                //preserve token key for tokens site because security should not know about the token key.
                ISite tokensSite = AGSInstanceUtil.GetWebApplicationForTokensDirectory();
                // Token times and the key are read from the tokens site's appSettings and written
                // back through SaveTokenSettings. Only a missing or empty time falls back to
                // "14400" or "1"; the key is passed as read.
                string longTokenTime = WebConfigHelper.GetAppSettingsKeyFromConfig(tokensSite, "LongTokenTime");
                string shortTokenTime = WebConfigHelper.GetAppSettingsKeyFromConfig(tokensSite, "ShortTokenTime");
                string tokenKey = WebConfigHelper.GetAppSettingsKeyFromConfig(tokensSite, "TokenKey");
                if (string.IsNullOrEmpty(longTokenTime)) longTokenTime = "14400";
                if (string.IsNullOrEmpty(shortTokenTime)) shortTokenTime = "1";
                
                SecurityHelper.SaveTokenSettings(longTokenTime.ToString(), shortTokenTime.ToString(), tokenKey, "");

                // Built-in roles are added only for a SQL role store. A failure in
                // AddAnonymousRole is ignored, so the save still reports success.
                if (!settings.RoleSettings.IsSql) settings.RoleSettings.AddBuiltInRoles = false;
                if (settings.RoleSettings.AddBuiltInRoles)
                {
                    try
                    {
                        SecurityHelper.AddAnonymousRole();
                    }
                    catch { }
                }
                // The success reply passes the escaped location text, plus unquoted JavaScript
                // booleans for the token state and for whether the rules above decided it.
                response = string.Format("SecurityWizard.OnSuccessfulSave('{0}', {1}, {2});", Utility.MakeStringJavascriptSafe(LocationString(settings)), settings.EnableTokens ? "true" : "false", recommendedTokens? "true": "false");
            }
            catch (ConfigurationErrorsException ex)
            {
                // Configuration errors are reported with the unauthorized message instead of the
                // exception text.
                string message = Utility.MakeStringJavascriptSafe(ManagerResources.SecurityUnAuthorized);
                response = string.Format("SecurityWizard.OnSaveFail('{0}');", message);
            }
            catch (IndexOutOfRangeException ex)
            {
                // An index error is reported as an invalid database name.
                string message = Utility.MakeStringJavascriptSafe(ManagerResources.InvalidDatabaseName);
                response = string.Format("SecurityWizard.OnSaveFail('{0}');", message);
            }
            catch (Exception ex)
            {
                // Any other exception passes its own message, escaped for a single-quoted script
                // string.
                string message = Utility.MakeStringJavascriptSafe(ex.Message);
                response = string.Format("SecurityWizard.OnSaveFail('{0}');", message);
            }
            finally
            {
                // Runs after success or failure, before the reply is added.
                impersonation.UndoImpersonation();
            }

            // Exactly one script reply is added, whichever path set response.
            cb.CallbackResults.Add(new CallbackResult(null, null, "javascript", response));
        }

        private bool SaveApps(ISite securitySite)
        {
            // Every configured site is visited, but only security-enabled sites receive the copy.
            // An exception from a copy stops the loop and reaches FinishWizard's catch blocks,
            // since the method itself always returns true.
            Site[] sites = SiteConfiguration.GetSites();

            for (int i = 0; i < sites.Length; i++)
            {
                Site site = sites[i];
                if (SecurityHelper.IsSecurityEnabled(site))
                {
                    WebConfigHelper.CopySecuritySettings(securitySite, site);
                }
            }

            return true;
        }

        /// <summary>
        /// Two SQL providers give "SQL Server" followed by the users-and-roles text. A custom
        /// membership "MyProvider" with a Windows role provider gives "MyProvider", then the users
        /// and "and" texts, then "Windows" and the groups text.
        /// </summary>
        public string LocationString(SecuritySettings settings)
        {
            string membershipProviderName = GetMemberProviderName(settings);
            string roleProviderName = GetRoleProviderName(settings);

            if (membershipProviderName == roleProviderName)
            {
                string str = roleProviderName == ManagerResources.Windows ? ManagerResources.UsersAndGroups : ManagerResources.UsersAndRoles;
                return membershipProviderName + ' ' + str;
            }

            string roleStr = roleProviderName + ' ';
            roleStr += roleProviderName == ManagerResources.Windows ? ManagerResources.Groups : ManagerResources.Roles;

            return membershipProviderName + ' ' + ManagerResources.Users + ' ' + ManagerResources.And + ' ' + roleStr;
        }

        private string GetMemberProviderName(SecuritySettings settings)
        {
            string membershipProvider = settings.MembershipSettings.Name;
            string memberProviderName = "";
            // The test is case-insensitive and checks "sql" before "win", so a name containing
            // both maps to SQL Server. Any other name is shown unchanged.
            if (membershipProvider.ToLower().Contains("sql"))
                memberProviderName = ManagerResources.SQLServer;
            else if (membershipProvider.ToLower().Contains("win"))
                memberProviderName = ManagerResources.Windows;
            else
                memberProviderName = membershipProvider;

            return memberProviderName;
        }

        private string GetRoleProviderName(SecuritySettings settings)
        {
            string roleProvider = settings.RoleSettings.Name;
            string roleProviderName = "";
            // Applies the same mapping as for membership, to the role provider name.
            if (roleProvider.ToLower().Contains("sql"))
                roleProviderName = ManagerResources.SQLServer;
            else if (roleProvider.ToLower().Contains("win"))
                roleProviderName = ManagerResources.Windows;
            else
                roleProviderName = roleProvider;

            return roleProviderName;
        }

        public string ProviderName(string providerStr)
        {
            // The input is split on '+' with empty parts dropped, and only the first part is
            // mapped. For example, "SqlProvider+x" gives SQL Server, and "+" alone gives an empty
            // array and returns "".
            string[] arr = providerStr.Split("+".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (arr.Length == 0 || string.IsNullOrEmpty(arr[0])) return "";

            if (arr[0].ToLower().Contains("sql"))
                return ManagerResources.SQLServer;
            else if (arr[0].ToLower().Contains("win"))
                return ManagerResources.Windows;
            else
                return arr[0];
        }
 
    #endregion
}
