namespace ESRI.ArcGIS.REST.GlobeServer
{
    #region Namespace Imports

    using System;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.ServiceModel.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using ESRI.ArcGIS.ADF.Connection.AGS;
    using ESRI.ArcGIS.Carto;
    using System.Collections.Generic;
    using ESRI.ArcGIS.Server;
    using ESRI.ArcGIS.GISClient;
    using ESRI.ArcGIS.esriSystem;
    using ESRI.ArcGIS.GlobeCore;


    #endregion

    #region GlobeServerArcGlobeFormatter Class

    /// <summary>
    /// Streams a .lyr file that points at the globe service through a group layer of all its
    /// non-composite layers.
    /// </summary>
    internal class GlobeServerArcGlobeFormatter : GlobeServerHtmlFormatter
    {
        private GlobeServerRequestHandler handler;
        #region Constructors

        /// <summary>
        /// Creates a formatter that returns a globe layer file for the whole globe service.
        /// </summary>
        /// <param name="handler">The REST request handler for the globe service.</param>
        public GlobeServerArcGlobeFormatter(GlobeServerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Write the layer file to the response.
        /// </summary>
        protected override void WriteResponse()
        {
            try
            {
                // Write the layer file to the output stream
                byte[] layerFile = CreateLayerFile(null);

                // '/' and ' ' become '_' so a service in a folder gives one flat, space-free
                // download name, e.g. "Folder/My Globe" becomes "Folder_My_Globe.lyr".
                string layerFileName = handler.ServiceName.Replace('/', '_').Replace(' ', '_') + ".lyr";

                // The body is written before ContentType and Content-Disposition are set; this
                // relies on the response still being buffered.
                Context.Response.OutputStream.Write(layerFile, 0, layerFile.Length);
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition",
                    string.Format(CultureInfo.InvariantCulture, "attachment; filename=\"{0}\"", layerFileName));
            }
            catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException)
            {
                // Rethrown so the outer handler can answer the ETag match.
                throw;
            }
            catch (RestException restException)
            {
                Errors.Add(restException.Message);
                string message = string.Format(GetString("Rest_UnableToCreateGlobeLayerFile"), handler.ServiceName);
                this.RestException = new RestException(message, restException, HttpStatusCode.InternalServerError);
                // A failed build falls back to the HTML page carrying a 500 RestException.
                base.WriteResponse();
            }
        }

        /// <summary>
        /// Create a globe layer file based on the globe service.
        /// </summary>
        /// <param name="linfo">The layer for which to create the layer file. If null, entire service will be returned.</param>
        /// <returns>layer file as a byte array</returns>
        protected byte[] CreateLayerFile(GlobeLayerInfo linfo)
        {
            // Stays null until the layer file has been read back; any failure in the server
            // context is rethrown by the catch below as a RestException.
            byte[] layerBytes = null;
            IServerContext serverContext = null;
            string soapUrl = handler.SoapUrl;
            if (soapUrl == null)
            {
                throw new RestException(GetString("Rest_SoapUrlIsNull"), null, HttpStatusCode.InternalServerError);
            }
            string serviceName = handler.ServiceName;
            string outputDir = handler.GlobeServiceInfo.OutputDir;
            // A null or empty output directory is rejected before any server context is opened.
            if (outputDir == null || outputDir.Length < 1)
            {
                throw new RestException(GetString("Rest_OutputDirectoryIsNull"), null, HttpStatusCode.InternalServerError);
            }
            // With no "v" parameter the file is saved in version 10 format; only the version
            // strings listed below are accepted, after trimming.
            esriArcGISVersion version = esriArcGISVersion.esriArcGISVersion10;
            string versionstr = RestUtils.GetParamIgnoreCase("v", Context.Request);
            if (!string.IsNullOrEmpty(versionstr))
            {
                versionstr = versionstr.Trim();
                if (versionstr == "9.3")
                {
                    version = esriArcGISVersion.esriArcGISVersion93;
                }
                else if (versionstr == "9.2")
                {
                    version = esriArcGISVersion.esriArcGISVersion92;
                }
                else if (versionstr == "9.0")
                {
                    version = esriArcGISVersion.esriArcGISVersion90;
                }
                else if (versionstr == "8.3")
                {
                    version = esriArcGISVersion.esriArcGISVersion83;
                }
                else
                {
                    // An unsupported version makes the whole request fail instead of falling back
                    // to the default.
                    throw new RestException(string.Format(GetString("Rest_LayerFileVersionNotSupported"), versionstr), null, HttpStatusCode.InternalServerError);
                }
            }

            // To create layer file in the server machine, we need the following:
            //
            // 1. Get the server object. This involves creating the service connection object,
            //    the service name object, and the server context.
            // 2. Construct the layer object, which include constructing a serviceconnection object
            //    within the layer as well.
            // 3. Use a layer file created in the server context to write out the layer to server
            //    machine's hard-drive.
            //                    
            // Retrieve the connection to the ArcGIS Server site for the specified ArcGIS Server Object.
            string serverMachine = handler.RestAppConfig.RestConfig.GISServer.ServerName;

            ESRI.ArcGIS.ADF.Identity identity = RestUtils.GetIdentity();
            using (AGSServerConnection serverConnection = new AGSServerConnection(serverMachine, identity, true))
            {
                try
                {
                    // The context is held from here until the finally block releases it, on both
                    // success and failure.
                    serverContext = serverConnection.ServerObjectManager.CreateServerContext(serviceName, "GlobeServer");
                    IGlobeServer globeServer = (IGlobeServer)serverContext.ServerObject;
                    ILayer layer = null;

                    // Create the Service Connection
                    AGSServerConnectionName serviceConnectionName = (AGSServerConnectionName)serverContext.CreateObject("esriGISClient.AGSServerConnectionName.1");
                    IPropertySet propertySet = (IPropertySet)serverContext.CreateObject("esriSystem.PropertySet.1");
                    propertySet.SetProperty("url", soapUrl);
                    // The service connection is marked non-anonymous only when security is on and
                    // KML is off; every other case is anonymous.
                    if (handler.RestAppConfig.SecurityEnabled && !handler.GlobeServiceInfo.AllowKml)
                    {
                        propertySet.SetProperty("ANONYMOUS", false);
                    }
                    else
                    {
                        propertySet.SetProperty("ANONYMOUS", true);
                    }
                    ((IAGSServerConnectionName)serviceConnectionName).ConnectionProperties = propertySet;

                    // Construct the Service
                    IAGSServerObjectName serverObjectName = (IAGSServerObjectName)serverContext.CreateObject("esriGISClient.AGSServerObjectName.1");
                    serverObjectName.AGSServerConnectionName = (IAGSServerConnectionName)serviceConnectionName;
                    serverObjectName.Name = handler.ServiceName;
                    serverObjectName.Type = "GlobeServer";

                    // Connect the Service 
                    if (linfo == null || linfo.IsComposite)
                    {
                        // if requesting the whole service
                        // or if requesting a Group Layer

                        GlobeLayerInfo[] infos = linfo == null ? GetRecursiveSubLayerInfos(-1) : GetRecursiveSubLayerInfos(linfo.LayerID);
                        IGroupLayer groupLayer = (IGroupLayer)serverContext.CreateObject("esriCarto.GroupLayer.1");
                        foreach (GlobeLayerInfo info in infos)
                        {
                            if (!info.IsComposite)
                            {
                                IGlobeServerLayer serverLayer = (IGlobeServerLayer)serverContext.CreateObject("esriGlobeCore.GlobeServerLayer.1");
                                serverLayer.ServerConnect(serverObjectName, globeServer, info.Name, info.LayerID);

                                groupLayer.Add(serverLayer as ILayer);
                            }
                        }
                        layer = groupLayer;
                    }
                    else
                    {
                        IGlobeServerLayer serverLayer = (IGlobeServerLayer)serverContext.CreateObject("esriGlobeCore.GlobeServerLayer.1");
                        serverLayer.ServerConnect(serverObjectName, globeServer, linfo.Name, linfo.LayerID);
                        layer = serverLayer as ILayer;
                    }
                    if (layer != null)
                    {
                        // The layer takes the service name with '/' replaced, even when a single
                        // layer was asked for.
                        layer.Name = handler.ServiceName.Replace('/', '_');
                    }

                    // Create the LayerFile
                    LayerFile layerFile = (LayerFile)serverContext.CreateObject("esriCarto.LayerFile.1");

                    // Check Version 
                    IDocumentVersion documentVersion = layerFile as IDocumentVersion;
                    if (documentVersion != null)
                    {
                        documentVersion.DocumentVersion = version;
                    }
                    string filename = linfo == null ? serviceName.Replace('/', '_') : linfo.Name.Replace(' ', '_').Replace('/', '_');
                    // The tick count keeps concurrent requests from writing to the same file in
                    // the shared output directory.
                    filename = System.IO.Path.Combine(outputDir, "_ags_globelyr_" + filename + "_" + DateTime.Now.Ticks + ".lyr");
                    layerFile.New(filename);
                    layerFile.ReplaceContents(layer);
                    layerFile.Save();
                    layerFile.Close();


                    IMemoryBlobStream blobStream = (IMemoryBlobStream)serverContext.CreateObject("esriSystem.MemoryBlobStream.1");
                    blobStream.LoadFromFile(filename);

                    // The file is read back into memory through the server context so the bytes
                    // can leave the server process.
                    layerBytes = new byte[blobStream.Size];
                    uint bytesRead;
                    // RemoteRead fills the array starting from its first element, so an empty file
                    // would fail here.
                    blobStream.RemoteRead(out layerBytes[0], blobStream.Size, out bytesRead);
                }
                catch (Exception ex)
                {
                    // we don't need to log an error here. the caller will handle it.
                    throw new RestException(ex.Message, ex, HttpStatusCode.InternalServerError);
                }
                finally
                {
                    if (serverContext != null)
                    {
                        serverContext.ReleaseContext();
                    }
                }

                // Failures above reach the caller as a RestException rather than a null return.
                return layerBytes;
            }
        }

        /// <returns>All layers with a certain layerID, or if -1, all layers within the service</returns>
        private GlobeLayerInfo[] GetRecursiveSubLayerInfos(int layerID)
        {
            List<GlobeLayerInfo> results = new List<GlobeLayerInfo>();
            foreach (LayerNode node in handler.LayerNodes)
            {
                if (layerID == -1 || node.LayerID == layerID)
                {
                    AddLayerInfos(results, node);
                    if (layerID != -1)
                        break;
                }
            }
            return results.ToArray();
        }

        /// <summary>
        /// Parents are added before their children, depth first.
        /// </summary>
        private void AddLayerInfos(List<GlobeLayerInfo> infos, LayerNode node)
        {
            infos.Add(node.GlobeLayerInfo);
            foreach (LayerNode cur in node.Children)
                AddLayerInfos(infos, cur);
        }
        #endregion
    }
    #endregion


    #region GlobeLayerArcGlobeFormatter Class

    /// <summary>
    /// Produces the layer file for one layer of a globe service, named after the service and the
    /// layer.
    /// </summary>
    internal class GlobeLayerArcGlobeFormatter : GlobeServerArcGlobeFormatter
    {
        private GlobeLayerRequestHandler handler;
        #region Constructors

        /// <summary>
        /// Creates a formatter that returns a globe layer file for a single layer.
        /// </summary>
        /// <param name="handler">The REST request handler for the globe layer.</param>
        public GlobeLayerArcGlobeFormatter(GlobeLayerRequestHandler handler)
            : base (handler)
        {
            this.handler = handler;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Write the layer file to the response.
        /// </summary>
        protected override void WriteResponse()
        {
            try
            {
                // Write the layer file to the output stream
                byte[] layerFile = this.CreateLayerFile(handler.LayerInfo);

                string layerFileName = String.Format("{0}_{1}", handler.ServiceName, handler.LayerInfo.Name).Replace('/', '_').Replace(' ', '_') + ".lyr";

                Context.Response.OutputStream.Write(layerFile, 0, layerFile.Length);
                Context.Response.ContentType = "application/octet-stream";
                Context.Response.AddHeader("Content-Disposition", string.Format("attachment; filename=\"{0}\"", layerFileName));
            }
            catch (MatchingETagException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string message = string.Format(GetString("Rest_UnableToCreateGlobeLayerFile"), handler.ServiceName);
                throw new RestException(message, ex, HttpStatusCode.InternalServerError);
            }
        }
        #endregion
    }
    #endregion
}
