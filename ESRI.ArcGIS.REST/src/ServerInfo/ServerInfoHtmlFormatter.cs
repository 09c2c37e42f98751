/*
 * Renders the server-information page as HTML from ServerInfoRequestHandler. It shows the current
 * version, the SOAP and secure SOAP URLs, whether token security is on with the token service URL,
 * and then a link to the same page in JSON form.
 */
using System;

namespace ESRI.ArcGIS.REST.ServerInfo
{
    class ServerInfoHtmlFormatter : HtmlFormatter
    {
        private ServerInfoRequestHandler handler;

        public ServerInfoHtmlFormatter(ServerInfoRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override string Header
        {
            get { return String.Format(GetString("Rest_ServerInformation")); }
        }

        protected override void WriteBody()
        {
            // Any error leaves the body entirely empty.
            if (Errors.Count > 0)
            {
                return;
            }
            WriteBreakingLine(String.Format("<b>{0} </b>{1}", GetString("Rest_CurrentVersionLabel"), handler.ServerVersion));
            WriteBreakingLine();
            WriteBreakingLine(String.Format("<b>{0} </b>{1}", GetString("Rest_SoapUrlLabel"), handler.RestConfig.GISServer.SoapUrl));
            WriteBreakingLine();
            WriteBreakingLine(String.Format("<b>{0} </b>{1}", GetString("Rest_SecureSoapUrlLabel"), handler.RestConfig.GISServer.SoapSslUrl));
            WriteBreakingLine();
            // Writes an empty property value, so the label serves as the heading for the list that
            // follows.
            WritePropertyNoBr(GetString("Rest_AuthInfo"), "");
            Write("<ul>");
            // A bool formats as "True" or "False".
            Write(string.Format("<li><i>{0}</i> : {1}</li>", GetString("Rest_IsTokenBasedSecurity"), handler.IsTokenBasedSecurity));
            // Empty when token security is off, because the handler fills the URL only when it is
            // on.
            Write(string.Format("<li><i>{0}</i> : {1}</li>", GetString("Rest_TokenServiceUrl"), handler.TokenServicesUrl));
            Write("</ul>");
            WriteSupportedInterfaces();
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteServerInfoBreadcrumbs(handler);
        }

        private void WriteSupportedInterfaces()
        {
            // write out supported interfaces
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // f=json&pretty=true spells out the values of Constants.QS_FORMAT and QS_JSON_PRETTY
            // literally. Changing those constants would not change this link.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}?f=json&pretty=true\">{1}</a>", handler.ServerInfoPath, GetString("Rest_REST")));
            WriteBreakingLine(@"<br/>");
        }
    }
}
