using System;
using System.Collections.Generic;
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web;
using System.Xml;

namespace ESRI.ArcGIS.REST.Catalog
{
    /// <summary>
    /// Formatter for sitemap operation.
    /// </summary>
    internal class SitemapFormatter : HtmlFormatter
    {
        /// <summary>
        /// Associated handler
        /// </summary>
        protected CatalogRequestHandler handler;

        /// <summary>
        /// Xml writer
        /// </summary>
        protected XmlTextWriter writer;

        /// <summary>
        /// Cached list of services in catalog (including child folders)
        /// </summary>
        private List<ServiceInfo> services;

        /// <summary>
        /// Public constructor taking an associated CatalogRequestHandler
        /// </summary>
        /// <param name="handler"></param>
        public SitemapFormatter(CatalogRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Sitemap response doesn't have any Init stuff
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// We're not going to write HTML, just XML - so unsupported interface
        /// </summary>
        protected override void WriteBody()
        {
            // Sitemap output is XML written by WriteSitemapContent, so HTML body writing does not
            // apply and reaching this is an error.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// We're not going to write HTML, just XML - so unsupported interface
        /// </summary>
        protected override void WriteBreadcrumbs()
        {
            // Breadcrumbs are HTML only and have no place in the XML sitemap.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Write a response to client - overriden from HtmlFormatter.  We
        /// do not want to use the HtmlFormatter response methods for sitemap
        /// output, however, if we have a request error, use the paretn formatter
        /// to write out an the HTML error message.
        /// </summary>
        protected override void WriteResponse()
        {
            // Handler errors or a RestException already set go to the HTML error page, so the
            // response is then HTML, not sitemap XML.
            if (Handler.Errors.Count > 0 || RestException != null)
            {
                // Let the error HTML output work its magic in the base class
                base.WriteResponse();
            }
            else
            {
                // Write the XML Response
                WriteSitemapContent();
            }
        }

        /// <summary>
        /// Get the services that this catalog page will list.  See ShowServices for 
        /// determining whether the services should be written out.
        /// </summary>
        protected List<ServiceInfo> Services 
        {
            get
            {
                // Built once per formatter from the handler's own services plus those of each
                // folder in ChildFolders, one level down. Later reads return the same list.
                if (services == null)
                {
                    // Cache off the service list so we don't need to re-read the child folders
                    services = new List<ServiceInfo>(handler.Services);

                    // add child services
                    foreach (string folderName in handler.ChildFolders)
                    {
                        Folder childFolder = handler.GetFolder(folderName);
                        services.AddRange(childFolder.Services);
                    }
                }

                return services;
            }
        }

        /// <summary>
        /// Write out sitemap content.
        /// </summary>
        protected virtual void WriteSitemapContent()
        {
            // The content type must be set before any bytes reach the output stream.
            handler.Context.Response.ContentType = "text/xml;charset=utf-8";

            writer = new System.Xml.XmlTextWriter(Context.Response.OutputStream, Encoding.UTF8);
            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument();

            WriteUrlSetTag();

            // When services are hidden the result is still a valid sitemap, just an empty urlset.
            if(ShowServices)
            {
                foreach (ServiceInfo serviceInfo in Services)
                {
                    // Only types listed in Constants.ServiceTypes get an entry. Subclasses may
                    // filter further in WriteUrlTag.
                    if (Constants.ServiceTypes.Contains(serviceInfo.Type))
                    {
                        WriteUrlTag(serviceInfo);
                    }
                }
            }

            // Closes the urlset opened in WriteUrlSetTag. Close also closes the response output
            // stream, so nothing may be written after it.
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();
        }

        /// <summary>
        /// Write a sitemap url set tag
        /// </summary>
        protected virtual void WriteUrlSetTag()
        {
            // Left open so subclasses can add attributes, such as namespace declarations, before
            // any child element is written.
            writer.WriteStartElement("urlset", "http://www.sitemaps.org/schemas/sitemap/0.9");
        }

        /// <summary>
        /// Write a sitemap url tag.
        /// </summary>
        /// <param name="si"></param>
        protected virtual void WriteUrlTag(ServiceInfo si)
        {
            writer.WriteStartElement("url");
            writer.WriteElementString("loc", GetUrl(si));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Get the URL to point to the specified service
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        protected virtual string GetUrl(ServiceInfo si)
        {
            // Example: service "Svc" of type "MapServer" gives "<path>/Svc/MapServer", where
            // <path> comes from GetPath.
            string url = String.Format("{0}/{1}/{2}",
                                       GetPath(si.Name),
                                       RestUtils.UrlEncode(si.Name),
                                       si.Type);

            return url;
        }

        /// <summary>
        /// Get a value indicating whether the service should be shown
        /// </summary>
        protected virtual bool ShowServices
        {
            get
            {
                // Don't show services if this a secured site.
                if (handler.RestAppConfig.SecurityEnabled)
                {
                    return false;
                }

                // Don't show services if the services directory is disabled.
                if (!handler.RestConfig.ServicesDirectory.Enabled)
                {
                    return false;
                }

                // OK to show Services
                return true;
            }
        }

        /// <summary>
        /// Get the service path.
        /// This is the same as the base GetServicesPath() method
        /// except that we can pass in a service name instead of
        /// just defaulting to the current service.
        /// </summary>
        protected string GetPath(String serviceName)
        {

            // Example: "Folder/Svc" gives the folder "Folder", while "Svc" keeps the root "/". Any
            // name that does not split into exactly two parts also uses the root.
            string[] parts = serviceName.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            string folder = "/";
            if (parts.Length == 2)
            {
                folder = parts[0];
            }

            // Get path to services relative to the server.
            return handler.GetServicesApplicationPath(folder);
        }
    }

    /// <summary>
    /// Formatter for sitemap operation for Google Earth compatable kmz.
    /// </summary>
    internal class GeoSitemapFormatter : SitemapFormatter
    {
        /// <summary>
        /// Cache list of supported kmz service types.
        /// </summary>
        private static List<string> kmzTypes;

        /// <summary>
        /// Public constructor taking an associated CatalogRequestHandler
        /// </summary>
        /// <param name="handler"></param>
        public GeoSitemapFormatter(CatalogRequestHandler handler)
            : base(handler)
        {

        }


        /// <summary>
        /// Get a list of supported kmz service types.
        /// </summary>
        protected static List<String> SupportedKmzTypes
        {
            get
            {
                if (kmzTypes == null)
                {
                    kmzTypes = new List<string>();
                    // Only these service types get a geo entry in kmz format.
                    kmzTypes.AddRange(new string[] { "MapServer", "ImageServer" });
                }

                return kmzTypes;
            }
        }

        /// <summary>
        /// Get a value indicating whether the service should be shown
        /// </summary>
        protected override bool ShowServices
        {
            get
            {
                // Don't show services if this a secured site.
                // Since will not show map services with security.
                if (handler.RestAppConfig.SecurityEnabled)
                {
                    return false;
                }

                // Unlike the base, the services directory setting is not checked here.
                return true;
            }
        }

        /// <summary>
        /// Extend url set (add namespace)
        /// </summary>
        protected override void WriteUrlSetTag()
        {
            base.WriteUrlSetTag();

            // Must follow the urlset start tag directly, because attributes can only be written
            // while the start tag is open. Declares the geo prefix used by the geo:geo elements in
            // WriteUrlTag.
            writer.WriteAttributeString("xmlns", "geo", null, "http://www.google.com/geo/schemas/sitemap/1.0");
        }

        /// <summary>
        /// Extend URL tag to write out geo extension
        /// </summary>
        /// <param name="si"></param>
        protected override void WriteUrlTag(ServiceInfo si)
        {
            
            // Applied on top of the Constants.ServiceTypes check in WriteSitemapContent.
            if (!SupportedKmzTypes.Contains(si.Type))
            {
                return;
            }

            writer.WriteStartElement("url");
            writer.WriteElementString("loc", GetUrl(si));
            writer.WriteStartElement("geo:geo");
            writer.WriteElementString("geo:format", "kmz");
            // Closes geo:geo first, then url.
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Extend Url to add ?f=kmz (triggers kmz response)
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        protected override string GetUrl(ServiceInfo si)
        {
            // Example: "<path>/Svc/MapServer" becomes "<path>/Svc/MapServer?f=kmz".
            return String.Format("{0}?f=kmz", base.GetUrl(si));
        }
    }
}
