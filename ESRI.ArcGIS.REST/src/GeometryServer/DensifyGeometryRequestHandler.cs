/*
 * Collects the "geometries" and "maxSeglength" query parameters of a densify request and runs the
 * densify operation lazily, the first time Results is read. Each parameter is parsed as soon as it
 * arrives; problems are added to Errors rather than thrown. Results calls the geometry proxy only
 * after the geometries have parsed and a positive segment length is set, and it keeps the output
 * so later reads reuse it. A failed proxy call becomes an Errors entry, except
 * MatchingETagException, which is rethrown to the caller. GetFormatter chooses an HTML or JSON
 * formatter from the requested format.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Web;

    internal class DensifyGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// This stays "" until a non-empty geometries value arrives, so anything that echoes it
        /// gets an empty string rather than null.
        /// </summary>
        private string inGeometryString = "";
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] inGeometry;
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] outGeometry;
        /// <summary>
        /// This stays 0 when the parameter is missing or cannot be parsed, and Results treats 0 or
        /// a negative value as a reason not to run.
        /// </summary>
        private double maxSegmentLength = 0;
        /// <summary>
        /// Holds the raw text even when it is invalid, so it can be shown back to the user.
        /// </summary>
        private string maxSegmentLengthString;
        /// <summary>
        /// Set through the out parameter of JsonToGeometries.
        /// </summary>
        private esriGeometryType geomType;

        public DensifyGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName) 
            : base(context, folder, geometryServiceName)
        {
            base.OperationName = "Densifie";
        }

        protected sealed override ResponseFormatter GetFormatter()
        {
            string format;
            if ((format = Format) != null)
            {
                if (format == "html")
                    return new DensifyGeometryHtmlFormatter(this);
                if (format == "json")
                    return new DensifyGeometryJsonFormatter(this);
            }
            // A null format or any format other than html or json falls back to the HTML
            // formatter, which then carries an invalid-format exception.
            return new DensifyGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ESRI.ArcGIS.REST.ResponseCacheMode.DYNAMIC;
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.GeometryService.Densify;
            }
        }

        public string MaxSegmentLengthString
        {
            get
            {
                return maxSegmentLengthString;
            }
        }

        public string InGeometryString
        {
            get
            {
                return inGeometryString;
            }
        }

        public esriGeometryType? GeometryType
        {
            get
            {
                return geomType;
            }
        }

        public ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] Results
        {
            get
            {
                // Example: maxSeglength=-5 leaves the guard false, so the proxy is never called
                // and null is returned. A failed call leaves outGeometry null, so a later read
                // attempts the call again.
                if ((outGeometry == null) && (inGeometry != null) && (maxSegmentLength > 0))
                {
                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            outGeometry = proxy.Densify(inGeometry, null, false, maxSegmentLength);
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException exc)
                    {
                        throw exc;
                    }
                    catch {
                        Errors.Add("Error during geometry operation");
                    }
                }
                return outGeometry;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Parameter names are compared case-insensitively, so "MAXSEGLENGTH" is also accepted.
            if (string.Compare(name, "maxSeglength", true) == 0)
            {
                SetMaxSegment(value);
            }
            else if (string.Compare(name, "geometries", true) == 0)
            {
                SetGeometries(value);
            }
            else
            {
                // Every parameter not handled here is passed to the base handler.
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetGeometries(string value)
        {
            // An empty value records an error and leaves inGeometryString as "" and inGeometry as
            // null.
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
            }
            else
            {
                inGeometryString = value;
                try
                {
                    inGeometry = RestUtils.JsonToGeometries(value, out geomType);
                }
                catch (Exception exception)
                {
                    Errors.Add(exception.Message);
                }
            }
        }

        private void SetMaxSegment(string value)
        {
            // The raw string is stored before it is validated.
            maxSegmentLengthString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "maxSegmentLength"));
            }
            else
            {
                try
                {
                   maxSegmentLength = Convert.ToDouble(maxSegmentLengthString);
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "maxSegmentLength"));
                }
            }
        }
    }
}
