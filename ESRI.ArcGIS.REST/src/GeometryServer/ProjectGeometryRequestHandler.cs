/*
 * Gathers the inSR, outSR and geometries parameters of a project request and runs the projection
 * lazily, the first time OutGeometry is read. Each spatial reference is parsed as soon as it
 * arrives, either as a WKID integer or as JSON. The geometries are parsed together with their
 * geometry type. Raw strings are kept alongside the parsed values so they can be echoed back.
 * OutGeometry calls the proxy only when all three inputs have parsed, and it keeps the output.
 * Failures become Errors entries, while MatchingETagException is rethrown. GetFormatter chooses an
 * HTML or JSON formatter.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Web;

    internal class ProjectGeometryRequestHandler : GeometryServerRequestHandler
    {
        private string inGeometryString = "";
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] inGeometry;
        /// <summary>
        /// This stays null until JsonToGeometries2 sets it through its out parameter.
        /// </summary>
        private esriGeometryType? geomType = null;
        /// <summary>
        /// Holds "" until an inSR parameter arrives. The raw text is kept even when it fails to
        /// parse.
        /// </summary>
        private string inSRString = "";
        private SpatialReference inSR;
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] outGeometry;
        private string outSRString = "";
        private SpatialReference outSR;

        public ProjectGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            base.OperationName = "Project";
        }

        protected override ResponseFormatter GetFormatter()
        {
            string format;
            if ((format = Format) != null)
            {
                if (format == "html")
                    return new ProjectGeometryHtmlFormatter(this);
                if (format == "json")
                    return new ProjectGeometryJsonFormatter(this);
            }
            // A missing or unknown format falls back to HTML, carrying an invalid-format
            // exception.
            return new ProjectGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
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
                return RestConfig.Help.GeometryService.Project;
            }
        }

        public string InSpatialReferenceString
        {
            get
            {
                return inSRString;
            }
        }

        public string OutSpatialReferenceString
        {
            get
            {
                return outSRString;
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

        public ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] OutGeometry
        {
            get
            {
                // Example: if inSR fails to parse, inSR stays null, no projection runs and
                // OutGeometry returns null. A failed proxy call leaves outGeometry null, so a
                // later read tries again.
                if ((outGeometry == null) && (inGeometry != null) && (inSR != null) && (outSR != null))
                {
                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            outGeometry = proxy.Project(inSR, outSR, false, null, null, inGeometry);
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException exc)
                    {
                        throw exc;
                    }
                    catch 
                    {
                        // The exception detail is dropped and only this fixed message is recorded.
                        Errors.Add("Error projecting geometries");
                    }
                }
                return outGeometry;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // The order of parameters does not matter, because each setter parses only its own
            // value and the projection waits until OutGeometry is read. A repeated parameter
            // overwrites the earlier value.
            if (string.Compare(name, "inSR", true) == 0)
            {
                SetInSpatialReference(value);
            }
            else if (string.Compare(name, "outSR", true) == 0)
            {
                SetOutSpatialReference(value);
            }
            else if (string.Compare(name, "geometries", true) == 0)
            {
                SetInGeometries(value);
            }
            else
            {
                // Names are matched case-insensitively. Everything else goes to the base handler.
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
                    // value, which is null on the first call.
                    inGeometry = RestUtils.JsonToGeometries2(value, true, out geomType);
                }
                catch (Exception exception)
                {
                    Errors.Add(exception.Message);
                }
            }
        }

        private void SetInSpatialReference(string value)
        {
            // The raw text is stored before it is validated, even when it is empty.
            inSRString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "inSR"));
            }
            else
            {
                try
                {
                    int wkid;
                    // Example: "4326" is taken as a WKID, while any text that is not an integer is
                    // parsed as a JSON spatial reference.
                    if (int.TryParse(inSRString, out wkid))
                    {
                        inSR = RestUtils.WKIDToSpatialReference(wkid);
                    }
                    else
                    {
                        inSR = RestUtils.JsonStringToSpatialReference(inSRString);
                    }
                }
                catch
                {
                    // Whatever the parse error was, a generic invalid-parameter message is
                    // recorded and inSR keeps its previous value.
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "inSR"));
                }
            }
        }

        private void SetOutSpatialReference(string value)
        {
            // This follows the same rules as inSR. A failure leaves outSR unset, which stops
            // OutGeometry from running.
            outSRString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "outSR"));
            }
            else
            {
                try
                {
                    int wkid;
                    if (int.TryParse(outSRString, out wkid))
                    {
                        outSR = RestUtils.WKIDToSpatialReference(wkid);
                    }
                    else
                    {
                        outSR = RestUtils.JsonStringToSpatialReference(outSRString);
                    }
                }
                catch
                {
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "outSR"));
                }
            }
        }
    }
}
