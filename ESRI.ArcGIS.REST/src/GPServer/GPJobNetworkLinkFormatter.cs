/*
 * Builds the KML body of a KMZ download for a geoprocessing job. It writes one NetworkLink whose
 * href points back at the job's own REST resource with f=kmz, so a KML client fetches the job
 * details when asked. The service, task and job names all come from the handler, which is also
 * passed to the base formatter.
 */
using System.Xml;
using System.Text;

namespace ESRI.ArcGIS.REST.GPServer
{
	internal class GPJobNetworkLinkFormatter : KmzFormatter
	{
		GPJobRequestHandler handler;

		public GPJobNetworkLinkFormatter(GPJobRequestHandler handler, string filename) : base(handler, filename)
		{
			this.handler = handler;
		}

		protected override void WriteKmlContent(XmlTextWriter writer)
		{
			string url;

			// For example, service Buffer, task BufferPoints and job j1 give {application
			// path}/Buffer/GPServer/BufferPoints/jobs/j1?f=kmz.
			url = string.Format("{0}/{1}/{2}/{3}/{4}/{5}?f={6}", handler.ServicesApplicationPath, handler.GPServiceName, "GPServer", handler.TaskName, "jobs", handler.JobID, "kmz");

			writer.WriteStartElement("NetworkLink");
			writer.WriteElementString("name", string.Format("{0} ({1})", XmlEscape(handler.ToolInfo.DisplayName), GetString("Rest_JobDetails")));
			writer.WriteStartElement("Snippet");
            // Written raw so the <br/> in the snippet stays markup; GetNetworkLinkSnippet has
            // already escaped the job ID inside it.
            writer.WriteRaw( GetNetworkLinkSnippet());
			writer.WriteEndElement();
			writer.WriteElementString("open", "1");
			writer.WriteStartElement("Url");
			writer.WriteElementString("viewRefreshMode", "onRequest");
			writer.WriteElementString("href", url);
			writer.WriteElementString("viewFormat", "");
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		private string GetNetworkLinkSnippet()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Format(GetString("Rest_GenericValue"),GetString("Rest_JobID"),XmlEscape(handler.JobID)));
            sb.AppendLine("<br/>");
            sb.AppendLine(GetString("Rest_RefreshJobNode"));
		    return sb.ToString();
		}

		protected override void WriteBreadcrumbs()
		{
			BreadcrumbWriter.WriteGPJobBreadcrumbs(handler);
		}
	}
}
