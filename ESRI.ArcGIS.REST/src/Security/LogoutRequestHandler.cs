using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.SessionState;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.REST.Security
{
  /// <summary>
  /// Represent a logout request from services directory
  /// </summary>
  internal class LogoutRequestHandler : RequestHandler
  {
    private bool isAdminLogout;

    public LogoutRequestHandler(HttpContext context, bool isAdminLogout)
      : base(context, null)
    {
      this.isAdminLogout = isAdminLogout;

      // Admin logout clears only the admin cookie; a normal logout clears only the token cookies.
      if (IsAdminLogout)
      {
        DeleteAdminCookie();
      }
      else
      {
        DeleteServicesDirectoryCookies();
      }
    }

    /// <summary>
    /// Gets whether handler is handling the REST services directory's "Admin Logout" or
    /// the "Logout" request.
    /// </summary>
    public bool IsAdminLogout
    {
      get
      {
        return isAdminLogout;
      }
    }

    protected override ResponseFormatter GetFormatter()
    {
      return new LogoutHtmlFormatter(this);
    }

    public override bool CanExecute()
    {
      return Errors.Count <= 0;
    }

    /// <summary>
    /// Deletes the cookie used to allow administration.
    /// </summary>
    private void DeleteAdminCookie()
    {
      HttpCookie adminCookie = new HttpCookie("a", "");
      // A new cookie with an expiry in the past makes the browser drop the stored one.
      adminCookie.Expires = DateTime.Now.AddYears(-30);
      Context.Response.Cookies.Add(adminCookie);
    }

    /// <summary>
    /// Deletes the cookies used for caching generated token
    /// </summary>
    private void DeleteServicesDirectoryCookies()
    {
      // Both token cookies are expired; leaving either would keep the cached token.
      HttpCookie cookie = new HttpCookie("agstoken", "");
      cookie.Expires = DateTime.Now.AddYears(-30);
      Context.Response.Cookies.Add(cookie);

      cookie = new HttpCookie("agstoken2", "");
      cookie.Expires = DateTime.Now.AddYears(-30);
      Context.Response.Cookies.Add(cookie);
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      // Logout responses are never cached, so each one reaches the server and resets cookies.
      get { return ResponseCacheMode.NONE; }
    }
  }
}
