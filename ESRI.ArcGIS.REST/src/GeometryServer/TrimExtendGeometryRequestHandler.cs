/*
 * Handles the geometry service's trim/extend operation. Each query parameter is routed to a setter
 * that parses it and records problems in Errors instead of throwing. The Results getter then calls
 * the service through the proxy, but only once the polylines, the spatial reference and the target
 * line have all parsed. The target polyline is built with whatever sr holds when trimExtendTo is
 * parsed, so if trimExtendTo is processed before sr, it is built with a null spatial reference.
 * The output is computed on first read and cached, and the HTML or JSON formatter reads it, along
 * with the raw parameter strings, back from this handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class TrimExtendGeometryRequestHandler : GeometryServerRequestHandler
    {
        #region Private Members

        /// <summary>
        /// Raw parameter strings are kept so they can be shown back; they start empty rather than
        /// null.
        /// </summary>
        private string inSRString = String.Empty;
        private SpatialReference sr;
        /// <summary>
        /// Null means extendHow was never supplied; the service call then uses 0.
        /// </summary>
        private int? extendHow = null;
        private string inPolylinesString = String.Empty;
        Polyline[] inPolylines = null;
        private string trimExtendToString = String.Empty;
        Polyline trimExtendTo = null;

        /// <summary>
        /// Cached service output; stays null until a call through Results succeeds.
        /// </summary>
        Polyline[] results = null;

        #endregion

        #region Constructors

        public TrimExtendGeometryRequestHandler(System.Web.HttpContext context, string folder, string geometryServiceName)
            :base(context, folder, geometryServiceName)
        {
            OperationName = "TrimExtend";
        }

        #endregion
 
       protected override ResponseFormatter GetFormatter()
        {
            switch(Format)
            {
                case "html":
                    return new TrimExtendGeometryHtmlFormatter(this);
                case "json":
                    return new TrimExtendGeometryJsonFormatter(this);
                default:
                    return new TrimExtendGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

       public override ResponseCacheMode ResponseCacheMode
       {
           get { return ResponseCacheMode.DYNAMIC; }
       }

        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.TrimExtend; }
        }

        #region Public (Rest) Parameters

        public string SpatialReferenceString
        {
            get { return inSRString; }
        }

        public int? ExtendHow
        {
            get { return extendHow; }
        }

        public string InPolylinesString
        {
            get { return inPolylinesString; }
        }
        
        public string TrimExtendToString
        {
            get { return trimExtendToString; }
        }
        #endregion

        #region parameter parsing and validation

        protected override void ProcessQueryParameter(string name, string value)
        {
            // sr, trimExtendTo and extendHow match case-insensitively, but polylines must match
            // exactly; any other name falls through to the base handler.
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
                return;
            }
            else if (name == "polylines")
            {
                SetInPolylines(value);
                return;
            }
            else if (String.Compare(name, "trimExtendTo", true) == 0)
            {
                SetTrimExtendTo(value);
                return;
            }
            else if (String.Compare(name, "extendHow", true) == 0)
            {
                SetExtendHow(value);
                return;
            }
            base.ProcessQueryParameter(name, value);
        }

        /// <summary>
        /// Parses a JSON object with geometryType, geometry and an optional spatialReference into a
        /// geometry. The envelope type is routed to the envelope parser, and every other type goes
        /// to the generic geometry parser with the parsed enum value.
        /// </summary>
        private Geometry GetGeometry(string json)
        {
            IDictionary<string, object> result;
            Geometry geom = null; ;
            esriGeometryType? geomType = null;
            try
            {
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                result = serializer.DeserializeObject(json) as Dictionary<string, object>;
                if(result==null)
                    throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));

                if (!result.ContainsKey("geometryType"))
                {
                    throw new ArgumentException(String.Format(GetString("Rest_UnspecifiedPropertyValue"),"geometryType"));
                }

                bool bAllowEnvelope = false;
                // A geometryType that is not a JSON string makes this cast throw, and the
                // exception passes out to the caller.
                string sGeomType = (string)result["geometryType"];
                // For example, "ESRIGEOMETRYENVELOPE" still takes the envelope path because this
                // comparison ignores case, while "esriGeometryPolygon" must match an enum name
                // exactly because Enum.IsDefined is case-sensitive.
                if (String.Compare(sGeomType, "esriGeometryEnvelope", true) == 0)
                {
                    bAllowEnvelope = true;
                }
                else if (!Enum.IsDefined(typeof(esriGeometryType), sGeomType))
                {
                    throw new ArgumentException(String.Format(GetString("Rest_InvalidGeometryTypeValue"), sGeomType));
                }

                if (!bAllowEnvelope)
                    geomType = (esriGeometryType)(Enum.Parse(typeof(esriGeometryType), sGeomType));

                if (result.Keys.Contains("geometry") == false)
                {
                   throw new ArgumentException(String.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometries"));
                }

                SpatialReference geomSR=null;

                // A spatialReference inside the geometry JSON overrides the request-level sr.
                if (result.ContainsKey("spatialReference"))
                {
                    geomSR = RestUtils.GetJsonSpatialReference(result["spatialReference"]);
                }
                else
                {
                    geomSR = this.sr;
                }

                object geomjson = result["geometry"];

                if(bAllowEnvelope==false)
                { 
                    geom = RestUtils.GetGeometry((Dictionary<string, object>)geomjson, geomType.Value, geomSR);
                }
                else
                {
                    geom = RestUtils.GetEnvelope((Dictionary<string, object>)geomjson, geomSR);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return geom;
        }

        private void SetTrimExtendTo(string value)
        {
            Dictionary<string, object> poly;
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            try { 
                // Stored before parsing, so the raw text is kept even when parsing fails.
                trimExtendToString = value;
                poly = serializer.DeserializeObject(trimExtendToString) as Dictionary<string,object>;
                if(poly==null)
                    throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));

                // The as cast leaves trimExtendTo null without adding an error when the parsed
                // geometry is not a Polyline, and Results then skips the service call.
                trimExtendTo = RestUtils.GetGeometry(poly, esriGeometryType.esriGeometryPolyline, sr) as Polyline;
            }
            catch(Exception) {
                // Any parse failure collapses into one generic invalid-value error for
                // trimExtendTo.
                Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "trimExtendTo"));
            }
        }

        private void SetInPolylines(string value)
        {
            if (String.IsNullOrEmpty(value))
            {
                // An empty value is reported under the name geometries and leaves inPolylines
                // null.
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometries"));
                return;
            }
            inPolylinesString = value;

            try
            {
                inPolylines = RestUtils.JsonToPolylines(inPolylinesString);
            }
            catch (Exception ex)
            {
                // The parser's own exception message becomes the error text.
                Errors.Add(ex.Message);
            }
        }

        private void SetSpatialReference(string value)
        {
            // Stored first, so an empty or invalid value is still kept as the raw string.
            inSRString = value;

            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
                return;
            }
            try
            {
                // Try and parse as a WKID and otherwise treat it as JSON
                int wkid;
                // A plain integer such as "4326" is treated as a WKID; anything else, such as
                // {"wkid":4326}, goes to the JSON parser.
                if (Int32.TryParse(inSRString, out wkid))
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
                // On failure sr keeps its earlier value, which is null if it was never set, and
                // Results then does not call the service.
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
            }
        }

        private void SetExtendHow(string value)
        {
            // For example, "" gives 0 and "1" gives 1, while "x" adds an error and leaves
            // extendHow unchanged.
            int eH = 0; // default to 0
            if (!String.IsNullOrEmpty(value) && !Int32.TryParse(value, out eH))
            {
                Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "extendHow"));
                return;
            }
            extendHow = eH;
        }

        public Polyline[] Results
        {
            get
            {
                // The service is called only when all three inputs parsed and no result is cached
                // yet. A failed call leaves results null, so the next read tries again and adds
                // another error entry.
                if (results == null && inPolylines!=null && sr!=null && trimExtendTo!=null)
                {
                    try
                    {
                        GeometryServerProxy proxy = GetProxy();
                        using (proxy)
                        {
                            // A missing extendHow is passed to the service as 0.
                            results = proxy.TrimExtend(sr, inPolylines, trimExtendTo, extendHow.GetValueOrDefault());
                        }
                    }
                    catch (MatchingETagException etagEx)
                    {
                        throw etagEx;
                    }
                    catch (Exception ex)
                    {
                        Errors.Add(ex.Message);
                    }
                }
                return results;
            }
        }

        #endregion
    }
}
