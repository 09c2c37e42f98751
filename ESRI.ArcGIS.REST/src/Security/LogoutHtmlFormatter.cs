/*
 * Renders the page shown after logging out: a success message and a link to log in again through
 * the admin or regular login path. After an admin logout, a second link leads to the services
 * explorer. As on the login page, the header and help are skipped, breadcrumbs show only the
 * title, and a token service link appears when one is configured.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.Security
{
  class LogoutHtmlFormatter : HtmlFormatter
  {
    private LogoutRequestHandler handler;

    public LogoutHtmlFormatter(LogoutRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteLoginSection()
    {
      if (!string.IsNullOrEmpty(Handler.RestAppConfig.TokenServiceURL))
      {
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
        if (!handler.IsAdminLogout)
          return GetString("Rest_LogoutTitle");

        return GetString("Rest_AdminLogoutTitle");
      }
    }

    protected override void WriteBody()
    {
      // write the logout message
      WriteBreakingLine();
      WriteBreakingLine(GetString("Rest_LogoutSuccessful"));
      WriteBreakingLine();
      // The login link follows the kind of logout, so an admin logs in again through the admin
      // login path.
      WriteLine(string.Format("<b><a href=\"{0}\">{1}</a></b>", handler.IsAdminLogout ? handler.AdminLoginPath : handler.LoginPath, GetString("Rest_LoginAgain")));

      if (handler.IsAdminLogout)
      {
        // Separates the two links, which appear together only for admin logouts.
        WriteBreakingLine(@"<br/>");
        WriteLine(string.Format("<b><a href=\"{0}\">{1}</a></b>", handler.ServicesApplicationPath, GetString("Rest_GoToServicesExplorer")));
      }
    }

    protected override void WriteBreadcrumbs()
    {
      Write(this.Title);
    }
  }
}
