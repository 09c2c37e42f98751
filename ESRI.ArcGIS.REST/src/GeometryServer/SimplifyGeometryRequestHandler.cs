/*
 * Gathers the "sr" and "geometries" parameters of a simplify request and runs the simplification
 * lazily, the first time OutGeometry is read. The spatial reference is parsed as soon as it
 * arrives, either as a WKID integer or as JSON, and the geometries are parsed together with their
 * geometry type. OutGeometry calls the proxy only when both inputs have parsed, and it keeps the
 * output. Failures become a localized Errors entry, while MatchingETagException is rethrown.
 * GetFormatter chooses an HTML or JSON formatter.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Web;

    internal class SimplifyGeometryRequestHandler : GeometryServerRequestHandler
    {
        private string inSRString = "";
        private string inGeometryString = "";
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] inGeometry;
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] outGeometry;
        /// <summary>
        /// This is set through the out parameter of JsonToGeometries. Until then it holds the
        /// enum's default value, which GeometryType returns.
        /// </summary>
        private esriGeometryType geomType;
        /// <summary>
        /// This stays null while sr is missing or invalid, which keeps OutGeometry from running.
        /// </summary>
        private SpatialReference sr;

        public SimplifyGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            base.OperationName = "Simplify";
        }

        protected override ResponseFormatter GetFormatter()
        {
            string format;
            if ((format = Format) != null)
            {
                if (format == "html")
                    return new SimplifyGeometryHtmlFormatter(this);
                if (format == "json")
                    return new SimplifyGeometryJsonFormatter(this);
            }
            // A missing or unknown format falls back to HTML, carrying an invalid-format
            // exception.
            return new SimplifyGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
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
                return RestConfig.Help.GeometryService.Simplify;
            }
        }

        public string SpatialReferenceString
        {
            get
            {
                return this.inSRString;
            }
        }

        public string InGeometryString
        {
            get
            {
                return inGeometryString;
            }
        }

        public esriGeometryType GeometryType
        {
            get
            {
                return geomType;
            }
        }

        public ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] OutGeometry
        {
            get
            {
                // Example: geometries parsed but sr invalid means sr is null, so no call is made
                // and null is returned. A failed call leaves outGeometry null, so the next read
                // tries again.
                if ((outGeometry == null) && (inGeometry != null) && (sr != null))
                {
                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            outGeometry = proxy.Simplify(sr, inGeometry);
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException exc)
                    {
                        throw exc;
                    }
                    catch 
                    {
                        // The exception detail is dropped and only the localized message is
                        // recorded.
                        Errors.Add(GetString("Rest_SimplifyGeomError"));
                    }
                }
                return outGeometry;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // "sr" is matched case-insensitively.
            if (string.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (name == "geometries")
            {
                SetInGeometries(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetInGeometries(string value)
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
                    // If parsing throws, its message is recorded and inGeometry keeps its previous
                    // value.
                    inGeometry = RestUtils.JsonToGeometries(value, out geomType);
                }
                catch (Exception exception)
                {
                    Errors.Add(exception.Message);
                }
            }
        }

        private void SetSpatialReference(string value)
        {
            // The raw text is stored before validation so it can be echoed back.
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
                    // Example: "4326" is treated as a WKID, while non-integer text goes to the
                    // JSON parser.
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
                    // Any parse failure records a generic invalid-parameter message, and sr keeps
                    // its previous value.
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }
    }
}
