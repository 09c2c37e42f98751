/*
 * Renders REST responses as HTML pages for a browsable services directory and an admin area.
 * WriteResponse drives a fixed page skeleton through virtual steps that subclasses can replace:
 * head, title and login row, breadcrumb and help row, header, then body. Derived classes supply
 * the breadcrumbs and the body content. Errors travel through the handler's shared Errors object
 * and through the RestException property; either one replaces the body, and failures thrown while
 * writing are caught and shown inside the same page. The remaining public helpers format
 * properties, records, geometries, geoprocessing values, renderers, symbols and domains as nested
 * lists and breaks, written straight into the response.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;

using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.Security;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Base for HTML response formatters. A subclass must implement WriteBreadcrumbs and WriteBody.
    /// It may override the virtual section writers to change one part of the page while keeping the
    /// order that WriteResponse imposes.
    /// </summary>
    internal abstract class HtmlFormatter : ResponseFormatter
    {
        /// <summary>
        /// Exception shown instead of the body. When it is non-null, WriteResponse writes it, and
        /// WriteHeaderSection shows the localized error title instead of Header.
        /// </summary>
        private RestException restException;
        /// <summary>
        /// Leave this null until the RestRequest property is first read.
        /// </summary>
        private RestRequest restRequest;
        /// <summary>
        /// Base URL for picture symbol images. WriteLayerDrawingDescription sets it only while it
        /// writes its renderer and resets it to null right after. When it is null or empty, picture
        /// symbols use their own PictureUri unchanged.
        /// </summary>
        private string symbolParentURL;

        /// <summary>
        /// When true, which is the default, pending messages in Errors replace the body section.
        /// When a subclass sets it to false, the body is still written and the errors are appended
        /// after it, at the end of WriteResponse.
        /// </summary>
        protected bool emptyBodyIfErrors = true;

        /// <summary>
        /// Constructor - sets content type for Html
        /// </summary>
        /// <param name="handler"></param>
        public HtmlFormatter(RequestHandler handler)
            : base(handler)
        {
            // The content type is set in the constructor, so it is in place before any page output
            // is written.
            handler.Context.Response.ContentType = "text/html";
        }

        protected bool IsAdminRequest
        {
            get
            {
                // True only for RequestType.admin. This flag picks the title text, the navigation
                // table id, the token source and the logout path used throughout the class.
                return (RestRequest.RequestType == RequestType.admin) ? true : false;
            }
        }

        #region Start Tag write methods such as WriteHead, WriteTitleSection, and WriteNavigationSection, which are separate so you can change how things are done

        /// <summary>
        /// Get the current REST request that has been made.
        /// </summary>
        protected RestRequest RestRequest
        {
            get
            {
                // The request is looked up from the HTTP context on first read and cached, so
                // every later read during this response sees the same request object.
                if (restRequest == null)
                    restRequest = RestRequest.GetRestRequest(Context);

                return restRequest;
            }
        }

        public override void Init()
        {
            base.Init();
            // base.Init runs first. Browsing the services directory as HTML is then refused with
            // 403 Forbidden when the directory is disabled in configuration. Admin requests skip
            // this check.
            if (RestRequest.RequestType == RequestType.services && !Handler.RestConfig.ServicesDirectory.Enabled)
                throw new RestException(GetString("Rest_FormatHTMLDisabled"), null, System.Net.HttpStatusCode.Forbidden);
        }

        /// <summary>
        /// Write the entire HTML string for the request.
        /// </summary>
        protected override void WriteResponse()
        {
            // Every step up to and including the choice of body runs inside the try, so a failure
            // in any section still ends in a rendered page. The closing tags after the try are
            // written on every path except a rethrown MatchingETagException.
            try
            {
                // write the html header
                WriteLine("<html>");

                // write the head section
                WriteLine("<head>");
                // WriteHead writes only the inner elements; the head tags themselves come from the
                // surrounding WriteLine calls.
                WriteHead();
                WriteLine("</head>");

                // write the body tag and start the body (this is split so that you can change the tag if you want)
                WriteBodyStartTag();

                // write the overall page title
                WriteTitleSection();

                // write the navigation section
                WriteNavigationSection();

                // write the header (overall, not hierarchical navigation)
                WriteHeaderSection();

                // The restBody div holds the exception, the errors or the body, together with any
                // errors appended at the end; it is closed after the try.
                WriteLine("<div class='restBody'>");

                // Precedence is an explicit RestException first, then pending errors (only when
                // emptyBodyIfErrors is true), then the normal body. Each error path sets
                // Handler.SuppressETag, so error output is sent without an ETag.
                if (this.RestException != null)
                {
                    WriteRestException(this.RestException);
                    Handler.SuppressETag = true;
                }
                else if (Errors.Count > 0 && emptyBodyIfErrors)
                {
                    // Errors queued earlier in this same response, for example by
                    // WriteLoginSection during the title row, can take this branch and replace the
                    // body.
                    WriteErrors(Errors);
                    Handler.SuppressETag = true;
                    // Clearing the list here stops the Errors.Count check after the try from
                    // writing the same messages a second time.
                    Errors.Clear();
                }
                else
                {
                    // write the content
                    WriteBodySection();
                }
            }
            catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException e)
            {
                // pass along this exception so that the web server handles it correctly
                throw e;
            }
            catch (RestException e)
            {
                // write this out in case any errors occured
                WriteRestException(e);
                // A RestException thrown partway through a section is written where the output
                // stopped, so the page may already hold part of the body above it.
                Handler.SuppressETag = true;
            }
            catch (Exception e)
            {
                // Unexpected exceptions are only logged, with their stack trace. The page shows a
                // generic localized message, which the Errors.Count check below writes.
                Logger.Append(e.Message + "\r\n" + e.StackTrace, LogPriority.ERROR);
                Errors.Add(GetString("Rest_UnexpectedError"));
            }

            // finish up the page html
            if (Errors.Count > 0)
                WriteErrors(Errors);
            // Closes the restBody div opened inside the try, after any errors, so the page
            // structure stays balanced on every path that does not rethrow.
            WriteLine("</div>");
            WriteBodyEndTag();
            WriteLine("</html>");
        }

        /// <summary>
        /// Writes the title of the overall website as opposed to writing a specification for this request.
        /// </summary>
        protected virtual void WriteTitleSection()
        {
            // The title row is a full-width table holding the title cell and, through
            // WriteLoginSection, an optional right-aligned login cell.
            WriteLine("<table width=\"100%\" id=\"userTable\">");
            WriteLine("<tr>");

            Write("<td id=\"titlecell\">");
            // Admin pages use the Rest_AdminTitle resource; all other pages use
            // Rest_ServicesExplorerTitle.
            Write(GetString(this.IsAdminRequest ? "Rest_AdminTitle" : "Rest_ServicesExplorerTitle"));
            WriteLine("</td>");

            WriteLoginSection();

            WriteLine("</tr>");
            WriteLine("</table>");
        }

        /// <summary>
        /// Writes the begin body tag for the formatted response. It is seperated by the ending 
        /// tag in case you want to write others things besides just the body tag in-between them....
        /// </summary>
        protected virtual void WriteBodyStartTag()
        {
            // Kept separate from WriteBodyEndTag so an override can add attributes or extra markup
            // around the body.
            WriteLine("<body>");
        }

        /// <summary>
        /// Writes the ending body tag for the formatted response.
        /// </summary>
        protected virtual void WriteBodyEndTag()
        {
            // Written by WriteResponse after the restBody div is closed and before the closing
            // html tag.
            WriteLine("</body>");
        }

        /// <summary>
        /// Write the table/table cell for showing the user login name and the logout link.
        /// </summary>
        protected virtual void WriteLoginSection()
        {
            // do we even need to write the login section? if this is admin, we want to show the login, and if it is services dir, and
            // security isn't on, we don't need to show this
            if (!this.IsAdminRequest && !(Handler.RestAppConfig.SecurityEnabled && Handler.RestAppConfig.RequireToken))
                return;

            // get the username
            // go through this process only if this is an admin request - if this was a result of a not enough privileges exceptions, then we don't neeed
            // to hit the token service or anything, we already know we're not logged in.
            string username = null;

            // The right-aligned cell is opened before the user lookup, so the login or logout link
            // and the token link all land inside it.
            WriteLine("<td align=\"right\">");

            // get the current user name, if any
            if (this.IsAdminRequest) {
                // Admin requests read their own admin token from the HTTP request instead of the
                // handler's token.
                AdminToken at = RestUtils.GetAdminToken(Context.Request);
                if (at != null) {
                    bool adminTokenIsValid = false;
                    try {
					    // A RestException from validation is not fatal. Its message is queued in
					    // Errors and the user is treated as not logged in, so the login link is
					    // shown. The queued message is then written by WriteResponse, replacing
					    // the body when emptyBodyIfErrors is true.
					    adminTokenIsValid = at.IsValid();
                    } catch(RestException tse) {
					    Errors.Add(tse.Message);
				    }
                    if (adminTokenIsValid)
                        username = at.UserName;
                } 
            } else if (Handler.Token != null && Handler.Token.IsValid() && Handler.Token.UserName != "?") {
                // The handler token counts only if it validates and its user name is not "?". This
                // code treats "?" as meaning there is no named user.
                username = Handler.Token.UserName;
            }

            // A known user gets the Rest_LogoutLink template, filled with the user name and the
            // admin or normal logout path. Without one, a plain link to LoginPath is written.
            if (username != null)
            {
                // this is the name to display with logout link
                WriteLine(string.Format(GetString("Rest_LogoutLink"), username, (IsAdminRequest) ? Handler.AdminLogoutPath : Handler.LogoutPath));
            }
            else
            {
                // this is the name to display with login link
                WriteLine(string.Format("<a href=\"{0}\">{1}</a>", Handler.LoginPath, GetString("Rest_Login")));
            }

            // Non-admin pages that have a configured token service also get a link to that
            // service's gettoken.html page, opened in a new window.
            if (!IsAdminRequest && !string.IsNullOrEmpty(Handler.RestAppConfig.TokenServiceURL))
            {
                string tokenServiceUrl = Handler.RestAppConfig.TokenServiceURL;
                // The slash is added only when it is missing. For example, ".../tokens" and
                // ".../tokens/" both become ".../tokens/gettoken.html".
                if (tokenServiceUrl.EndsWith("/"))
                    tokenServiceUrl = string.Format("{0}{1}", tokenServiceUrl, "gettoken.html");
                else
                    tokenServiceUrl = string.Format("{0}/{1}", tokenServiceUrl, "gettoken.html");
                WriteLine(string.Format(" | <a href=\"{0}\" target=\"_blank\">{1}</a>", tokenServiceUrl, GetString("Rest_GetToken")));
            }

            WriteLine("</td>");
        }


        /// <summary>
        /// This writes the navigation section - the hierarchical info at the top of the page 
        /// (WriteBreadcrumbs) as well as the help link.
        /// </summary>
        protected virtual void WriteNavigationSection()
        {
            // Admin pages use the adminNavTable id and all others use navTable, so the two can be
            // styled separately.
            WriteLine(string.Format("<table id=\"{0}\" width=\"100%\">", this.IsAdminRequest ? "adminNavTable" : "navTable"));
            WriteLine("<tbody>");
            WriteLine("<tr valign=\"top\">");
            WriteLine("<td id=\"breadcrumbs\">");
            // The breadcrumb cell is filled by the subclass's WriteBreadcrumbs. The right-aligned
            // cell is filled by WriteHelpSection.
            WriteBreadcrumbs();
            WriteLine("</td>");
            WriteLine("<td align=\"right\" id=\"help\">");
            WriteHelpSection();
            WriteLine("</td>");
            WriteLine("</tr>");
            WriteLine("</tbody>");
            WriteLine("</table>");
        }

        /// <summary>
        /// Writes a bold label followed by one link per operation for the current resource, or an
        /// italic "none" message when the list is empty. Each Pair's First becomes the last URL
        /// segment and its Second becomes the link text.
        /// </summary>
        protected void WriteSupportedOperations(List<Pair> operations)
        {
            // make the header label
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedOperationsLabel")));

            // An empty list still writes the label, so the page always shows the supported
            // operations line.
            if (operations.Count == 0)
            {
                // no associated operations, so just write a simple message that says this service doesn't support any ops
                WriteLine(string.Format("&nbsp;&nbsp;<i>{0}</i>", GetString("Rest_NoOperationsSupported")));
            }
            else
            {
                // there are some associated operations, write each one out along with an associated link
                string linkStart = string.Format("&nbsp;&nbsp;<a href=\"{0}/{1}/{{0}}\">{{1}}</a>", Handler.ServicesPath, Handler.RawRestUriEncoded);
                foreach (Pair operation in operations)
                    WriteLine(string.Format(linkStart, operation.First, operation.Second));
            }
            // A trailing break separates the operations line from the content that follows.
            WriteBreakingLine("<br/>");
        }

        /// <summary>
        /// This method writes the help out.
        /// </summary>
        protected virtual void WriteHelpSection()
        {
            // The " | " separator is written only when both the configured help link and the API
            // reference link appear.
            bool writingSeperator = false;
            string helpUrl = Handler.RestConfig.ServicesDirectoryHelpUrl;

            if (!string.IsNullOrEmpty(helpUrl))
            {
                // The help link opens the configured ServicesDirectoryHelpUrl in a new window.
                Write(string.Format("<a href=\"{0}\" target=\"_blank\">{1}</a>", helpUrl, GetString("Rest_Help")));
                writingSeperator = true;
            }

            if (!String.IsNullOrEmpty(Handler.HelpURLBase))
            {
                if (writingSeperator)
                    Write(" | ");
                // The API reference link reloads the current resource with f=help in a new window.
                // It appears only when HelpURLBase is set.
                Write(string.Format("<a href=\"?f=help\" target=\"_blank\">{0}</a>", GetString("Rest_APIReference")));
            }
        }

        /// <summary>
        /// This method writes in html's header that is the stuff that goes in the opening <head> tag. It includes
        /// the open / close head tag so if you don't use it, use what is in this method as a reference to write your own code.
        /// </summary>
        protected virtual void WriteHead()
        {
            // allow the IE8 Compatibility mode as IE8 doesn't work with the charts
            AddIE8Compatibility();

            // write the title element
            AddTitle();

            // add the CSS link
            AddCssLink();
        }

        /// <summary>
        /// Write the link element for the CSS
        /// </summary>
        protected virtual void AddCssLink()
        {
            // The config is read fresh from the context. The stylesheet link is written only when
            // its CSS section says Include, with the file resolved under the application path.
            RestConfig restconfig = RestConfig.GetCurrentConfig(Context);
            if (restconfig.CSS.Include)
                WriteLine(string.Format("  <link href='{0}/{1}' rel='stylesheet' type='text/css'>", Context.Request.ApplicationPath, restconfig.CSS.Filename));
        }

        protected virtual void AddTitle()
        {
            // The title text comes from the Title property, which by default returns Header.
            WriteLine(string.Format("  <title>{0}</title>", Title));
        }

        /// <summary>
        /// Title for this formatter, may not be the same as the header, since the header is just the label for the current 
        /// point in the url navigation.
        /// </summary>
        protected virtual string Title
        {
            get
            {
                // Overrides can return page-title text that differs from the h2 header.
                return Header;
            }
        }

        /// <summary>
        /// Depends on the URL 
        /// </summary>
        protected virtual void WriteHeaderSection()
        {
            // With a RestException, the h2 shows the localized error title even when Header is
            // empty. With neither a header nor an exception, only a blank line is written.
            if (!string.IsNullOrEmpty(Header) || this.RestException != null)
            {
                WriteLine("<div class='restHeader'>");
                Write("<h2>");
                Write((RestException == null) ? Header : GetString("Rest_Error"));
                WriteLine("</h2>");
                WriteLine("</div>");
            }
            else
            {
                // no header to write, so just write a <br> so there is a blank line
                WriteBreakingLine("<br/>");
            }
        }

        /// <summary>
        /// Derived classes can setup their own specific kind of Header for web site navigation
        /// </summary>
        protected virtual string Header
        {
            get
            {
                // Empty by default, which makes WriteHeaderSection write a break instead of a
                // header.
                return "";
            }
        }

        #endregion

        /// <summary>
        /// Writes the hierarchy links inside the breadcrumbs cell of the navigation table.
        /// </summary>
        protected abstract void WriteBreadcrumbs();
        /// <summary>
        /// Overrides need to implement the body of the response, though going through WriteBody so that 
        /// some underlying exception handling is done properly.
        /// </summary>
        protected virtual void WriteBodySection()
        {
            // WriteResponse calls this only when there is no RestException and no pending errors
            // that empty the body.
            WriteBody();
        }
        /// <summary>
        /// Writes the page content. Exceptions thrown here are caught by WriteResponse, so a
        /// RestException becomes an error block inside the same page.
        /// </summary>
        protected abstract void WriteBody();


        /// <summary>
        /// Overrides the base property with a field local to this formatter. Setting it before
        /// WriteResponse makes the exception appear instead of the body.
        /// </summary>
        public override RestException RestException
        {
            get { return restException; }
            set { restException = value; }
        }

        #region Miscellaneous write methods / properties (stuff to help make writing easier) - overrides only even need to do things with these.


        public RestError Errors
        {
            // The same object as Handler.Errors, so messages added by the handler or by any
            // section writer are all shown by WriteResponse.
            get { return Handler.Errors; }
        }

        /// <summary>
        /// Writes every message in the list, each followed by a break, inside a restErrors div.
        /// Messages are written as given, without encoding.
        /// </summary>
        public void WriteErrors(RestError errors)
        {
            WriteLine("<div class=\"restErrors\">");
            foreach (string msg in errors.Messages)
                WriteBreakingLine(msg);
            // The status and the code line both come from the handler's Errors object. A code
            // below 400 leaves the HTTP status unchanged and shows no code line.
            if (Errors.ErrorCode >= 400)
            {
                Context.Response.StatusCode = Errors.ErrorCode;
                WriteBreakingLine();
                WritePropertyLoc("Rest_Code", Errors.ErrorCode.ToString());
            }
            WriteLine("</div>");
        }

        /// <summary>
        /// Write out the exception
        /// </summary>
        /// <param name="re">RestException to write</param>
        public void WriteRestException(RestException re)
        {
            // The HTTP status is set from the exception's code before any markup is written, and
            // the same numeric code is shown under the message heading.
            Context.Response.StatusCode = (int) re.Code;
			WriteLine("<div class=\"restException\">");
			WriteBreakingLine(string.Format("<h3>{0}</h3>", re.Message));
            WritePropertyLoc("Rest_Code", ((int) re.Code).ToString());
			WriteLine("</div>");
        }

        /// <summary>
        /// Write the string with a breaking line at the end - so it writes s + <br> + new line, 
        /// which is just for readability in the html / source written out.
        /// </summary>
        /// <param name="s"></param>
        public void WriteBreakingLine(string s)
        {
            // Writes straight to Context.Response with "<br/>" and a newline appended. The string
            // s is not HTML-encoded.
            Context.Response.Write(s + "<br/>\n");
        }

        /// <summary>
        /// Write a breaking line with nothing in it, so just write a <br> followed by newline
        /// </summary>
        public void WriteBreakingLine()
        {
            // Writes only "<br/>" and a newline. The property writers call it to separate lines.
            WriteBreakingLine("");
        }

        /// <summary>
        /// Write a label wit the value already localized
        /// </summary>
        /// <param name="name">Rest_GenericLabel name in resources</param>
        public void WriteLabelLoc(string name)
        {
            // name is a resource key; its localized text is passed through the Rest_GenericLabel
            // template.
            WriteLabel(GetString(name));
        }

        /// <summary>
        /// Write a label for the bolded side of a name / value pair
        /// </summary>
        /// <param name="name"></param>
        public void WriteLabel(string name)
        {
            // Formats an already localized name with the Rest_GenericLabel template and writes it
            // with no break.
            Write(string.Format(GetString("Rest_GenericLabel"), name));
        }

        /// <summary>
        /// Writes a localized name with a value followed by two breaking lines
        /// </summary>
        /// <param name="name">The name to localize before writing</param>
        /// <param name="value">The value to write following the name.</param>
        public void WritePropertyLoc(string name, string value)
        {
            // name is a resource key. The value is written without encoding through WriteProperty.
            WriteProperty(GetString(name), value);
        }

        /// <summary>
        /// Writes a name with a bolded value for it followed by two breaking lines
        /// </summary>
        /// <param name="name">The name</param>
        /// <param name="value">The value to write follwing the name.</param>
        public void WriteProperty(string name, string value)
        {
            // The two breaks leave a blank line after the property.
            Write(string.Format(GetString("Rest_GenericBoldDescription"), name, value));
            WriteBreakingLine();
            WriteBreakingLine();
        }

        /// <summary>
        /// Like WritePropertyLoc, but uses the Rest_GenericValue template instead of the
        /// Rest_GenericBoldDescription template. It is still followed by two breaks.
        /// </summary>
        public void WritePropertyLocNoBold(string name, string value)
        {
            Write(string.Format(GetString("Rest_GenericValue"), GetString(name), value));
            WriteBreakingLine();
            WriteBreakingLine();
        }

        /// <summary>
        /// Writes the localized name and value through Rest_GenericValue with no trailing break, so
        /// several calls stay on one line unless the caller adds breaks. Most renderer and symbol
        /// writers use this form.
        /// </summary>
        public void WritePropertyLocNoBoldNoBrNoBr(string name, string value)
        {
            Write(string.Format(GetString("Rest_GenericValue"), GetString(name), value));
        }

        /// <summary>
        /// Same template as the NoBoldNoBrNoBr variant, followed by a single break.
        /// </summary>
        public void WritePropertyLocNoBoldNoBr(string name, string value)
        {
            Write(string.Format(GetString("Rest_GenericValue"), GetString(name), value));
            WriteBreakingLine();
        }

        /// <summary>
        /// Wraps a localized bold property in a list item. The property's own break sits inside the
        /// item.
        /// </summary>
        public void WriteListItemPropertyLoc(string name, string value)
        {
            Write("<li>");
            WritePropertyNoBrLoc(name, value);
            WriteLine("</li>");
        }

        /// <summary>
        /// Write a name with bolding for it and a line break following it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void WritePropertyNoBr(string name, string value)
        {
            Write(string.Format(GetString("Rest_GenericBoldDescription"), name, value));
            WriteBreakingLine();
        }

        /// <summary>
        /// Bold template with no break, for a label followed directly by inline content, as in the
        /// multi-value case of WriteGPValueProperty.
        /// </summary>
        public void WritePropertyNoBrNoBr(string name, string value)
        {
            Write(string.Format(GetString("Rest_GenericBoldDescription"), name, value));
        }

        /// <summary>
        /// Write a name with bolding for it and a line break following it.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void WritePropertyNoBr(string name, object value)
        {
            // A null value becomes an empty string; any other value is written through its
            // ToString, without encoding.
            Write(string.Format(GetString("Rest_GenericBoldDescription"), name, (value == null) ? "" : value.ToString()));
            WriteBreakingLine();
        }

        /// <summary>
        /// Write a localized name with bolding for it and a line break following it
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void WritePropertyNoBrLoc(string name, string value)
        {
            WritePropertyNoBr(GetString(name), value);
        }

        /// <summary>
        /// Write a localized name with bolding for it and a line break following it
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void WritePropertyNoBrLoc(string name, object value)
        {
            // Same null handling as the object overload of WritePropertyNoBr, with the name looked
            // up as a resource key first.
            WritePropertyNoBr(GetString(name), (value == null) ? "" : value.ToString());
        }

        /// <summary>
        /// Writes a localized heading and a list of the four envelope bounds, plus the spatial
        /// reference when there is one. A null envelope gives an empty list under the heading.
        /// </summary>
        public void WriteExtentPropertyLoc(string name, EnvelopeN env)
        {
            WritePropertyNoBrLoc(name, "");
            WriteLine("<ul>");

            if (env != null)
            {
                // The invariant culture keeps a period as the decimal separator whatever the
                // server culture is.
                WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_XMinValue"), env.XMin));
                WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_YMinValue"), env.YMin));
                WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_XMaxValue"), env.XMax));
                WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_YMaxValue"), env.YMax));
                if (env.SpatialReference != null)
                {
                    WriteSpatialReference(env.SpatialReference);
                }
            }

            WriteLine("</ul>");
        }

        public string ReturnNAIfEmpty(string value)
        {
            // Null or empty values become the localized "not available" text; any other value
            // passes through unchanged.
            return (String.IsNullOrEmpty(value)) ? GetString("Rest_NotAvailable") : value;
        }

        #region TimeExtent and TimeReference related methods
        /// <summary>
        /// Writes one line for the extent, then the time reference, or "not available" when there
        /// is none. timeExtent must be non-null here, unlike in WriteTimeInfoPropertyLoc, which
        /// treats null as empty.
        /// </summary>
        public void WriteLayerTimeInfoProperty(TimeExtent timeExtent, TimeReference timeReference)
        {
            string desc = "";
            if (timeExtent.Empty)
                desc = GetString("Rest_TimeExtentEmptyValue");
            else
            {
                // An end that is not specified appears as the literal "null". For example, an
                // open-ended extent shows its start in UTC and "null" for its end.
                string start = (timeExtent.StartTimeSpecified) ? DateTimeToUTCString(timeExtent.StartTime) : "null";
                string end = (timeExtent.EndTimeSpecified) ? DateTimeToUTCString(timeExtent.EndTime) : "null";
                desc = string.Format(GetString("Rest_TimeExtentValue"), start, end);
            }
            WriteBreakingLine(desc);

            if (timeReference == null)
            {
                WritePropertyLocNoBoldNoBr("Rest_TimeReference", GetString("Rest_NotAvailable"));
            }
            else
            {
                WriteTimeReference(timeReference);
            }
        }


        /// <summary>
        /// Writes a localized name followed by the time extent and its time reference.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="timeExtent"></param>
        public void WriteTimeInfoPropertyLoc(string name, TimeExtent timeExtent)
        {
            // A heading with an empty value, then a list holding the extent line and its time
            // reference.
            WritePropertyNoBrLoc(name, "");
            WriteLine("<ul>");

            string desc = "";
            // A null extent and an Empty extent are treated alike: only the empty-extent text is
            // written, with no time reference.
            if (timeExtent == null || timeExtent.Empty)
            {
                desc = GetString("Rest_TimeExtentEmptyValue");
                WriteBreakingLine(desc);
            }
            else
            {
                string start = (timeExtent.StartTimeSpecified) ? DateTimeToUTCString(timeExtent.StartTime) : "null";
                string end = (timeExtent.EndTimeSpecified) ? DateTimeToUTCString(timeExtent.EndTime) : "null";
                desc = string.Format(GetString("Rest_TimeExtentValue"), start, end);
                WriteBreakingLine(desc);

                // The time reference is read through the TimeValue view of the extent. A missing
                // reference shows as "not available".
                if (((TimeValue)timeExtent).TimeReference == null)
                {
                    WritePropertyLocNoBoldNoBr("Rest_TimeReference", GetString("Rest_NotAvailable"));
                }
                else
                {
                    WriteTimeReference(((TimeValue)timeExtent).TimeReference);
                }
            }

            WriteLine("</ul>");
        }

        /// <summary>
        /// Writes the time zone id and the daylight-saving flag as two italic inline properties on
        /// one line, separated by two non-breaking spaces.
        /// </summary>
        private void WriteTimeReference(TimeReference timeReference)
        {
            WriteLine("<i>");
            WritePropertyLocNoBoldNoBr("Rest_TimeZone", timeReference.TimeZoneNameID);
            WriteLine("</i>");
            Write("&nbsp;&nbsp;");
            WriteLine("<i>");
            WritePropertyLocNoBoldNoBr("Rest_RespectsDaylightSaving", timeReference.RespectsDaylightSavingTime.ToString());
            WriteLine("</i>");
        }
        #endregion

        /// <summary>
        /// Write out the SpatialReference - makes sure the wkid has the proper old wkid for writing out.
        /// </summary>
        /// <param name="sr">sr to write out</param>
        public void WriteSpatialReference(SpatialReference sr)
        {
            // The value is an empty string when sr is null or has neither a WKID nor a WKT, so
            // only the label appears.
            WriteBreakingLine(string.Format(GetString("Rest_SpatialReferenceValue"), SpatialReferenceToString(sr)));
        }

        /// <summary>
        /// Returns the WKID when one is specified, mapped through RestUtils.FindOldWkid. If the
        /// mapped id differs from the stored one, both appear as "mapped (stored)". Otherwise it
        /// returns the WKT, and an empty string when neither is set or sr is null.
        /// </summary>
        public string SpatialReferenceToString(SpatialReference sr)
        {
            string value = "";
            if (sr != null)
            {
                if (sr.WKIDSpecified)
                {
                    int wkid = RestUtils.FindOldWkid(sr.WKID);
                    value = wkid.ToString();
                    if (wkid != sr.WKID)
                        value += " (" + sr.WKID + ")";
                }
                else if (sr.WKT != null)
                {
                    value = sr.WKT;
                }
            }
            return value;
        }

        public string DateTimeToString(DateTime time)
        {
            // The "R" pattern formats in RFC 1123 style. It does not convert the value to UTC
            // first; it only labels it GMT.
            return time.ToString("R");
        }

        /// <summary>
        /// Times whose Kind is Unspecified are taken as already being UTC, Local times are
        /// converted, and Utc times pass through. The quoted slashes, colons and "UTC" in the
        /// pattern are literals, so the culture cannot change the output shape.
        /// </summary>
        public string DateTimeToUTCString(DateTime time)
        {
            DateTimeKind kind = time.Kind;
            if (kind == DateTimeKind.Unspecified)
                kind = DateTimeKind.Utc; // treat unspecified times as UTC

            // Rebuilding the value from its ticks with the chosen kind is what stops
            // ToUniversalTime from shifting an Unspecified value as if it were local time.
            DateTime dt = new DateTime(time.Ticks, kind);
            return dt.ToUniversalTime().ToString("yyyy'/'MM'/'dd HH':'mm':'ss 'UTC'"); // output is Jan 3, 2010 in UTC:
        }

        /// <summary>
        /// Writes a bold localized label, then one list item per string. The values are written
        /// without encoding.
        /// </summary>
        public void WriteListPropertyLoc(string name, List<string> values)
        {
            Write("<b>");
            WriteLabelLoc(name);
            WriteLine("</b>");

            // write the fields
            WriteLine("<ul>");
            foreach (string value in values)
                WriteLine(string.Format("  <li>{0}</li>", value));
            WriteLine("</ul>");
        }

        /// <summary>
        /// Same as WriteArrayPropertyNoBrLoc, with one more break after it.
        /// </summary>
        public void WriteArrayPropertyLoc(string name, IEnumerable values)
        {
            WriteArrayPropertyNoBrLoc(name, values);
            WriteBreakingLine();
        }

        /// <summary>
        /// Writes the localized label, then the values joined with ", " and one break. For example,
        /// the values 1, 2 and 3 give "1, 2, 3". Null values give just the label. Each element must
        /// be non-null, because ToString is called on it.
        /// </summary>
        public void WriteArrayPropertyNoBoldNoBrLoc(string name, IEnumerable values)
        {
            // write the label
            WriteLabelLoc(name);

            if (values != null)
            {
                // The first flag puts a separator only between items, never before the first one.
                bool first = true;
                foreach (object value in values)
                {
                    if (!first)
                        Write(", ");
                    Write(value.ToString());
                    first = false;
                }
            }
            WriteBreakingLine();
        }

        /// <summary>
        /// Same output as WriteArrayPropertyNoBoldNoBrLoc, except the label is wrapped in bold
        /// tags.
        /// </summary>
        public void WriteArrayPropertyNoBrLoc(string name, IEnumerable values)
        {
            // write the label in bold
            Write("<b>");
            WriteLabelLoc(name);
            Write(" </b>");

            if (values != null)
            {
                bool first = true;
                foreach (object value in values)
                {
                    if (!first)
                        Write(", ");
                    Write(value.ToString());
                    first = false;
                }
            }
            WriteBreakingLine();
        }

        public void WriteFieldsPropertyLoc(string name, Fields fields)
        {
            // All optional columns are off, so each field shows only its type and alias.
            WriteFieldsPropertyLoc(name, fields, false, false, false, false);
        }

        public void WriteFieldsPropertyLoc(string name, Fields fields, bool showRequired, bool showLength, bool showEditable, bool showDomain)
        {
            // Flattens the fields into name-to-description pairs through GetFieldsCollection and
            // writes them as a list.
            WriteNameValueCollectionPropertyLoc(name, GetFieldsCollection(fields, showRequired, showLength, showEditable, showDomain));
        }

        /// <summary>
        /// Writes a bold localized label and one item per key, with its value in italics.
        /// NameValueCollection joins values added under the same key into one comma-separated
        /// string, so duplicate field names share one item.
        /// </summary>
        public void WriteNameValueCollectionPropertyLoc(string name, NameValueCollection items)
        {
            Write("<b>");
            WriteLabelLoc(name);
            WriteLine("</b>");

            // write the fields
            WriteLine("<ul>");
            foreach (string key in items.AllKeys)
                WriteLine(string.Format("  <li>{0} <i>{1}</i></li>", key, items[key]));
            WriteLine("</ul>");
        }

        /// <summary>
        /// For displaying image results (think rendering) in the html view.
        /// </summary>
        protected void DisplayImage(ImageResult image, esriImageFormat format, int width, int height, string description)
        {
            // A null image writes nothing at all, not even the description.
            if (image == null)
                return;

            // Builds a one-row table with WebControls and renders it straight to the response: the
            // image cell first, the description cell second.
            Table table = new Table();
            table.CellSpacing = 5;

            TableRow row = new TableRow();
            row.VerticalAlign = VerticalAlign.Top;
            table.Rows.Add(row);

            TableCell cell = new TableCell();
            if (!string.IsNullOrEmpty(image.ImageURL))
            {
                // PDF output is shown as a bordered box of the requested size holding a download
                // link. Every other format becomes an img tag.
                if (format == esriImageFormat.esriImagePDF)
                    cell.Text = string.Format("<div style=\"border:2px solid #000000;text-align:center;width:{0}px;height:{1}px;\"><a href=\"{2}\">{3}</a></div>",
                        width, height, image.ImageURL, GetString("Rest_DownloadLink"));
                else
                    cell.Text = string.Format("<img style=\"background-color:#000000;border:2 solid #000000;\" src=\"{0}\"/>",
                        image.ImageURL);
            }
            else
            {
                // Without an image URL, a box of the same size shows the localized error text
                // instead.
                cell.Text = string.Format("<div style=\"border:2px solid #000000;color:#ffaaaa;width:{0}px;height:{1}px;\">{2}</div>",
                        width, height, GetString("Rest_CouldNotGetImageUrl"));
            }
            row.Cells.Add(cell);

            // The description is assigned as raw cell text, so any markup in it is rendered as
            // HTML.
            TableCell descriptionCell = new TableCell();

            // write in the legend title
            descriptionCell.Text = description;

            row.Cells.Add(descriptionCell);

            // The HtmlTextWriter wraps Context.Response.Output, so the table appears in place
            // among the other writes.
            HtmlTextWriter writer = new HtmlTextWriter(Context.Response.Output);
            table.RenderControl(writer);
        }

        /// <summary>
        /// For each related-record group, writes the group's source row id and record count, then
        /// each record's selected attributes and its geometry, and ends the group with a horizontal
        /// rule. attributeIndices chooses which related fields and record values are shown, and in
        /// what order.
        /// </summary>
        public void WriteRelatedRecordsGroup(RelatedRecordSet relatedRecordSet, int geometryFieldIndex, List<int> attributeIndices)
        {
            RelatedRecordGroup[] groupArray = relatedRecordSet.RelatedRecordGroups;
            RecordSet tempRs = new RecordSet();
            Record[] records;
            Field[] fields = relatedRecordSet.RelatedRecordFields.FieldArray;
            int numAttr = attributeIndices.Count;
            int index;

            // create an array of strings for the attribute aliases
            string[] fieldNames = new string[numAttr];
            Field field;
            for (int i = 0; i < numAttr; i++)
            {
                field = fields[attributeIndices[i]];
                // The alias is used when present, otherwise the field name, and either one is
                // HTML-encoded for display.
                fieldNames[i] = HttpUtility.HtmlEncode((String.IsNullOrEmpty(field.AliasName)) ? field.Name : field.AliasName);
            }

            // now write each record group out
            foreach (RelatedRecordGroup group in groupArray)
            {
                // create a recordset for this group of records
                records = group.Records;
                tempRs.Records = records;

                // The source row id goes through the Rest_ObjectIDForRelatedRecords template as a
                // heading for the group.
                WriteLine(string.Format(GetString("Rest_ObjectIDForRelatedRecords"), group.SourceRowID));
                Write("<br/><i>");
                // The record count is written in italics between two breaks.
                Write(string.Format(GetString("Rest_NumRecords"), records.Length));
                WriteBreakingLine("</i><br/>");
                // write the records like performed normally by query
                string recordValueLine;
                // Embedding the Rest_GenericValue template in recordValueLine makes a second-level
                // format string, indented by four non-breaking spaces, whose placeholders then
                // take the field name and the value.
                foreach (Record record in records)
                {
                    // write the id field
                    recordValueLine = string.Format("&nbsp;&nbsp;&nbsp;&nbsp;{0}", GetString("Rest_GenericValue"));

                    // now write the attribute fields if there are any
                    for (int i = 0; i < numAttr; i++)
                    {
                        index = attributeIndices[i];
                        // The geometry column is skipped here and written after the attributes by
                        // WriteGeometry.
                        if (index != geometryFieldIndex)
                        {
                            // Dates go through DateTimeToUTCString; every other value is converted
                            // to text and HTML-encoded.
                            if (record.Values[index] is DateTime)
                                WriteBreakingLine(string.Format(recordValueLine, fieldNames[i], DateTimeToUTCString((DateTime)record.Values[index])));
                            else
                                WriteBreakingLine(string.Format(recordValueLine, fieldNames[i], HtmlText(record.Values[index])));
                        }
                    }

                    // now write out the geometry if there is one
                    if (geometryFieldIndex >= 0)
                    {
                        // A negative geometryFieldIndex means there is no geometry, and a blank
                        // break ends the record instead.
                        WriteGeometry(record.Values[geometryFieldIndex]);
                    }
                    else
                    {
                        WriteBreakingLine();
                    }
                }
                WriteBreakingLine("<hr>");
            }
        }

        /// <summary>
        /// Writes each record of a query result: an optional italic display value, one indented
        /// line per attribute except the geometry column, then the geometry. Field and value
        /// positions must match, so the first attributeCount fields name the first attributeCount
        /// values.
        /// </summary>
        public void WriteRecords(RecordSet recordSet, int displayFieldIndex, int attributeCount, int geometryFieldIndex)
        {
            Record[] records = recordSet.Records;
            Field[] fields = recordSet.Fields.FieldArray;
            int i;

            // create an array of strings for the attribute aliases
            string[] fieldNames = new string[attributeCount];
            for (i = 0; i < attributeCount; i++)
            {
                // The alias is used when present, otherwise the name, and both are HTML-encoded.
                fieldNames[i] = HttpUtility.HtmlEncode((String.IsNullOrEmpty(fields[i].AliasName)) ? fields[i].Name : fields[i].AliasName);
            }

            string recordValueLine;
            // A negative displayFieldIndex skips the italic display line. The display value is
            // HTML-encoded.
            foreach (Record record in records)
            {
                // write the display field if any
                if (displayFieldIndex >= 0)
                    WriteBreakingLine(string.Format("<i>{0}</i>", HtmlText(record.Values[displayFieldIndex])));

                // write the id field
                recordValueLine = string.Format("&nbsp;&nbsp;&nbsp;&nbsp;{0}", GetString("Rest_GenericValue"));

                // now write the attribute fields if there are any
                for (i = 0; i < attributeCount; i++)
                {
                    // The geometry column is left out of the attribute lines and written
                    // afterwards by WriteGeometry.
                    if (i != geometryFieldIndex)
                    {
                        if (record.Values[i] is DateTime)
                            WriteBreakingLine(string.Format(recordValueLine, fieldNames[i], DateTimeToUTCString((DateTime)record.Values[i])));
                        else
                            WriteBreakingLine(string.Format(recordValueLine, fieldNames[i], HtmlText(record.Values[i])));
                    }
                }

                // now write out the geometry if there is one
                if (geometryFieldIndex >= 0)
                {
                    WriteGeometry(record.Values[geometryFieldIndex]);
                    // When there is a display field, its line already separates the records, so
                    // the extra break after the geometry is written only when there is none.
                    if (displayFieldIndex < 0)
                        WriteBreakingLine();
                }
                else
                {
                    WriteBreakingLine();
                }
            }
        }

        /// <summary>
        /// Writes a geoprocessing value as a bold name/value line. It checks the runtime type in a
        /// fixed order, and the first match wins. Null values and types not listed give an empty
        /// value.
        /// </summary>
        public void WriteGPValueProperty(string name, GPValue gpValue)
        {
            if (gpValue == null)
            {
                WritePropertyNoBr(name, "");
                return;
            }

            if (gpValue is GPString)
            {
                // String values are HTML-encoded.
                WritePropertyNoBr(name, HtmlText(((GPString)gpValue).Value));
                return;
            }

            if (gpValue is GPBoolean)
            {
                // Booleans are lowercased, so True is written as "true".
                WritePropertyNoBr(name, ((GPBoolean)gpValue).Value.ToString().ToLower());
                return;
            }

            if (gpValue is GPDouble)
            {
                WritePropertyNoBr(name, ((GPDouble)gpValue).Value.ToString());
                return;
            }

            if (gpValue is GPLong)
            {
                WritePropertyNoBr(name, ((GPLong)gpValue).Value.ToString());
                return;
            }

            if (gpValue is GPDate)
            {
                // Dates use the default DateTime ToString, so their format follows the server
                // culture rather than DateTimeToUTCString.
                WritePropertyNoBr(name, ((GPDate)gpValue).Value.ToString());
                return;
            }

            if (gpValue is GPLinearUnit)
            {
                GPLinearUnit gplu = (GPLinearUnit)gpValue;
                // Linear units show the number and then the unit name, separated by a space.
                WritePropertyNoBr(name, string.Format("{0} {1}", gplu.Value, gplu.Units));
                return;
            }

            if (gpValue is GPDataFile)
            {
                GPDataFile gpdf = (GPDataFile)gpValue;
                // A link is written only when the data URL is present. The encoded URL serves as
                // both the href and the link text; otherwise the value is empty.
                if ((gpdf.Data != null) && (!String.IsNullOrEmpty(gpdf.Data.URL)))
                {
                    WritePropertyNoBr(name, string.Format("<a target=\"_blank\" href=\"{0}\">{0}</a>", HtmlText(gpdf.Data.URL)));
                    return;
                }
                WritePropertyNoBr(name, "");
                return;
            }

            if (gpValue is GPRasterData)
            {
                GPRasterData gprd = (GPRasterData)gpValue;
                if ((gprd.Data != null) && (!String.IsNullOrEmpty(gprd.Data.URL)))
                {
                    WritePropertyNoBr(name, string.Format("<a target=\"_blank\" href=\"{0}\">{0}</a>", HtmlText(gprd.Data.URL)));
                    return;
                }
                WritePropertyNoBr(name, "");
                return;
            }

            if (gpValue is GPRasterDataLayer)
            {
                GPRasterDataLayer gprdl = (GPRasterDataLayer)gpValue;
                if ((gprdl.Data != null) && (!String.IsNullOrEmpty(gprdl.Data.URL)))
                {
                    // Raster layers also show their format in parentheses after the link, built
                    // with the Rest_GenericValue template.
                    string format = string.Format(GetString("Rest_GenericValue"), GetString("Rest_Format"), gprdl.Format);
                    WritePropertyNoBr(name, string.Format("<a target=\"_blank\" href=\"{0}\">{0}</a> ({1})", HtmlText(gprdl.Data.URL), format));
                    return;
                }
                WritePropertyNoBr(name, "");
                return;
            }

            if (gpValue is GPFeatureRecordSetLayer)
            {
                // Record-set types write the name with an empty value, then a nested list with the
                // geometry type, spatial reference and fields.
                WritePropertyNoBr(name, "");
                WriteLine("<ul>");
                WriteGPRecordSetProperties(((GPFeatureRecordSetLayer)gpValue).RecordSet);
                WriteLine("</ul>");
                return;
            }

            if (gpValue is GPRecordSet)
            {
                WritePropertyNoBr(name, "");
                WriteLine("<ul>");
                WriteGPRecordSetProperties(((GPRecordSet)gpValue).RecordSet);
                WriteLine("</ul>");
                return;
            }

            if (gpValue is GPMultiValue)
            {
                GPMultiValue gpmv = gpValue as GPMultiValue;
                // A missing values array writes the literal "null".
                if (gpmv == null || gpmv.Values == null)
                {
                    WritePropertyNoBr(name, "null");
                    return;
                }

                // The label is written without a break, so the items follow on the same line,
                // separated by ", " with none after the last. For example, three strings a, b and
                // c give "a, b, c".
                WritePropertyNoBrNoBr(name, "");
                for (int i = 0; i < gpmv.Values.Length; i++)
                {
                    WriteGPValuePropertyArrayVal(gpmv.Values[i]);
                    if (i < (gpmv.Values.Length - 1))
                        Write(", ");
                }
                return;
            }

            // if we get to this point, we probably didn't findl the type
            WritePropertyNoBr(name, "");
        }

        /// <summary>
        /// Inline form of WriteGPValueProperty for one element of a multi-value. It writes only the
        /// value text, using the same type order and encodings. Null values and types not listed
        /// write nothing.
        /// </summary>
        public void WriteGPValuePropertyArrayVal(GPValue gpValue)
        {
            if (gpValue == null)
            {
                Write("");
                return;
            }

            if (gpValue is GPString)
            {
                Write(HtmlText(((GPString)gpValue).Value));
                return;
            }

            if (gpValue is GPBoolean)
            {
                Write(((GPBoolean)gpValue).Value.ToString().ToLower());
                return;
            }

            if (gpValue is GPDouble)
            {
                Write(((GPDouble)gpValue).Value.ToString());
                return;
            }

            if (gpValue is GPLong)
            {
                Write(((GPLong)gpValue).Value.ToString());
                return;
            }

            if (gpValue is GPDate)
            {
                Write(((GPDate)gpValue).Value.ToString());
                return;
            }

            if (gpValue is GPLinearUnit)
            {
                GPLinearUnit gplu = (GPLinearUnit)gpValue;
                Write(string.Format("{0} {1}", gplu.Value, gplu.Units));
                return;
            }

            if (gpValue is GPDataFile)
            {
                GPDataFile gpdf = (GPDataFile)gpValue;
                if ((gpdf.Data != null) && (!String.IsNullOrEmpty(gpdf.Data.URL)))
                {
                    Write(string.Format("<a target=\"_blank\" href=\"{0}\">{0}</a>", HtmlText(gpdf.Data.URL)));
                    return;
                }
                Write("");
                return;
            }

            if (gpValue is GPRasterData)
            {
                GPRasterData gprd = (GPRasterData)gpValue;
                if ((gprd.Data != null) && (!String.IsNullOrEmpty(gprd.Data.URL)))
                {
                    Write(string.Format("<a target=\"_blank\" href=\"{0}\">{0}</a>", HtmlText(gprd.Data.URL)));
                    return;
                }
                Write("");
                return;
            }

            if (gpValue is GPRasterDataLayer)
            {
                GPRasterDataLayer gprdl = (GPRasterDataLayer)gpValue;
                if ((gprdl.Data != null) && (!String.IsNullOrEmpty(gprdl.Data.URL)))
                {
                    string format = string.Format(GetString("Rest_GenericValue"), GetString("Rest_Format"), gprdl.Format);
                    Write(string.Format("<a target=\"_blank\" href=\"{0}\">{0}</a> ({1})", HtmlText(gprdl.Data.URL), format));
                    return;
                }
                Write("");
                return;
            }

            if (gpValue is GPFeatureRecordSetLayer)
            {
                // A record set inside a multi-value still opens its own nested list.
                WriteLine("<ul>");
                WriteGPRecordSetProperties(((GPFeatureRecordSetLayer)gpValue).RecordSet);
                WriteLine("</ul>");
                return;
            }

            if (gpValue is GPRecordSet)
            {
                WriteLine("<ul>");
                WriteGPRecordSetProperties(((GPRecordSet)gpValue).RecordSet);
                WriteLine("</ul>");
                return;
            }

            if (gpValue is GPMultiValue)
            {
                GPMultiValue gpmv = gpValue as GPMultiValue;
                if (gpmv == null || gpmv.Values == null)
                {
                    // Uses WriteLine, so the literal "null" ends with a newline in the markup.
                    WriteLine("null");
                    return;
                }

                // Nested multi-values are written element after element, with no separator between
                // them.
                for (int i = 0; i < gpmv.Values.Length; i++)
                {
                    WriteGPValuePropertyArrayVal(gpmv.Values[i]);
                }
                return;
            }
            Write("");
        }

        public void WriteGPValueResultProperty(string name, GPValue gpValue, string resultMap)
        {
            // Builds the relative path results/{name} under the current raw REST path.
            string result = String.Format("{0}/{1}/{2}", Handler.RawRestUriEncoded, "results", name);
            string line = String.Format("<a href=\"{0}/{1}\">{2}</a></li>", Handler.ServicesPath, result, name);
            // Writes the link ending with a closing li tag; the caller opens the item.
            Write(line);
        }

        public void WriteGPValueInputProperty(string name, GPValue gpValue, string resultMap)
        {
            // Same as the result link, but for the inputs/{name} child path.
            string result = String.Format("{0}/{1}/{2}", Handler.RawRestUriEncoded, "inputs", name);
            string line = String.Format("<a href=\"{0}/{1}\">{2}</a></li>", Handler.ServicesPath, result, name);
            Write(line);
        }

        public void WriteGPRecordSetProperties(RecordSet rs)
        {
            esriGeometryType gt;
            SpatialReference sr;
            int geomFieldIndex;
            // The geometry type and spatial reference are written only when GetGeomFromFields
            // finds a geometry field. The fields are written whenever the record set exists.
            if (GPUtils.GetGeomFromFields(rs, out gt, out sr, out geomFieldIndex))
            {
                WritePropertyNoBrLoc("Rest_GeometryType", Enum.GetName(typeof(esriGeometryType), gt));
                WritePropertyNoBrLoc("Rest_SpatialReference", SpatialReferenceToString(sr));
            }

            if (rs != null)
                WriteFieldsPropertyLoc("Rest_Fields", rs.Fields);
        }

        /// <summary>
        /// Write a job message out so that writes a line for the type and then puts the message.
        /// </summary>
        /// <param name="msg">job message to write out</param>
        public void WriteJobMessage(JobMessage msg)
        {
            // The message type's enum name and its description go through the
            // Rest_GenericItalicValue template inside one list item.
            Write("<li>");
            Write(string.Format(GetString("Rest_GenericItalicValue"), Enum.GetName(typeof(esriJobMessageType), msg.MessageType), msg.MessageDesc));
            WriteLine("</li>");
        }
        #endregion

        #region Stuff to help out within the writing of the html (all private methods)
        /// <summary>
        /// Allow for IE8 Compatibility Mode - you need to do this for the charts to show correctly in IE8 as already shipped.
        /// </summary>
        private void AddIE8Compatibility()
        {
            WriteLine("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=7\" />");
        }

        private static string HtmlText(object value)
        {
            // Convert.ToString turns null into an empty string, so the result is never null. Every
            // other value is converted to text and then HTML-encoded.
            return HttpUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Builds one entry per field, keyed by the encoded field name. Optional parts are
        /// collected into a suffix in which each part starts with ", ". For example, showRequired
        /// plus showEditable give ", &lt;required text&gt;, &lt;editable text&gt;". A null fields
        /// object yields an empty collection.
        /// </summary>
        private NameValueCollection GetFieldsCollection(Fields fields, bool showRequired, bool showLength, bool showEditable, bool showDomain)
        {
            NameValueCollection fieldCollection = new NameValueCollection();
            
            if (fields != null)
            {
                foreach (Field field in fields.FieldArray)
                {
                    StringBuilder properties = new StringBuilder();
                    
                    // Boolean flags are lowercased before formatting, so Required shows as "true"
                    // or "false".
                    if (showRequired) 
                    { 
                        properties.Append(", "); 
                        properties.Append(
                            string.Format(GetString("Rest_RequiredLabel"), field.Required.ToString().ToLower())); 
                    }

                    if (showLength) 
                    {
                        // Length is shown only for string, date, XML, GlobalID and GUID fields;
                        // other types never get it, even when showLength is true.
                        if (
                            field.Type == esriFieldType.esriFieldTypeString ||
                            field.Type == esriFieldType.esriFieldTypeDate ||
                            field.Type == esriFieldType.esriFieldTypeXML ||
                            field.Type == esriFieldType.esriFieldTypeGlobalID ||
                            field.Type == esriFieldType.esriFieldTypeGUID
                            )
                        {
                            properties.Append(", ");
                            properties.Append(
                                string.Format(GetString("Rest_LengthLabel"), field.Length.ToString().ToLower()));
                        }
                    }

                    if (showEditable) 
                    { 
                        properties.Append(", ");
                        properties.Append(
                            string.Format(GetString("Rest_EditableLabel"), field.Editable.ToString().ToLower())); 
                    }
                    
                    // The domain part is added only when the field has one, and it is written with
                    // its "Domain:" prefix.
                    if (showDomain && field.Domain != null) 
                    { 
                        properties.Append(", "); 
                        properties.Append(GetDomainAsString(field.Domain, true)); 
                    }

                    // A non-empty suffix selects the Rest_FieldDescription template with type,
                    // alias and suffix. Otherwise Rest_FieldInfo is used with just type and alias.
                    if (properties.Length > 0)
                    {
                        fieldCollection.Add(
                            HttpUtility.HtmlEncode(field.Name), string.Format(
                            GetString("Rest_FieldDescription"),
                            Enum.GetName(typeof(esriFieldType), field.Type),
                            HttpUtility.HtmlEncode(String.IsNullOrEmpty(field.AliasName) ? field.Name : field.AliasName),
                            properties.ToString()));
                    }
                    else
                    {
                        fieldCollection.Add(
                            HttpUtility.HtmlEncode(field.Name), string.Format(
                            GetString("Rest_FieldInfo"),
                            Enum.GetName(typeof(esriFieldType), field.Type),
                            HttpUtility.HtmlEncode(!String.IsNullOrEmpty(field.AliasName) ? field.AliasName : field.Name)));

                    }

                }
            }

            return fieldCollection;
        }

        /// <summary>
        /// Returns the placement type's enum name for polygon, point or line placement
        /// descriptions, checked in that order. Any other type, or null, gives null.
        /// </summary>
        internal string ToString(LabelPlacementDescription plDesc)
        {
            PolygonLabelPlacementDescription polyLabelPlDesc = plDesc as PolygonLabelPlacementDescription;
            if (polyLabelPlDesc != null)
            {
                esriServerPolygonLabelPlacementType type = polyLabelPlDesc.Type;
                return Enum.GetName(typeof(esriServerPolygonLabelPlacementType), type);
            }

            PointLabelPlacementDescription pointPlDesc = plDesc as PointLabelPlacementDescription;
            if (pointPlDesc != null)
            {
                esriServerPointLabelPlacementType type = pointPlDesc.Type;
                return Enum.GetName(typeof(esriServerPointLabelPlacementType), type);
            }

            LineLabelPlacementDescription lineLabelPlDesc = plDesc as LineLabelPlacementDescription;
            if (lineLabelPlDesc != null)
            {
                esriServerLineLabelPlacementType type = lineLabelPlDesc.Type;
                return Enum.GetName(typeof(esriServerLineLabelPlacementType), type);
            }

            return null;
        }

        /// <summary>
        /// Writes labeling info as a nested list with one group per label class: placement,
        /// expression, coded-value flag, symbol and scale limits. A null description writes the
        /// name with "not available".
        /// </summary>
        internal void WriteLabelingDescription(string name, LabelingDescription labelDesc)
        {
            if (labelDesc == null)
            {
                WritePropertyLocNoBoldNoBr(name, GetString("Rest_NotAvailable"));
                return;
            }

            LabelClassDescription[] labelClasses = labelDesc.LabelClassDescriptions;

            WritePropertyLocNoBoldNoBr("Rest_LabelingInfo", "");
            Write("<ul>");
            foreach (LabelClassDescription lcd in labelClasses)
            {
                WritePropertyLocNoBoldNoBr("Rest_LabelPlacement", ToString(lcd.LabelPlacementDescription));

                WritePropertyLocNoBoldNoBr("Rest_LabelExpression", lcd.LabelExpression);
                // A coded-value flag that is not specified is shown as "false".
                if (lcd.UseCodedValueSpecified)
                {
                    WritePropertyLocNoBoldNoBr("Rest_UseCodedValues", lcd.UseCodedValue.ToString());
                }
                else
                {
                    WritePropertyLocNoBoldNoBr("Rest_UseCodedValues", "false");
                }

                // Label symbols are written after WriteLayerDrawingDescription has cleared
                // symbolParentURL, so picture URIs here are used as they stand.
                WriteSymbol("Rest_Symbol", lcd.Symbol);

                // Each scale limit appears only when it is specified.
                if (lcd.MinimumScaleSpecified)
                {
                    WritePropertyLocNoBoldNoBr("Rest_MinScale", lcd.MinimumScale.ToString());
                }
                if (lcd.MaximumScaleSpecified)
                {
                    WritePropertyLocNoBoldNoBr("Rest_MaxScale", lcd.MaximumScale.ToString());
                }
            }
            Write("</ul>");
        }


        /// <summary>
        /// Writes a drawing description as a nested list holding the renderer, the transparency and
        /// the labeling. A null description writes nothing.
        /// </summary>
        public void WriteLayerDrawingDescription(RequestHandler handler, string name, FeatureLayerDrawingDescription drawingDesc, string imagesUrl)
        {
            if (drawingDesc == null)
                return;
            WritePropertyNoBrLoc(name, "");
            Write("<ul>");
            // The images URL applies only to the renderer's symbols. Resetting it to null right
            // after means the labeling symbols below, and any later calls, use picture URIs
            // without a prefix.
            symbolParentURL = imagesUrl;
            WriteRenderer("Rest_RendererLabel", handler, drawingDesc.FeatureRenderer);
            symbolParentURL = null;

            // Transparency is written only when it is specified.
            if (drawingDesc.TransparencySpecified)
            {
                WritePropertyLocNoBoldNoBr("Rest_Transparency", drawingDesc.Transparency.ToString());
            }

            WriteLabelingDescription("Rest_LabelingInfo", drawingDesc.LabelingDescription);

            Write("</ul>");
        }

        // Need to use a different virtual path if the rest url is part of a MapServer (for getting custom images).
        // So we pass the images url from the parent map service if we are writing the feature server drawing def.
        // Otherwise (for a ClassBreaksRenderer for example), we search for the images in the directory of the url.
        internal void WriteRenderer(string name, RequestHandler handler, FeatureRenderer renderer)
        {
            // A null renderer writes nothing. Known types are dispatched to their own writers.
            if (renderer == null)
                return;
            if (renderer is SimpleRenderer)
            {
                WriteSimpleRenderer(name, (SimpleRenderer)renderer);
            }
            else if (renderer is ClassBreaksRenderer)
            {
                WriteClassBreaksRenderer(name, (ClassBreaksRenderer)renderer);
            }
            else if (renderer is UniqueValueRenderer)
            {
                WriteUniqueValueRenderer(name, (UniqueValueRenderer)renderer);
            }
            else
            {
                // Renderer classes not handled above are written as "unsupportedType" plus the
                // runtime type name, so they are still visible on the page.
                WritePropertyNoBrLoc(name, "");
                WritePropertyLoc("Rest_Type", "unsupportedType");
                WritePropertyLoc("Rest_TypeName", renderer.GetType().ToString());
            }
        }

        /// <summary>
        /// Writes the three field names, the delimiter, the default symbol and label, and the value
        /// infos, all inside one nested list. A null renderer writes nothing.
        /// </summary>
        internal void WriteUniqueValueRenderer(string name, UniqueValueRenderer uniqueValueRenderer)
        {
            if (uniqueValueRenderer == null)
                return;

            WritePropertyLocNoBoldNoBr(name, "");
            Write("<ul>");
            
            WritePropertyLocNoBold("Rest_UniqueValueRenderer", "");
            WritePropertyLocNoBoldNoBr("Rest_Field1", uniqueValueRenderer.Field1);
            WritePropertyLocNoBoldNoBr("Rest_Field2", uniqueValueRenderer.Field2);
            WritePropertyLocNoBoldNoBr("Rest_Field3", uniqueValueRenderer.Field3);
            WritePropertyLocNoBoldNoBr("Rest_FieldDelimiter", uniqueValueRenderer.FieldDelimiter);
            WriteSymbol("Rest_DefaultSymbol", uniqueValueRenderer.DefaultSymbol);
            WritePropertyLocNoBoldNoBr("Rest_DefaultLabel", uniqueValueRenderer.DefaultLabel);
            WriteUniqueValueInfos("Rest_UniqueValueInfos", uniqueValueRenderer.UniqueValueInfos);

            Write("</ul>");
        }

        /// <summary>
        /// For each info, the value is written as a list item, followed by its label, description
        /// and symbol. A null array writes nothing.
        /// </summary>
        private void WriteUniqueValueInfos(string name, UniqueValueInfo[] uniqueValueInfos)
        {
            if (uniqueValueInfos == null)
                return;

            WritePropertyLocNoBoldNoBr(name, "");
            Write("<ul>");
            foreach (UniqueValueInfo uvi in uniqueValueInfos)
            {
                Write("<li>");
                WritePropertyLocNoBoldNoBr("Rest_Value", uvi.Value);
                Write("</li>");
                WritePropertyLocNoBoldNoBr("Rest_Label", uvi.Label);
                WritePropertyLocNoBoldNoBr("Rest_Description", uvi.Description);
                WriteSymbol("Rest_Symbol", uvi.Symbol);
            }
            Write("</ul>");
        }

        /// <summary>
        /// Writes the type "classBreaks", the field, the minimum value and the breaks in a nested
        /// list. A null renderer writes nothing.
        /// </summary>
        internal void WriteClassBreaksRenderer(string name, ClassBreaksRenderer classBreaksRenderer)
        {
            if (classBreaksRenderer == null)
                return;

            WritePropertyNoBrLoc(name, "");
            Write("<ul>");

            WritePropertyLocNoBoldNoBr("Rest_Type", "classBreaks");
            
            WritePropertyLocNoBoldNoBr("Rest_Field", classBreaksRenderer.Field);
            WritePropertyLocNoBoldNoBr("Rest_MinValue", classBreaksRenderer.MinimumValue.ToString());
            WriteClassBreakInfos("Rest_ClassBreakInfos", classBreaksRenderer.ClassBreakInfos);

            Write("</ul>");
        }

        /// <summary>
        /// Each break writes its class maximum as a list item, then its label, description and
        /// symbol. A null array writes nothing.
        /// </summary>
        private void WriteClassBreakInfos(string name, ClassBreakInfo[] classBreakInfos)
        {
            if (classBreakInfos == null)
                return;

            WritePropertyNoBrLoc(name, "");
            Write("<ul>");
            foreach (ClassBreakInfo cbi in classBreakInfos)
            {
                Write("<li>");
                WritePropertyLocNoBoldNoBr("Rest_ClassMaxValue", cbi.ClassMaximumValue.ToString());
                Write("</li>");
                WritePropertyLocNoBoldNoBr("Rest_Label", cbi.Label);
                WritePropertyLocNoBoldNoBr("Rest_Description", cbi.Description);
                WriteSymbol("Rest_Symbol", cbi.Symbol);
            }
            Write("</ul>");
        }

        /// <summary>
        /// Writes the simple renderer heading, then its symbol, label and description in a nested
        /// list.
        /// </summary>
        private void WriteSimpleRenderer(string name, SimpleRenderer simpleRenderer)
        {
            if (simpleRenderer == null)
                return;

            WritePropertyLocNoBoldNoBr(name, "");
            Write("<ul>");

            WritePropertyLocNoBoldNoBr("Rest_SimpleRenderer", "");
            WriteSymbol("Rest_Symbol", simpleRenderer.Symbol);
            WritePropertyLocNoBoldNoBr("Rest_Label", simpleRenderer.Label);

            WritePropertyLocNoBoldNoBr("Rest_Description", simpleRenderer.Description);

            Write("</ul>");
        }

        /// <summary>
        /// Checks the symbol's runtime type and writes an italic localized type heading, a break,
        /// then the symbol's properties. Types not listed, including null, get only the unsupported
        /// heading.
        /// </summary>
        internal void WriteSymbol(Symbol symbol)
        {
            if (symbol is SimpleMarkerSymbol)
            {
                Write(string.Format("<i>{0}:</i>", GetString("Rest_SimpleMarkerSymbol")));
                WriteBreakingLine();
                WriteSimpleMarkerSymbol((SimpleMarkerSymbol)symbol);
            }
            else if (symbol is SimpleLineSymbol)
            {
                Write(string.Format("<i>{0}:</i>", GetString("Rest_SimpleLineSymbol")));
                WriteBreakingLine();
                WriteSimpleLineSymbol((SimpleLineSymbol)symbol);
            }
            else if (symbol is SimpleFillSymbol)
            {
                Write(string.Format("<i>{0}:</i>", GetString("Rest_SimpleFillSymbol")));
                WriteBreakingLine();
                WriteSimpleFillSymbol((SimpleFillSymbol)symbol);
            }
            else if (symbol is PictureMarkerSymbol)
            {
                Write(string.Format("<i>{0}:</i>", GetString("Rest_PictureMarkerSymbol")));
                WriteBreakingLine();
                WritePictureMarkerSymbol((PictureMarkerSymbol)symbol);
            }
            else if (symbol is PictureFillSymbol)
            {
                Write(string.Format("<i>{0}:</i>", GetString("Rest_PictureFillSymbol")));
                WriteBreakingLine();
                WritePictureFillSymbol((PictureFillSymbol)symbol);
            }
            else if (symbol is SimpleTextSymbol)
            {
                Write(string.Format("<i>{0}:</i>", GetString("Rest_SimpleTextSymbol")));
                WriteBreakingLine();
                WriteSimpleTextSymbol((SimpleTextSymbol)symbol);
            }
            else
            {
                Write(string.Format("<i>{0}</i>", GetString("Rest_UnsupportedSymbol")));
                WriteBreakingLine();
            }
        }

        /// <summary>
        /// A null symbol writes "not available" with no break. When symbolParentURL is set, the
        /// picture URI is combined with it through RestUtils.CombineUri; otherwise the URI is used
        /// alone.
        /// </summary>
        private void WritePictureFillSymbol(PictureFillSymbol pictureFillSymbol)
        {
            if (pictureFillSymbol == null)
            {
                Write(GetString("Rest_NotAvailable"));
                return;
            }
            string url;

            if (!string.IsNullOrEmpty(symbolParentURL))
            {
                url = RestUtils.CombineUri(symbolParentURL, pictureFillSymbol.PictureUri);
            }
            else
            {
                url = pictureFillSymbol.PictureUri;
            }

            // An empty resulting URL writes an italic "not specified" message instead of an img
            // tag; either way a break follows.
            if (!string.IsNullOrEmpty(url))
            {
                Write("<img src='" + url + "'/>");
            }
            else
            {
                Write(string.Format("<i>{0}</i>", GetString("Rest_PictureUrlNotSpecified")));
            }
            WriteBreakingLine();
        }

        /// <summary>
        /// Same resolution rules as WritePictureFillSymbol, applied to marker symbols.
        /// </summary>
        private void WritePictureMarkerSymbol(PictureMarkerSymbol pictureMarkerSymbol)
        {
            if (pictureMarkerSymbol == null)
            {
                Write(GetString("Rest_NotAvailable"));
                return;
            }
            string url;

            if (!string.IsNullOrEmpty(symbolParentURL))
            {
                url = RestUtils.CombineUri(symbolParentURL, pictureMarkerSymbol.PictureUri);
            }
            else
            {
                url = pictureMarkerSymbol.PictureUri;
            }

            if (!string.IsNullOrEmpty(url))
            {
                Write("<img src='" + url + "'/>");
            }
            else
            {
                Write(string.Format("<i>{0}</i>", GetString("Rest_PictureUrlNotSpecified")));
            }
            WriteBreakingLine();
        }

        /// <summary>
        /// Writes one inline property through the Rest_GenericValue template. appendComma lets
        /// callers chain properties on one line, passing false for the last one.
        /// </summary>
        private void WriteSymbolProperty(string name, string value, bool appendComma)
        {
            Write(string.Format(GetString("Rest_GenericValue"), GetString(name), value));
            if (appendComma)
                Write(", ");
        }

        /// <summary>
        /// Writes style, color, size, angle and offsets on one line. An outline block with color
        /// and width follows only when OutlineColor is set.
        /// </summary>
        internal void WriteSimpleMarkerSymbol(SimpleMarkerSymbol symbol)
        {
            if (symbol == null)
            {
                Write(GetString("Rest_NotAvailable"));
                return;
            }

            WriteSymbolProperty("Rest_Style", symbol.Style.ToString(), true);
            WriteColor(symbol.Color, true);
            WriteSymbolProperty("Rest_Size", symbol.Size.ToString(), true);
            WriteSymbolProperty("Rest_Angle", symbol.Angle.ToString(), true);
            WriteSymbolProperty("Rest_XOffset", symbol.XOffset.ToString(), true);
            WriteSymbolProperty("Rest_YOffset", symbol.YOffset.ToString(), false);

            if (symbol.OutlineColor != null)
            {
                WriteBreakingLine();
                Write(GetString("Rest_Outline"));
                Write("<ul>");
                WriteColor(symbol.OutlineColor, true);
                WriteSymbolProperty("Rest_Width", symbol.OutlineSize.ToString(), false);
                Write("</ul>");
            }
        }

        /// <summary>
        /// Writes style, color and width on one line; a null symbol writes "not available".
        /// </summary>
        internal void WriteSimpleLineSymbol(SimpleLineSymbol symbol)
        {
            if (symbol == null)
            {
                Write(GetString("Rest_NotAvailable"));
                return;
            }

            WriteSymbolProperty("Rest_Style", symbol.Style.ToString(), true);
            WriteColor(symbol.Color, true);
            WriteSymbolProperty("Rest_Width", symbol.Width.ToString(), false);
        }

        /// <summary>
        /// Writes style and color, then a break and an outline heading.
        /// </summary>
        internal void WriteSimpleFillSymbol(SimpleFillSymbol symbol)
        {
            if (symbol == null)
            {
                Write(GetString("Rest_NotAvailable"));
                return;
            }

            WriteSymbolProperty("Rest_Style", symbol.Style.ToString(), true);
            WriteColor(symbol.Color, false);

            WriteBreakingLine();
            WritePropertyLocNoBoldNoBr("Rest_Outline", "");

            // The outline is nested through WriteSymbol only when it is a SimpleLineSymbol;
            // anything else, including null, shows "None".
            if (symbol.Outline is SimpleLineSymbol)
            {
                Write("<ul>");
                WriteSymbol(symbol.Outline);
                Write("</ul>");
            }
            else
            {
                Write(GetString("Rest_None"));
            }
        }

        /// <summary>
        /// An RGB color is written as [r, g, b, alpha], for example [255, 0, 0, 255]. Other color
        /// types and null show the undefined-color text.
        /// </summary>
        internal void WriteColor(Color color, bool appendComma)
        {
            string s;
            RgbColor rgbColor = color as RgbColor;

            if (rgbColor == null)
            {
                s = GetString("Rest_UndefinedColor");
            }
            else
            {
                s = string.Format("[{0}, {1}, {2}, {3}]",
                    rgbColor.Red, rgbColor.Green, rgbColor.Blue, rgbColor.AlphaValue);
            }
            WriteSymbolProperty("Rest_Color", s, appendComma);
        }

        /// <summary>
        /// Wraps WriteSymbol under a localized heading inside its own list, so every symbol is
        /// indented one level.
        /// </summary>
        internal void WriteSymbol(string name, Symbol symbol)
        {
            WritePropertyLocNoBoldNoBr(name, "");
            Write("<ul>");
            WriteSymbol(symbol);
            Write("</ul>");
        }

        /// <summary>
        /// A null symbol writes nothing. Colors go through the labelled list overload of
        /// WriteColor. Vertical alignment is always written; the other optional font properties
        /// only when they are specified.
        /// </summary>
        private void WriteSimpleTextSymbol(SimpleTextSymbol sts)
        {
            if (sts == null)
                return;

            WritePropertyLocNoBoldNoBr("Rest_Type", "esriTS");

            WriteColor("Rest_Color", sts.Color);
            WriteColor("Rest_BackgroundColor", sts.BackgroundColor);
            WriteColor("Rest_BorderLineColor", sts.OutlineColor);
            WritePropertyLocNoBoldNoBr("Rest_VerticalAlignment", 
                Enum.GetName(typeof(esriSimpleTextVerticalAlignment), sts.VerticalAlignment));
            if (sts.HorizontalAlignmentSpecified)
            {
                WritePropertyLocNoBoldNoBr("Rest_HorizontalAlignment", 
                    Enum.GetName(typeof(esriSimpleTextHorizontalAlignment), sts.HorizontalAlignment));
            }
            WritePropertyLocNoBoldNoBr("Rest_RightToLeft", sts.RightToLeft.ToString());

            WritePropertyLocNoBoldNoBr("Rest_Angle", sts.Angle.ToString());
            WritePropertyLocNoBoldNoBr("Rest_XOffset", sts.XOffset.ToString());
            WritePropertyLocNoBoldNoBr("Rest_YOffset", sts.YOffset.ToString());

            WritePropertyLocNoBoldNoBr("Rest_FontFamily", sts.FontFamilyName);

            if (sts.SizeSpecified)
            {
                WritePropertyLocNoBoldNoBr("Rest_FontSize", sts.Size.ToString());
            }
            if (sts.FontStyleSpecified)
            {
                WritePropertyLocNoBoldNoBr("Rest_FontStyle", Enum.GetName(typeof(esriFontStyle), sts.FontStyle));
            }
            if (sts.FontWeightSpecified)
            {
                WritePropertyLocNoBoldNoBr("Rest_FontWeight", Enum.GetName(typeof(esriFontWeight), sts.FontWeight));
            }
            if (sts.FontDecorationSpecified)
            {
                WritePropertyLocNoBoldNoBr("Rest_FontDecoration", Enum.GetName(typeof(esriFontDecoration), sts.FontDecoration));
            }
        }


        /// <summary>
        /// Differs from the other WriteColor overload: null writes "null", a non-RGB color writes
        /// nothing at all, and an RGB color writes the label plus "r, g, b, a" with a break.
        /// </summary>
        private void WriteColor(string name, Color color)
        {
            if (color == null)
            {
                WritePropertyLocNoBoldNoBr(name, "null");
                return;
            }

            RgbColor rgbColor = color as RgbColor;
            if (rgbColor == null)
                return;

            int[] array = new int[] {rgbColor.Red, rgbColor.Green, rgbColor.Blue, rgbColor.AlphaValue};

            WriteArrayPropertyNoBoldNoBrLoc(name, array);
        }

        /// <summary>
        /// Checks the geometry's runtime type. Null writes "not available" inside a list, and a
        /// non-null geometry of any other type writes nothing.
        /// </summary>
        public void WriteGeometry(object geometry)
        {
            if (geometry != null)
            {
                if (geometry is PointN)
                {
                    WritePoint((PointN)geometry);
                }
                else if (geometry is EnvelopeN)
                {
                    WriteEnvelope((EnvelopeN)geometry);
                }
                else if (geometry is PolygonN)
                {
                    WritePolygon((PolygonN)geometry);
                }
                else if (geometry is PolylineN)
                {
                    WritePolyline((PolylineN)geometry);
                }
                else if (geometry is MultipointN)
                {
                    WriteMultipoint((MultipointN)geometry);
                }
            }
            else
            {
                WriteBreakingLine("<ul>" + GetString("Rest_NotAvailable") + "</ul>");
            }
        }

        public void WriteEnvelope(EnvelopeN env)
        {
            WriteEnvelope(env, true);
        }

        /// <summary>
        /// The spatial reference is not null-checked here; SpatialReferenceToString turns null into
        /// an empty value, so only its label appears.
        /// </summary>
        public void WriteEnvelope(EnvelopeN env, bool includeSR)
        {
            WriteLine("<ul>");
            Write("<i>");
            WriteLabelLoc("Rest_Envelope");
            WriteBreakingLine("</i>");
            // The bounds are formatted with the invariant culture, as in WriteExtentPropertyLoc.
            WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_XMinValue"), env.XMin));
            WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_YMinValue"), env.YMin));
            WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_XMaxValue"), env.XMax));
            WriteBreakingLine(string.Format(CultureInfo.InvariantCulture, GetString("Rest_YMaxValue"), env.YMax));
            if (includeSR)
                WriteSpatialReference(env.SpatialReference);
            WriteLine("</ul>");
        }

        public void WritePoint(string name, PointN point)
        {
            WriteLine("<ul>");
            Write("<i>");
            Write(GetString(name));
            WriteBreakingLine("</i>");

            // X and Y are formatted with the current culture, unlike the envelope bounds.
            WriteBreakingLine(string.Format(GetString("Rest_XValue"), point.X));
            WriteBreakingLine(string.Format(GetString("Rest_YValue"), point.Y));
            if (point.SpatialReference != null)
                WriteSpatialReference(point.SpatialReference);

            WriteLine("</ul>");
        }

        public void WritePoint(PointN point)
        {
            WritePoint("Rest_PointLabel", point);
        }

        public void WritePolyline(PolylineN polyline)
        {
            WriteLine("<ul>");
            Write("<i>");
            WriteLabelLoc("Rest_Polyline");
            WriteBreakingLine("</i>");

            // Paths are numbered from 0, and each one shows at most three coordinates through
            // WritePointArray.
            Path[] paths = polyline.PathArray;
            if (paths != null)
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    Write(string.Format(GetString("Rest_PathNumLabel"), i));
                    WritePointArray(paths[i].PointArray);
                    WriteBreakingLine();
                }
            }

            if (polyline.SpatialReference != null)
                WriteSpatialReference(polyline.SpatialReference);

            WriteLine("</ul>");
        }

        public void WritePolygon(PolygonN polygon)
        {
            WriteLine("<ul>");
            Write("<i>");
            WriteLabelLoc("Rest_Polygon");
            WriteBreakingLine("</i>");

            // Rings are numbered from 0, with the same three-coordinate limit as polyline paths.
            Ring[] rings = polygon.RingArray;
            if (rings != null)
            {
                for (int i = 0; i < rings.Length; i++)
                {
                    Write(string.Format(GetString("Rest_RingNumLabel"), i));
                    WritePointArray(rings[i].PointArray);
                    WriteBreakingLine();
                }
            }

            if (polygon.SpatialReference != null)
                WriteSpatialReference(polygon.SpatialReference);

            WriteLine("</ul>");
        }

        /// <summary>
        /// Writes at most three coordinates, separated by commas. At the fourth point it writes one
        /// italic note with the remaining count and stops; for example, 10 points show three and
        /// the note gets 7. Each element must be a PointN, because of the cast.
        /// </summary>
        private void WritePointArray(Point[] points)
        {
            if (points != null)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    if (i == 3)
                    {
                        Write("<i>");
                        Write(string.Format(GetString("Rest_MoreData"), points.Length - i));
                        Write("</i>");
                        break;
                    }
                    else
                    {
                        if (i > 0)
                            Write(",");
                        PointN p = (PointN)points[i];
                        Write(string.Format(GetString("Rest_Coordinate"), p.X, p.Y));
                    }
                }
            }
        }

        public void WriteMultipoint(MultipointN multipoint)
        {
            WriteLine("<ul>");
            Write("<i>");
            Write(GetString("Rest_MultipointLabel"));
            WriteBreakingLine("</i>");
            // The multipoint uses the same three-point cutoff as paths and rings.
            WritePointArray(multipoint.PointArray);
            if (multipoint.SpatialReference != null)
                WriteSpatialReference(multipoint.SpatialReference);

            WriteLine("</ul>");
        }

        /// <summary>
        /// Meant for writing links so that you can write them with the proper tokens.
        /// </summary>
        /// <param name="href">link to write out in actual href - will add token</param>
        public string WriteToken(string href)
        {
            // The token is appended only when tokens are required, a handler token exists, and its
            // text is non-empty; otherwise href is returned unchanged.
            if (!Handler.RestAppConfig.RequireToken || Handler.Token == null)
                return href;

            string token = Handler.Token.ToString();
            if (string.IsNullOrEmpty(token))
                return href;

            string ret;
            // The separator depends on whether href already has a query string. For example,
            // "layers" becomes "layers?token=t" and "layers?f=json" becomes
            // "layers?f=json&token=t".
            if (href.Contains("?"))
                ret = string.Format("{0}&token={1}", href, token);
            else
                ret = string.Format("{0}?token={1}", href, token);

            return ret;
        }

        /// <summary>
        /// Writes a table row with a localized label and a text input. The name, value and size
        /// attributes are HTML-encoded, and the size attribute is left out when size is null or
        /// empty.
        /// </summary>
        protected void WriteTextInput(string label, string name, string value, string size)
        {
            string input;
            if (string.IsNullOrEmpty(size))
            {
                input = string.Format("<input type=\"text\" name=\"{0}\" value=\"{1}\" />", HtmlText(name), HtmlText(value));
            }
            else
            {
                input = string.Format("<input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"{2}\" />", HtmlText(name), HtmlText(value), HtmlText(size));
            }

            // write it out in a table like the request stuff thus far...
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLine(GetString(label));
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(input);
            WriteLine("</td>");
            WriteLine("</tr>");
        }

        /// <summary>
        /// Formats a domain as text. Coded-value domains list at most three "[code: name]" pairs,
        /// and range domains show "[min, max]". writePropertyName picks a "Domain: kind: " prefix
        /// over an italic kind label. A null domain gives an empty string, and any other domain
        /// type throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetDomainAsString(Domain domain, bool writePropertyName)
        {
            if (domain == null)
                return String.Empty;

            System.Text.StringBuilder domainSb = new System.Text.StringBuilder(20);

            CodedValueDomain codedDomain = domain as CodedValueDomain;
            RangeDomain rangeDomain = domain as RangeDomain;

            if (codedDomain != null)
            {
                string start;
                if (writePropertyName)
                {
                    start = string.Format("{0}: {1}: ", GetString("Rest_Domain"), GetString("Rest_CodedValues"));
                }
                else
                {
                    start = string.Format("<i>{0}:</i>", GetString("Rest_CodedValues"));
                }
                domainSb.Append(start);
                // Trace with five codes: items 0 and 1 are each followed by ", ", and item 2 is
                // added with ", ". At i = 2, moreItems is 5 - 2 - 1 = 2, so an italic note for 2
                // more is added and the loop stops. With exactly three codes, moreItems is 0 and
                // nothing is added.
                for (int i = 0; i < codedDomain.CodedValues.Length; i++)
                {
                    CodedValue cv = codedDomain.CodedValues[i];
                    domainSb.Append(string.Format("[{0}: {1}]", ((Object)cv.Code).ToString(), cv.Name));
                    if (i < codedDomain.CodedValues.Length - 1)
                        domainSb.Append(", ");
                    if (i > 1)
                    {
                        int moreItems = codedDomain.CodedValues.Length - i - 1;
                        if (moreItems <= 0)
                            break;
                        string more = string.Format(GetString("Rest_More"), moreItems);
                        domainSb.AppendFormat("<i>{0}</i>", more);
                        break;
                    }
                }
            }
            else if (rangeDomain != null)
            {
                string start;
                if (writePropertyName)
                {
                    start = string.Format("{0}: {1}: ", GetString("Rest_Domain"), GetString("Rest_Range"));
                }
                else
                {
                    start = string.Format("<i>{0}:</i>", GetString("Rest_Range"));
                }
                domainSb.Append(start);
                // Minimum and maximum are boxed and converted with ToString, so their format
                // follows their runtime type and the current culture.
                domainSb.Append(string.Format("[{0}, {1}]", ((Object)rangeDomain.MinValue).ToString(), ((Object)rangeDomain.MaxValue).ToString()));
            }
            else
            {
                throw new ArgumentOutOfRangeException(GetString("Rest_UnknownDomainType"));
            }

            return domainSb.ToString();
        }
        /// <summary>
        /// Writes a subtype's code, name and a list of per-field domains, using the inherited
        /// marker or the domain text without its property prefix, and ends with the closing tags
        /// and a rule that separate subtypes.
        /// </summary>
        public void WriteSubType(string subtypeFieldName, SubtypeInfo si)
        {
            WritePropertyLocNoBoldNoBr("Rest_ID", si.SubtypeCode.ToString());
            WritePropertyLocNoBoldNoBr("Rest_Name", si.SubtypeName);
            WritePropertyLocNoBoldNoBr("Rest_Domains", "");
            Write("<ul>");
            foreach(FieldDomainInfo info in si.FieldDomainInfos)
            {
                Write("<li>");
                WritePropertyLocNoBoldNoBr("Rest_FieldName", info.FieldName);
                
                if (info.IsInherited)
                {
                    // The "Inherited" marker is a literal, not a localized resource.
                    WriteBreakingLine("<i>Inherited</i>");
                }
                else
                {
                    WriteBreakingLine(GetDomainAsString(info.Domain, false));
                }
                Write("</li>");
            }
            Write("</ul>");// end the shading ul
            Write("</ul>");// end fields ul
            Write("</ul>");// end table inside this subtype's ul
            Write("<hr>");// separate subtypes with a line
        }

        #endregion
    }
}
