/*
 * Writes a server error page in HTML whose body is empty and which omits the breadcrumb trail.
 */
namespace ESRI.ArcGIS.REST
{
  internal class ServerErrorHtmlFormatter : HtmlFormatter
  {
    private ServerErrorHandler handler;

    public ServerErrorHtmlFormatter(ServerErrorHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    protected override void WriteBody()
    {
    }

    protected override void WriteBreadcrumbs()
    {
      // no breadcrumbs on the server error page
    }
  }
}
