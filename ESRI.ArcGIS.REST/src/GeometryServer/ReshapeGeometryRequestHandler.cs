using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.Local;

namespace ESRI.ArcGIS.REST.GeometryServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    /// <summary>
    /// ReshapeGeometryRequestHandler implements the REST functionality
    /// for Reshape operation on a Geometry Service.
    /// </summary>
    internal class ReshapeGeometryRequestHandler : GeometryServerRequestHandler
    {
        
        #region Private Members
        SpatialReference sr;
        Geometry target;
        PolylineN Reshaper;
        Geometry result;
        String inSRString = "";
        esriGeometryType? geomType = null;
        String targetString = "";
        String reshaperString = "";

        #endregion

        #region Constructor


        /// <summary>
        /// Construct a new ReshapeRequestHandler object for a specific
        /// geometry service in a service folder.
        /// </summary>
        /// <param name="context">Current HttpContext - used to service the REST request</param>
        /// <param name="folder">Folder containg the geometry service</param>
        /// <param name="geometryServiceName">Service name of the geometry service to reshape</param>
        public ReshapeGeometryRequestHandler(System.Web.HttpContext context,
            String folder, String geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            OperationName = "Reshape";
        }

        #endregion

        #region Methods Overridden from RequestHandler

        /// <summary>
        /// Get an appropriate response formatter - given the current
        /// requested format.
        /// </summary>
        /// <returns>A GeometryServerResponseFormatter that will format
        /// the output to the appropriate format.</returns>
        protected override ResponseFormatter GetFormatter()
        {

            // Unknown formats fall back to the HTML formatter carrying an invalid-format
            // exception.
            switch (Format)
            {
                case "html":
                    return new ReshapeGeometryHtmlFormatter(this);
                case "json":
                    return new ReshapeGeometryJsonFormatter(this);
            }

            // Unknown Format - give an error
            return new ReshapeGeometryHtmlFormatter(this)
            {
                RestException = RequestHandlerUtils.GetInvalidFormatException()
            };
        }

        /// <summary>
        /// Get the response cache mode associated with this request
        /// handler.
        /// </summary>
        public override ResponseCacheMode ResponseCacheMode
        {
            get { return ResponseCacheMode.DYNAMIC; }
        }


        /// <summary>
        /// Get the help page associated with this request handler
        /// </summary>
        public override string HelpPage
        {
            get { return RestConfig.Help.GeometryService.Reshape; }
        }
        /// <summary>
        /// Get the specified Spatial Reference object.
        /// </summary>
        public String SpatialReferenceString
        {
            get { return inSRString; }
        }
        /// <summary>
        /// Get the Geometry Type of the Target Geometry.
        /// </summary>
        public esriGeometryType? GeometryType
        {
            get { return geomType; }
        }
        /// <summary>
        /// Get the specified target geometry.
        /// </summary>
        public string TargetString
        {
            get { return targetString; }
        }
        /// <summary>
        /// Get the specified Reshaping Polyline.
        /// </summary>
        public string ReshaperString
        {
            get { return reshaperString; }
        }
        /// <summary>
        /// Process a query parameter.  Query names should be lower case -
        /// this method should set any internal variables as to requests
        /// sent to GetResults() return results on the geometry service.
        /// </summary>
        /// <param name="name">Lower case query parameter name</param>
        /// <param name="value">Query parameter value</param>
        protected override void ProcessQueryParameter(String name, String value)
        {

            // Parameters are applied in the order received. sr must come before reshaper, and
            // before a target without its own spatialReference, or those may be parsed with sr
            // still null.
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (name == "target")
            {
                SetTarget(value);
            }
            else if (String.Compare(name, "reshaper", true) == 0)
            {
                SetReshaper(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetReshaper(string value)
        {
            
            JavaScriptSerializer js = new JavaScriptSerializer();

            try
            {
                // Stored before parsing so ReshaperString reflects the input even when parsing
                // fails.
                reshaperString = value;

                var shape = js.DeserializeObject(ReshaperString) as Dictionary<string, object>;
                // A geometry that is not a PolylineN yields null here without an error, and Result
                // then stays null.
                Reshaper = RestUtils.GetGeometry(shape, esriGeometryType.esriGeometryPolyline, sr) as PolylineN;
            }
            catch
            {
                // Any parse failure is reported as an invalid reshaper value.
                Errors.Add(String.Format(GetString("Rest_InvalidParameterValue2"), "reshaper"));
            }
        }

        private void SetTarget(string value)
        {
            // A missing or empty target is an error and nothing is parsed.
            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "target"));
            }
            else
            {
                targetString = value;
                try
                {
                    target = GetGeometry(value);
                }
                catch (Exception ex)
                {
                    Errors.Add("'target' parameter is invalid.");
                }
            }
        }

        /// <summary>
        /// query handler for sr
        /// </summary>
        private void SetSpatialReference(string value)
        {

            // Recorded even when empty, so SpatialReferenceString echoes the input.
            inSRString = value;

            if (String.IsNullOrEmpty(value))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "sr"));
            }
            else
            {
               
                try
                {
                    
                    int wkid;
                    // Example: "4326" is read as a WKID, while {"wkid":4326} takes the JSON path.
                    if (Int32.TryParse(inSRString, out wkid))
                    {
                        // It is the WKID of the SR
                        sr = RestUtils.WKIDToSpatialReference(wkid);
                    }
                    else
                    {
                        // It's JSon containing either the WKT or the WKID (tho they should use the WKID version)
                        sr = RestUtils.JsonStringToSpatialReference(inSRString);
                    }
                }
                catch
                {
                    // Cannot convert the specified SR
                    Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "sr"));
                }
            }
        }

        /// <summary>
        /// Expects an object like {"geometryType": ..., "geometry": {...}, "spatialReference":
        /// {...}}, where spatialReference is optional. Throws ArgumentException on a missing or
        /// unknown part. SetTarget turns any exception into an error.
        /// </summary>
        private Geometry GetGeometry(string json)
        {
            Geometry geom = null;
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();

                IDictionary<string, object> geometries = js.DeserializeObject(json) as Dictionary<string, object>;
                
                if (geometries == null)
                {
                    throw new ArgumentException(GetString("Rest_InvalidGeometryFormat"));
                }

                if (!geometries.ContainsKey("geometryType"))
                {
                    throw new ArgumentException(String.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometryType"));
                }

                bool isEnvelope = false;
                // A geometryType that is not a string makes this cast throw.
                string typeString = (string)geometries["geometryType"];
                //special handling for envelope as geometryType does not recognize it
                if (String.Compare(typeString, "esriGeometryEnvelope", /*ignoreCase*/ true) == 0)
                {
                    // Envelope names are matched ignoring case, and geomType is not set for them.
                    isEnvelope = true;
                }
                //must match a known value
                else if (!Enum.IsDefined(typeof(esriGeometryType), typeString))
                {
                    // Other names must match an esriGeometryType member exactly, since
                    // Enum.IsDefined compares strings case-sensitively.
                    throw new ArgumentException(String.Format(GetString("Rest_InvalidGeometryTypeValue"), typeString));
                }

                if (!isEnvelope)
                {
                    // Stored in the field that GeometryType returns.
                    geomType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), typeString);
                }

                if (!geometries.Keys.Contains("geometry"))
                {
                    throw new ArgumentException(String.Format(GetString("Rest_UnspecifiedPropertyValue"), "geometries"));
                }

                SpatialReference spatialRef = null;
                if (geometries.ContainsKey("spatialReference"))
                {
                    spatialRef = RestUtils.GetJsonSpatialReference(geometries["spatialReference"]);
                }
                else
                {
                    // Without its own spatialReference the geometry takes the sr parameter as set
                    // so far.
                    spatialRef = sr;
                }

                // process the target geom
                var gObject = geometries["geometry"];
                if (!isEnvelope)
                {
                    geom = RestUtils.GetGeometry(gObject as Dictionary<string, object>, geomType.Value, spatialRef);
                }
                else
                {
                    geom = RestUtils.GetEnvelope(gObject as Dictionary<string, object>, spatialRef);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return geom;
        }

        #endregion

        #region Custom Public Methods

        /// <summary>
        /// Get the Reshape results from the GeometryService.
        /// </summary>
        public Geometry Result
        {
            get
            {
                // Computed once, and only when target, sr and reshaper all parsed. A failed call
                // leaves result null, so a later read tries again.
                if (result == null && target != null && sr != null && Reshaper != null)
                {
                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {                             
                            result = proxy.Reshape(sr, target, Reshaper as Polyline);
                        }
                    }
                    catch (MatchingETagException match)
                    {
                        // MatchingETagException passes through instead of becoming an error
                        // message.
                        throw match;
                    }
                    catch (Exception ex)
                    {
                        // Other failures are recorded in Errors, and the property returns null.
                        Errors.Add(ex.Message);
                    }
                }
                return result;
            }
        }

        #endregion
    }
}
