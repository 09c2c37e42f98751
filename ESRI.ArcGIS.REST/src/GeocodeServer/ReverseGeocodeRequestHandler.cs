/*
 * Handles reverse-geocode requests by turning query parameters into a point, a search distance and
 * an optional output spatial reference, then asking the geocode service for the address at that
 * point. ProcessQueryParameter fills the location, point, distance and outSR fields, and it must
 * run before Results or QueryResult is read, because both depend on that state. Results fetches a
 * PropertySet once and caches it. QueryResult fetches the same answer as JSON MIME data and caches
 * it separately. The shared Errors list acts as a gate: once it holds anything, neither fetch
 * contacts the service. GetFormatter picks the html, json or kmz writer, which reads these
 * properties back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST;
using System.Web.Script.Serialization;


namespace ESRI.ArcGIS.REST.GeocodeServer
{
    internal class ReverseGeocodeRequestHandler : GeocodeServerRequestHandler
    {
        private string location;
        /// <summary>
        /// NaN marks a location that was never parsed successfully; real coordinates replace it
        /// only when the location text parses.
        /// </summary>
        private double locationX = double.NaN;
        private double locationY = double.NaN;
        /// <summary>
        /// Remains 0 when the distance parameter is absent or empty, so the service is then asked
        /// with a zero ReverseDistance in meters.
        /// </summary>
        private double distance;
        /// <summary>
        /// Raw distance text, kept even when it fails to parse, so it can be shown back unchanged.
        /// </summary>
        private string distanceQS = "";
        /// <summary>
        /// Built by ProcessQueryParameter from either input form; this is the geometry sent to the
        /// service.
        /// </summary>
        private PointN point;
        private PropertySet results;
        /// <summary>
        /// Null unless an outsr parameter parsed; OutSR substitutes the geocoder's own reference in
        /// that case.
        /// </summary>
        private ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference outSR;
        internal string outSRString;

         /// <summary>
         /// The capability error is added only when the base constructor reported nothing, so a
         /// service that is missing or failed is not also flagged as lacking reverse geocoding.
         /// </summary>
         public ReverseGeocodeRequestHandler(System.Web.HttpContext context, string folder, string geocodeServiceName)
            : base(context, folder, geocodeServiceName)
        {
            // check for support of reverse geocode capability
            if (Errors.Count == 0 && this.GeocodeServiceInfo.SupportsReverseGeocodeCapability == false)
            {
                Errors.Add(GetString("Rest_ReverseGeocodeNotSupported"));
            }
        }

        public double LocationX
        {
            get { return locationX; }
        }

        public double LocationY
        {
            get { return locationY; }
        }

        public double Distance
        {
            get { return distance; }
        }

        public string DistanceQS
        {
            get { return distanceQS; }
        }

        public string Location
        {
            get { return location; }
        }

        /// <summary>
        /// Because of the fallback, the OutputSpatialReference option is sent whenever either the
        /// requested or the geocoder reference exists.
        /// </summary>
        public ESRI.ArcGIS.ADF.ArcGISServer.SpatialReference OutSR
        {
            get
            {
                if (this.outSR != null)
                {
                    return this.outSR;
                }
                else
                {
                    return this.GeocoderSpatialReference;
                }
            }
        }

        /// <summary>
        /// Lazy and computed at most once per success. A failed call leaves results null but adds
        /// an error, so later reads return null without retrying.
        /// </summary>
        public PropertySet Results
        {
            get
            {
                if (results == null && Errors.Count == 0)
                {
                    // Location is set as soon as a non-empty location parameter arrives, so null
                    // here means the parameter never came.
                    if (Location == null)
                    {
                        Errors.Add(String.Format("'{0}' parameter must be specified to reverse geocode.", "location"));
                        return null;
                    }
                    try
                    {
                        List<PropertySetProperty> options = new List<PropertySetProperty>();
                        PropertySetProperty distanceProperty = new PropertySetProperty();
                        distanceProperty.Key = "ReverseDistance";
                        // The distance is paired with the units option below, so for example
                        // distance=50 searches within 50 meters.
                        distanceProperty.Value = this.Distance;
                        options.Add(distanceProperty);
                        PropertySetProperty distanceUnitsProperty = new PropertySetProperty();
                        distanceUnitsProperty.Key = "ReverseDistanceUnits";
                        distanceUnitsProperty.Value = "Meters";
                        options.Add(distanceUnitsProperty);
                        if (this.OutSR != null)
                        {
                            PropertySetProperty outSRProperty = new PropertySetProperty();
                            outSRProperty.Key = "OutputSpatialReference";
                            outSRProperty.Value = this.OutSR;
                            options.Add(outSRProperty);
                        }
                        PropertySet reqOpts = new PropertySet();
                        reqOpts.PropertyArray = options.ToArray();

                        using (GeocodeServerProxy proxy = GetProxy())
                        {
                            results = proxy.ReverseGeocode(point, false, reqOpts);
                        }
                    }
                    catch (MatchingETagException mex)
                    {
                        // ETag matches are passed to the caller rather than being turned into an
                        // address error like every other failure.
                        throw mex;
                    }
                    catch
                    {
                        Errors.Add("Unable to find address for the specified location.");
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// For example, the service name "Folder/My Service" gives the kmz file name
        /// "Folder_My_Service". An unrecognised format still yields an HTML page, which carries the
        /// invalid-format exception.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new ReverseGeocodeHtmlFormatter(this);
                case "json":
                    return new ReverseGeocodeJsonFormatter(this);
                case "kmz":
                    return new ReverseGeocodeKmzFormatter(this, GeocodeServiceName.Replace(' ', '_').Replace('/', '_'));
            }
            return new ReverseGeocodeHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override string HelpPage
        {
            get
            {
                return this.RestConfig.Help.GeocodeService.ReverseGeocode;
            }
        }

        /// <summary>
        /// The location parameter takes two forms: a value starting with "{" is read as a JSON
        /// point, and anything else as "x,y". For example, "-117.19, 34.05" splits into two tokens,
        /// which are trimmed and parsed with the invariant culture to X=-117.19 and Y=34.05. Tokens
        /// after the second are ignored.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            switch (name)
            {
                case "location":
                    try
                    {
                        if (String.IsNullOrEmpty(value))
                        {
                            this.Errors.Add(String.Format(GetString("Rest_RequiredRevGeocodeParam"), "location"));
                        }
                        else if (value.StartsWith("{"))
                        {
                            // location is assigned before parsing, so bad input still leaves
                            // Location non-null; the error added by the catch is what blocks the
                            // service call.
                            location = value; // if location is json, then the input is already a point geometry in json format
                            JavaScriptSerializer ser = new JavaScriptSerializer();
                            Dictionary<string, object> obj = ser.DeserializeObject(value) as Dictionary<string, object>;
                            point = RestUtils.GetGeometry(obj, esriGeometryType.esriGeometryPoint, null) as PointN;
                            locationX = point.X;
                            locationY = point.Y;
                        }
                        else
                        {
                            // use regular comma delimited x,y
                            this.location = value;
                            string[] tokens = value.Split(new char[] { ',' });
                            locationX = Double.Parse(tokens[0].Trim(), CultureInfo.InvariantCulture);
                            locationY = Double.Parse(tokens[1].Trim(), CultureInfo.InvariantCulture);
                            point = new PointN();
                            point.X = locationX;
                            point.Y = locationY;
                            // Plain x,y coordinates carry no reference of their own, so they are
                            // tagged with the service's spatial reference.
                            point.SpatialReference = this.Info.SpatialReference;
                        } 
                    }
                    catch
                    {
                        // Any failure in either branch lands here, including a missing second
                        // token, unparsable numbers, or JSON that does not yield a point.
                        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "location"));
                    }
                    break;

                case "distance":
                    try
                    {
                        this.distanceQS = value;
                        if (!String.IsNullOrEmpty(value))
                        {
                            // Invariant culture means "1.5" parses as one and a half regardless of
                            // the server's locale.
                            this.distance = Double.Parse(value.Trim(), CultureInfo.InvariantCulture);
                        }
                    }
                    catch
                    {
                        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "distance"));
                    }
                    break;
                case "outsr":
                    try
                    {
                        // The raw text is stored before parsing, so it survives even when parsing
                        // throws.
                        this.outSRString = value;
                        this.outSR = RequestHandlerUtils.GetSpatialReference("outSR", value, this, false);
                    }
                    catch
                    {
                        Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "outSR"));
                    }
                    break;
                default:
                    base.ProcessQueryParameter(name, value);
                    break;
            }
        }

        /// <summary>
        /// KMZ output is never cached; every other format uses dynamic caching.
        /// </summary>
        public override REST.ResponseCacheMode ResponseCacheMode
        {
            get
            {
                if (Format == "kmz")
                {
                    return ResponseCacheMode.NONE;
                }
                return ResponseCacheMode.DYNAMIC;
            }
        }

        private QueryResult queryResult;

        /// <summary>
        /// Only "json" triggers a fetch. Once a result is cached, it is returned for any fmt, and
        /// other formats get null until then.
        /// </summary>
        internal QueryResult QueryResult(string fmt)
        {
            if (queryResult == null)
            {
                switch (fmt)
                {
                    case "json":
                        {
                            queryResult = this.GetJson();
                            break;
                        }
                }
            }
            return queryResult;
        }

        /// <summary>
        /// Same options as Results, but asks the service for JSON returned as MIME data instead of a
        /// PropertySet. It does nothing when Results has already been fetched.
        /// </summary>
        private QueryResult GetJson()
        {
            // This local shadows the field, and the caller QueryResult stores what is returned.
            QueryResult queryResult = null;
            // Also skipped whenever an error is already recorded, so a bad parameter never reaches
            // the service.
            if ((results == null && Errors.Count == 0))
            {
                if (Location == null)
                {
                    Errors.Add(String.Format("'{0}' parameter must be specified to reverse geocode.", "location"));
                    return null;
                }
                try
                {
                    List<PropertySetProperty> options = new List<PropertySetProperty>();
                    PropertySetProperty distanceProperty = new PropertySetProperty();
                    distanceProperty.Key = "ReverseDistance";
                    distanceProperty.Value = this.Distance;
                    options.Add(distanceProperty);
                    PropertySetProperty distanceUnitsProperty = new PropertySetProperty();
                    distanceUnitsProperty.Key = "ReverseDistanceUnits";
                    distanceUnitsProperty.Value = "Meters";
                    options.Add(distanceUnitsProperty);
                    if (this.OutSR != null)
                    {
                        PropertySetProperty outSRProperty = new PropertySetProperty();
                        outSRProperty.Key = "OutputSpatialReference";
                        outSRProperty.Value = this.OutSR;
                        options.Add(outSRProperty);
                    }
                    PropertySet reqOpts = new PropertySet();
                    reqOpts.PropertyArray = options.ToArray();

                    using (GeocodeServerProxy proxy = GetProxy())
                    {
                        QueryResultOptions qrOpts = new QueryResultOptions();
                        // Asks the service for JSON returned as MIME data, which is why
                        // ReverseGeocode2 is used instead of ReverseGeocode.
                        qrOpts.Format = esriQueryResultFormat.esriQueryResultJsonAsMime;
                        queryResult = proxy.ReverseGeocode2(point, false, reqOpts, qrOpts);
                    }
                }
                catch (MatchingETagException mex)
                {
                    throw mex;
                }
                catch
                {
                    Errors.Add("Unable to find address for the specified location.");
                }
            }
            return queryResult;
        }
    }
}
