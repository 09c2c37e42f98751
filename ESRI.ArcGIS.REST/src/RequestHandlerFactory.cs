/*
 * Turns an incoming REST request URL into the handler object that serves it. The constructor
 * splits the path after the application root into tokens. CreateHandler then walks them with one
 * shared cursor, tokenIndex, handing off to resolvers for admin, service, Map, GP, layer and
 * Mobile paths. Each resolver reads tokens in order and checks DoneParsing to decide whether the
 * request ends at the current level or names a deeper operation. Unknown or badly formed paths
 * become a catalog or service handler carrying an error message, either by an explicit return or
 * through the catch blocks in CreateHandler.
 */
using System;
using System.Web;
using System.Text;
using System.Web.UI;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Server;
using ESRI.ArcGIS.Carto;

using ESRI.ArcGIS.REST.SOE;
using ESRI.ArcGIS.REST.GPServer;
using ESRI.ArcGIS.REST.MapServer;
using ESRI.ArcGIS.REST.NAServer;
using ESRI.ArcGIS.REST.FeatureServer;
using ESRI.ArcGIS.REST.Catalog;
using ESRI.ArcGIS.REST.Security;
using ESRI.ArcGIS.REST.ServerInfo;
using ESRI.ArcGIS.REST.MobileServer;
using ESRI.ArcGIS.REST.GeocodeServer;
using ESRI.ArcGIS.REST.ImageServer;
using ESRI.ArcGIS.REST.GeometryServer;
using ESRI.ArcGIS.REST.GlobeServer;
using ESRI.ArcGIS.REST.GeoDataServer;


namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Each instance is tied to one request: the fields fill in as parsing goes deeper, and
    /// tokenIndex only moves forward.
    /// </summary>
    internal class RequestHandlerFactory
    {
        /// <summary>
        /// The request being routed. It also passes to every handler created, and its Items
        /// collection carries flags set earlier in the pipeline.
        /// </summary>
        private HttpContext context;
        /// <summary>
        /// Folder part of a services path, joined with '/', or "" when the service sits at the
        /// root. It stays null until a services path is parsed, so error handlers built before that
        /// get a null folder.
        /// </summary>
        private string folder;
        /// <summary>
        /// "folder/name" when a folder exists, otherwise the bare service token, as built in
        /// ResolveServer.
        /// </summary>
        private string serviceName;
        private string serviceType; //REST service type, one of "MapServer", "GeocodeServer", "GPServer", etc.
        /// <summary>
        /// Set only by ResolveGPTask and read when building job and parameter handlers.
        /// </summary>
        private string taskName;
        /// <summary>
        /// Set only on the GP jobs path and used by ResolveGPTask and ResolveJobParameter.
        /// </summary>
        private string jobID;

        /// <summary>
        /// Non-empty path segments after the application path, with the query string removed;
        /// filled once by Init.
        /// </summary>
        private string[] tokens;
        /// <summary>
        /// Cursor into tokens. Resolvers read tokens[tokenIndex] and usually advance it, so the
        /// order of reads matters.
        /// </summary>
        private int tokenIndex;

        /// <summary>
        /// Tokenizes right away, so CreateHandler can be called directly after construction.
        /// </summary>
        public RequestHandlerFactory(HttpContext context)
        {
            this.context = context;
            Init();
        }

        /// <summary>
        /// Cuts the application path off the front by length, drops any query string, and splits
        /// the rest on '/'. Example: ApplicationPath "/rest" and RawUrl
        /// "/rest/services/Folder/Svc/MapServer/export?f=json" give tokens services, Folder, Svc,
        /// MapServer, export.
        /// </summary>
        private void Init()
        {
            string relativeRawUrl = context.Request.RawUrl;
            int appPathLength = context.Request.ApplicationPath.Length;

            // When a '?' is present, the length passed to Substring is measured from the end of
            // the application path, so only the path part between the two is kept.
            int questionIndex = relativeRawUrl.IndexOf('?');
            if (questionIndex != -1)
            {
                relativeRawUrl = relativeRawUrl.Substring(appPathLength, questionIndex - appPathLength);
            }
            else
            {
                relativeRawUrl = relativeRawUrl.Substring(appPathLength);
            }

            // RemoveEmptyEntries makes doubled or trailing slashes harmless: "services//Svc/"
            // yields just two tokens.
            tokens = relativeRawUrl.Split(new char[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
        }

        //returns the instance of the proper RequestHandler subclass that can handle the request
        public RequestHandler CreateHandler()
        {
            // Resolvers index tokens without bounds checks and call int.Parse on path segments. A
            // path that is too short or has a non-numeric ID throws, and the general catch below
            // turns that into the invalid-URL catalog handler.
            try
            {
                // Flags in context.Items win over the path itself, so they are checked before any
                // token is read.
                if (context.Items.Contains("unauthorized"))
                {
                    return RedirectToUnauthorized();
                }

                if (context.Items.Contains("invalidURL"))
                {
                    return InvalidURI();
                }

                // A bare application root: HTML clients are redirected to the services catalog,
                // while other formats get an error.
                if (tokens.Length == 0)
                {
                    // Expects an earlier stage to have stored a RestRequest under this key. If it
                    // is missing, reading Format throws and the general catch returns InvalidURI.
                    RestRequest reqInfo = context.Items["restRequestKey"] as RestRequest;
                    if (string.Compare(reqInfo.Format, "html", true) == 0)
                    {
                        return RedirectToServices();
                    }

                    return InvalidURI();
                }

                // Only the first segment is lowered; later segments keep their case, and some
                // later comparisons are case-sensitive.
                string requestType = tokens[0].ToLower();
                
                if (requestType == "services")
                {
                    // Moves past "services", so tokenIndex is 1 when the folder loop starts.
                    tokenIndex++;

                    //construct 'folder' string, don't include last token if it is service name
                    StringBuilder sb = new StringBuilder("");
                    // Collects folder segments until the token after the current one is a listed
                    // service type, leaving the cursor on the service name. Example: services,
                    // Folder, Svc, MapServer, export, with MapServer listed: i=1 appends "Folder"
                    // and tokenIndex becomes 2; at i=2 the next token is MapServer, so the loop
                    // stops with folder "Folder" and the cursor on "Svc".
                    for (int i = 1; i < tokens.Length; i++)
                    {
                        // The i < Length-1 guard keeps tokens[i+1] in range. The last token is
                        // never tested, so a path ending in a folder name takes the whole path as
                        // the folder.
                        if (i < tokens.Length - 1 && Constants.ServiceTypes.Contains(tokens[i + 1]))
                        {
                            break;
                        }
                        // tokenIndex is 1 only before the first append, so this puts '/' between
                        // segments but not before the first.
                        if (tokenIndex > 1)
                        {
                            sb.Append("/");
                        }
                        sb.AppendFormat("{0}", tokens[i]);
                        tokenIndex++;
                    }
                    folder = sb.ToString(); 
                   
                    // Every token was taken as a folder, as in /services or /services/Folder, so
                    // the request is for a catalog listing.
                    if (DoneParsing)
                    {
                        return new CatalogRequestHandler(context, folder);
                    }

                    return ResolveServer();
                }
                else if (requestType == "admin".ToLower())
                {
                    // Moves past "admin" so ResolveAdminHandler starts at the method name.
                    tokenIndex++;
                    return ResolveAdminHandler();
                }
                else if (requestType == "login" && RestUtils.GetRestAppConfig(context).RequireToken)
                {
                    return new LoginRequestHandler(context, false);
                }
                else if (requestType == "logout" && RestUtils.GetRestAppConfig(context).RequireToken)
                {
                    return new LogoutRequestHandler(context, false);
                }
                else if (string.Compare(requestType, "info", true) == 0)
                {
                    return new ServerInfoRequestHandler(context);
                }

                // An unrecognized first segment redirects to the services catalog rather than
                // reporting an error.
                return RedirectToServices();
            }
            catch (RestException ex)
            {
                // RestException messages are shown to the caller through the catalog handler's
                // error list.
                return HandleRestException(ex);
            }
            catch
            {
                // Catches any other failure, such as an index past the end or a non-numeric ID,
                // and reports it as an invalid URL.
                return InvalidURI();
            }
        }

        /// <summary>
        /// Handles /admin[/method[/param]]. Only the token after the method is passed on as the
        /// optional parameter, and any tokens beyond it are not read.
        /// </summary>
        private RequestHandler ResolveAdminHandler()
        {
            if (DoneParsing)
            {
                return new AdminRequestHandler(context);
            }

            // Lowering here lets the later plain == checks for login and logout match any casing
            // as well.
            string adminMethodName = tokens[tokenIndex++].ToLower();
            if (string.Compare(adminMethodName, "cache", true) == 0)
            {
                // null means the URL ended at the method name. Example: /admin/cache/foo passes
                // "foo".
                string optionalParam = DoneParsing? null : tokens[tokenIndex];
                return new AdminCacheRequestHandler(context, optionalParam);
            }
            else if (string.Compare(adminMethodName, "sd", true) == 0)
            {
                string optionalParam = DoneParsing ? null : tokens[tokenIndex];
                return new AdminSDRequestHandler(context, optionalParam);
            }
            else if (string.Compare(adminMethodName, "generateToken", true) == 0)
            {
                string optionalParam = DoneParsing ? null : tokens[tokenIndex];
                return new GenerateTokenRequestHandler(context, optionalParam);
            }
            else if (adminMethodName == "login")
            {
                return new LoginRequestHandler(context, true);
            }
            else if (adminMethodName == "logout")
            {
                return new LogoutRequestHandler(context, true);
            }
            else
            {
                // An unknown method still returns the admin page, with an error naming the method.
                AdminRequestHandler handler = new AdminRequestHandler(context);
                handler.Errors.Add(string.Format("Invalid Operation: {0}", adminMethodName));
                return handler;
            }
        }

        /// <summary>
        /// Called with the cursor on the service name. It consumes the name and type, then branches
        /// on the type string, which is compared case-sensitively. Any type or operation that
        /// matches no branch falls through to InvalidURI at the end.
        /// </summary>
        private RequestHandler ResolveServer()
        {
            // Example: folder "Folder" and token "Svc" give serviceName "Folder/Svc", and the
            // cursor moves onto the type token.
            serviceName = folder == "" ? tokens[tokenIndex++] : string.Format("{0}/{1}", folder, tokens[tokenIndex++]);
            // There is no length check. If the path ends at the name, this throws and
            // CreateHandler returns InvalidURI.
            serviceType = tokens[tokenIndex++];

            // Extension request?
            if (!DoneParsing && tokens[tokenIndex].Equals("exts"))
                return new SOERESTRequestHandler(context, folder, serviceType, serviceName, tokens[tokenIndex+1]);

            // Map requests go to ResolveMapRequest, which handles actions, tiles, KML and layer
            // paths.
            if (serviceType == "MapServer")
            {
                if (DoneParsing)
                {
                    return new MapServerRequestHandler(context, folder, serviceName);
                }

                return ResolveMapRequest();
            }
            else if (serviceType == "GeocodeServer")
            {
                if (DoneParsing)
                {
                    return new GeocodeServerRequestHandler(context, folder, serviceName);
                }

                // GeocodeServer operation names are matched after lowering; any other name drops
                // to the final InvalidURI.
                if (tokens[tokenIndex].ToLower() == "findaddresscandidates")
                {
                    return new FindAddressCandidatesRequestHandler(context, folder, serviceName);
                }
                else if (tokens[tokenIndex].ToLower() == "reversegeocode")
                {
                    return new ReverseGeocodeRequestHandler(context, folder, serviceName);
                }
            }
            else if (serviceType == "NAServer")
            {
                if (DoneParsing)
                {
                    return new NAServerRequestHandler(context, folder, serviceName);
                }

                // Moves past the layer token. If it was the last token, the request is for the
                // layer itself.
                tokenIndex++;

                if (DoneParsing)
                {
                    return new NAServerLayerRequestHandler(context, folder, serviceName, tokens[tokenIndex - 1]);
                }

                //3rd last token is Layer Name -- we cannot rely on rawurl.contains("solve", StringComparison.OrdinalIgnoreCase) because the service name can have an arbitrary value like SOLVEDSTREETS
                string layerName = tokens[tokenIndex - 1];
                string operationName = tokens[tokenIndex];

                // "solve" and "solveRoute" are aliases for the same route-solving handler.
                if (string.Compare(operationName, "solve", true) == 0 ||
                    string.Compare(operationName, "solveRoute", true) == 0)
                {
                    return new SolveRouteNAServerLayerRequestHandler(context, folder, serviceName, layerName);
                }
                else if (string.Compare(operationName, "solveclosestfacility", true) == 0)
                {
                    return new SolveClosestFacilityNAServerLayerRequestHandler(context, folder, serviceName, layerName);
                }
                else if (string.Compare(operationName, "solveservicearea", true) == 0)
                {
                    return new SolveServiceAreaNAServerLayerRequestHandler(context, folder, serviceName, layerName);
                }
            }
            else if (serviceType == "GPServer")
            {
                if (DoneParsing)
                {
                    return new GPServerRequestHandler(context, folder, serviceName);
                }

                // ResolveGPTask continues from the task-name token.
                return ResolveGPTask();
            }
            else if (serviceType == "GeometryServer")
            {
                if (DoneParsing)
                {
                    return new GeometryServerRequestHandler(context, folder, serviceName);
                }

                // Each GeometryServer operation is matched case-insensitively against the single
                // token after the type. Any tokens after it are not examined, and an unknown name
                // drops to InvalidURI.
                if (string.Compare(tokens[tokenIndex], "project", true) == 0)
                {
                    return new ProjectGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "simplify", true) == 0)
                {
                    return new SimplifyGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "buffer", true) == 0)
                {
                    return new BufferGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "areasAndLengths", true) == 0)
                {
                    return new AreasAndLengthsGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "lengths", true) == 0)
                {
                    return new LengthsGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "labelPoints", true) == 0)
                {
                    return new LabelPointsGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "relation", true) == 0)
                {
                    return new RelationGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "cut", true) == 0)
                {
                    return new CutGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "trimExtend", true) == 0)
                {
                    return new TrimExtendGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "difference", true) == 0)
                {
                    return new DifferenceGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "generalize", true) == 0)
                {
                    return new GeneralizeGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "distance", true) == 0)
                {
                    return new DistanceGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "intersect", true) == 0)
                {
                    return new IntersectGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "offset", true) == 0)
                {
                    return new OffsetGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "union", true) == 0)
                {
                    return new UnionGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "densify", true) == 0)
                {
                    return new DensifyGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "autoComplete", true) == 0)
                {
                    return new AutoCompleteGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "convexHull", true) == 0)
                {
                    return new ConvexHullGeometryRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "reshape", true) == 0)
                {
                    return new ReshapeGeometryRequestHandler(context, folder, serviceName);
                }
                
                
            }
            else if (serviceType == "ImageServer")
            {
                if (DoneParsing)
                {
                    return new ImageServerRequestHandler(context, folder, serviceName);
                }

                if (string.Compare(tokens[tokenIndex], "exportImage", true) == 0)
                {
                    return new ExportImageRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "identify", true) == 0)
                {
                    return new IdentifyImageRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "query", true) == 0)
                {
                    return new QueryImageRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "download", true) == 0)
                {
                    return new ESRI.ArcGIS.REST.ImageServer.DownloadImageRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "file", true) == 0)
                {
                    return new RasterFileRequestHandler(context, folder, serviceName);
                }
                else if (string.Compare(tokens[tokenIndex], "kml", true) == 0)
                {
                    // The KML path is only valid as kml/image.kmz. Anything else, including a path
                    // ending at "kml", falls through to InvalidURI.
                    ++tokenIndex;
                    if ((!DoneParsing) && (string.Compare(tokens[tokenIndex], "image.kmz", true) == 0))
                        return new ImageServerKmlRequestHandler(context, folder, serviceName);
                }
                else
                {
                    //must be catalog item request
                    int itemID = int.Parse(tokens[tokenIndex++]);
                    // A bare numeric item ID asks for the catalog item. A following image,
                    // thumbnail or info token selects a sub-resource.
                    if (DoneParsing)
                        return new RasterCatalogItemRequestHandler(context, folder, serviceName, itemID);

                    string token = tokens[tokenIndex];
                    if (string.Compare(token, "image", true) == 0)
                    {
                        return new RasterImageRequestHandler(context, folder, serviceName, itemID);
                    }
                    else if (string.Compare(token, "thumbnail", true) == 0)
                    {
                        return new RasterThumbnailRequestHandler(context, folder, serviceName, itemID);
                    }
                    else if (string.Compare(token, "info", true) == 0)
                    {
                        return new RasterInfoRequestHandler(context, folder, serviceName, itemID);
                    }
                }               
            }
            else if (serviceType == "GlobeServer")
            {
                if (DoneParsing)
                {
                    return new GlobeServerRequestHandler(context, folder, serviceName);
                }

                // Only the token at the cursor is read as the layer ID. The cursor is not
                // advanced, so no later token affects the result.
                int layerID = int.Parse(tokens[tokenIndex]);
                return new GlobeLayerRequestHandler(context, folder, serviceName, layerID);
            }
            else if (serviceType == "GeoDataServer")
            {
                if (DoneParsing)
                {
                    return new GeoDataServerRequestHandler(context, folder, serviceName);
                }

                // versions and replicas must each be followed by a name. Without one, control
                // drops to InvalidURI.
                if (tokens[tokenIndex].ToLower() == "versions")
                {
                    tokenIndex++;  //move past "versions" string
                    if (!DoneParsing)
                    {
                        return new GeoDataVersionRequestHandler(context, folder, serviceName, tokens[tokenIndex]);
                    }
                }
                else if (tokens[tokenIndex].ToLower() == "replicas")
                {
                    tokenIndex++;  //move past "replicas" string
                    if (!DoneParsing)
                    {
                        return new GeoDataReplicaRequestHandler(context, folder, serviceName, tokens[tokenIndex]);
                    }
                }
            }
            else if (serviceType == "FeatureServer")
            {
                // FeatureServer paths nest as layer/feature/attachment. Each level returns when
                // the URL ends there and otherwise reads one more token.
                if (DoneParsing)
                {
                    return new FeatureServerRequestHandler(context, folder, serviceName);
                }

                int layerID = int.Parse(tokens[tokenIndex++]);
                if (DoneParsing)
                {
                    return new FeatureLayerRequestHandler(context, folder, serviceName, layerID);
                }

                string token = tokens[tokenIndex++];
                // Layer-level operation names are compared with ==, so they must match case
                // exactly, unlike the feature-level names below.
                if (token == "images")
                {
                    // The class code is the next token. If it is missing, the index throws and
                    // CreateHandler returns InvalidURI.
                    string classCode = tokens[tokenIndex++];
                    return new FeatureLayerSymbolImagesRequestHandler(context, folder, serviceName, layerID, classCode);
                }
                else if (token == "query")
                {
                    return new QueryFeaturesRequestHandler(context, folder, serviceName, layerID);
                }
                else if (token == "addFeatures")
                {
                    return new AddFeaturesRequestHandler(context, folder, serviceName, layerID);
                }
                else if (token == "updateFeatures")
                {
                    return new UpdateFeaturesRequestHandler(context, folder, serviceName, layerID);
                }
                else if (token == "deleteFeatures")
                {
                    return new DeleteFeaturesRequestHandler(context, folder, serviceName, layerID);
                }
                else if (token == "queryRelatedRecords")
                {
                    return new QueryRelatedRecordsRequestHandler(context, folder, serviceName, layerID);
                }
                else if (token == "applyEdits")
                {
                    return new ApplyEditsRequestHandler(context, folder, serviceName, layerID);
                }

                // Any token that is neither a known layer operation nor an integer throws
                // FormatException here, which ends up as the invalid-URL response.
                int featureID = int.Parse(token);
                if (DoneParsing)
                {
                    return new FeatureRequestHandler(context, folder, serviceName, layerID, featureID);
                }
                token = tokens[tokenIndex++];

                // These feature operations are accepted only as the final token. If a final token
                // matches none of them, the attachment-ID read below goes past the end and throws.
                if (DoneParsing)
                {
                    if (string.Compare(token, "attachments", true) == 0)
                    {
                        return new AttachmentsRequestHandler(context, folder, serviceName, layerID, featureID);
                    }
                    else if (string.Compare(token, "addAttachment", true) == 0)
                    {
                        return new AddAttachmentRequestHandler(context, folder, serviceName, layerID, featureID);
                    }
                    else if (string.Compare(token, "deleteAttachments", true) == 0)
                    {
                        return new DeleteAttachmentsRequestHandler(context, folder, serviceName, layerID, featureID);
                    }
                    else if (string.Compare(token, "updateAttachment", true) == 0)
                    {
                        return new UpdateAttachmentRequestHandler(context, folder, serviceName, layerID, featureID);
                    }
                    else if (string.Compare(token, "htmlPopup", true) == 0)
                    {
                        return new FeaturePopupRequestHandler(context, folder, serviceName, layerID, featureID);
                    }
                }

                // Reached when at least one token follows the one after the feature ID. Example:
                // layer 0, feature 12, then attachments, 3 gives attachmentID 3.
                int attachmentID = int.Parse(tokens[tokenIndex++]);
                if (DoneParsing)
                {
                    return new AttachmentRequestHandler(context, folder, serviceName, layerID, featureID, attachmentID);
                }
                return InvalidURI();
            }
            else if (serviceType == "MobileServer")
            {
                if (DoneParsing)
                {
                    return new MobileServerRequestHandler(context, folder, serviceName);
                }

                return ResolveMobileRequest();
            }
            

            return InvalidURI();
        }

        /// <summary>
        /// Entered with the cursor on the task name, just after the GPServer type token. Operations
        /// that are not recognized return the task page with an unsupported-operation error rather
        /// than InvalidURI.
        /// </summary>
        private RequestHandler ResolveGPTask()
        {
            this.taskName = tokens[tokenIndex++];
            if (DoneParsing)
            {
                return new GPTaskRequestHandler(context, folder, serviceName, taskName);
            }

            string token = tokens[tokenIndex++];
            // submitJob and execute share one handler; the boolean separates the two modes.
            if (string.Compare(token, "submitJob", true) == 0)
            {
                return new SubmitGPTaskRequestHandler(context, folder, serviceName, taskName, true);
            }
            else if (string.Compare(token, "execute", true) == 0)
            {
                return new SubmitGPTaskRequestHandler(context, folder, serviceName, taskName, false);
            }
            else if (string.Compare(token, "jobs", true) == 0)
            {
                // No bounds check here. A path ending at "jobs" throws and becomes InvalidURI in
                // CreateHandler.
                this.jobID = tokens[tokenIndex++];
                if (DoneParsing)
                {
                    return new GPJobRequestHandler(context, folder, serviceName, taskName, jobID);
                }

                // jobs/<id>/kml must be followed by job.kmz. Otherwise control falls to the error
                // handler below, which names the "jobs" token as the unsupported operation.
                if (string.Compare(tokens[tokenIndex], "kml", true) == 0)
                {
                    ++tokenIndex;
                    if ((!DoneParsing) && (string.Compare(tokens[tokenIndex], "job.kmz", true) == 0))
                        return new GPJobNetworkLinkRequestHandler(context, folder, serviceName, taskName, jobID);
                }
                else
                {
                    return ResolveJobParameter();
                }
            }

            // Any other operation token ends here, with the task page plus a message built from
            // the localized format and the token.
            GPTaskRequestHandler tempHandler = new GPTaskRequestHandler(context, folder, serviceName, taskName);
            tempHandler.Errors.Add(string.Format(RestUtils.GetString("Rest_UnsupportedOperation"), token));

            return tempHandler;
        }

        //GET /GPServer/Step4_-_Export_Features_to_KML/jobs/jd9415082e3c84e3793f5f6e6914d1ae4/Output_Network_Link
        //ALSO /jobs/<jobID>/<paramName>/<optional param value>  for GP (non-Raster) params
        private RequestHandler ResolveJobParameter()
        {
            string paramName = tokens[tokenIndex++];
            // The token after the parameter name is optional. Its absence leaves "", and when
            // present it is consumed and passed along.
            string optionalNValue = DoneParsing ? "" : tokens[tokenIndex++];

            // The request ends at the parameter name or at its optional value, so it is a plain
            // parameter lookup.
            if (DoneParsing)
            {
                return new GPParameterRequestHandler(context, folder, serviceName, taskName, jobID, paramName, optionalNValue);
            }

            //if got this far, must be a raster param
            if (string.Compare(tokens[tokenIndex++], "kml", true) == 0)
            {
                // The token after "kml" must exist. If it does not, the index throws and
                // CreateHandler turns it into InvalidURI.
                if ((string.Compare(tokens[tokenIndex], "mapImage.kmz", true) == 0) ||
                    (string.Compare(tokens[tokenIndex], "mapImage", true) == 0))
                {
                    //"/jobs/<jobID>/<paramName>/kml/mapimage.kmz
                    return new GPRasterParamKmlRequestHandler(context, folder, serviceName, taskName, jobID, paramName, optionalNValue);
                }
            }

            return InvalidURI();
        }

        //http://<baseurl>/MapServer/<mapAction>[/] -- ex. http://.../MapServer/Export
        //http://<baseurl>/MapServer/<mapLayer>[/<feature>] -- ex. http://.../MapServer/1/23 where 1 is a layer and 23 is a feature in the layer
        private RequestHandler ResolveMapRequest()
        {
            // Lowered before the switch, so action names match in any case. Numeric tokens fall to
            // default and are treated as layer IDs.
            string requestAction = tokens[tokenIndex].ToLower();
            switch (requestAction)
            {
                case "export":
                    return new ExportMapRequestHandler(context, folder, serviceName);
                case "identify":
                    return new IdentifyMapRequestHandler(context, folder, serviceName);
                case "find":
                    return new FindMapRequestHandler(context, folder, serviceName);
                case "tile":
                    // Moves past "tile" and requires exactly three more tokens. Any other count
                    // breaks to the MapServer error handler.
                    ++tokenIndex;                   // verify we got /level/row/col
                    if ((tokens.Length - tokenIndex) != 3)
                        break;
                    // The parse calls are outside any local try, so a non-numeric level, row or
                    // column reaches CreateHandler's catch and yields the catalog invalid-URL
                    // handler, not the MapServer one.
                    int zoomLevel = int.Parse(tokens[tokenIndex++]);
                    int tileRowNum = int.Parse(tokens[tokenIndex++]);
                    // The column may carry a file extension: "7.png" splits to "7", which parses
                    // to 7.
                    int tileColNum = int.Parse(tokens[tokenIndex++].Split('.')[0]);     // drops the extension removing any '.'
                    return new TileRequestHandler(context, folder, serviceName, zoomLevel, tileRowNum, tileColNum);
                case "vetile":
                    // Reuses the variables declared in the tile case, since a switch shares one
                    // scope. A quadkey the helper rejects breaks to the MapServer error handler.
                    if (!RestUtils.MapQuadkeyToTile(tokens[++tokenIndex], out zoomLevel, out tileRowNum, out tileColNum))
                        break;

                    return new TileRequestHandler(context, folder, serviceName, zoomLevel, tileRowNum, tileColNum);
                case "kml":
                {
                    string mapAction = tokens[++tokenIndex];
                    if (string.Compare(mapAction, "mapImage.kmz", true) == 0 ||
                        string.Compare(mapAction, "mapImage", true) == 0)
                    {
                        return new MapServerKmlRequestHandler(context, folder, serviceName);
                    }
                    else if (string.Compare(mapAction, "mapVectors.kmz", true) == 0 ||
                             string.Compare(mapAction, "mapVectors", true) == 0)
                    {
                        return new MapServerKmlVectorsRequestHandler(context, folder, serviceName);
                    }
                    else if (string.Compare(mapAction, "regions.kmz", true) == 0 ||
                             string.Compare(mapAction, "regions", true) == 0)
                    {
                        // The layer list token is cut at its first '.'. Example: "0,1.kmz" becomes
                        // "0,1". A token with no '.' makes IndexOf return -1, Substring then
                        // throws, and CreateHandler returns InvalidURI.
                        string layerIndices = tokens[++tokenIndex];
                        layerIndices = layerIndices.Substring(0, layerIndices.IndexOf('.'));
                        return new MapServerKmlRequestHandler(context, folder, serviceName, layerIndices);
                    }
                    else if (string.Compare(mapAction, "export", true) == 0)
                    {
                        return new ExportMapKmlRequestHandler(context, folder, serviceName);
                    }
                    // A KML action that is not recognized breaks to the MapServer error handler.
                    break;
                }
                case "generatekml":
                    return new GenerateKmlRequestHandler(context, folder, serviceName);
                case "layers":
                    return new LayersRequestHandler(context, folder, serviceName);
                case "legend":
                    return new MapLegendRequestHandler(context, folder, serviceName);
                default:
                    // Any exception from ResolveLayer, such as a non-numeric layer, is swallowed
                    // here so the error shows on the MapServer page. ResolveLayer can also return
                    // InvalidURI directly without throwing.
                    try
                    {
                        return ResolveLayer();      // call ResolveLayer and return on success
                    }
                    catch 
                    {
                        // if failed to resolve layer, fall through to return an error handler
                    }
                    break;
            }

            // Shared error result for every break in the switch above: the service page with an
            // invalid-URL message.
            MapServerRequestHandler handler = new MapServerRequestHandler(context, folder, serviceName);
            handler.Errors.Add(RestUtils.GetString("Rest_InvalidURL"));
            
            return handler;
        }


        //tokens[tokenIndex] is assumed to be a valid layer number
        private RequestHandler ResolveLayer()
        {
            // Throws on a non-numeric token; ResolveMapRequest's default case catches it.
            int layerID = int.Parse(tokens[tokenIndex++]);
            if (DoneParsing)
            {
                return new MapLayerRequestHandler(context, folder, serviceName, layerID);
            }

            string token = tokens[tokenIndex++];
            // Unlike FeatureServer, the layer operation names here are compared
            // case-insensitively.
            if (string.Compare(token, "images", true) == 0)
            {
                string classCode = tokens[tokenIndex++];
                return new MapLayerSymbolImagesRequestHandler(context, folder, serviceName, layerID, classCode);
            }
            else if (string.Compare(token, "query", true) == 0)
            {
                return new QueryMapLayerRequestHandler(context, folder, serviceName, layerID);
            }
            else if (string.Compare(token, "queryRelatedRecords", true) == 0)
            {
                return new QueryRelatedRecordsMapLayerRequestHandler(context, folder, serviceName, layerID);
            }

            int featureID = -1;
            // Uses TryParse so a bad feature token returns the catalog invalid-URL handler instead
            // of throwing.
            if (!int.TryParse(token, out featureID))
            {
                return InvalidURI();
            }

            if (DoneParsing)
            {
                // has additional json request params
                return new MapFeatureRequestHandler(context, folder, serviceName, layerID, featureID);
            }

            token = tokens[tokenIndex++];
            // attachments and htmlPopup are accepted only as the final token. A final token that
            // matches neither makes the next read go out of range, which ResolveMapRequest
            // catches.
            if (DoneParsing)
            {
                if (string.Compare(token, "attachments", true) == 0)
                {
                    return new MapAttachmentsRequestHandler(context, folder, serviceName, layerID, featureID);
                }
                else if (string.Compare(token, "htmlPopup", true) == 0)
                {
                    return new MapFeaturePopupRequestHandler(context, folder, serviceName, layerID, featureID);
                }
            }

            // Reached when a token follows the one after the feature ID; that next token is parsed
            // as the attachment ID.
            int attachmentID = int.Parse(tokens[tokenIndex++]);
            if (DoneParsing)
            {
                return new MapAttachmentRequestHandler(context, folder, serviceName, layerID, featureID, attachmentID);
            }

            return InvalidURI();
        }

        /// <summary>
        /// True once the cursor has passed the last token. Resolvers check it before optional
        /// reads, and reads without a check depend on the callers' catch blocks.
        /// </summary>
        private bool DoneParsing
        {
            get
            {
                return tokenIndex == tokens.Length;
            }
        }

        /// <summary>
        /// Returns the catalog for the folder parsed so far, which is null before any services path
        /// is parsed, with a localized invalid-URL message.
        /// </summary>
        private RequestHandler InvalidURI()
        {
            CatalogRequestHandler handler = new CatalogRequestHandler(context, folder);
            handler.Errors.Add(RestUtils.GetString("Rest_InvalidURL"));

            return handler;
        }

        /// <summary>
        /// Same as InvalidURI, but shows the exception's own message.
        /// </summary>
        private RequestHandler HandleRestException(RestException e)
        {
            CatalogRequestHandler handler = new CatalogRequestHandler(context, folder);
            handler.Errors.Add(e.Message);
            
            return handler;
        }

        /// <summary>
        /// Always uses the root catalog, whatever path was requested.
        /// </summary>
        private RequestHandler RedirectToUnauthorized()
        {
            CatalogRequestHandler handler = new CatalogRequestHandler(context, "");
            handler.Errors.Add(RestUtils.GetString("Rest_UnauthorizedAccess"));

            return handler;
        }

        /// <summary>
        /// Sends no error. It sets the redirect target to the handler's services path and leaves
        /// the actual redirect to the handler.
        /// </summary>
        private RequestHandler RedirectToServices()
        {
            CatalogRequestHandler handler = new CatalogRequestHandler(context, "");
            handler.RedirectUrl = handler.ServicesPath;
            
            return handler;
        }

    
        // incoming url is of the format http://<base_context_url>/MobileServer[/]|<service_name>/ resolve the type of request
        private RequestHandler ResolveMobileRequest() 
        {
            try // try to resolve a MobileServer LayerRequestHandler
            {
                return ResolveMobileLayer(); // further parses http://.../MobileServer/<layerID>[/]
            }
            catch { /* ignore, just let code fall through to default return below */ }

            MobileServerRequestHandler handler = new MobileServerRequestHandler(context, folder, serviceName);
            handler.Errors.Add(RestUtils.GetString("Rest_InvalidURL"));

            return handler;
        }

        /// <summary>
        /// Accepts only a single numeric layer token. Extra tokens return the catalog InvalidURI
        /// handler directly rather than throwing.
        /// </summary>
        private RequestHandler ResolveMobileLayer() 
        {
            int layerID = int.Parse(tokens[tokenIndex++]);
            if (DoneParsing)
            {
                return new MobileLayerRequestHandler(context, folder, serviceName, layerID);
            }

            return InvalidURI();
        }


    }

}
