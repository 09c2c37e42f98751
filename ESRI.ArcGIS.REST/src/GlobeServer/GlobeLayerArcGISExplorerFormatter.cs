/*
 * Answers a globe layer request with a downloadable .nmf XML document that describes this one
 * layer as a server layer. WriteResponse builds the attachment name from the service and layer
 * names, WriteNMF writes the XML body from the handler's SOAP URL and layer info, and then the
 * content type and content-disposition headers are set. Any failure other than an ETag match is
 * wrapped in a RestException with HTTP 500 that names the service.
 */
using System;
using System.Text;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GlobeServer
{
    internal class GlobeLayerArcGISExplorerFormatter : ResponseFormatter
    {
        private GlobeLayerRequestHandler handler;

        public GlobeLayerArcGISExplorerFormatter(GlobeLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            try
            {
                // Slashes and spaces become underscores; for example, service "Folder/World" with
                // layer "Land Cover" gives "Folder_World_Land_Cover.nmf".
                string filename = string.Format("{0}_{1}", handler.ServiceName, handler.LayerName).Replace('/', '_').Replace(' ', '_') + ".nmf";
                
                WriteNMF();

                Context.Response.ContentType = "application/octet-stream";

                Context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", filename));
            }
            catch (MatchingETagException etagEx)
            {
                // ETag matches pass through unchanged instead of being reported as a failure to
                // create the file.
                throw etagEx;
            }
            catch (Exception ex)
            {
                string errorMsg = string.Format(GetString("Rest_UnableToCreateGlobeNMFFile"), handler.ServiceName);
                throw new RestException(errorMsg, ex, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        private void WriteNMF()
        {
            string serviceName = handler.ServiceName;
            // Builds a cache name prefix from the SOAP URL, the service name and the literal
            // GlobeServer, each followed by an underscore.
            StringBuilder sb = new StringBuilder(string.Format("ESRI_GlobeServerLyrLocalCache_{0}_{1}_{2}_",
            handler.SoapUrl,
            handler.ServiceName,
            "GlobeServer"));

            // Colons, spaces and slashes from the URL and service name all become underscores, so
            // the prefix contains none of these characters.
            sb.Replace(":", "_").Replace(" ", "_").Replace("/", "_");
            string serviceAndFolderName = sb.ToString();

            GlobeLayerInfo layerInfo = handler.LayerInfo;

            WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?>");
            WriteLine(@"<esri:ArcGISExplorerDocument xmlns:esri='http://www.esri.com/schemas/ArcGIS/9.2' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xs='http://www.w3.org/2001/XMLSchema'>");
            WriteLine(@"<E2Layers xsi:type=""esri:ArrayOfE2Layer"">");
            WriteLine(@" <E2Layer xsi:type=""esri:E2ServerLayer"">");
            // The layer name is HTML-encoded because it goes into element text; the URL and
            // service name are written as they are.
            WriteLine(string.Format(@"  <DisplayName>{0}</DisplayName>", System.Web.HttpUtility.HtmlEncode(layerInfo.Name)));
            WriteLine(@"  <Visible>true</Visible>");
            WriteLine(@"  <LODTileFetch>true</LODTileFetch>");
            WriteLine(@"  <HideFromContents>false</HideFromContents>");
            WriteLine(string.Format(@"  <Transparency>{0}</Transparency>", layerInfo.Transparency));
            WriteLine(@"  <ServerType>3</ServerType>");
            WriteLine(@"  <GlobeLayerType>0</GlobeLayerType>");
            WriteLine(string.Format(@"  <Url>{0}</Url>", handler.SoapUrl));
            WriteLine(string.Format(@"  <ServiceName>{0}</ServiceName>", serviceName));
            WriteLine(string.Format(@"  <SubServiceName>{0}</SubServiceName>", System.Web.HttpUtility.HtmlEncode(layerInfo.Name)));
            WriteLine(@"  <E2GlobeLayerProperties xsi:type=""esri:E2ServerLayerProperties"">");
            WriteLine(string.Format(@"   <MinimumVisibleDistance>{0}</MinimumVisibleDistance>", layerInfo.MinDistance));
            WriteLine(string.Format(@"   <MaximumVisibleDistance>0</MaximumVisibleDistance>", layerInfo.MaxDistance));
            // Composite layers get no CacheName element; other layers get the prefix followed by
            // the layer name with spaces and slashes turned into underscores.
            if (!layerInfo.IsComposite)
            {
                WriteLine(string.Format(@"   <CacheName>{0}{1}</CacheName>", System.Web.HttpUtility.HtmlEncode(serviceAndFolderName), System.Web.HttpUtility.HtmlEncode(layerInfo.Name.Replace(' ','_').Replace('/','_'))));
            }
            WriteLine(@"   <CacheType>0</CacheType>");
            WriteLine(@"   <CacheUpdateInterval>0</CacheUpdateInterval>");
            WriteLine(@"  </E2GlobeLayerProperties>");
            WriteLine(" </E2Layer>");
            WriteLine("</E2Layers>");
            WriteLine("</esri:ArcGISExplorerDocument>");
        }
    }
}
