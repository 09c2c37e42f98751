/*
 * Writes the JSON listing for a catalog folder: its current version, child folder names and
 * service descriptions. All of it comes from the handler passed to the constructor. A missing
 * folder raises a 404 RestException before any JSON is written.
 */
using System.Net;

namespace ESRI.ArcGIS.REST.Catalog
{
	class CatalogJsonFormatter : JsonFormatter
	{
		private CatalogRequestHandler handler;

		public CatalogJsonFormatter(CatalogRequestHandler handler)
			: base(handler)
		{
			this.handler = handler;
		}

        protected override void WriteJsonResponse()
        {
            if (handler.Folder == null)
            {
                string msg = string.Format("Folder '{0}' does not exist or is inaccessible.", handler.FolderName);
                throw new RestException(msg, null, HttpStatusCode.NotFound);
            }
            using (JsonWriter JSON = GetJsonWriter())
            {
                JSON.StartObject();
                try
                {
                    // Parsing with the invariant culture turns "10.1" into the number 10.1
                    // whatever the server locale; a value that fails to parse is written as a
                    // string instead.
                    JSON.WriteProperty("currentVersion", double.Parse(handler.RestConfig.CurrentVersion, System.Globalization.CultureInfo.InvariantCulture));
                } catch {
                    JSON.WriteProperty("currentVersion", handler.RestConfig.CurrentVersion);
                }
                JSON.AppendArrayProperty<string>("folders", handler.ChildFolders, true);
                JSON.AppendServiceDescriptionsProperty("services", handler.Services);
                JSON.EndObjectIndented();
            }
        }
    }
}
