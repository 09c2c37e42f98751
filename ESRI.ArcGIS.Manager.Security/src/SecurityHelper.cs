/*
 * Static helpers behind the security pages. They toggle security and token requirements across the
 * services, REST and token web applications, and rewrite values inside the token and password
 * pages on disk. They also read users and groups through the WinNT directory provider. Token
 * settings flow through SaveTokenSettings, which fills in defaults, writes the same four keys to
 * all three sites and then patches the token page. Token keys draw on one static cryptographic
 * generator, and the ISecurityHelper members forward to the static methods of the same name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.UI;

using ESRI.ArcGIS.Manager.Framework;
using ESRI.ArcGIS.Manager.Framework.Controls;
using ESRI.ArcGIS.Manager.ServerManager;

namespace ESRI.ArcGIS.Manager.Security
{
	public class SecurityHelper : ISecurityHelper
	{
		/// <summary>
		/// A single static generator feeds every NextRandom call.
		/// </summary>
		private static readonly RNGCryptoServiceProvider s_rng = new RNGCryptoServiceProvider();

		public SecurityHelper()
		{
		}

		#region Control & UI DataBinding

		/// <summary>
		/// Renders the control's current markup into a string and returns it wrapped with the
		/// control in a CallbackResult tagged "content".
		/// </summary>
		public static CallbackResult RefreshControlHtml(Control control)
		{
			StringWriter output = new StringWriter();
			HtmlTextWriter writer = new HtmlTextWriter(output);
			control.RenderControl(writer);
			string html = output.ToString();
			output.Close();
			return new CallbackResult(control, "content", html);
		}

		#endregion

		public static bool IsRoleManagerEnabled()
		{
			ISite site = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
			return WebConfigHelper.IsRoleManagerEnabled(site);
		}

		#region Role/Security Panel Methods

		public static void EnableSecurity(bool enableSecurity)
		{

			// The cast requires the returned server manager to implement IPermissionsManager;
			// otherwise it throws InvalidCastException before anything changes.
			IPermissionsManager mgr = (IPermissionsManager)ServerManagerFactory.GetArcGISServerManager();
			mgr.EnableSecurity(enableSecurity);

			// next, restart the services and rest sites to force change in security
			WebConfigHelper.RestartSite(AGSInstanceUtil.GetWebApplicationForServicesDirectory());
			WebConfigHelper.RestartSite(AGSInstanceUtil.GetWebApplicationForRestDirectory());
		}

		/// <summary>
		/// Ensures the three internal role names "?", "*" and "@" exist; these are the names
		/// RoleListItemTemplate hides from the role list.
		/// </summary>
		public static void AddAnonymousRole()
		{
			// add anonymous role
			string securityPhysicalPath = AGSInstanceUtil.GetSecurityPhysicalPath();
			string securityVirtualPath = AGSInstanceUtil.GetSecurityVirtualPath();
			RoleHelper roleHelper = new RoleHelper(securityPhysicalPath, securityVirtualPath);

			// Each role gets its own try, so a failure on one still lets the others be attempted;
			// errors are swallowed and the method returns normally.
			try
			{
				if (!roleHelper.RoleExists("?"))
					roleHelper.CreateRole("?");
			}
			catch { }

			try
			{
				if (!roleHelper.RoleExists("*"))
					roleHelper.CreateRole("*");
			}
			catch { }

			try
			{
				if (!roleHelper.RoleExists("@"))
					roleHelper.CreateRole("@");
			}
			catch { }
		}
		#endregion

		#region Token Helper Methods

		public static string GetHostHeader(HttpContext ctx, bool isSecure)
		{
			// look in self-web to determine http port
			ISite selfSite = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
			// Starting value for plain HTTP; only the non-secure branch can keep it, since the
			// secure branch replaces it with the SSLPort setting.
			string port = ctx.Request.ServerVariables["SERVER_PORT"];

			// Get the port number
			if(! isSecure)
			{
				string httpPort = WebConfigHelper.GetAppSettingsKeyFromConfig(selfSite, "HttpPort");
				// A configured HttpPort overrides the request's port; the postfix then becomes
				// empty for 80 or 443 and is ":" plus the port otherwise, so 8399 gives ":8399".
				if( !string.IsNullOrEmpty(httpPort) )
					port = httpPort;

				// Construct the port postfix
				if (port != null && port != "80" && port != "443")
					port = ":" + port;
				else
					port = "";
			}
			else
			{
				// An unset SSLPort or 443 yields no postfix; any other value is appended, so 6443
				// gives ":6443".
				port = WebConfigHelper.GetAppSettingsKeyFromConfig(selfSite, "SSLPort");

				// Construct the port postfix
				if (port != null && port != "443")
					port = ":" + port;
				else
					port = "";
			}

			// The default host is the machine's DNS name plus the postfix, kept when no header
			// below applies.
			string hostHeader = Dns.GetHostName() + port;

			// Web Adaptor support
			if (!ctx.Request.IsLocal)
			{
				// Remote requests prefer X-Forwarded-Host, then Host, each followed by the same
				// port postfix.
				if (ctx.Request.Headers["X-Forwarded-Host"] != null)
					hostHeader = ctx.Request.Headers["X-Forwarded-Host"] + port;
				else if (ctx.Request.Headers["Host"] != null)
					hostHeader = ctx.Request.Headers["Host"] + port;
			}
			else
			{
				// Requests to localhost or 127.0.0.1 are not forwarded by web adaptor.
				if (!(ctx.Request.Url.Host.Contains("localhost") || ctx.Request.Url.Host.Contains("127.0.0.1")))
				{
					if (ctx.Request.Headers["X-Forwarded-Host"] != null)
						hostHeader = ctx.Request.Headers["X-Forwarded-Host"] + port;
					else if (ctx.Request.Headers["Host"] != null)
						hostHeader = ctx.Request.Headers["Host"] + port;
				}
			}

			return hostHeader;
		}

		public static string[] GetGroups(string domainName)
		{
			return GetDSObjects("Group", domainName);
		}

		public static string[] GetUsers(string domainName)
		{
			return GetDSObjects("User", domainName);
		}

		/// <summary>
		/// Lists the direct children of a WinNT container whose schema class equals type exactly,
		/// such as "User" or "Group", and returns each as "Parent\Name".
		/// </summary>
		public static string[] GetDSObjects(string type, string domainName)
		{
			DirectoryEntry entry = new DirectoryEntry();
			entry.Path = "WinNT://" + domainName;

			List<string> users = new List<string>();
			foreach (DirectoryEntry child in entry.Children)
				if (child.SchemaClassName == type)
					users.Add(child.Parent.Name + "\\" + child.Name);

			string[] ret = new string[users.Count];
			users.CopyTo(ret);
			return ret;
		}

		public static string[] GetUsersInGroup(string groupName, string domainName)
		{
			// The "DOMAIN\" prefix is removed because the lookup below searches by bare name
			// inside the given container.
			string roleName = groupName.Substring(groupName.IndexOf("\\") + 1);
			DirectoryEntry root = new DirectoryEntry();
			root.Path = string.Format("WinNT://{0}", domainName);
		
			DirectoryEntry role = root.Children.Find(roleName, "group");
			// Calls the ADSI "members" method on the group; each returned object is wrapped in a
			// DirectoryEntry to read its name, which carries no domain prefix.
			object members = role.Invoke("members", null);

			List<string> users = new List<string>();
			foreach (object member in (IEnumerable)members)
			{
				DirectoryEntry x = new DirectoryEntry(member);
				users.Add(x.Name);
			}

			string[] ret = new string[users.Count];
			users.CopyTo(ret);
			return ret;
		}

		public static string[] GetGroupsForUser(string userName, string domainName)
		{
			string roleName = userName.Substring(userName.IndexOf("\\") + 1);
			DirectoryEntry root = new DirectoryEntry();
			root.Path = string.Format("WinNT://{0}", domainName);

			DirectoryEntry role = root.Children.Find(roleName, "user");
			// Same steps as GetUsersInGroup, but it asks the user object for its "groups".
			object members = role.Invoke("groups", null);

			List<string> users = new List<string>();
			foreach (object member in (IEnumerable)members)
			{
				DirectoryEntry x = new DirectoryEntry(member);
				users.Add(x.Name);
			}

			string[] ret = new string[users.Count];
			users.CopyTo(ret);
			return ret;
		}

		/// <summary>
		/// Returns the name of the WinNT parent of the machine entry, falling back to the machine
		/// name itself when there is no parent or its name is empty.
		/// </summary>
		public static string GetDomainName(string machineName)
		{
			string domainName = machineName;
			DirectoryEntry entry = new DirectoryEntry();
			entry.Path = "WinNT://" + machineName;
			try
			{
				if (entry.Parent != null && !string.IsNullOrEmpty(entry.Parent.Name))
					domainName = entry.Parent.Name;
			}
			catch (UriFormatException)
			{
				// No WinNT provider (Mono's directory services speak LDAP only): no domain.
			}

			return domainName;
		}

		/// <summary>
		/// Writes RequireToken to all three sites first, then re-saves the current token settings
		/// through SaveTokenSettings, so empty values get defaults and a key.
		/// </summary>
		public static void EnableTokens(bool enableTokens)
		{
			// Get the token-related sites
			ISite siteServices = AGSInstanceUtil.GetWebApplicationForServicesDirectory();
			ISite siteRest = AGSInstanceUtil.GetWebApplicationForRestDirectory();
			ISite siteTokens = AGSInstanceUtil.GetWebApplicationForTokensDirectory();

			// turn token flag on/off
			WebConfigHelper.SetAppSettingsKeyInConfig(siteServices, "RequireToken", Convert.ToString(enableTokens));
			WebConfigHelper.SetAppSettingsKeyInConfig(siteTokens, "RequireToken", Convert.ToString(enableTokens));
			WebConfigHelper.SetAppSettingsKeyInConfig(siteRest, "RequireToken", Convert.ToString(enableTokens));

			// generate some default tokens if the token key is empty
			string longTok = WebConfigHelper.GetAppSettingsKeyFromConfig(siteTokens, "LongTokenTime");
			string shortTok = WebConfigHelper.GetAppSettingsKeyFromConfig(siteTokens, "ShortTokenTime");
			string tokenKey = WebConfigHelper.GetAppSettingsKeyFromConfig(siteTokens, "TokenKey");
			string tokenServiceUrl = WebConfigHelper.GetAppSettingsKeyFromConfig(siteTokens, "TokenServiceURL");

			// Token support is inherently "lock-step", by updating the token application
			// we also update the other two.
			SaveTokenSettings(longTok, shortTok, tokenKey, tokenServiceUrl);
		}

		public static void SaveTokenSettings(string longTokenTime, string shortTokenTime, string tokenKey, string url)
		{
			ISite siteServices = AGSInstanceUtil.GetWebApplicationForServicesDirectory();
			ISite siteRest = AGSInstanceUtil.GetWebApplicationForRestDirectory();
			ISite siteTokens = AGSInstanceUtil.GetWebApplicationForTokensDirectory();
			// SSL is assumed unless RequireSSL reads "false" in any casing.
			bool ssl = WebConfigHelper.GetAppSettingsKeyFromConfig(siteTokens, "RequireSSL").ToLower() != "false";
			string tokenUrl;

			if (!string.IsNullOrEmpty(url))
			{
				if (ssl && !url.Contains("https://"))
					url = url.Replace("http://", "https://");

				tokenUrl = url;
			}
			else
			{
				string httpProtocol = "https://";
				if (!ssl) httpProtocol = "http://";

				// Without a URL, one is built from the protocol, the host header for the current
				// request (so HttpContext.Current must exist here) and the tokens virtual path.
				tokenUrl = string.Format("{0}{1}{2}", httpProtocol, GetHostHeader(HttpContext.Current, ssl), AGSInstanceUtil.GetTokensVirtualPath());
			}

			// Defaults: a fresh random key, 14400 for the long lifetime and 60 for the short one.
			if (string.IsNullOrEmpty(tokenKey)) tokenKey = GenerateTokenKey();
			if (string.IsNullOrEmpty(longTokenTime)) longTokenTime = "14400";
			if (string.IsNullOrEmpty(shortTokenTime)) shortTokenTime = "60";


            // find the old values
			string oldLongTok = WebConfigHelper.GetAppSettingsKeyFromConfig(siteTokens, "LongTokenTime");

			// save to proper locations
			WebConfigHelper.SetAppSettingsKeyInConfig(siteServices, "ShortTokenTime", shortTokenTime);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteServices, "LongTokenTime", longTokenTime);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteServices, "TokenServiceURL", tokenUrl);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteServices, "TokenKey", tokenKey);

			// The token site's old long lifetime was read before this write replaced it, which is
			// why it is fetched ahead of all the saves.
			WebConfigHelper.SetAppSettingsKeyInConfig(siteTokens, "ShortTokenTime", shortTokenTime);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteTokens, "LongTokenTime", longTokenTime);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteTokens, "TokenServiceURL", tokenUrl);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteTokens, "TokenKey", tokenKey);

			WebConfigHelper.SetAppSettingsKeyInConfig(siteRest, "ShortTokenTime", shortTokenTime);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteRest, "LongTokenTime", longTokenTime);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteRest, "TokenServiceURL", tokenUrl);
			WebConfigHelper.SetAppSettingsKeyInConfig(siteRest, "TokenKey", tokenKey);

			// Patches the token page with the new long lifetime once all three sites hold it.
			UpdateTokenPage(oldLongTok, longTokenTime);
		}

		public static bool IsWindowsAuth()
		{
			ISite site = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
			return WebConfigHelper.IsWindowsAuth(site);
		}

		public static bool IsActiveDirectoryProvider()
		{
			ISite site = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
			return WebConfigHelper.IsActiveDirectoryProvider(site);
		}

		public static bool UseWindowsRoles()
		{
			ISite site = AGSInstanceUtil.GetWebApplicationForSecurityDirectory();
			return WebConfigHelper.UseWindowsRoles(site);
		}

		public static void UpdateTokenPage(string oldTokenTime, string newTokenTime)
		{
			// The page name is appended directly, so PhysicalPath must end with a path separator.
			string tokenPage = AGSInstanceUtil.GetWebApplicationForTokensDirectory().PhysicalPath;
			tokenPage += "gettoken.html";

			SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			// Both demands throw SecurityException, before the file is touched, if the calling
			// code lacks unmanaged-code rights or write access to the page.
			sp.Demand();

			FileIOPermission fp = new FileIOPermission(FileIOPermissionAccess.Write, tokenPage);
			fp.Demand();

			// if no such file, abandon
			if (!File.Exists(tokenPage)) return;

			// read file into string
			TextReader reader = new StreamReader(tokenPage);
			string pageText;
			// The whole page is read and the reader closed before the same file is reopened for
			// writing.
			try { pageText = reader.ReadToEnd(); }
			finally { if (reader != null) reader.Dispose(); }

			// create regex
			string s = "var TOKEN_EXPIRATION_TIME = ";
			string pattern = string.Format("({0}{1})", s, "\".*?\";");
			// Serializing gives a quoted JavaScript string literal, so 14400 becomes "14400" with
			// its quotes, and any quotes inside the value are escaped.
			string tokenTimeLiteral = new JavaScriptSerializer().Serialize(newTokenTime ?? "");
			// "$" is doubled because Regex.Replace treats it as a substitution marker in
			// replacement text.
			string replace = string.Format("{0}{1};", s, tokenTimeLiteral.Replace("$", "$$"));

			// The lazy pattern stops at the first closing quote followed by ";", and every such
			// assignment in the page is rewritten, for example to var TOKEN_EXPIRATION_TIME =
			// "14400";.
			Regex r = new Regex(pattern);
			pageText = r.Replace(pageText, replace);

			// Overwrites the page in UTF-8 rather than appending.
			TextWriter writer = new StreamWriter(tokenPage, false, System.Text.Encoding.UTF8);
			try
			{
				writer.Write(pageText);
				writer.Flush();
			}
			finally { if (writer != null) writer.Dispose(); }
		}
		#endregion

		#region EmailSettings Helper

		/// <summary>
		/// Writes the sender address into the password page, in both a MailDefinition-From
		/// attribute and a plain From attribute.
		/// </summary>
		public static void UpdatePasswordPage(string fromEmailAddress)
		{
			string passwordPage = AGSInstanceUtil.GetWebApplicationForSecurityDirectory().PhysicalPath;
			passwordPage += "passwordmanager.aspx";

			SecurityPermission sp = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			sp.Demand();

			FileIOPermission fp = new FileIOPermission(FileIOPermissionAccess.Write, passwordPage);
			fp.Demand();

			// if no such file, abandon
			if (!File.Exists(passwordPage)) return;

			// read file into string
			TextReader reader = new StreamReader(passwordPage);
			string pageText;
			try { pageText = reader.ReadToEnd(); }
			finally { if (reader != null) reader.Dispose(); }

			// create regex
			string s = "MailDefinition-From=";
			string pattern = string.Format("({0}{1})", s, "\".*?\"");
			// Attribute-encoded once and reused by both replacements, with "$" doubled for
			// Regex.Replace.
			string encodedAddress = HttpUtility.HtmlAttributeEncode(fromEmailAddress ?? "").Replace("$", "$$");
			string replace = string.Format("{0}\"{1}\"", s, encodedAddress);

			Regex r = new Regex(pattern);
			pageText = r.Replace(pageText, replace);

			// create regex
			s = " From=";
			// The leading space keeps this pattern from matching inside "MailDefinition-From=",
			// where "From" follows a hyphen.
			pattern = string.Format("({0}{1})", s, "\".*?\"");
			replace = string.Format("{0}\"{1}\"", s, encodedAddress);

			r = new Regex(pattern);
			pageText = r.Replace(pageText, replace);

			TextWriter writer = new StreamWriter(passwordPage, false, System.Text.Encoding.UTF8);
			try
			{
				writer.Write(pageText);
				writer.Flush();
			}
			finally { if (writer != null) writer.Dispose(); }
		}
		#endregion

		/// <summary>
		/// Invokes the non-public GetConnection method of System.Web's SqlConnectionHelper, found
		/// by reflection, with the connection string. Any exception, including one from a missing
		/// type, returns false; otherwise the result stays true.
		/// </summary>
		public static bool TestConnection(string connection)
		{
			bool b = true;
			try
			{
				Type sqlConnectionHelper = typeof(HttpApplication).Assembly.GetType("System.Web.DataAccess.SqlConnectionHelper");
				MethodInfo method = sqlConnectionHelper.GetMethod("GetConnection", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				if (method != null)
					method.Invoke(null, new object[] { connection, false });
			}
			catch { b = false; }

			return b;
		}

		/// <summary>
		/// Twelve lowercase letters, a number from 1000 to 9998, then twelve uppercase letters, e.g.
		/// "qzxaplmnbvcr4821KDHWQTYUIOPZ".
		/// </summary>
		public static string GenerateTokenKey()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(RandomString(12, true));
			sb.Append(RandomNumber(1000, 9999));
			sb.Append(RandomString(12, false));
			return sb.ToString();
		}

		private static int NextRandom(int maxExclusive)
		{
			// A non-positive bound returns 0 instead of reaching the modulo.
			if (maxExclusive <= 0) return 0;
			byte[] buffer = new byte[4];
			s_rng.GetBytes(buffer);
			uint value = BitConverter.ToUInt32(buffer, 0);
			// Four random bytes read as an unsigned value and reduced to the range 0 to
			// maxExclusive-1.
			return (int)(value % (uint)maxExclusive);
		}

		private static int RandomNumber(int min, int max)
		{
			if (max <= min) return min;
			// The result lies between min and max-1, so RandomNumber(1000, 9999) yields 1000 to
			// 9998.
			return min + NextRandom(max - min);
		}

		private static string RandomString(int size, bool lowerCase)
		{
			StringBuilder builder = new StringBuilder();
			char ch;
			for (int i = 0; i < size; i++)
			{
				// 65 is 'A', so offsets 0 to 25 give 'A' to 'Z'; lowercase comes from lowering the
				// whole string afterwards.
				ch = Convert.ToChar(65 + NextRandom(26));
				builder.Append(ch);
			}
			if (lowerCase) return builder.ToString().ToLower();

			return builder.ToString();
		}

		#region ISecurityHelper Members

		/// <summary>
		/// Security counts as enabled when the site's role manager is enabled.
		/// </summary>
		public static bool IsSecurityEnabled(ISite site)
		{
			return WebConfigHelper.IsRoleManagerEnabled(site);
		}

		public static bool HasPermissions(ISite site)
		{
			return WebConfigHelper.HasPermissions(site);
		}

		/// <summary>
		/// The explicit interface members forward to the statics, so callers holding an
		/// ISecurityHelper get the same checks.
		/// </summary>
		bool ISecurityHelper.IsSecurityEnabled(ISite site)
		{
			return IsSecurityEnabled(site);
		}

		bool ISecurityHelper.HasPermissions(ISite site)
		{
			return HasPermissions(site);
		}

		#endregion
	}
}
