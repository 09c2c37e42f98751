/*
 * Builds three admin pieces: the token form page, the handler that turns the services directory on
 * or off, and the cache page. GenerateTokenHtmlFormatter reads the submitted values and the result
 * from its GenerateTokenRequestHandler. It writes them back into a form that posts to itself,
 * followed by any token produced. AdminSDRequestHandler takes its flag from the current config,
 * lets enable or disable query parameters change it, and can save a new value while impersonating
 * the configured server identity. AdminCacheHtmlFormatter runs the requested clear or policy
 * operation while it writes the body, then renders the clear link and the policy form.
 */
using System;

using ESRI.ArcGIS.ADF;

using ESRI.ArcGIS.REST.Security;

namespace ESRI.ArcGIS.REST
{
	/// <summary>
	/// Keeps the handler in a typed field so WriteBody can read token-specific properties; the base
	/// class is given the same object.
	/// </summary>
	class GenerateTokenHtmlFormatter : HtmlFormatter
	{
		private GenerateTokenRequestHandler handler;

        public GenerateTokenHtmlFormatter(GenerateTokenRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get
            {
                // The same resource string is used as the submit button label further down.
                return GetString("Rest_GenerateAdminToken");
            }
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteAdminBreadcrumbs(Handler);
        }

        protected override void WriteBody()
        {
            // With no action attribute, the browser posts the form back to the current URL, so the
            // same handler receives the submitted fields.
            WriteLine("<form method=\"post\">");
            WriteLine("<table style=\"border:1px solid #000000;\">");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_UserName")));
            // Values are attribute-encoded because they echo what the user submitted back into the
            // page.
            WriteLine(string.Format("<td><input type=\"text\" name=\"username\" value=\"{0}\" /></td>", System.Web.HttpUtility.HtmlAttributeEncode(handler.UserName)));
            WriteLine("</tr>");

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_Password")));
            WriteLine(string.Format("<td><input type=\"password\" name=\"password\" value=\"{0}\" /></td>", System.Web.HttpUtility.HtmlAttributeEncode(handler.Password)));
            WriteLine("</tr>");

            WriteLine("<tr valign=\"top\">");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_Client")));

            Write("<td>");
            Write("<table cellpadding=\"0\">");

            Write("<tr>");
            Write("<td>");
            // ClientType is compared case-sensitively against "ip", "referer" and "requestip"; any
            // other value, including null, leaves every radio unchecked.
            WriteLine(string.Format("<input type=\"radio\" name=\"client\" value=\"ip\" {0}/> {1} &nbsp;",
                handler.ClientType == "ip" ? "checked='true'" : "", GetString("Rest_IPAddress")));

            Write("</td>");
            Write("<td>");
            Write(string.Format("<input type=\"text\" name=\"ip\" value=\"{0}\" />", System.Web.HttpUtility.HtmlAttributeEncode(handler.IP)));
            Write("</td>");
            Write("</tr>");

            Write("<tr>");
            Write("<td>");
            WriteLine(string.Format("<input type=\"radio\" name=\"client\" value=\"referer\" default {0}/> {1} &nbsp;",
                handler.ClientType == "referer" ? "checked='true'" : "", GetString("Rest_WebAppURL")));

            Write("</td>");
            Write("<td>");
            Write(string.Format("<input type=\"text\" name=\"referer\" value=\"{0}\" />", System.Web.HttpUtility.HtmlAttributeEncode(handler.Referer)));
            Write("</td>");
            Write("</tr>");

            Write("<tr>");
            Write("<td>");
            // This option has no text box, because it offers no address to fill in.
            WriteLine(string.Format("<input type=\"radio\" name=\"client\" value=\"requestip\" {0}/> {1} &nbsp;",
                handler.ClientType == "requestip" ? "checked='true'" : "", GetString("Rest_IPofOrigin")));    
              
            Write("</td>");
            Write("</tr>");
            
            Write("</table>");
            Write("</td>");

            WriteLine("</tr>");

            // Each label's position must match the position of its code in expirationCodes.
            string[] expirationDisplay = new string[]
            {
                GetString("Rest_OneHour"),
                GetString("Rest_OneDay"),
                GetString("Rest_OneWeek"),
                GetString("Rest_OneMonth"),
                GetString("Rest_OneYear")
            };
            // Codes are minutes and line up with the display labels by index: 60 = 1 hour, 1440 =
            // 24×60, 10080 = 7 days, 43200 = 30 days, 525600 = 365 days.
            string[] expirationCodes = new string[]
            { 
                "60",
                "1440",
                "10080",
                "43200",
                "525600"
            };
            // The codes are the values submitted and the labels are what is shown. The handler's
            // submitted expiration string is passed as the current value, in the same minute form
            // as the codes, for example "1440" for one day.
            HtmlUtils.WriteCombo(this, "Rest_Expiration", "expiration", expirationCodes, expirationDisplay, handler.InExpirationString);

            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_FormatLabel")));
            // The first option has no value attribute, so the browser submits its localized label
            // text as f. The second option submits "pjson".
            WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>"
                , GetString("Rest_HTML"), GetString("Rest_JSON")));
            WriteLine("</tr>");

            WriteLine(string.Format ("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_GenerateAdminToken")));
            WriteLine("</table>");
            WriteLine("</form>");

            // The token line is written only when the handler produced a non-empty token string.
            if (!string.IsNullOrEmpty(handler.TokenString))
            {
                WriteBreakingLine(string.Format("Token: {0}", handler.TokenString));
            }
            // The expiration line appears whenever an expiration was submitted, even when no token
            // was generated.
            if (!string.IsNullOrEmpty(handler.InExpirationString))
            {
                // This shows the handler's Expiration value, not the raw submitted string that the
                // condition tests.
                WriteLine(string.Format("Expiration: {0}", handler.Expiration));
            }
        }
    }        

    /// <summary>
    /// Serves the admin request that switches the services directory on or off. It answers only in
    /// HTML and reports problems through Errors.
    /// </summary>
    class AdminSDRequestHandler : RequestHandler
    {
        /// <summary>
        /// Held as given to the constructor and exposed read-only through Operation.
        /// </summary>
        private String operation;
        /// <summary>
        /// Holds the state that applies to this request. EnableHTMLFormat updates it only after the
        /// config has been saved.
        /// </summary>
        private bool servicesDirectoryEnabled;

        /// <summary>
        /// The flag starts from the saved config; enable or disable query parameters may then
        /// override it for this request only.
        /// </summary>
        public AdminSDRequestHandler(
            System.Web.HttpContext context, String operation)
            : base(context,null)
        {
            this.operation = operation;
            this.servicesDirectoryEnabled = RestConfig.GetCurrentConfig(context).ServicesDirectory.Enabled;
        }

        public string Operation
        {
            get
            {
                return this.operation;
            }
        }

        public bool ServicesDirectoryEnabled
        {
            get
            {
                return this.servicesDirectoryEnabled;
            }
        }

        #region RequestHandler Overrides

        /// <summary>
        /// Returns true only while no errors have been collected. A failed save in EnableHTMLFormat
        /// adds one, so later calls return false.
        /// </summary>
        public override bool CanExecute()
        {
            return (Errors.Count > 0) ? false : true;
        }

        /// <summary>
        /// Only the exact string "html" gets a plain formatter. Any other format, for example
        /// "pjson", still gets the HTML formatter, but with an invalid-format exception attached.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new AdminSDHtmlFormatter(this);
                    // no JSON response defined for this resource
                default:
                    break;
            }

            return new AdminSDHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // With no caching, a response is not reused after the flag has been changed.
                return ResponseCacheMode.NONE;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Names are matched with case, and only the presence of the parameter counts; its
            // value is ignored.
            switch (name)
            {
                case "disable":
                    this.servicesDirectoryEnabled = false;
                    break;

                case "enable":
                    this.servicesDirectoryEnabled = true;
                    break;

                default:
                    // Any other parameter, including f, goes to the base handling.
                    base.ProcessQueryParameter(name, value);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The in-memory config is changed first. If saving fails, it keeps the new value while the
        /// local flag keeps the old one.
        /// </summary>
        public void EnableHTMLFormat(bool enable)
        {
            ESRI.ArcGIS.REST.RestConfig.GetCurrentConfig(this.Context).ServicesDirectory.Enabled = enable;
            Impersonation impersonation = null;
            try
            {
                // The save runs as the configured GIS server identity, so the write to the config
                // file uses that account's rights.
                Identity identity = Identity.FromString(base.RestConfig.GISServer.Identity.EncodedString);
                // The object is assigned before Impersonate is called. If Impersonate throws, the
                // finally block still sees a non-null object and undoes it.
                impersonation = new Impersonation();
                impersonation.Impersonate(identity.UserName, identity.Password, identity.Domain);
                ESRI.ArcGIS.REST.RestConfig.SaveCurrentConfig(this.Context);
                // Reached only when the save did not throw, so the local flag changes only on a
                // successful save.
                this.servicesDirectoryEnabled = enable;
            }
            catch
            {
                // Every exception from decoding, impersonating or saving ends here, and only a
                // localized message is recorded.
                this.Errors.Add(GetString("Rest_CouldNotPersistChanges"));
            }
            finally
            {
                // Impersonation is always undone, including after a failed save, so the request
                // thread does not keep the other identity.
                if (impersonation != null)
                {
                    impersonation.UndoImpersonation();
                }
            }
        }
    }

    /// <summary>
    /// Renders the cache page. Opening it with an operation of clear or policy performs that action
    /// as part of writing the body.
    /// </summary>
    class AdminCacheHtmlFormatter : HtmlFormatter
    {
	    /// <summary>
	    /// Typed reference to the handler, used for Operation, ClearCache, UpdatePolicy, AdminPath,
	    /// Mode, Time and Period.
	    /// </summary>
	    private AdminCacheRequestHandler handler;

        public AdminCacheHtmlFormatter(AdminCacheRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get
            {
                return GetString("Rest_ClearCacheOptions");
            }
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteAdminBreadcrumbs(Handler);
        }

        protected override void WriteBody()
        {
            // Each render with a clear operation clears the cache, so reloading the page clears it
            // again.
            if (handler.Operation != null)
            {
                // Lower-casing makes the match ignore case, so "Clear" and "CLEAR" both clear the
                // cache. A null operation skips this whole block and only the form is shown.
                if (handler.Operation.ToLower() == "clear")
                {
                    handler.ClearCache();
                    WriteBreakingLine(string.Format("{0} <br/>", GetString("Rest_CacheCleared")));
                }
                else if (handler.Operation.ToLower() == "policy")
                {
                    // The message returned by UpdatePolicy is written as-is, with no encoding
                    // added here.
                    string message = handler.UpdatePolicy();
                    WriteBreakingLine(message);
                    WriteBreakingLine();
                }
                else
                {
                    // The operation comes from the request and is HTML-encoded before it is shown.
                    string message = String.Format(GetString("Rest_InvalidCacheOperation"), System.Web.HttpUtility.HtmlEncode(handler.Operation));
                    WriteBreakingLine(string.Format("{0}<br/>", message));
                }
            }

            // Following this link sends the request again with the clear operation, which clears
            // the cache when that page is written.
            WriteLine(string.Format("<a href=\"{0}/cache/clear\">{1}</a>", handler.AdminPath, GetString("Rest_ClearCacheNow")));
            WriteLine(string.Format("<b>{0}</b>", GetString("Rest_ClearsTheCache")));

            WriteLine("<br/><br/><hr/>");
            WriteLine(string.Format("<h3>{0}</h3>", GetString("Rest_ClearCachePolicySettings")));

            // The form has no method attribute, so the browser submits mode, time and delay as a
            // GET query string to the policy URL.
            WriteLine(string.Format("<form action=\"{0}/cache/policy\">", handler.AdminPath));

            // As on the token page, the mode is compared case-sensitively. A mode other than the
            // three listed leaves no radio checked.
            WriteLine(string.Format("<input type=\"radio\" name=\"mode\" value=\"manual\"  {0}/> <b>{1}</b>",
                handler.Mode == "manual" ? "checked = 'true'" : "", GetString("Rest_Manual")));
            WriteLine("<ul>");
            WriteLine(GetString("Rest_CacheNeverExpires"));
            WriteLine("</ul>");

            WriteLine(string.Format("<input type=\"radio\" name=\"mode\" value=\"scheduled\" {0}/> <b>{1}</b>",
                handler.Mode == "scheduled" ? "checked = 'true'" : "", GetString("Rest_Scheduled")));
            WriteLine("<ul>");
            WriteLine(GetString("Rest_ScheduledCacheTimeLabel"));
            // Time is converted to text and then attribute-encoded before it goes into the value.
            WriteLine(string.Format("&nbsp;<input type=\"text\" name=\"time\" size=\"5\" value=\"{0}\"/>&nbsp;", System.Web.HttpUtility.HtmlAttributeEncode(Convert.ToString(handler.Time))));
            WriteLine(GetString("Rest_ScheduledCacheTimeDesc"));
            WriteLine("</ul>");

            WriteLine(string.Format("<input type=\"radio\" name=\"mode\" value=\"periodic\" {0}/> <b>{1}</b>", 
                handler.Mode == "periodic" ? "checked = 'true'" : "", GetString("Rest_Periodic")));
            WriteLine("<ul>");
            WriteLine(GetString("Rest_PeriodicCacheLabel"));
            // The period in minutes is shown and submitted under the field name "delay".
            WriteLine(string.Format("&nbsp;<input type=\"text\" name=\"delay\" size=\"3\" value=\"{0}\"/>&nbsp;", System.Web.HttpUtility.HtmlAttributeEncode(Convert.ToString(handler.Period))));
            WriteLine(GetString("Rest_minutes"));
            WriteLine("</ul>");

            WriteLine(string.Format("<input type=\"submit\" value='{0}' />", GetString("Rest_ApplySettings")));
            WriteLine("</form>");
        }
    }
}
