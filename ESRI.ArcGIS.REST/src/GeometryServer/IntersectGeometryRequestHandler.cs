/*
 * Handles the geometry service's intersect request. The sr, geometry and geometries query
 * parameters become a spatial reference, one geometry and an array of geometries, and bad or
 * missing values are added to Errors instead of thrown. The raw parameter strings are kept so
 * formatters can echo them back. GetFormatter picks the HTML or JSON formatter from the format.
 * Results runs the intersection through a GeometryServerProxy on first read, once all three inputs
 * are parsed, and caches the returned array.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using System;
    using System.Web;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.ServiceModel.Web;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;

    class IntersectGeometryRequestHandler : GeometryServerRequestHandler
    {
        private SpatialReference sr;
        private Geometry inGeometry2;
        /// <summary>
        /// Raw parameter text as received, returned by the public string properties. These fields
        /// start empty rather than null, and inSRString is stored even when the value turns out
        /// invalid.
        /// </summary>
        private string inGeometriesString = "";
        private string inGeometry2String = "";
        private string inSRString = "";

        /// <summary>
        /// Filled through the out argument of JsonToGeometries2 when geometries is parsed. It stays
        /// null if that parameter never arrives.
        /// </summary>
        private esriGeometryType? geomType;
        private Geometry[] inGeometries;
        /// <summary>
        /// Cached intersection output. It stays null until Results completes a proxy call.
        /// </summary>
        private Geometry[] results;

        public IntersectGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            OperationName = "Intersect";
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new IntersectGeometryHtmlFormatter(this);

                case "json":
                    return new IntersectGeometryJsonFormatter(this);

                default:
                    // An unknown format still gets the HTML formatter, but with an invalid-format
                    // exception attached to it.
                    return new IntersectGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.GeometryService.Intersect;
            }
        }

        public string SpatialReferenceString
        {
            get
            {
                return inSRString;
            }
        }

        public esriGeometryType? GeometryType
        {
            get
            {
                return geomType;
            }
        }

        public string InGeometriesString
        {
            get
            {
                return inGeometriesString;
            }
        }

        public string InGeometry2String
        {
            get
            {
                return inGeometry2String;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Names match case-insensitively, because of the true argument, so SR and sr are the
            // same parameter. Any other name goes to the base handler.
            if (string.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (string.Compare(name, "geometry", true) == 0)
            {
                SetInGeometry2(value);
            }
            else if (string.Compare(name, "geometries", true) == 0)
            {
                SetInGeometries(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        /// <summary>
        /// Parses one JSON object with geometryType, geometry and an optional spatialReference.
        /// Missing keys or a bad type raise ArgumentException, which SetInGeometry2 turns into an
        /// error entry.
        /// </summary>
        private Geometry GetGeometry(string json)
        {
            IDictionary<string, object> jsonObj;
            Geometry geom = null;
            esriGeometryType? type = null;

            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                jsonObj = serializer.DeserializeObject(json) as Dictionary<string, object>;
                if (jsonObj == null)
                {
                    throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));
                }

                if (!jsonObj.ContainsKey("geometryType"))
                {
                    throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometryType"));
                }

                bool polyonly = false;
                // The cast throws if geometryType is not a JSON string. That failure reaches the
                // caller like any other.
                string geomTypeStr = (string)jsonObj["geometryType"];
                // esriGeometryEnvelope is matched ignoring case and is built with GetEnvelope.
                // Every other value must match an esriGeometryType name exactly, since
                // Enum.IsDefined is case-sensitive.
                if (string.Compare(geomTypeStr, "esriGeometryEnvelope", true) == 0)
                {
                    polyonly = true;
                }
                else if (!Enum.IsDefined(typeof(esriGeometryType), geomTypeStr))
                {
                    throw new ArgumentException(string.Format(GetString("Rest_InvalidGeometryTypeValue"), geomTypeStr));
                }

                if (!polyonly)
                {
                    type = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), geomTypeStr);
                }

                if (!jsonObj.Keys.Contains("geometry"))
                {
                    throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometries"));
                }

                SpatialReference geomSr = null;
                if (jsonObj.ContainsKey("spatialReference"))
                {
                    geomSr = RestUtils.GetJsonSpatialReference(jsonObj["spatialReference"]);
                }
                else
                {
                    // Without its own spatialReference, the geometry uses the request's sr. That
                    // field is still null if the sr parameter has not been processed yet.
                    geomSr = sr;
                }

                object jsonGeometry = jsonObj["geometry"];
                if (!polyonly)
                {
                    geom = RestUtils.GetGeometry((Dictionary<string, object>)jsonGeometry, type.Value, geomSr);
                }
                else
                {
                    geom = RestUtils.GetEnvelope((Dictionary<string, object>)jsonGeometry, geomSr);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return geom;
        }

        /// <summary>
        /// An empty value or any parse failure adds an error and leaves inGeometries unset. On
        /// success, geomType is filled by the same call.
        /// </summary>
        private void SetInGeometries(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
            }
            else
            {
                inGeometriesString = value;
                try
                {
                    inGeometries = RestUtils.JsonToGeometries2(value, true, out geomType);
                }
                catch 
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"), "geometries"));
                }
            }
        }

        private void SetInGeometry2(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometry"));
            }
            else
            {
                // The raw text is stored before parsing, so it is kept even if GetGeometry fails.
                inGeometry2String = value;
                try
                {
                    inGeometry2 = GetGeometry(value);
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"), "geometry"));
                }
            }
        }

        /// <summary>
        /// An integer value is treated as a well-known ID: sr=4326 goes to WKIDToSpatialReference.
        /// Any other text, such as {"wkid":4326}, is parsed as spatial reference JSON.
        /// </summary>
        private void SetSpatialReference(string value)
        {
            inSRString = value;

            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
            else
            {
                try
                {
                    int wkid;
                    if (int.TryParse(inSRString, out wkid))
                    {
                        sr = RestUtils.WKIDToSpatialReference(wkid);
                    }
                    else
                    {
                        sr = RestUtils.JsonStringToSpatialReference(inSRString);
                    }
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }

        /// <summary>
        /// Calls the service only when nothing is cached and sr, the single geometry and the
        /// geometry array are all non-null. Otherwise it returns the cached array or null.
        /// </summary>
        public Geometry[] Results
        {
            get
            {
                if (results == null && inGeometry2 != null && sr != null && inGeometries != null)
                {
                    try
                    {
                        // A new proxy is created for this one call and disposed right after it.
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            results = proxy.Intersect(sr, inGeometries, inGeometry2);
                        }
                    }
                    catch (MatchingETagException et)
                    {
                        // MatchingETagException is passed on to the caller. Any other failure
                        // becomes an error message and leaves results null, so a later read tries
                        // the call again.
                        throw et;
                    }
                    catch (System.Exception e)
                    {
                        Errors.Add(e.Message);
                    }
                }

                return results;
            }
        }
    }
}
