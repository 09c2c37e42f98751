/*
 * Builds an ArcMap layer file for an image service and returns it as a download. WriteResponse
 * calls CreateLayerFile, names the attachment after the service and writes the bytes as an octet
 * stream. CreateLayerFile reads the requested file version from "v" and checks the SOAP URL and
 * output directory. It then opens a server connection and context and builds a connection name, a
 * server object name and an image server layer from them. It saves the layer to a uniquely named
 * file in the output directory, reads that file back into a byte array and releases the context.
 */
using System;
using System.Net;
using System.Web;
using System.IO;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.GISClient;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class ImageServerArcMapFormatter : ImageServerHtmlFormatter
    {
        private ImageServerRequestHandler handler;

        public ImageServerArcMapFormatter(ImageServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteResponse()
        {
            try
            {
                byte[] content = CreateLayerFile();
                // Slashes and spaces become underscores, so the service "Imagery/Land Cover" is
                // sent as "Imagery_Land_Cover.lyr".
                string fileName = handler.ServiceName.Replace('/', '_').Replace(' ', '_') + ".lyr";

                Context.Response.OutputStream.Write(content, 0, content.Length);
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", fileName));
            }
            // DO NOT remove this catch. 
            // This is how 304 Not Modified for expired pages is returned
            catch (MatchingETagException e)
            {
                throw e;
            }
            catch (RestException)
            {
                // A RestException, such as an unsupported version, passes through unchanged so
                // that its own message and status reach the caller.
                throw;
            }
        }


        private byte[] CreateLayerFile()
        {
            byte[] layerFile = null;
            IServerContext serverContext = null;
            string serviceName = handler.ServiceName;
            // With no "v" parameter the layer file is written in the 10.0 format.
            esriArcGISVersion layerFileVersion = esriArcGISVersion.esriArcGISVersion10;
            string v = RestUtils.GetParamIgnoreCase("v", Context.Request);
            // The value is trimmed and matched exactly, so " 9.3 " selects 9.3. Any other value,
            // such as "10.1", raises a 500 RestException before a connection is opened.
            if (!string.IsNullOrEmpty(v))
            {
                v = v.Trim();
                if (v == "10.0")
                    layerFileVersion = esriArcGISVersion.esriArcGISVersion10;
                else if (v == "9.3")
                    layerFileVersion = esriArcGISVersion.esriArcGISVersion93;
                else if (v == "9.2")
                    layerFileVersion = esriArcGISVersion.esriArcGISVersion92;
                else if (v == "9.0")
                    layerFileVersion = esriArcGISVersion.esriArcGISVersion90;
                else if (v == "8.3")
                    layerFileVersion = esriArcGISVersion.esriArcGISVersion83;
                else
                    throw new RestException(String.Format(GetString("Rest_LayerFileVersionNotSupported"), v), null, HttpStatusCode.InternalServerError);
            }

            // These checks run outside the connection's try block, so their RestExceptions are not
            // re-wrapped by the general catch below.
            string soapUrl = handler.SoapUrl;
            if (soapUrl == null)
                throw new RestException(GetString("Rest_SoapUrlIsNull"), null, HttpStatusCode.InternalServerError);

            string dir = handler.ImageServiceRestInfo.OutputDirectory;
            if (dir == null || dir.Length < 1)
                throw new RestException(GetString("Rest_OutputDirectoryIsNull"), null, HttpStatusCode.InternalServerError);

            string serverName = handler.RestAppConfig.RestConfig.GISServer.ServerName;
            Identity identity = RestUtils.GetIdentity();

            using (AGSServerConnection conn = new AGSServerConnection(serverName, identity, true))
            {
                try
                {
                    #region AGSServerConnectionName
                    // The server context is created on the image service itself, and the COM
                    // objects below are created inside it.
                    serverContext = conn.ServerObjectManager.CreateServerContext(serviceName, "ImageServer");
                    IAGSServerConnectionName agscName = (IAGSServerConnectionName)serverContext.CreateObject("esriGISClient.AGSServerConnectionName.1");
                    IPropertySet prop = (IPropertySet)serverContext.CreateObject("esriSystem.PropertySet.1");
                    // The layer in the file points at the service through its SOAP URL, not the
                    // REST URL.
                    prop.SetProperty("url", soapUrl);

                    // When security is on and anonymous token access is not allowed, the
                    // connection is marked as non-anonymous so that the layer asks for
                    // credentials.
                    bool restricted = handler.RestAppConfig.SecurityEnabled && !RestUtils.IsAnonymousTokenAccessAllowed(conn);
                    if (restricted)
                    {
                        prop.SetProperty("ANONYMOUS", false);
                    }

                    agscName.ConnectionProperties = prop;
                    #endregion

                    #region AGSServerObjectName
                    // Ties the service name and the "ImageServer" type to the connection built
                    // above; this becomes the layer's data source.
                    IAGSServerObjectName agsonLyr = (IAGSServerObjectName)serverContext.CreateObject("esriGISClient.AGSServerObjectName.1");
                    agsonLyr.AGSServerConnectionName = agscName;
                    agsonLyr.Name = serviceName;
                    agsonLyr.Type = "ImageServer";
                    #endregion

                    #region ImageServerLayer
                    IDataLayer lyr = (IDataLayer)serverContext.CreateObject("esriCarto.ImageServerLayer.1");                    
                    try
                    {
                        lyr.DataSourceName = (IName)agsonLyr;
                    }
                    catch
                    {
                    }
                    if (restricted)
                    {
                        // clear the password cache
                        ((ISecureLayer)lyr).ClearPassword(false);
                    }
                    #endregion

                    ILayer playr = lyr as ILayer;
                    if (playr != null)
                    {
                        // The layer's display name is the handler's Name with slashes replaced by
                        // underscores.
                        playr.Name = handler.Name.Replace('/', '_');
                    }

                    #region LayerFile
                    ILayerFile layerFileObj = (ILayerFile)serverContext.CreateObject("esriCarto.LayerFile.1");
                    // The version is applied only when the layer file object exposes
                    // IDocumentVersion.
                    IDocumentVersion docVersion = layerFileObj as IDocumentVersion;
                    if (docVersion != null)
                    {
                        docVersion.DocumentVersion = layerFileVersion;
                    }
                    // The tick count keeps the file names of separate requests apart. For example,
                    // dir "C:\out" and service "Imagery/Land Cover" give
                    // "C:\out\_ags_lyr_Imagery_Land_Cover_<ticks>.lyr".
                    string layerFilePath = dir + "\\" + "_ags_lyr_" + serviceName.Replace(' ', '_').Replace('/', '_') + "_" + DateTime.Now.Ticks + ".lyr";
                    layerFileObj.New(layerFilePath);
                    // The file must be saved and closed before the blob stream below loads it from
                    // disk.
                    layerFileObj.ReplaceContents((ILayer)lyr);
                    layerFileObj.Save();
                    layerFileObj.Close();
                #endregion

                    #region Reading Layer File
                    MemoryBlobStream memoryBlobStream = (MemoryBlobStream)serverContext.CreateObject("esriSystem.MemoryBlobStream.1");
                    memoryBlobStream.LoadFromFile(layerFilePath);
                    // The buffer is sized to the blob, and the read fills it starting at its first
                    // element.
                    layerFile = new byte[memoryBlobStream.Size];
                    uint bytesRead;
                    memoryBlobStream.RemoteRead(out layerFile[0], memoryBlobStream.Size, out bytesRead);
                    #endregion

                    serverContext.ReleaseContext();
                }
                // DO NOT remove this catch. DO NOT remove this catch. 
                // This is how 304 Not Modified for expired pages is returned
                catch (MatchingETagException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    // Any other failure inside the connection, including a RestException, becomes
                    // a 500 RestException that keeps only the message.
                    throw new RestException(e.Message, null, HttpStatusCode.InternalServerError);
                }
                finally
                {
                    if (serverContext != null)
                    {
                        serverContext.ReleaseContext();
                    }
                }
                // Returned after the finally block has released the server context.
                return layerFile;
            }
        }
    }
}
