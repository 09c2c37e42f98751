/*
 * Holds the "sr" and "mapDescription" parameters of a label-points request and runs the operation
 * lazily, the first time OutLabelPoints is read. mapDescription is deserialized as soon as it
 * arrives. sr is kept as text and is resolved only when the operation runs, either as a WKID
 * integer or as JSON. The result is kept once computed. Failures go into Errors, except
 * MatchingETagException, which is rethrown. GetFormatter chooses an HTML or JSON formatter from
 * the format.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Web;

    internal class LabelPointsGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// "" means no sr was supplied, and OutLabelPoints does not run while sr is "".
        /// </summary>
        private string sr = "";
        private string mapDescriptionString = "";
        /// <summary>
        /// This stays null until the proxy call succeeds, and it acts as the cache for
        /// OutLabelPoints.
        /// </summary>
        private ESRI.ArcGIS.ADF.ArcGISServer.LabelPoint[] outResults;
        private MapDescription mapDescription;

        public LabelPointsGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            base.OperationName = "Label Points";
        }

        protected sealed override ResponseFormatter GetFormatter()
        {
            string format;
            if ((format = Format) != null)
            {
                if (format == "html")
                    return new LabelPointsGeometryHtmlFormatter(this);
                if (format == "json")
                    return new LabelPointsGeometryJsonFormatter(this);
            }
            return new LabelPointsGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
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
                return RestConfig.Help.GeometryService.LabelPoints;
            }
        }

        public string MapDescriptionString
        {
            get
            {
                return mapDescriptionString;
            }
        }

        public string SpatialReference
        {
            get
            {
                return sr;
            }
        }

        public ESRI.ArcGIS.ADF.ArcGISServer.LabelPoint[] OutLabelPoints
        {
            get
            {
                // The operation runs only when it has no earlier result, a parsed map description
                // and a non-empty sr. A failed run leaves outResults null, so the next read tries
                // again.
                if (outResults == null && mapDescription != null && sr != "")
                {
                    try
                    {
                        SpatialReference spatialReference;
                        int wkid;
                        // Example: sr "4326" parses as an integer and goes through
                        // WKIDToSpatialReference, while non-numeric text such as a JSON object
                        // goes through JsonStringToSpatialReference. int.TryParse also accepts
                        // surrounding whitespace and a leading minus sign.
                        if (int.TryParse(sr, out wkid))
                        {
                            spatialReference = RestUtils.WKIDToSpatialReference(wkid);
                        }
                        else
                        {
                            spatialReference = RestUtils.JsonStringToSpatialReference(sr);    
                        }
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            outResults = proxy.LabelPoints(mapDescription, spatialReference);
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException exc)
                    {
                        throw exc;
                    }
                    catch (Exception exc)
                    {
                        // The exception message is appended directly after the fixed text, with no
                        // separator.
                        Errors.Add("Error Getting Label points" + exc.Message);
                    }
                }
                return outResults;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Both parameter names are matched case-insensitively. Any other name goes to the base
            // handler.
            if (string.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (string.Compare(name, "mapDescription", true) == 0)
            {
                SetMapDescriptionString(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetSpatialReference(string value)
        {
            sr = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
        }

        private void SetMapDescriptionString(string value)
        {
            // The raw text is stored even when it is empty or invalid.
            mapDescriptionString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "mapDescription"));
            }
            else
            {
                try
                {
                    // If deserialization fails, its message is recorded and mapDescription stays
                    // null, which also stops OutLabelPoints from running.
                    mapDescription = Serialization.ToObject<MapDescription>(value);
                }
                catch (Exception exception)
                {
                    Errors.Add(exception.Message);
                }
            }
        }
    }
}
