/*
 * Issues admin tokens after checking Windows credentials. When config requires SSL, a plain-HTTP
 * request gets an https RedirectUrl and nothing else is initialized. Otherwise query parameters
 * fill in the user, password, client kind, referer, ip and expiration, and problems are collected
 * in Errors. Reading TokenString calls GenerateToken on first use, which builds the client id,
 * verifies the admin user and logon, creates the AdminToken and caches its string.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.REST.Security;

namespace ESRI.ArcGIS.REST
{
  class GenerateTokenRequestHandler : RequestHandler
  {
    string             inExpirationString = null;
    string             username = null;
    string             password = null;
    string             clientType = null;
    string             clientID = null;
    /// <summary>
    /// Minutes of validity used when no expiration parameter arrives.
    /// </summary>
    long               expirationTimeInMinutes = Convert.ToInt64(ExpirationPeriod.Default);
    string             referer = null;
    string             ip = null;
    string             operation;
    long               expirationSinceEpoch;
    AdminToken         token;
    private string _tokenString;


    public GenerateTokenRequestHandler(HttpContext context, string operation) : base (context, null)
    {
      if (RestConfig.UseSslForLoginAndAdmin && context.Request.Url.Scheme != "https")
      {
        string host = RestUtils.GetHost(context);
        int index = host.IndexOf(':');
        if (index > 0)
        {
          host = host.Substring(0, index);
        }
        if (RestConfig.SslPort != 443)
        {
          host = String.Format("{0}:{1}", host, RestConfig.SslPort);
        }
        RedirectUrl = String.Format("https://{0}{1}", host, context.Request.Url.PathAndQuery);
        // Returning here leaves operation and clientType null; the redirect replaces normal
        // processing.
        return;
      }
      this.operation = operation;
      this.clientType = "referer";
    }

    public override bool CanExecute()
    {
      return Errors.Count <= 0;
    }

    public string InExpirationString
    {
      get
      {
        return inExpirationString;
      }
    }

    public string UserName
    {
      get
      {
        return username;
      }
    }

    public string Password
    {
      get
      {
        return password;
      }
    }

    public string IP
    {
      get
      {
        return ip;
      }
    }

    public string ClientType
    {
      get
      {
        return clientType;
      }
    }

    public string Referer
    {
      get
      {
        return referer;
      }
    }

    public long Expiration
    {
      get
      {
        // Computed lazily only when no expiration parameter was given. For example, the default
        // minutes times 60,000 is added to the current UTC milliseconds.
        if (inExpirationString == null && expirationSinceEpoch == 0)
        {
          expirationSinceEpoch = Convert.ToInt64(RestUtils.ToMillisecondsSinceEpochUTC(DateTime.Now.ToUniversalTime()) + (expirationTimeInMinutes * 60 * 1000));
        }
        return expirationSinceEpoch;
      }
    }

    public override string HelpPage
    {
      get
      {
        return RestConfig.Help.AdminHelp.GenerateTokenUrl;
      }
    }

    protected override ResponseFormatter GetFormatter()
    {
      if (Format == "html")
      {
        return new GenerateTokenHtmlFormatter(this);
      }
      if (Format == "json")
      {
        return new GenerateTokenJsonFormatter(this);
      }
      // default to html for compatibility
      return new GenerateTokenHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      // Parameter names match case-insensitively, but SetClient compares values case-sensitively.
      if (String.Compare(name, "username", true) == 0)
      {
        SetUsername(value);
      }
      else if (String.Compare(name, "password", true) == 0)
      {
        SetPassword(value);
      }
      else if (String.Compare(name, "client", true) == 0)
      {
        SetClient(value);
      }
      else if (String.Compare(name, "referer", true) == 0)
      {
        referer = value;
      }
      else if (String.Compare(name, "ip", true) == 0)
      {
        ip = value;
      }
      else if (String.Compare(name, "expiration", true) == 0)
      {
        SetExpiration(value);
      }
      else
      {
        base.ProcessQueryParameter(name, value);
      }
    }

    void SetUsername(string value)
    {
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "username"));
        return;
      }
      username = value;
    }

    void SetPassword(string value)
    {
      if (String.IsNullOrEmpty(value))
      {
        Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "password"));
        return;
      }
      password = value;
    }

    void SetClient(string value)
    {
      // Empty or unrecognised values, including "IP", fall back to "referer". Only the exact
      // strings "ip", "referer" and "requestip" are kept.
      if (String.IsNullOrEmpty(value) || ((value != "ip") && (value != "referer") && (value != "requestip")))
      {
        clientType = "referer";
      }
      if ((value == "ip") || (value == "referer") || (value == "requestip"))
      {
        clientType = value;
      }
    }

    /// <summary>
    /// The client id gets a prefix, "ip." or "ref.", so the two kinds never collide. "requestip"
    /// uses the caller's own address and needs no parameter.
    /// </summary>
    void UpdateParameters()
    {
      if (clientType == "ip")
      {
        if (String.IsNullOrEmpty(ip))
        {
          Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "ip"));
        }
        else
        {
          this.clientID = "ip." + ip;
        }
      }
      else if (clientType == "referer")
      {
        if (String.IsNullOrEmpty(referer))
        {
          Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "referer"));
        }
        else
        {
          this.clientID = "ref." + referer;
        }
      }
      else if (clientType == "requestip")
      {
        this.clientID = "ip." + HttpContext.Current.Request.UserHostAddress;
      }

    }

    void SetExpiration(string value)
    {
      // The raw string is kept even when parsing fails, so the Expiration getter will not
      // substitute the default.
      inExpirationString = value;
      // On failure TryParse sets the minutes to 0, and the added error later stops token
      // generation.
      if (!Int64.TryParse(value, out expirationTimeInMinutes))
      {
        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "expiration"));
        return;
      }

      double expiration = RestUtils.ToMillisecondsSinceEpochUTC(DateTime.Now.ToUniversalTime()) + (expirationTimeInMinutes * 60 * 1000);

      expirationSinceEpoch = Convert.ToInt64(expiration);
    }

    string GenerateToken()
    {
      UpdateParameters();

        // Authentication runs only for an admin user because of short-circuiting. The error count
        // is checked afterwards, so earlier parameter errors also block the token.
        if (!AdminToken.IsAdminToken(username) || !AuthenticateUser())
        {
            Errors.Add(GetString("Rest_InvalidUsernameOrPassword"));
        }

        if (Errors.Count != 0)
      {
        return null;
      }

      // username may by now be machine-qualified by AuthenticateUser.
      token = new AdminToken(username, password, clientID, expirationTimeInMinutes.ToString(), this);
      // The string is cached so that later TokenString reads reuse it.
      return _tokenString = token.ToString();
    }

    private bool AuthenticateUser()
    {
      try
      {
        string localDomain = null;
        string localUserName = username;
        int index = username.IndexOf("\\");
        if (index != -1)
        {
          localDomain = username.Substring(0, index);
          localUserName = username.Substring(index + 1);
        }
        else
          localUserName = username;
        IntPtr token;
        bool result = Impersonation.LogonUser(localUserName, password, localDomain, Impersonation.LogonSessionType.Interactive, out token);
        if (result == true && index == -1)
          username = string.Format(@"{0}\{1}", Environment.MachineName, username);
        return result;
      }
      catch (Exception e)
      {
        // Any exception during logon is logged and reported as a failed authentication.
        Logger.Error("Error authenticating user " + username, e);
      }
      return false;
    }

    /// <summary>
    /// obtain an admin token for given user. If token is not available, generate one
    /// </summary>
    public string TokenString
    {
      get
      {
        // GenerateToken returns null on errors without caching anything, so each later read tries
        // again.
        if (String.IsNullOrEmpty(this.UserName) || String.IsNullOrEmpty(this.password))
          return null;
        else if (String.IsNullOrEmpty(_tokenString))
          return GenerateToken();//auto generated on the fly
        else
          return _tokenString;
      }

    }
  }
}
