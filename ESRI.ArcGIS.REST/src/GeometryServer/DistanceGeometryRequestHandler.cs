/*
 * Handles the distance operation of the geometry service. Query parameters are parsed one at a
 * time into a spatial reference, two geometries, a linear unit and a geodesic flag, and each
 * failure is recorded in Errors rather than thrown. The Distance property then computes the result
 * lazily through the service proxy, choosing geodesic or planar measurement, and caches it.
 * Formatters read these properties, so parameter processing must finish before Distance is read.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    /// <summary>
    /// Request handler for the Distance operation of ArcGIS( Geometry Server.
    /// </summary>
    ///
    /// <remarks>
    /// The distance operation is performed on HTTP request as follows:
    /// HTTP request: ..../geometry/handler.axd?op=Distance[&amp;sr=inSR][&amp;geometry1=inGeometry1][&amp;geometry2=inGeometry2][&amp;distanceUnit=inDistanceUnit][&amp;geodesic=inGeodesic][&amp;f=format][&amp;debug=debug]
    /// </remarks>
    internal class DistanceGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// Spatial reference used for the computation; it is also the default for geometries whose
        /// JSON carries none.
        /// </summary>
        private SpatialReference sr;
        private Geometry inGeometry1;
        private Geometry inGeometry2;
        private LinearUnit distanceUnit;
        private bool isGeodesic;
        private esriGeometryType? geomType = null;

        /// <summary>
        /// Raw parameter texts, returned by the public string properties; they start empty rather
        /// than null.
        /// </summary>
        private string inGeometry1String = "";
        private string inGeometry2String = "";
        private string inSRString = "";
        /// <summary>
        /// Cached result of the Distance getter; it stays null until a computation succeeds.
        /// </summary>
        private double? distance = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">
        /// HttpContext of this ArcGIS( Geometry Server http request.
        /// </param>
        /// <param name="folder">The top level folder of this Geometry Server.</param>
        /// <param name="geometryServiceName">The Geometry Service name of this Geometry Server.</param>
        public DistanceGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            OperationName = "Distance";
        }

        #region Overridden RequestHandler methods

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new DistanceGeometryHtmlFormatter(this);
                case "json":
                    return new DistanceGeometryJsonFormatter(this);
                default:
                    var formatter = new DistanceGeometryHtmlFormatter(this);
                    formatter.RestException = RequestHandlerUtils.GetInvalidFormatException();
                    return formatter;
            }
        }
        #endregion

        public override ResponseCacheMode ResponseCacheMode
        {
            get { return ResponseCacheMode.DYNAMIC; }
        }
        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.Distance; }
        }

        public string SpatialReferenceString
        {
            get { return inSRString; }
        }

        public LinearUnit DistanceUnit
        {
            get { return distanceUnit; }
        }

        public bool Geodesic
        {
            get { return isGeodesic; }
        }

        public esriGeometryType? GeometryType { get { return geomType; } }

        public string InGeometry1String
        {
            get { return inGeometry1String; }
        }

        public string InGeometry2String
        {
            get { return inGeometry2String; }
        }

        /// <summary>
        /// Names match case-insensitively, and anything unrecognised falls through to the base
        /// handler.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (string.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (string.Compare(name, "geometry1", true) == 0)
            {
                SetInGeometry1(value);
            }
            else if (string.Compare(name, "geodesic", true) == 0)
            {
                SetGeodesic(value);
            }
            else if (string.Compare(name, "geometry2", true) == 0)
            {
                SetInGeometry2(value);
            }
            else if (string.Compare(name, "distanceUnit", true) == 0)
            {
                SetDistanceUnit(value);
            }
            else
                base.ProcessQueryParameter(name, value);
        }

        private void SetGeodesic(string value)
        {
            // An empty value keeps the default false. Text that bool.TryParse rejects, such as
            // yes, records an error and leaves the flag false.
            if (!string.IsNullOrEmpty(value))
            {
                if (!bool.TryParse(value, out isGeodesic))
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "geodesic"));
                }
            }
        }

        private void SetDistanceUnit(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                int distanceUnitWKID;
                // The parse result is ignored, so a non-numeric value such as abc gives WKID 0,
                // still flagged as specified. An empty value leaves distanceUnit null, and that
                // null is passed to the proxy as is.
                int.TryParse(value, out distanceUnitWKID);
                distanceUnit = new LinearUnit();
                distanceUnit.WKID = distanceUnitWKID;
                distanceUnit.WKIDSpecified = true;
            }
        }

        private void SetInGeometry1(string value)
        {
            // A missing value is an error, and the raw text is kept only when something was
            // supplied.
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometry1"));
            }
            else
            {
                inGeometry1String = value;
                // Every exception from parsing is caught here, including failed casts inside
                // GetGeometry. Any malformed input therefore becomes one invalid-parameter error
                // and leaves inGeometry1 null.
                try
                {
                    inGeometry1 = GetGeometry(value);
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"), "geometry1"));
                }
            }
        }

        private void SetInGeometry2(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometry2"));
            }
            else
            {
                inGeometry2String = value;
                try
                {
                    inGeometry2 = GetGeometry(value);
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_InvalidParameterValue2"), "geometry2"));
                }
            }
        }

        /// <summary>
        /// Expects an object with a required geometryType string, a required geometry object and an
        /// optional spatialReference, for example geometryType esriGeometryPoint with its geometry.
        /// </summary>
        private Geometry GetGeometry(string json)
        {
            IDictionary<string, object> geometries;
            Geometry geometry = null;
            esriGeometryType? geometryType = null;
            try
            {
                JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                geometries = json_serializer.DeserializeObject(json) as Dictionary<string, object>;
                if (geometries == null)
                    throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));

                if (!geometries.ContainsKey("geometryType"))
                    throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometryType"));
                bool isEnvelope = false;
                // A geometryType that is not a JSON string fails this cast with an exception that
                // is not an ArgumentException. That exception passes the catch below and reaches
                // the caller.
                var geometryTypeToken = (string)geometries["geometryType"];
                // Envelopes are recognised without regard to case and built by GetEnvelope. Any
                // other type name must match an esriGeometryType member exactly, case included, or
                // an ArgumentException is thrown.
                if (String.Compare(geometryTypeToken, "esriGeometryEnvelope", true) == 0)
                    isEnvelope = true;
                else if (!Enum.IsDefined(typeof (esriGeometryType), geometryTypeToken))
                    throw new ArgumentException(string.Format(GetString("Rest_InvalidGeometryTypeValue"), geometryTypeToken));
                if (!isEnvelope)
                    geometryType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), geometryTypeToken);
                if (!geometries.Keys.Contains("geometry"))
                    throw new ArgumentException(string.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometries"));
                
                SpatialReference geom_sr = null;
                // Without its own spatialReference, the geometry takes the sr field as it stands
                // at this moment. It gets the sr parameter only if sr was processed before this
                // geometry; otherwise it gets null.
                if (geometries.ContainsKey("spatialReference"))
                {
                    geom_sr = RestUtils.GetJsonSpatialReference(geometries["spatialReference"]);
                }
                else
                    geom_sr = sr;

                var jsongeom = geometries["geometry"];
                // The geometry value must deserialize to an object; an array or a number fails the
                // cast.
                if (!isEnvelope)
                    geometry = RestUtils.GetGeometry((Dictionary<string, object>)jsongeom, geometryType.Value, geom_sr);
                else
                    geometry = RestUtils.GetEnvelope((Dictionary<string, object>)jsongeom, geom_sr);
            }
            catch (ArgumentException e)
            {
                throw e;
            }

            return geometry;
        }

        private void SetSpatialReference(string value)
        {
            inSRString = value;
            // inSRString is stored before validation, so even an empty value is echoed, and an
            // empty value records a missing-parameter error.
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
            else
            {
                try
                {
                    int wkid;
                    // A plain integer such as 4326 is treated as a WKID, and anything else is
                    // parsed as spatial reference JSON. A failure of either records an invalid-sr
                    // error.
                    if (int.TryParse(inSRString, out wkid))
                        sr = RestUtils.WKIDToSpatialReference(wkid);
                    else
                        sr = RestUtils.JsonStringToSpatialReference(inSRString);
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }

        public double? Distance
        {
            get
            {
                // Computes only when nothing is cached and sr and both geometries parsed.
                // Otherwise the current value, possibly null, is returned without calling the
                // service.
                if (!distance.HasValue && inGeometry1 != null && sr != null && inGeometry2 != null)
                {
                    // A MatchingETagException is passed on to the caller. Any other failure is
                    // recorded in Errors and leaves distance null, so a later read tries again.
                    try
                    {
                        using (var proxy = GetProxy())
                        {
                            if (isGeodesic)
                                distance = proxy.GetDistanceGeodesic(sr, inGeometry1, inGeometry2, distanceUnit);
                            else 
                                distance = proxy.GetDistance(sr, inGeometry1, inGeometry2, distanceUnit);
                        }
                    }
                    catch (MatchingETagException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        Errors.Add(e.Message);
                    }
                }
                return distance;
            }
        }

    }
}
