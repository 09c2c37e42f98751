/*
 * Handles the label-points geometry request. The query parameters "sr" and "polygons" are parsed
 * into a spatial reference and a polygon array, and any problem is added to Errors. A formatter
 * chosen by the requested format then reads the results. The server call is deferred to
 * OutLabelPoints, so the parameters must be processed before a formatter reads that property.
 * Responses are marked dynamic for caching.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    internal class LabelPointsGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// The raw input strings are kept so the HTML form can echo them back; they start empty
        /// rather than null.
        /// </summary>
        string inPolygonString = "";
        string inSRString = "";
        SpatialReference sr;
        PolygonN[] inPolygons;
        Point[] outLabelPoints;

        public LabelPointsGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            OperationName = "LabelPoints";
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new LabelPointsGeometryHtmlFormatter(this);
                case "json":
                    return new LabelPointsGeometryJsonFormatter(this);
            }

            // An unrecognized format gets the HTML formatter carrying an invalid-format exception.
            return new LabelPointsGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get { return REST.ResponseCacheMode.DYNAMIC; }
        }
        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.LabelPoints; }
        }

        public string SpatialReferenceString
        {
            get { return inSRString; }
        }

        public string InPolygonString
        {
            get { return inPolygonString; }
        }

        public Point[] OutLabelPoints
        {
            get
            {
                // The call runs only when no result exists yet and both the polygons and the
                // spatial reference parsed. A successful answer is cached; after a failed call the
                // field stays null, so a later read tries again.
                if (outLabelPoints == null && inPolygons != null && sr != null)
                {
                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            outLabelPoints = proxy.GetLabelPoints(sr, inPolygons);
                        }
                    }
                    catch (MatchingETagException mEx)
                    {
                        throw mEx;
                    }
                    catch
                    {
                        Errors.Add(GetString("Rest_LabelPointsGeomError"));
                    }
                }
                
                return outLabelPoints;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // "sr" is matched case-insensitively, but "polygons" only in exact lowercase; any
            // other name goes to the base handler.
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (name == "polygons")
            {
                SetInPolygons(value);
            }            
            else base.ProcessQueryParameter(name, value);
        }

        private void SetInPolygons(string value)
        {
            // A missing or empty value records a not-specified error and leaves inPolygonString as
            // it was.
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "polygons"));
            }
            else
            {
                inPolygonString = value;

                try
                {
                    // The parser's exception message goes straight into Errors, and inPolygons
                    // stays null.
                    inPolygons = RestUtils.JsonToPolygons(value);
                }
                catch (Exception ex)
                {
                    Errors.Add(ex.Message);
                }
            }
        }

        private void SetSpatialReference(string value)
        {
            // The value is stored before validation, so even an invalid entry is echoed back in
            // the form.
            inSRString = value;

            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
            else
            {
                try
                {
                    int sr_wkid;
                    // An integer string such as "4326" is treated as a WKID; any other text is
                    // parsed as spatial reference JSON.
                    if(Int32.TryParse(inSRString, out sr_wkid))
                        sr = RestUtils.WKIDToSpatialReference(sr_wkid);
                    else
                        sr = RestUtils.JsonStringToSpatialReference(inSRString);
				}
                catch
                {
                    // A failure on either path is reported as an invalid "sr" parameter, and sr
                    // keeps its previous value.
                    Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }
    }
}
