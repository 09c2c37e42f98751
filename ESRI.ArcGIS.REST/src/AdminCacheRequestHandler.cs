/*
 * Handles an admin request that changes how the REST cache is refreshed. The constructor seeds
 * mode, period and time from the current config's cache, and the "mode", "time" and "delay" query
 * parameters override them. UpdatePolicy then picks a setter by Mode, and that setter writes into
 * the shared cache object. Only after a successful setter is the config saved, under an
 * impersonated server identity. A failed setter resets the handler fields from the cache and
 * returns an explanatory message instead.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST
{
  class AdminCacheRequestHandler : RequestHandler
  {
    string             operation;
    string             mode;
    string             time;
    string             period;
    RestCache          cache;

    public override bool CanExecute()
    {
      return Errors.Count <= 0;
    }

    public string Period
    {
      get
      {
        return period;
      }
      set
      {
        period = value;
      }
    }

    public string Time
    {
      get
      {
        return time;
      }
      set
      {
        time = value;
      }
    }

    /// <summary>
    /// Falls back to the configured cache mode only while the field is null.
    /// </summary>
    public string Mode
    {
      get
      {
        if (mode != null)
        {
          return mode;
        }
        return RestConfig.Cache.Mode;
      }
      set
      {
        mode = value;
      }
    }

    /// <summary>
    /// Snapshots the live cache values so that any parameter the request omits keeps its current
    /// setting.
    /// </summary>
    public AdminCacheRequestHandler(HttpContext context, string operation) : base (context, null)
    {
      this.operation = operation;
      this.cache = RestConfig.GetCurrentConfig(context).Cache;
      this.mode = cache.Mode;
      this.period = cache.Period.ToString();
      this.time = cache.Time;
    }

    public string Operation
    {
      get
      {
        return operation;
      }
    }

    protected override ResponseFormatter GetFormatter()
    {
      if (Format == "html")
      {
        return new AdminCacheHtmlFormatter(this);
      }
      if (Format == "json" || Format == "pjson")
      {
        return new AdminCacheJsonFormatter(this);
      }

      // default to html for compatibility
      return new AdminCacheHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
    }

    /// <summary>
    /// Admin responses are never cached, so each call reflects the latest policy.
    /// </summary>
    public override ResponseCacheMode ResponseCacheMode
    {
      get
      {
        return ResponseCacheMode.NONE;
      }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      switch (name)
      {
        case "mode":
          mode = value;
          break;
        case "time":
          time = value;
          break;
        // The public parameter is named "delay" but feeds the period used by periodic mode.
        case "delay":
          period = value;
          break;
        default:
          base.ProcessQueryParameter(name, value);
          break;
      }
    }

    public string UpdatePolicy()
    {
      string msg = String.Empty;
      bool result;
      switch (Mode)
      {
        case "manual":
          result = SetCacheToManualMode(ref msg);
          break;
        case "scheduled":
          result = SetCacheToScheduledMode(ref msg);
          break;
        case "periodic":
          result = SetCacheToPeriodic(ref msg);
          break;
        default:
          // An unknown mode builds the message from the raw value, and nothing is saved.
          msg = string.Format(GetString("Rest_InvalidCacheMode"), Mode);
          result = false;
          break;
      }

      if (result)
      {
        // The save runs as the GIS server identity decoded from config, and finally undoes the
        // impersonation even when the save throws. A failed save adds an error but msg keeps the
        // setter's text.
        Impersonation identityToImpersonate = null;
        try
        {
          Identity id = Identity.FromString(RestConfig.GISServer.Identity.EncodedString);
          identityToImpersonate = new Impersonation();
          identityToImpersonate.Impersonate(id.UserName, id.Password, id.Domain);
          RestConfig.SaveCurrentConfig(Context);
        }
        catch
        {
          Errors.Add(GetString("Rest_CouldNotPersistChanges"));
        }
        finally
        {
          if (identityToImpersonate != null)
          {
            identityToImpersonate.UndoImpersonation();
          }
        }
      }

      return msg;
    }

    bool SetCacheToPeriodic(ref string msg)
    {
      int period;
      // The local period shadows the field. For example, "15" sets cache.Period to 15 and switches
      // to periodic, while "0" or "abc" fails the test and goes to the else branch.
      if (Int32.TryParse(this.period, out period) && period > 0)
      {
        cache.Period = Int32.Parse(this.Period);
        cache.Mode = "periodic";
        msg = string.Format(GetString("Rest_CacheSetToPeriodic"), Period);
        return true;
      }
      else
      {
        // Reverting the handler fields makes the formatter show the settings still in effect.
        this.Mode = cache.Mode;
        this.period = cache.Period.ToString();
        msg = GetString("Rest_CheckIntervalParameter");
      }
      return false;
    }

    bool SetCacheToScheduledMode(ref string msg)
    {
      try
      {
        // Any exception from these assignments lands in the catch, which restores Mode and Time
        // from the cache.
        cache.Time = this.Time;
        cache.Mode = "scheduled";
        msg = string.Format(GetString("Rest_CacheSetToScheduled"), this.Time);
        return true;
      }
      catch
      {
        this.Mode = cache.Mode;
        this.Time = cache.Time;
        msg = GetString("Rest_CheckTimeParameter");
      }

      return false;
    }

    bool SetCacheToManualMode(ref string msg)
    {
      cache.Mode = "manual";
      msg = GetString("Rest_CacheSetToManual");
      return true;
    }
  }
}
