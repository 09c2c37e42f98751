/*
 * Implements the identify operation of an image service. It collects the geometry, geometry type,
 * mosaic rule and pixel size from the request, turns them into ArcGIS Server objects, and asks the
 * service to identify at that location. ProcessQueryParameter stores each raw string beside its
 * parsed form so formatters can echo the input. The geometry itself is parsed only when the result
 * is first requested: IdentifyResult calls GetIdentifyResult, which fills in a default mosaic
 * rule, builds the geometry through SetInGeometry, and then calls the proxy, caching the answer.
 * Parse failures are recorded in Errors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.REST.ImageServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal class IdentifyImageRequestHandler : ImageServerRequestHandler
    {
        private string inGeometryTypeStr;
        private string inGeometryStr;
        private string inMosaicRuleStr;
        private string inPixelSizeStr;
        /// <summary>
        /// Parsed from mosaicRule; it is replaced by a new default MosaicRule if the request has
        /// none.
        /// </summary>
        private MosaicRule mosaicRule;
        /// <summary>
        /// Built by SetInGeometry from inGeometryStr; it stays null when parsing fails or no
        /// geometry is given.
        /// </summary>
        private Geometry geometry;
        private esriGeometryType geometryType;
        /// <summary>
        /// Parsed from pixelSize by GetPixelSize and passed unchanged to Identify.
        /// </summary>
        private Point pixelSize;
        /// <summary>
        /// Cache behind IdentifyResult.
        /// </summary>
        private ImageServerIdentifyResult result;

        public IdentifyImageRequestHandler(
            HttpContext context,
            string folder,
            string imageServiceName)
            :
            base(context, folder, imageServiceName)
        {
        }
        public ImageServerIdentifyResult IdentifyResult
        {
            get
            {
                // The identify runs on first access. As long as the stored result is null, every
                // access calls the service again.
                if (result == null)
                {
                    result = GetIdentifyResult();
                }
                return result;
            }
        }

        public string InMosaicRuleString
        {
            get
            {
                return inMosaicRuleStr;
            }
        }
        public string InGeometryString
        {
            get
            {
                return inGeometryStr;
            }
        }

        public string InGeometryTypeString
        {
            get
            {
                return inGeometryTypeStr;
            }
        }
        public string InPixelSizeString
        {
            get
            {
                return inPixelSizeStr;
            }
        }

        public MosaicRule MosaicRule
        {
            get
            {
                return mosaicRule;
            }
        }
        public esriGeometryType InGeometryType
        {
            get
            {
                return geometryType;
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new IdentifyImageHtmlFormatter(this);
                case "json":
                // Unlike the feature handlers, this one accepts pjson and serves it with the same
                // JSON formatter as json.
                case "pjson":
                    return new IdentifyImageJsonFormatter(this);
                default:
                    return new IdentifyImageHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.ImageService.IdentifyImage;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Parameter names match case-insensitively, and each branch keeps the raw value for
            // the form before parsing it.
            if (String.Compare(name, "mosaicRule", true) == 0)
            {
                inMosaicRuleStr = value;
                mosaicRule = GetMosaicRuleFromJson(value);
                return;
            }
            if (String.Compare(name, "geometryType", true) == 0)
            {
                inGeometryTypeStr = value;
                // An empty geometryType leaves geometryType unchanged.
                if (String.IsNullOrEmpty(value)) return;
                try
                {
                    // Enum.Parse is case-sensitive here, so "esriGeometryPoint" parses but
                    // "esrigeometrypoint" throws and is reported as an invalid geometryType.
                    geometryType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), value);
                }
                catch
                {
                    Errors.Add(String.Format(GetString("Rest_ParamInvalid"), "geometryType"));
                }
                return;
            }
            if (String.Compare(name, "geometry", true) == 0)
            {
                // The geometry is only stored here. SetInGeometry parses it later, so the
                // geometryType is known whatever order the parameters arrive in.
                inGeometryStr = value;
                return;
            }
            if (String.Compare(name, "pixelSize", true) == 0)
            {
                inPixelSizeStr = value;
                pixelSize = GetPixelSize(inPixelSizeStr);
                return;
            }
            base.ProcessQueryParameter(name, value);
        }

        private void SetInGeometry()
        {
            // The spatial reference of Extent becomes the default spatial reference of the built
            // geometry.
            SpatialReference sr = Extent.SpatialReference;
            
            // A missing geometry records an error and leaves geometry null.
            if (String.IsNullOrEmpty(inGeometryStr))
            {
                Errors.Add(String.Format(GetString("Rest_ParamNotSpecified"), "geometry"));
                return;
            }
            try
            {
                // An unknown coordinate system is dropped, so the geometry carries no spatial
                // reference instead.
                if (sr is UnknownCoordinateSystem)
                {
                    sr = null;
                }

                // Only point and polygon are handled. Any other type throws into the catch, which
                // reports an invalid geometry and sets a summary saying identify cannot be
                // performed.
                if (geometryType == esriGeometryType.esriGeometryPoint)
                {
                    geometry = GetPoint(sr);
                }
                else if (geometryType == esriGeometryType.esriGeometryPolygon)
                {
                    geometry =  GetPolygon(sr);
                } else {
                  throw new Exception();
                }   
            }
            catch
            {
                string errorMsg = String.Format(GetString("Rest_ParamInvalid"), "geometry");
                Errors.Add(errorMsg);
                Errors.ErrorSummary = GetString("Rest_CanNotPerformIdentify");
            }
        }

        private Geometry GetPolyline(SpatialReference sr)
        {
            Dictionary<string, object> dict;

            try 
            {
                var serializer = new JavaScriptSerializer();
                dict = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>; 
            } 
            catch (Exception e)
            {
                Errors.Add(e.Message);
                throw e;
            }
            
            PolylineN geometry = RestUtils.GetGeometry(dict, esriGeometryType.esriGeometryPolyline, sr) as PolylineN;

     
            
            return geometry;
        }

        private Geometry GetPolygon(SpatialReference sr)
        {
            Dictionary<string, object> dict;

            try
            {
                var serializer = new JavaScriptSerializer();
                // The geometry string is read as a JSON object and converted by
                // RestUtils.GetGeometry. A JSON syntax error is added to Errors with its own
                // message and rethrown to SetInGeometry, which then adds its invalid-geometry
                // error as well.
                dict = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
            }
            catch (Exception e)
            {
                Errors.Add(e.Message);
                throw e;
            }
            PolygonN geometry = RestUtils.GetGeometry(dict, esriGeometryType.esriGeometryPolygon, sr) as PolygonN;

            return geometry;
        }

        private Geometry GetPoint(SpatialReference sr)
        {
          // Accepts either a JSON object with x and y keys or plain "x,y" text, with sr as the
          // default spatial reference.
          PointN geometry = new PointN();
          geometry.SpatialReference = sr;
          
          if (inGeometryStr.StartsWith("{")) 
          { // Make JSON format {'x': -132.21823, 'y': 30.0200}
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            IDictionary<string, object> point = serializer.DeserializeObject(inGeometryStr) as IDictionary<string, object>;
            // Convert.ToDouble(... CultureInfo.InvariantCulture) works for all supported geographic locales, even when the value is read as an int
            geometry.X = Convert.ToDouble(point["x"], CultureInfo.InvariantCulture);
            geometry.Y = Convert.ToDouble(point["y"], CultureInfo.InvariantCulture);
            // Spatial Reference
            if (point.ContainsKey("spatialReference"))
            {
                // A spatialReference given inside the JSON overrides the default taken from the
                // service.
                geometry.SpatialReference = RestUtils.GetJsonSpatialReference(point["spatialReference"]);
            }
          } 
          else 
          { // Make JS .NET Array format -102.12312,39.23123
            // For example, "-102.5, 39.25" splits into two parts, which are trimmed and parsed
            // with the invariant culture to X = -102.5 and Y = 39.25. Fewer than two parts or a
            // malformed number throws into SetInGeometry's catch.
            String[] point = inGeometryStr.Split(',');
            // (double.Parse() works for all supported geographic locales.
            geometry.X = double.Parse(point[0].Trim(), CultureInfo.InvariantCulture);
            geometry.Y = double.Parse(point[1].Trim(), CultureInfo.InvariantCulture);
          }
          return geometry;
        }

        private Geometry GetMultipoint(SpatialReference sr)
        {   
      
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            Dictionary<string, object> dict = serializer.DeserializeObject(inGeometryStr) as Dictionary<string, object>;
            MultipointN geometry = RestUtils.GetGeometry(dict, esriGeometryType.esriGeometryMultipoint, sr) as MultipointN;
            if (geometry != null && geometry.SpatialReference == null)
            {
                geometry.SpatialReference = sr;
            }

            return geometry;
            
        }

        private Geometry GetBBox(SpatialReference sr)
        {
            EnvelopeN geometry = new EnvelopeN();
            if (inGeometryStr.StartsWith("{")) 
            { // Make JSON format {'xmax': -132.21823, 'xmin': -85.123, 'ymax': 30.0200, 'ymin': 68.1234 }
              JavaScriptSerializer serializer = new JavaScriptSerializer();
              IDictionary<string, object> bbox = serializer.DeserializeObject(inGeometryStr) as IDictionary<string, object>;
              geometry.XMin = Convert.ToDouble(bbox["xmin"], CultureInfo.InvariantCulture);
              geometry.XMax = Convert.ToDouble(bbox["xmax"], CultureInfo.InvariantCulture);
              geometry.YMin = Convert.ToDouble(bbox["ymin"], CultureInfo.InvariantCulture);
              geometry.YMax = Convert.ToDouble(bbox["ymax"], CultureInfo.InvariantCulture);
              if (bbox.ContainsKey("spatialReference"))
              {
                  geometry.SpatialReference = RestUtils.GetJsonSpatialReference(bbox["spatialReference"]);
              }
              else if (sr != null)
              {
                  geometry.SpatialReference = sr;
              }

            } 
            else 
            { // Make JS .NET Array format -132.21823, 30.0200, -85.123, 68.1234
              String[] bbox = inGeometryStr.Split(',');
              geometry.XMin = double.Parse(bbox[0].Trim(), CultureInfo.InvariantCulture);
              geometry.YMin = double.Parse(bbox[1].Trim(), CultureInfo.InvariantCulture);
              geometry.XMax = double.Parse(bbox[2].Trim(), CultureInfo.InvariantCulture);
              geometry.YMax = double.Parse(bbox[3].Trim(), CultureInfo.InvariantCulture);
            }
            return geometry;
        }
     

        private ImageServerIdentifyResult GetIdentifyResult()
        {
            // Identify always receives a mosaic rule; without one in the request, a new default
            // MosaicRule is created and kept in the field.
            if (mosaicRule == null)
            {
                mosaicRule = new MosaicRule();

                
            }
                // The geometry is built here, after all parameters have been read, and passed to
                // Identify together with the mosaic rule and pixel size.
                SetInGeometry();

                using (ImageServerProxy proxy = GetProxy())
                {
                    // The proxy is disposed after the call. The answer is stored in result so that
                    // IdentifyResult returns it on later accesses.
                    result = proxy.Identify(geometry, mosaicRule, pixelSize);
                }
            return result;
        }

    }
}
