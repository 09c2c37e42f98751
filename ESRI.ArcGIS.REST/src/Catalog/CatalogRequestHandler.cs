/*
 * Serves a catalog folder listing. The handler exposes the folder's subfolders and services, and
 * it picks a response formatter from the requested format. That formatter then reads the lists
 * back from the handler. Responses are cached statically, and execution goes ahead only when
 * request parsing recorded no errors.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.Catalog
{
    internal class CatalogRequestHandler : RequestHandler
    {
        /// <summary>
        /// When security is enabled, ETags are suppressed for catalog responses.
        /// </summary>
        public CatalogRequestHandler(HttpContext context, string folderName) : base(context, folderName) { if (RestAppConfig.SecurityEnabled) { SuppressETag = true; } }
        public List<string> ChildFolders { get { return Folder.Folders; } }

        public List<ServiceInfo> Services
        {
            get { return Folder.Services; }
        }

        public override string HelpPage
        {
            get { return RestConfig.Help.Catalog; }
        }

        protected override ResponseFormatter GetFormatter()
        {
        	// A format that matches none of these cases falls through to an HTML page carrying an
        	// invalid-format exception.
        	switch (Format)
        	{
                case "html":
                    return new CatalogHtmlFormatter(this);
                case "json":
                    return new CatalogJsonFormatter(this);
                case "kmz":
                    // The root folder "/" is named "footprints" in the KMZ output; any other
                    // folder passes its own name.
                    return new CatalogKmzFormatter(this, FolderName == "/" ? "footprints" : FolderName);
                case "sitemap":
                    return new SitemapFormatter(this);
                case "geositemap":
                    return new GeoSitemapFormatter(this);
        	}

            return new CatalogHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get { return ResponseCacheMode.STATIC; }
        }


        /// <summary>
        /// A single entry in Errors is enough to block execution.
        /// </summary>
        public override bool CanExecute()
        {
            return (Errors.Count <= 0);
        }
    }
}
