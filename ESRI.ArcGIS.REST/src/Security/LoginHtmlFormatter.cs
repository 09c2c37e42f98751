/*
 * Renders the HTML login page for both the regular and the admin login. Init validates the handler
 * before the page is written, and WriteBody uses the outcome: when a user name was submitted, a
 * failure message precedes the form. The standard header, help section and breadcrumbs are
 * replaced, and a token service link is shown when one is configured.
 */
namespace ESRI.ArcGIS.REST.Security
{
  class LoginHtmlFormatter : HtmlFormatter
  {
    private LoginRequestHandler handler;

    public LoginHtmlFormatter(LoginRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      base.Init();
      // Validation runs after the base setup and before any writing, so WriteBody sees its result.
      handler.Validate();
    }

    protected override void WriteLoginSection()
    {
      if (!string.IsNullOrEmpty(Handler.RestAppConfig.TokenServiceURL))
      {
        // The link opens in a new tab so the login form stays in place.
        WriteLine(@"<td align=""right"">");
        WriteLine(string.Format(@"<a href=""{0}"" target=""_blank"">{1}</a>", Handler.RestAppConfig.TokenServiceURL, GetString("Rest_GetToken")));
        WriteLine("</td>");
      }
    }

    protected override void WriteHeaderSection()
    {
      // skip the header
    }

    protected override void WriteHelpSection()
    {
      // skip the help section
    }

    protected override string Title
    {
      get 
      {
        if (!handler.IsAdminLogin)
          return GetString("Rest_LoginTitle");

        return GetString("Rest_AdminLoginTitle");
      }
    }

    protected override void WriteBodyStartTag()
    {
      // Puts the cursor in the username field on load; the field name must match the form input
      // below.
      WriteLine("<body onload=\"javascript:document.all.username.focus();\">");
    }

    protected override void WriteBody()
    {
      // write the login form
      if (handler.UserName != null)
      {
        WriteBreakingLine();
        if (handler.IsAdminLogin)
        {
          WriteBreakingLine(GetString("Rest_AdminLoginFailed"));
          WriteBreakingLine(GetString("Rest_InvalidAdminUsernameOrPassword"));
        }
        else if (handler.IsAccountLocked)
          WriteBreakingLine(GetString("Rest_AccountLocked"));
        else
          WriteBreakingLine(GetString("Rest_InvalidUsernameOrPassword"));
      }

      // With no action attribute, the form posts back to the current URL.
      WriteLine("<form method=\"post\">");
      WriteLine(string.Format("<table id=\"{0}\">", handler.IsAdminLogin ? "adminLoginTable" : "loginTable"));
      WriteLine("<tbody>");
      WriteLine(string.Format("<tr><td colspan=\"2\"><b>{0}</b></td></tr>", GetString("Rest_Login")));
      WriteLine("<tr>");
      // The submitted user name is refilled HTML-encoded, and the password field is never
      // prefilled.
      WriteLine(string.Format("<td>{0}</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", GetString("Rest_UserName"), "username", Context.Server.HtmlEncode(handler.UserName)));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td>{0}</td><td><input type=\"password\" name=\"{1}\" /></td>", GetString("Rest_Password"), "password"));
      WriteLine("</tr>");
      WriteLine("<tr>");
      WriteLine(string.Format("<td colspan=\"2\"><input type=\"submit\" value='{0}' /></td>", GetString("Rest_Login")));
      WriteLine("</tr>");
      WriteLine("</tbody>");
      WriteLine("</table>");
      // The redirect target is carried through the post in a hidden field, encoded because it is
      // placed in an attribute value.
      WriteLine(string.Format("<input type=\"hidden\" name=\"{0}\" value=\"{1}\" />", "redirect", Context.Server.HtmlEncode(handler.RedirectUrl)));
      WriteLine("</form>");
    }

    protected override void WriteBreadcrumbs()
    {
      // The breadcrumb area shows only the page title.
      Write(this.Title);
    }
  }
}
