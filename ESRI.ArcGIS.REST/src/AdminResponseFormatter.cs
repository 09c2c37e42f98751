/*
 * Renders the HTML admin pages of the REST API. One page shows and toggles the services directory,
 * and the other is an index page linking to the admin operations. Each formatter keeps its typed
 * handler, takes its header text from a resource string and writes admin breadcrumbs. Each body is
 * built from handler state and resource strings, with links rooted at the handler's admin path.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST
{
  internal class AdminSDHtmlFormatter : HtmlFormatter
  {
    private AdminSDRequestHandler handler;

    public AdminSDHtmlFormatter(AdminSDRequestHandler handler) : base(handler)
    {
      this.handler = handler;
    }

    protected override string Header
    {
      get { return GetString("Rest_ServicesDirectoryOptions"); }
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteAdminBreadcrumbs(this.Handler);
    }

    protected override void WriteBody()
    {
      string msg;
      // A null operation means the page is only being viewed. "enable" or "disable", in any letter
      // case, switches the directory before the status is shown.
      if (handler.Operation != null)
      {
        if (handler.Operation.ToLower() == "disable")
          handler.EnableHTMLFormat(false);
        else if (handler.Operation.ToLower() == "enable")
          handler.EnableHTMLFormat(true);
        else
        {
          // Any other operation ends the page with only an error line. The operation text is
          // HTML-encoded because it is echoed into the page.
          msg = string.Format(GetString("Rest_InvalidCacheOperation"), Context.Server.HtmlEncode(handler.Operation));
          WriteBreakingLine(string.Format("{0}", msg));
          return;
        }
      }

      // The status is read after any switch above, so it reflects the operation just requested.
      WriteBreakingLine(string.Format("{0}", (handler.ServicesDirectoryEnabled ? GetString("Rest_ServicesDirectoryIsEnabled") : GetString("Rest_ServicesDirectoryIsDisabled"))));
      WriteBreakingLine();

      // Disable link
      string link = handler.ServicesDirectoryEnabled ? GetString("Rest_DisableServicesDirectory") : GetString("Rest_EnableServicesDirectory");
      // The link offers the opposite of the current state. When the directory is enabled it points
      // to {AdminPath}/sd/disable, and when disabled to {AdminPath}/sd/enable.
      string op = handler.ServicesDirectoryEnabled ? "disable" : "enable";
      WriteBreakingLine(string.Format("<a href=\"{0}/{1}/{2}\">{3}</a>", handler.AdminPath, "sd", op, link));
      WriteBreakingLine();
    }
  }

  internal class AdminHtmlFormatter : HtmlFormatter
  {
    private AdminRequestHandler handler;

    public AdminHtmlFormatter(AdminRequestHandler handler) : base(handler)
    {
      this.handler = handler;
    }

    protected override string Header
    {
      get { return GetString("Rest_RestApiAdmin"); }
    }

    protected override void WriteBreadcrumbs()
    {
      BreadcrumbWriter.WriteAdminBreadcrumbs(this.Handler);
    }

    protected override void WriteBody()
    {
      WriteLine(string.Format("<h3>{0}</h3>", GetString("Rest_OperationsLabel")));
      WriteLine("<ul>");
      // The three entries are the cache, services directory and token pages, each a path segment
      // under the admin path.
      WriteLine(string.Format("<li><a href=\"{0}/cache\">{1}</a></li>", Handler.AdminPath, GetString("Rest_ClearCacheOptions")));
      WriteLine(string.Format("<li><a href=\"{0}/{1}\">{2}</a></li>", Handler.AdminPath, "sd", GetString("Rest_ServicesDirectoryOptions")));
      WriteLine(string.Format("<li><a href=\"{0}/{1}\">{2}</a></li>", Handler.AdminPath, "generateToken", GetString("Rest_GenerateTokenOptions")));
      WriteLine("</ul>");
    }
  }
}
