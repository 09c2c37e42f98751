/*
 * Parses the query parameters of a geometry-service Generalize request and runs that request
 * through the service proxy. ProcessQueryParameter dispatches sr, geometries, maxDeviation and
 * deviationUnit to setters that fill private fields or add localized messages to Errors, and hands
 * any other name to the base class. The Results property then calls the proxy once, lazily, when
 * geometries and a spatial reference are both set, and caches what comes back. The formatters read
 * Results and the echoed input strings afterwards, so parameter processing must finish before
 * Results is read.
 */
using System;
using System.Globalization;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    class GeneralizeGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// Set only when the sr parameter parses, either as a WKID or as JSON.
        /// </summary>
        private SpatialReference sr = null;
        private Geometry[] inGeometries = null;
        /// <summary>
        /// Stays null until maxDeviation parses as a number.
        /// </summary>
        private double? maxDeviation = null;
        private LinearUnit deviationUnit = null;

        private Geometry[] results = null;
        /// <summary>
        /// Filled as an out value while the geometries JSON is parsed, and exposed so the formatter
        /// can pick how to write results.
        /// </summary>
        private esriGeometryType? geomType = null;

        /// <summary>
        /// Raw parameter text, kept so the HTML form can echo it back.
        /// </summary>
        private string inGeometriesString = "";
        private string inSRString = "";

        public GeneralizeGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            OperationName = "Generalize";
        }

        protected override ResponseFormatter GetFormatter()
        {

            // Unrecognized formats fall back to the HTML formatter, which is given an
            // invalid-format exception to show.
            switch (Format)
            {
                case "html":
                    return new GeneralizeGeometryHtmlFormatter(this);
                case "json":
                    return new GeneralizeGeometryJsonFormatter(this);
                default:
                    return new GeneralizeGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                // Results depend on the request's inputs, so the response is marked dynamic for
                // caching.
                return ResponseCacheMode.DYNAMIC;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.GeometryService.Generalize;
            }
        }

        public string SpatialReferenceString
        {
            get
            {
                return inSRString;
            }
        }

        public double? MaxDeviation
        {
            get
            {
                return maxDeviation;
            }
        }

        public LinearUnit DeviationUnit
        {
            get
            {
                return deviationUnit;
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

        /// <summary>
        /// Parameter names are compared case-insensitively, so "SR" and "sr" are treated the same.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (String.Compare(name, "geometries", true) == 0)
            {
                SetInGeometries(value);
            }
            else if (String.Compare(name, "maxDeviation", true) == 0)
            {
                SetMaxDeviation(value);
            }
            else if (String.Compare(name, "deviationUnit", true) == 0)
            {
                SetDeviationUnit(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        /// <summary>
        /// A missing value and an unparseable value add different messages, and in either case
        /// maxDeviation stays null.
        /// </summary>
        private void SetMaxDeviation(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "maxDeviation"));
            }
            else
            {
                // With Float | AllowThousands, "1,000.5" parses to 1000.5, and exponents such as
                // "1e-3" are accepted.
                double dvalue;
                // TryParse uses the invariant culture, so "." is the decimal separator whatever
                // the server locale.
                if (!Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dvalue))
                {
                    Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "maxDeviation"));
                }
                else
                {
                    maxDeviation = dvalue;
                }
            }
        }

        /// <summary>
        /// An empty value leaves deviationUnit null. Any other value builds a LinearUnit whose WKID
        /// is set from the parsed integer and marked as specified.
        /// </summary>
        private void SetDeviationUnit(string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                int devunit;
                Int32.TryParse(value, out devunit);
                deviationUnit = new LinearUnit();
                deviationUnit.WKID = devunit;
                deviationUnit.WKIDSpecified = true;
            }
        }

        /// <summary>
        /// The raw string is stored before parsing, so it can be echoed even when parsing fails.
        /// Any parse exception becomes a single invalid-value error.
        /// </summary>
        private void SetInGeometries(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
            }
            else
            {
                inGeometriesString = value;
                try
                {
                    inGeometries = RestUtils.JsonToGeometries2(value, true, out geomType); //This needs to be a properly formed JSON object
                } catch (Exception)
                {
                    Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "geometries"));
                }
            }
        }

        /// <summary>
        /// The raw value is stored before validation, so it can be echoed even when empty or
        /// invalid.
        /// </summary>
        private void SetSpatialReference(string value)
        {
            inSRString = value;
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
            else
            {

                try
                {
                    int srwkid;
                    // A plain integer such as "4326" is treated as a WKID; anything else goes to
                    // the JSON parser. A failure from either path adds the invalid-sr error.
                    if (Int32.TryParse(inSRString, out srwkid))
                    {
                        sr = RestUtils.WKIDToSpatialReference(srwkid);
                    }
                    else
                    {
                        sr = RestUtils.JsonStringToSpatialReference(inSRString); //This needs to be a properly formed, quoted JSON string...
                    }
                }
                catch
                {
                    Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }

        /// <summary>
        /// Runs the generalize call on first access and caches it. A later read returns the cached
        /// array, or tries again if the earlier call left it null.
        /// </summary>
        public Geometry[] Results
        {
            get
            {
                if ((results == null))
                {
                    // When either required input is missing, no call is made and null is returned;
                    // the setters have already recorded why.
                    if ((inGeometries != null) && (sr != null))
                    {
                        try
                        {
                            using (GeometryServerProxy proxy = GetProxy())
                            {
                                // If maxDeviation was never set, .Value throws
                                // InvalidOperationException, which the general catch below records
                                // as an error message.
                                results = proxy.Generalize(sr, inGeometries, maxDeviation.Value, deviationUnit);
                            }
                        }
                        catch (MatchingETagException mee)
                        {
                            // ETag-match exceptions are passed on to the caller instead of being
                            // recorded in Errors.
                            throw mee;
                        }
                        catch (Exception e)
                        {
                            // Any other failure becomes an error message, and results stays null.
                            Errors.Add(e.Message);
                        }
                    }
                }
                return results;
            }
        }
    }
}
