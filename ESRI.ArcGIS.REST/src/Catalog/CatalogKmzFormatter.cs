/*
 * Writes a catalog folder tree as KML: each folder becomes a Folder element holding one
 * NetworkLink per map or image service, with its subfolders nested inside. WriteKmlContent starts
 * at the handler's current folder. WriteFolder writes the folder's name and its service links,
 * then looks up each subfolder name through the handler and recurses into it. Each link points
 * back at that service's own KMZ output.
 */
using System.Xml;

namespace ESRI.ArcGIS.REST.Catalog
{
    internal class CatalogKmzFormatter : KmzFormatter
    {
        private CatalogRequestHandler handler;

        public CatalogKmzFormatter(CatalogRequestHandler handler, string filename)
            : base(handler, filename)
        {
            this.handler = handler;
        }

        protected override void WriteKmlContent(XmlTextWriter writer)
        {
            WriteFolder(writer, handler.Folder);
        }

        private void WriteFolder(XmlTextWriter writer, Folder folder)
        {
            writer.WriteStartElement("Folder");

            writer.WriteElementString("name", string.Format(GetString("Rest_FootprintFolderName"), folder.Name)); 
            // Folders are written collapsed ("0"), while each service link is written open ("1").
            writer.WriteElementString("open", "0");

            // The services path is computed once per folder and shared by every service link in
            // it.
            string svcPath = handler.GetServicesApplicationPath(folder.Name);
            foreach (ServiceInfo service in folder.Services)
            {
                // Services of any other type get no link.
                if (service.Type == "MapServer" ||
                    service.Type == "ImageServer")
                {
                    AppendNetworkLink(writer, svcPath, service);
                }
            }

            foreach (string name in folder.Folders)
            {
                // A name the handler cannot resolve returns null and is skipped, so no empty
                // Folder element is written for it.
                Folder subFolder = handler.GetFolder(name);
                if (subFolder != null)
                {
                    WriteFolder(writer, subFolder);
                }
            }

            // The Folder is closed only after the recursion, so subfolders end up nested inside
            // their parent.
            writer.WriteEndElement();
        }

        private void AppendNetworkLink(XmlTextWriter writer, string svcPath, ServiceInfo serviceInfo)
        {
            // Example: svcPath "S", service "Roads" of type "MapServer" gives
            // "S/Roads/MapServer?f=kmz".
            string url = string.Format("{0}/{1}/{2}?f={3}", svcPath, serviceInfo.Name, serviceInfo.Type, "kmz");

            writer.WriteStartElement("NetworkLink");
            writer.WriteElementString("name", serviceInfo.Name);
            writer.WriteElementString("open", "1");
            writer.WriteStartElement("Url");
            writer.WriteElementString("viewRefreshMode", "onRequest");
            writer.WriteElementString("href", url);
            writer.WriteElementString("viewFormat", "");
            writer.WriteEndElement();       // Url
            writer.WriteEndElement();       // NetworkLink
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFolderBreadcrumbs(handler);
        }
    }
}
