/*
 * Builds a layer file for a map service on the GIS server and sends its bytes to the client as an
 * attachment download. CreateLayerFile first checks for a SOAP URL and an output directory, then
 * chooses the document version from the optional "v" query parameter. It then opens a server
 * context for the service and builds a connection name, an object name and a map server layer
 * inside it. Finally, it saves that layer into a tick-stamped file in the service's output
 * directory and reads the file back into a byte array. WriteResponse writes those bytes. When
 * creation fails with a RestException, it wraps the failure and falls back to the inherited HTML
 * error output.
 */
using System;

using System.Net;
using ESRI.ArcGIS.REST;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerArcMapFormatter : MapServerHtmlFormatter
    {
        private MapServerRequestHandler handler;

        public MapServerArcMapFormatter(MapServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        /// <summary>
        /// Because this class derives from the HTML formatter, base.WriteResponse renders a page
        /// for the RestException set in the catch block. A MatchingETagException is rethrown
        /// instead, and exception types other than these two are not handled here.
        /// </summary>
        protected override void WriteResponse()
        {
           
            try
            {
                byte[] layerBytes = CreateLayerFile();
                string fileName = this.handler.MapServiceName.Replace('/', '_').Replace(' ', '_') + ".lyr";
                Context.Response.OutputStream.Write(layerBytes, 0, layerBytes.Length);
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition", String.Format("attachment; filename=\"{0}\"", fileName));

            }
            catch (MatchingETagException me)
            {
                throw me;
            }
            catch (RestException re)
            {
                
                // The inner message is kept in Errors, while the new exception carries the
                // localized layer-file message and status 500.
                Errors.Add(re.Message);
                string message = String.Format(GetString("Rest_UnableToCreateLayerFile"), this.handler.MapName, this.handler.MapServiceName);
                RestException = new RestException(message, re, HttpStatusCode.InternalServerError);
                base.WriteResponse();
            }

            
        }

        /// <summary>
        /// The SOAP URL and output directory checks, and the version check, run before any server
        /// connection is made. Failures inside the server context are logged and converted into
        /// RestException, except for MatchingETagException.
        /// </summary>
        private byte[] CreateLayerFile()
        {
            byte[] layerBytes = null;
            IServerContext ctx = null;
            string soapUrl = this.handler.SoapUrl;
          

            if (soapUrl == null)
            {
                throw new RestException(GetString("Rest_SoapUrlIsNull"), null, HttpStatusCode.InternalServerError);
            }
            string  outputDir = this.handler.MapServiceInfo.MapInfo.OutputDir;
   
            if (outputDir == null || outputDir.Length < 1)
            {
                throw new RestException(GetString("Rest_OutputDirectoryIsNull"), null, HttpStatusCode.InternalServerError);
            }
            
            
            // Version 10 is used when "v" is absent or empty. Otherwise the trimmed value must
            // equal one of five exact strings: " 9.3 " selects 9.3, while "9.3.1" or "10" throws.
            ESRI.ArcGIS.esriSystem.esriArcGISVersion arcGisVersion = ESRI.ArcGIS.esriSystem.esriArcGISVersion.esriArcGISVersion10;
            string vString = RestUtils.GetParamIgnoreCase("v", Context.Request);
            if (!string.IsNullOrEmpty(vString))
            {
                vString = vString.Trim();
                if (vString == "10.0")
                {
                    arcGisVersion = ESRI.ArcGIS.esriSystem.esriArcGISVersion.esriArcGISVersion10;
                }
                else if (vString == "9.3")
                {
                    arcGisVersion = ESRI.ArcGIS.esriSystem.esriArcGISVersion.esriArcGISVersion93;
                }
                else if (vString == "9.2")
                {
                    arcGisVersion = ESRI.ArcGIS.esriSystem.esriArcGISVersion.esriArcGISVersion92;
                }
                else if (vString == "9.0")
                {

                    arcGisVersion = ESRI.ArcGIS.esriSystem.esriArcGISVersion.esriArcGISVersion90;
                }
                else if (vString == "8.3")
                {

                    arcGisVersion = ESRI.ArcGIS.esriSystem.esriArcGISVersion.esriArcGISVersion83;
                }
                else
                {
                    throw new RestException( String.Format(GetString("Rest_LayerFileVersionNotSupported"), vString), null, HttpStatusCode.InternalServerError);
                }
            }

            string objectName = this.handler.MapServiceName;
            string host = this.handler.RestAppConfig.RestConfig.GISServer.ServerName;
            ESRI.ArcGIS.ADF.Identity identity = RestUtils.GetIdentity();
 
            // The using block disposes the connection after the finally block below has released
            // the context.
            using (AGSServerConnection conn = new AGSServerConnection(host, identity, true))
            {
                try
                {
                    string mapName = this.handler.MapName;
                    ctx = conn.ServerObjectManager.CreateServerContext(objectName, "MapServer");
                    AGSServerConnectionName aGSServerConnectionName = ctx.CreateObject("esriGISClient.AGSServerConnectionName.1") as AGSServerConnectionName;
                    IPropertySet propSet = ctx.CreateObject("esriSystem.PropertySet.1") as IPropertySet;
                    propSet.SetProperty("url", soapUrl);
                    propSet.SetProperty("MapNameFor92", this.handler.MapServiceInfo.DefaultMapName);
                    // ANONYMOUS is false only when security is enabled and the service does not
                    // allow KML; every other combination sets it to true.
                    if (this.handler.RestAppConfig.SecurityEnabled && this.handler.MapServiceInfo.AllowKml == false)
                    {
                        propSet.SetProperty("ANONYMOUS", false);
                    }
                    else
                    {
                        propSet.SetProperty("ANONYMOUS", true); 
                    }

                    aGSServerConnectionName.ConnectionProperties = propSet;
                    
                    IAGSServerObjectName aGSServerObjectName = ctx.CreateObject("esriGISClient.AGSServerObjectName.1") as IAGSServerObjectName;
                    aGSServerObjectName.AGSServerConnectionName = aGSServerConnectionName;
                    aGSServerObjectName.Name = objectName;
                    aGSServerObjectName.Type = "MapServer";
                    AGSServerConnectionFactory factory = ctx.CreateObject("esriGISClient.AGSServerConnectionFactory.1") as AGSServerConnectionFactory;
                   
                    IDataLayer mapServerLayer = ctx.CreateObject("esriCarto.MapServerLayer.1") as IDataLayer;
                    mapServerLayer.DataSourceName = (IName)aGSServerObjectName;
                    ILayer layer = mapServerLayer as ILayer;
                    // The layer is named with slashes replaced, so "Folder/Roads" becomes
                    // "Folder_Roads"; spaces are kept.
                    if (layer != null)
                    {
                        layer.Name = this.handler.MapServiceName.Replace('/', '_');
                    }
                   

                    LayerFile layerFile = ctx.CreateObject("esriCarto.LayerFile.1") as LayerFile;
                
                    // The chosen version is applied only if the layer file object exposes
                    // IDocumentVersion; otherwise the file is saved with its own default version.
                    IDocumentVersion layerFileVersion = layerFile as IDocumentVersion;
                    if (layerFileVersion != null)
                    {
                        layerFileVersion.DocumentVersion = arcGisVersion;
                    }
                    // For map "My Map" the path is "<outputDir>/_ags_lyr_My_Map_<ticks>.lyr". The
                    // tick count gives calls made at different instants different file names.
                    string filePath = outputDir + "/_ags_lyr_" + mapName.Replace(' ', '_') + "_" + DateTime.Now.Ticks + ".lyr";
                    // The file is created, filled with the layer, saved and closed before the blob
                    // stream loads it back from the same path.
                    layerFile.New(filePath);
                    layerFile.ReplaceContents((ILayer)mapServerLayer);
                    layerFile.Save();
                    layerFile.Close();

                    MemoryBlobStream memoryBlobStream = ctx.CreateObject("esriSystem.MemoryBlobStream.1") as MemoryBlobStream;
                    memoryBlobStream.LoadFromFile(filePath);
                    // The buffer is sized to the stream's reported size, and RemoteRead fills it
                    // starting at element zero.
                    layerBytes = new byte[memoryBlobStream.Size];
                    uint bytesRead;
                    memoryBlobStream.RemoteRead(out layerBytes[0], memoryBlobStream.Size, out bytesRead); 
                    
                    ctx.ReleaseContext();
                }
                catch (MatchingETagException me)
                {
                    throw me;
                }
                catch (Exception ex)
                {
                    string errMessage = String.Format(GetString("Rest_UnableToCreateLayerFile"), this.handler.MapName, this.handler.MapServiceName);
                    Logger.Error(errMessage, ex);
                    throw new RestException(errMessage, ex, HttpStatusCode.InternalServerError);
                }
                finally
                {
                    // This releases the context whenever one was created, including when an
                    // exception was thrown after CreateServerContext.
                    if (ctx != null)
                    {
                        ctx.ReleaseContext();
                    }
                }
            }
            return layerBytes;

        }

       
    }
}
