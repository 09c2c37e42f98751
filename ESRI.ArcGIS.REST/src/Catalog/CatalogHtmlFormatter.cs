/*
 * Renders the HTML catalog page for one services folder on top of the HtmlFormatter base, reading
 * every value from the CatalogRequestHandler given at construction. Init records a Forbidden error
 * when the folder requires SSL and the request is not over https. WriteBody writes the current
 * version, an optional KMZ footprints link, the child folders, the services of recognised types,
 * and links to other output formats. Header, WriteHead and WriteBreadcrumbs fill in the rest of
 * the page.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;

namespace ESRI.ArcGIS.REST.Catalog
{
    internal class CatalogHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Kept as the concrete CatalogRequestHandler so that folder members such as Folder,
        /// ChildFolders and Services can be reached; the base receives the same object.
        /// </summary>
        CatalogRequestHandler handler;


        public CatalogHtmlFormatter(CatalogRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }



        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFolderBreadcrumbs(handler);
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_FolderHeader"), handler.FolderName);
            }
        }

        protected override void WriteHead()
        {
            AddTitle();
            AddCssLink();
            AddMetaTags();
        }

        public override void Init()
        {
            base.Init();
            // The scheme comparison ignores case, so "HTTPS" also passes. When Folder is null this
            // check is skipped and WriteBody reports the folder as not found.
            if (handler.Folder != null && handler.Folder.RequireSSL && string.Compare(Context.Request.Url.Scheme, "https", true) != 0)
            {
                // The error is stored on RestException rather than thrown here.
                RestException = new RestException(GetString("Rest_SSLRequired"), null, HttpStatusCode.Forbidden);
            }
        }


        protected override void WriteBody()
        {
            // A missing folder throws NotFound, with the requested folder name inserted into the
            // message.
            if (handler.Folder == null)
            {
                string message = string.Format(GetString("Rest_FolderNotFound"), handler.FolderName);
                throw new RestException(message, null, HttpStatusCode.NotFound);

            }
            WriteBreakingLine(string.Format("<b>{0} </b>{1}", GetString("Rest_CurrentVersionLabel"), handler.RestConfig.CurrentVersion));
            WriteBreakingLine();

            // The footprints link is written only when tokens are not required. It reuses the
            // current path, so /rest/services/Maps becomes /rest/services/Maps?f=kmz.
            if (!handler.RestAppConfig.RequireToken)
            {

                WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ViewFootprintsInLabel")));
                string link = string.Format("{0}?f={1}", Context.Request.Url.AbsolutePath, "kmz");
                WriteBreakingLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", link, GetString("Rest_GoogleEarth")));
                WriteBreakingLine();
            }

            // The folders section is left out entirely when there are no child folders, whereas
            // the services section always gets a heading.
            if (handler.ChildFolders.Count > 0)
            {
                WritePropertyLoc("Rest_Folders", "");
                WriteLine("<ul id='folderList'>");
                foreach (string folder in handler.ChildFolders)
                {
                    WriteLine(FormatFolderLink(folder));
                }
                WriteLine("</ul>");
            }
            if (handler.Services.Count > 0)
            {
                WritePropertyLoc("Rest_Services", "");
                WriteLine("<ul id='serviceList'>");
                foreach (ServiceInfo si in handler.Services)
                {
                    // Services whose Type is not in Constants.ServiceTypes are skipped, so the
                    // list can be empty even when Services.Count is above zero.
                    if (Constants.ServiceTypes.Contains(si.Type))
                    {
                        WriteLine(FormatServiceLink(si));
                    }
                }
                WriteBreakingLine("</ul>");
            }
            else
            {
                WritePropertyLoc("Rest_Services", "");
                WriteLine("<ul id='serviceList'>");
                WriteLine("<i>" + GetString("Rest_NoServicesInFolder") + "</i>");
                WriteBreakingLine("</ul>");
            }
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // Each interface link joins a base path with RawRestUriEncoded. The SOAP link is added
            // only when SoapUrl is non-empty.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            if (!string.IsNullOrEmpty(handler.SoapUrl))
            {
                WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?wsdl\">{2}</a>", handler.SoapUrl, handler.RawRestUriEncoded, GetString("Rest_SOAP")));
            }
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=sitemap\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_Sitemap")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=geositemap\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_GeoSitemap")));
            WriteBreakingLine("<br/>");
        }


        private string FormatFolderLink(string folder)
        {
            string fmt = "<li><a href=\"{0}/{1}\">{2}</a></li>";

            // Only the href segment is URL-encoded; the visible text is the raw folder name.
            string link = string.Format(fmt, handler.GetServicesPath(folder), RestUtils.UrlEncode(folder), folder);

            return link;
            
        }

        private string FormatServiceLink(ServiceInfo si)
        {
            // {2} appears twice, giving the type both in the path and in parentheses: name Roads
            // with type MapServer yields <li><a href="{ServicesPath}/Roads/MapServer">Roads</a>
            // (MapServer)</li>.
            string fmt = "<li><a href=\"{0}/{1}/{2}\">{3}</a> ({2})</li>";
            string link = string.Format(fmt, 
                                        handler.ServicesPath, 
                                        RestUtils.UrlEncode(si.Name), 
                                        si.Type, 
                                        si.Name);

            return link;

        }
        

        void AddMetaTags()
        {
            // The keywords meta tag is written only for the root folder "/".
            if (handler.FolderName == "/")
            {
                WriteLine(string.Format("  <meta name=\"keywords\" content=\"{0}\">", GetString("Rest_MetaKeywords")));
            }
        }





    }
}
