/*
 * Serves a map service as a downloadable XML document that describes a single server layer.
 * WriteResponse derives an attachment file name, writes the XML body through WriteNMF, and then
 * sets an octet-stream content type and a Content-Disposition header. WriteNMF builds a cache name
 * from the SOAP URL, the default map name and the service name, and places it, along with the raw
 * URL and service name, into fixed layer markup. A MatchingETagException passes through unchanged.
 * Any other failure becomes a RestException with status 500 that names the map and the service.
 */
using System;
using System.Text;
using System.Net;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.GISClient;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerArcGISExplorerFormatter : ResponseFormatter
    {
        private MapServerRequestHandler handler;

        public MapServerArcGISExplorerFormatter(MapServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            try
            {
                // Slashes and spaces become underscores, so "Folder/My Map" is offered as
                // "Folder_My_Map.nmf".
                string fileName = this.handler.MapServiceName.Replace('/', '_').Replace(' ', '_') + ".nmf";
              
                WriteNMF();
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition", String.Format("attachment; filename=\"{0}\"", fileName));
            }
            catch (MatchingETagException me)
            {
                throw me;
            }
            catch (Exception ex)
            {
                // The localized message names both the map and the service, and the original
                // exception is kept as the inner exception.
                string message = String.Format(GetString("Rest_UnableToCreateNMFFile"), this.handler.MapName, this.handler.MapServiceName);
                throw new RestException(message, ex, HttpStatusCode.InternalServerError);
            }


        }

        private void WriteNMF()
        {
            string mapServiceName = this.handler.MapServiceName;
            // Colons, spaces and slashes all become underscores. For example, SoapUrl "a:b",
            // default map "Layers" and service "x/y" give
            // "ESRI_ServerLyrLocalGlobeCache_a_b_Layers_x_y".
            StringBuilder sb = new StringBuilder(String.Format("ESRI_ServerLyrLocalGlobeCache_{0}_{1}_{2}", this.handler.SoapUrl, this.handler.MapServiceInfo.DefaultMapName, mapServiceName));
            sb.Replace(":", "_").Replace(" ", "_").Replace("/", "_");

            string token = sb.ToString();
            WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            WriteLine("<esri:ArcGISExplorerDocument xmlns:esri='http://www.esri.com/schemas/ArcGIS/9.2' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xs='http://www.w3.org/2001/XMLSchema'>");
            WriteLine("<E2Layers xsi:type=\"esri:ArrayOfE2Layer\">");
            WriteLine(" <E2Layer xsi:type=\"esri:E2ServerLayer\">");
            // Here only slashes are replaced and spaces are kept, unlike in the file name and the
            // cache name. The same rule is used for SubServiceName below.
            WriteLine(string.Format("  <DisplayName>{0}</DisplayName>",mapServiceName.Replace("/","_")));
            WriteLine("  <Visible>true</Visible>");
            WriteLine("  <LODTileFetch>true</LODTileFetch>");
            WriteLine("  <HideFromContents>false</HideFromContents>");
            WriteLine("  <Transparency>0</Transparency>");
            WriteLine("  <ServerType>2</ServerType>");
            WriteLine("  <GlobeLayerType>0</GlobeLayerType>");
            WriteLine(string.Format("  <Url>{0}</Url>", this.handler.SoapUrl));
            // ServiceName keeps the service name exactly as the handler reports it, slashes
            // included.
            WriteLine(string.Format("  <ServiceName>{0}</ServiceName>", mapServiceName));
            WriteLine(string.Format("  <SubServiceName>{0}</SubServiceName>", mapServiceName.Replace("/","_")));
            WriteLine("  <E2GlobeLayerProperties xsi:type=\"esri:E2ServerLayerProperties\">");
            WriteLine("   <MinimumVisibleDistance>0</MinimumVisibleDistance>");
            WriteLine("   <MaximumVisibleDistance>0</MaximumVisibleDistance>");
            WriteLine("   <MinimumCellSize>1</MinimumCellSize>");
            WriteLine(string.Format("   <CacheName>{0}</CacheName>", token));
            WriteLine("   <CacheType>0</CacheType>");
            WriteLine("   <CacheUpdateInterval>0</CacheUpdateInterval>");
            WriteLine("  </E2GlobeLayerProperties>");
            WriteLine(" </E2Layer>");
            WriteLine("</E2Layers>");
            WriteLine("</esri:ArcGISExplorerDocument>");
        }
    }
}
