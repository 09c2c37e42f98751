/*
 * Writes a globe service's layers as an XML document that is sent as a downloadable .nmf
 * attachment. WriteResponse builds the file name, writes the body through WriteNMF, then sets the
 * content type and the Content-Disposition header. A MatchingETagException is rethrown unchanged.
 * Any other failure is wrapped in an InternalServerError RestException that names the service.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Text;

namespace ESRI.ArcGIS.REST.GlobeServer
{
    class GlobeServerArcGISExplorerFormatter : ResponseFormatter
    {
        private GlobeServerRequestHandler handler;
 
        public GlobeServerArcGISExplorerFormatter(GlobeServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            try
            {
                // Slashes and spaces become underscores. Example: "Folder/My Globe" gives
                // "Folder_My_Globe.nmf".
                string nmfFileName = handler.ServiceName.Replace('/', '_').Replace(' ', '_') + ".nmf";
                WriteNMF();
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition","attachment; filename=\""+ nmfFileName +"\"");
            }
            catch (MatchingETagException ex)
            {
                throw ex;
            }
            catch(Exception ex)
            {
                string msg = string.Format(GetString("Rest_UnableToCreateGlobeNMFFile"), handler.ServiceName);
                throw new RestException( msg, ex, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        private void WriteNMF()
        {
            string sName = handler.ServiceName;
            // Builds a cache-name prefix from the SOAP URL, the service name and "GlobeServer".
            // Example: SoapUrl "a:b/c" and service "G" give
            // "ESRI_GlobeServerLyrLocalCache_a_b_c_G_GlobeServer_" once ':', ' ' and '/' are
            // replaced.
            StringBuilder cacheName = new StringBuilder(String.Format("ESRI_GlobeServerLyrLocalCache_{0}_{1}_{2}_", handler.SoapUrl, handler.ServiceName, "GlobeServer"));
            cacheName.Replace(":", "_").Replace(" ", "_").Replace("/", "_");
            string sCacheName = cacheName.ToString();
 
                // The document is written as raw text lines, so its nesting depends only on the
                // order of these WriteLine calls.
                WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                WriteLine("<esri:ArcGISExplorerDocument xmlns:esri='http://www.esri.com/schemas/ArcGIS/9.2' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xs='http://www.w3.org/2001/XMLSchema'>");
                WriteLine("<E2Layers xsi:type=\"esri:ArrayOfE2Layer\">");

                // One E2Layer element is written for each layer node.
                foreach (LayerNode node in handler.LayerNodes)
                {
                    WriteLine(" <E2Layer xsi:type=\"esri:E2ServerLayer\">");
                    // Node names are escaped before they go into the XML.
                    WriteLine("  <DisplayName>" + HttpUtility.HtmlEncode(node.Name) + "</DisplayName>");
                    WriteLine("  <Visible>true</Visible>");
                    WriteLine("  <LODTileFetch>true</LODTileFetch>");
                    WriteLine("  <HideFromContents>false</HideFromContents>");
                    // Transparency and minimum distance are written using their default string
                    // form.
                    WriteLine("  <Transparency>" + node.GlobeLayerInfo.Transparency + "</Transparency>");
                    WriteLine("  <ServerType>3</ServerType>");
                    WriteLine("  <GlobeLayerType>0</GlobeLayerType>");
                    WriteLine("  <Url>" + handler.SoapUrl + "</Url>");
                    WriteLine("  <ServiceName>" + sName + "</ServiceName>");
                    WriteLine("  <SubServiceName>" + HttpUtility.HtmlEncode(node.Name) + "</SubServiceName>");
                    WriteLine("  <E2GlobeLayerProperties xsi:type=\"esri:E2ServerLayerProperties\">");
                    WriteLine("   <MinimumVisibleDistance>" + node.GlobeLayerInfo.MinDistance + "</MinimumVisibleDistance>");
                    WriteLine("   <MaximumVisibleDistance>0</MaximumVisibleDistance>");
                    // Composite layers get no CacheName element.
                    if (!node.GlobeLayerInfo.IsComposite)
                    {
                        // The layer's cache name is the prefix followed by the node name with
                        // spaces and slashes turned into underscores. Example: node "Roads Main"
                        // adds "Roads_Main". Both parts are HTML-encoded.
                        WriteLine(string.Format("   <CacheName>{0}{1}</CacheName>", HttpUtility.HtmlEncode(sCacheName), HttpUtility.HtmlEncode(node.Name.Replace(' ', '_').Replace('/', '_'))));
                    }
                    WriteLine("   <CacheType>0</CacheType>");
                    WriteLine("   <CacheUpdateInterval>0</CacheUpdateInterval>");
                    WriteLine("  </E2GlobeLayerProperties>");
                    WriteLine(" </E2Layer>");
                }

                WriteLine("</E2Layers>");
                WriteLine("</esri:ArcGISExplorerDocument>");
            }
    }

}
