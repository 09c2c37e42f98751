/*
 * Parses the current HTTP request once into a lowercased format, a leading type token with its
 * request type, and the remaining path tokens. The result is cached in HttpContext.Items, so later
 * calls in the same request share one object. The resource name is derived lazily from the path
 * tokens and consumes them as it goes, so UriTokens shrinks once Resource is first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime.Serialization.Json;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Catalog;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Rest requests contain a format, taken from the f parameter of the request (f=format).
    /// Without it the format is html; pjson is treated as json.
    /// So you can have the following requests:
    /// ..../MapServer?f=json
    /// ..../MapServer?f=pjson
    /// </summary>
    class RestRequest
    {
        const string key = "restRequestKey";
        string format;
        List<string> uriTokens;
        RequestType requestType;
        string typeToken;
        string resource;

        public string Format { get { return format; } }
        public List<string> UriTokens { get { return uriTokens; } }
        public RequestType RequestType { get { return requestType; } }
        public string TypeToken { get { return typeToken; } }
        public string Resource
        {
            get
            {
                if (resource == null)
                {
                    resource = GetResource();
                }
                return resource;
            }
        }

        public static RestRequest GetRestRequest(HttpContext context)
        {
            if (context.Items[key] != null)
            {
                return (RestRequest)context.Items[key];
            }

            // pjson matches in any case, and the final value is lowercased, so f=JSON yields json.
            string format = RestUtils.GetParamIgnoreCase("f", context.Request) ?? "html";
          
            if (string.Compare(format, "pjson", true) == 0)
            {
                format = "json";
            }

            string rawUri = RestUtils.GetRawURI(context.Request);

            // Empty segments from leading, trailing or doubled slashes are dropped.
            string[] tokens = rawUri.Split('/');
            List<string> uriTokens = new List<string>();

            foreach (string tok in tokens)
            {
                if (tok.Length > 0)
                {
                    uriTokens.Add(tok);
                }
            }

            RestRequest request = new RestRequest();
            // With no path tokens, typeToken stays null and requestType keeps its default value.
            if (uriTokens.Count > 0)
            {
                request.typeToken = uriTokens[0];
                uriTokens.RemoveAt(0);
                // Paths containing /MapServer/tile/ or /MapServer/vetile/, in any case, are tile
                // requests whatever the type token says.
                if (rawUri.IndexOf("/MapServer/tile/", StringComparison.InvariantCultureIgnoreCase) != -1 || rawUri.IndexOf("/MapServer/vetile/", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    request.requestType = RequestType.tile;
                }
                else
                {
                    try
                    {
                        // The type token is lowercased before parsing, and a token that matches no
                        // RequestType member gives unknown.
                        request.requestType = (RequestType)Enum.Parse(typeof(RequestType), request.typeToken.ToLower());                  
                    }
                    catch
                    {
                        request.requestType = RequestType.unknown;
                    }
                }
            }
            request.format = format.ToLower();
            request.uriTokens = uriTokens;
            context.Items.Add(key, request);
            return request;
        }

        string GetResource()
        {
            if (uriTokens.Count == 0)
            {
                return "";
            }
            // The first token starts the name, and each following token is appended with a slash
            // until one is a supported service type, which ends the name as resource.type. For
            // example, Folder, Svc, FeatureServer, 0 gives Folder/Svc.MapServer when
            // IsSupportedType rejects Svc and accepts FeatureServer, and 0 is left in uriTokens.
            string resource = uriTokens[0];
            uriTokens.RemoveAt(0);

            while (uriTokens.Count > 0)
            {
                string type = uriTokens[0];
                uriTokens.RemoveAt(0);

                if (ServiceInfo.IsSupportedType(type, true))
                {
                    // These three types share the MapServer resource name; the comparison is
                    // exact, case included.
                    if (type == "NAServer" || type == "FeatureServer" || type == "MobileServer")
                        type = "MapServer";
                    return resource + "." + type;
                }
                else
                {
                    // add-on to the resource
                    resource = resource + "/" + type;
                }
            }
            // If no supported type appears, all tokens are consumed and the slash-joined path is
            // returned.
            return resource;
        }
    }
}
