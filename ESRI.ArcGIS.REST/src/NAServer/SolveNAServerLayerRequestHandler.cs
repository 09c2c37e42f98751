/*
 * Turns the string query parameters of a network-analysis solve request into solver parameters,
 * runs the solve through a server proxy, and keeps the result. The constructor registers the known
 * parameter names, copies the layer's default solver parameters and caches their values as
 * parameter defaults. ProcessQueryParameter then overwrites those values, and the first read of
 * SolveResults calls ExecuteSolve, which applies every value with SetSolverParams before calling
 * the proxy. Errors build up in the shared Errors collection and stop later steps. Helpers parse
 * stop and location input in a simple "x,y;x,y" syntax or as JSON feature sets or layer
 * references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Collections;
using System.Web.Script.Serialization;
using System.Globalization;

namespace ESRI.ArcGIS.REST.NAServer
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
    internal abstract class SolveNAServerLayerRequestHandler : NAServerLayerRequestHandler
    {
        /// <summary>
        /// Working copy of the layer's default solver parameters; SetSolverParams changes it in
        /// place and ExecuteSolve sends it to the proxy.
        /// </summary>
        protected NAServerSolverParams solverParams;
        /// <summary>
        /// Cached result of the one solve run; it stays null when the solve was skipped or failed.
        /// </summary>
        protected NAServerSolverResults solveResults;
        /// <summary>
        /// Set once ExecuteSolve has run, so SolveResults does not solve again, even when the
        /// cached result is null.
        /// </summary>
        bool hasExecutedSolve = false;

        /// <summary>
        /// An optional parameter can take a server default in CacheServerDefaults; a mandatory one
        /// instead gets an error in ProcessQueryParameter when its value is empty.
        /// </summary>
        internal enum  parmType
        {
            optional  = 0,
            mandatory = 1,
        }
        
        /// <summary>
        /// One registered query parameter: its name, whether it is required, and its current string
        /// value, where null means no value yet.
        /// </summary>
        public class ParmInfo
        {
            internal ParmInfo(string name)
            {
                this.name = name;
                type = parmType.optional;
                value = null;
            }

            internal ParmInfo(string name, parmType type)
            {
                this.name = name;
                this.type = type;
                value = null;
            }

            internal ParmInfo(string name, parmType  type, string defaultValue)
            {
                this.name = name;
                this.type = type;
                value = defaultValue;
            }

            internal string name;
            internal string value;
            internal parmType type;
        }

        internal abstract bool CanExecuteSolve();

        /// <summary>
        /// Keys ignore case, so "OUTSR" and "outSR" reach the same entry; subclasses can add more
        /// entries than the ten registered here.
        /// </summary>
        internal Dictionary<string, ParmInfo> parms = new Dictionary<string, ParmInfo>(22, StringComparer.InvariantCultureIgnoreCase);

        public SolveNAServerLayerRequestHandler(HttpContext context, string folder, string naServiceName, string layername)
            : base(context, folder, naServiceName, layername)
        {
            // The base constructor has run by now, so Errors may already hold a problem with the
            // service or layer.
            InitStringParams();
            if (Errors.Count > 0) return; // no service or layer: nothing to copy
            solverParams = RestUtils.Copy<NAServerSolverParams>(DefaultSolverParams);
            // Must come after the copy, because GetServerDefaultValue reads solverParams.
            CacheServerDefaults();
        }

        public override ResponseCacheMode ResponseCacheMode 
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        /// <summary>
        /// Registers the parameters every solve shares; an override can add its own, and a repeated
        /// name makes Dictionary.Add throw.
        /// </summary>
        protected virtual void InitStringParams()
        {
            parms.Add("accumulateAttributeNames", new ParmInfo("accumulateAttributeNames"));
            parms.Add("attributeParameterValues", new ParmInfo("attributeParameterValues"));
            parms.Add("ignoreInvalidLocations", new ParmInfo("ignoreInvalidLocations"));
            parms.Add("impedanceAttributeName", new ParmInfo("impedanceAttributeName"));
            parms.Add("outSR", new ParmInfo("outSR"));
            parms.Add("restrictionAttributeNames", new ParmInfo("restrictionAttributeNames"));
            parms.Add("restrictUTurns", new ParmInfo("restrictUTurns"));
            parms.Add("useHierarchy", new ParmInfo("useHierarchy"));
            
            parms.Add("outputGeometryPrecision", new ParmInfo("outputGeometryPrecision"));
            parms.Add("outputGeometryPrecisionUnits", new ParmInfo("outputGeometryPrecisionUnits"));
        }

        /// <summary>
        /// The name must be registered, since a failed lookup leaves parmInfo null and reading its
        /// value then throws; returns null for a registered parameter that has neither a default
        /// nor a request value.
        /// </summary>
        internal string GetParm(string name)
        {
            ParmInfo parmInfo;
            parms.TryGetValue(name, out parmInfo);
            return parmInfo.value;
        }

        /// <summary>
        /// Gives the current solverParams value of a parameter as text, in the same format
        /// SetSolverParams parses back: enums and bools through ToString, name lists joined by
        /// commas. Unknown names give null.
        /// </summary>
        protected virtual string GetServerDefaultValue(string name)
        {
            if (string.Compare(name, "outSR", true) == 0)
            {
                 return solverParams.OutputSpatialReference.WKID.ToString();
            }
            if (string.Compare(name, "restrictUTurns", true) == 0)
            {
                return solverParams.RestrictUTurns.ToString();
            }
            if (string.Compare(name, "useHierarchy", true) == 0)
            {
                return solverParams.UseHierarchy.ToString();
            }
            if (string.Compare(name, "restrictionAttributeNames", true) == 0)
            {
                return ToCommaSep(solverParams.RestrictionAttributeNames);
            }
            if (string.Compare(name, "impedanceAttributeName", true) == 0)
            {
                return solverParams.ImpedanceAttributeName.ToString();
            }
            if (string.Compare(name, "ignoreInvalidLocations", true) == 0)
            {
                return solverParams.IgnoreInvalidLocations.ToString();
            }
            if (string.Compare(name, "accumulateAttributeNames", true) == 0)
            {
                return ToCommaSep(solverParams.AccumulateAttributeNames);
            }
            // When precision is null or the units are not marked as given, control falls through
            // the later checks to the final null, so no default is cached.
            if (string.Compare(name, "outputGeometryPrecision", true) == 0)
            {
                if (solverParams.OutputGeometryPrecision != null)
                {
                    return solverParams.OutputGeometryPrecision.ToString();
                }
            }
            if (string.Compare(name, "outputGeometryPrecisionUnits", true) == 0)
            {
                if (solverParams.OutputGeometryPrecisionUnitsSpecified != false)
                {
                    return solverParams.OutputGeometryPrecisionUnits.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Joins names with commas, and no comma follows the last one: ["a","b"] gives "a,b", and
        /// an empty array gives an empty string.
        /// </summary>
        protected string ToCommaSep(string[] array)
        {
            string sep = string.Empty;
            StringBuilder sb = new StringBuilder(30);
            foreach (string name in array)
            {
                sb.Append(sep);
                sb.Append(name);
                sep = ",";
            }
            return sb.ToString();
        }

        /// <summary>
        /// Fills only optional parameters that have no value yet; an empty default is skipped, so
        /// the value stays null and SetSolverParams leaves the copied server setting alone.
        /// </summary>
        private void CacheServerDefaults()
        {
            foreach (ParmInfo parm in parms.Values)
            {
                if (parm.type == parmType.optional)
                {
                    if (parm.value == null)
                    {
                        string defval = GetServerDefaultValue(parm.name);
                        if (!string.IsNullOrEmpty(defval))
                        {
                            parm.value = defval;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Names this handler has not registered go to the base handler.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            ParmInfo parm;
            if (!parms.TryGetValue(name, out parm))
            {
                base.ProcessQueryParameter(name, value);
                return;
            }
            // A mandatory parameter with an empty value is reported and keeps its earlier value.
            if (parm.type == parmType.mandatory && string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), name));
                return;
            }
            // Replaces any cached default; an empty string given here is later skipped by
            // SetSolverParams, so the copied server value stays.
            parm.value = value;
        }

        internal NAServerSolverParams SolverParams { get { return solverParams; } }

        /// <summary>
        /// Lazy: the first read runs ExecuteSolve, and every later read returns that same result,
        /// null included.
        /// </summary>
        internal NAServerSolverResults SolveResults 
        { 
            get 
            {
                if (!hasExecutedSolve)
                {
                    solveResults = ExecuteSolve();
                    hasExecutedSolve = true;
                }
                return solveResults;
            } 
        }

        /// <summary>
        /// Applies each cached parameter value to solverParams in a fixed order; the first value
        /// that fails to parse stops the rest and adds one error.
        /// </summary>
        protected virtual void SetSolverParams()
        {
            // Map and image output are cleared, so the solve request carries neither description.
            solverParams.MapDescription = null;
            solverParams.ImageDescription = null;
            
            // Holds the name of the parameter being parsed, so the catch below can say which one
            // was invalid.
            string parameter = "Unrecognized query parameter.";
            try
            {
                //outsr
                parameter = "outSR";
                string outSr = GetParm(parameter);
                // outSR always goes through GetSpatialReference here, even when it is null, while
                // the later parameters are applied only when they hold text.
                solverParams.OutputSpatialReference = RequestHandlerUtils.GetSpatialReference("outSR", outSr, this, false);
                
                parameter = "ignoreInvalidLocations";
                string ignoreInvalidLocations = GetParm(parameter);
                if (!string.IsNullOrEmpty(ignoreInvalidLocations))
                {
                    // bool.Parse takes "true" or "false" in any case and throws on anything else,
                    // which leads to the catch below.
                    solverParams.IgnoreInvalidLocations = bool.Parse(ignoreInvalidLocations);
                }
                parameter = "accumulateAttributeNames";
                string param = GetParm(parameter);
                if (!string.IsNullOrEmpty(param))
                {
                    // The word "none", in any case, clears the list, so no attributes are
                    // accumulated; otherwise the comma list is split and trimmed.
                    if (string.Compare(param, "none", true) == 0)
                    {
                        solverParams.AccumulateAttributeNames = null;
                    }
                    else
                    {
                        solverParams.AccumulateAttributeNames = ToStringArray(param);
                    }
                }
                parameter = "impedanceAttributeName";
                param = GetParm(parameter);
                if (!string.IsNullOrEmpty(param))
                {
                    solverParams.ImpedanceAttributeName = param;
                }
                parameter = "restrictionAttributeNames";
                param = GetParm(parameter);
                if (!string.IsNullOrEmpty(param))
                {
                    if (string.Compare(param, "none", true) == 0)
                    {
                        solverParams.RestrictionAttributeNames = null;
                    }
                    else
                    {
                        solverParams.RestrictionAttributeNames = ToStringArray(param);
                    }
                }
                parameter = "restrictUTurns";
                param = GetParm(parameter);
                if (!string.IsNullOrEmpty(param))
                {
                    // Parses by enum member name, ignoring case, which matches the ToString form
                    // cached by GetServerDefaultValue.
                    solverParams.RestrictUTurns = (esriNetworkForwardStarBacktrack) Enum.Parse(typeof(esriNetworkForwardStarBacktrack), param, true);
                }
                
                parameter = "useHierarchy";
                param = GetParm(parameter);
                if (!string.IsNullOrEmpty(param))
                {
                    solverParams.UseHierarchy = bool.Parse(param);
                }
                parameter = "outputGeometryPrecision";
                param = GetParm(parameter);
                // Units are read only when a precision is given; precision alone, with no units,
                // does not set solverParams.
                if (!string.IsNullOrEmpty(param))
                {
                    // double.Parse uses the current culture here.
                    solverParams.OutputGeometryPrecision = double.Parse(param);
                    
                    parameter = "outputGeometryPrecisionUnits";
                    string units = GetParm(parameter);
                    // When units are missing, Enum.Parse is called with a fixed name; if it
                    // throws, the catch reports outputGeometryPrecisionUnits, since parameter
                    // already names it.
                    if (string.IsNullOrEmpty(units))
                    {
                        Enum.Parse(typeof(esriUnits), "BadUnits");
                    }
                    else
                    {
                        solverParams.OutputGeometryPrecisionUnits = (esriUnits)Enum.Parse(typeof(esriUnits), units);
                        solverParams.OutputGeometryPrecisionUnitsSpecified = true;
                    }
                }

                //attribute parameter values
                parameter = "attributeParameterValues";
                // The value is a JSON array; SetAttributeParameterValues throws on any bad entry,
                // which the catch turns into one error naming this parameter.
                param = GetParm(parameter);
                if (!string.IsNullOrEmpty(param))
                {
                    SetAttributeParameterValues(solverParams, param);
                }
            }
            catch
            {
                // Any exception raised in the try becomes this one message with the parameter
                // name; the exception text itself is dropped.
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), parameter));
            }
        }

        /// <summary>
        /// Returns null without calling the server when Errors already holds problems, or when
        /// parsing the parameters added some.
        /// </summary>
        protected NAServerSolverResults ExecuteSolve()
        {
            if (Errors.Count > 0) return null;
            SetSolverParams();
            if (Errors.Count > 0)
            {
                return null;
            }

            NAServerSolverResults sr = null;

            // The proxy is disposed when the block ends, whether or not Solve throws.
            using (NAServerProxy proxy = GetProxy())
            {
                try
                {
                    sr = proxy.Solve(SolverParams);
                }
                catch (MatchingETagException ex)
                {
                    // An ETag match is passed on to the caller instead of being turned into an
                    // error response.
                    throw ex;
                }
                catch (System.Exception ex)
                {
                    // Any other failure is logged and recorded as a 400 error with a summary, and
                    // sr stays null.
                    string summary = GetString("Rest_ErrorSolvingRoute");
                    Logger.Error(summary, ex);
                    Errors.ErrorSummary = summary;
                    Errors.ErrorCode = 400; // keeps the summary in the answer
                    Errors.Add(ex.Message);
                }
            }
            return sr;
        }

        /// <summary>
        /// Splits on commas, drops empty entries and parses each one after trimming: "1.5,,2" gives
        /// [1.5, 2]; text that is not a number throws.
        /// </summary>
        protected double[] ToDoubleArray(string csv)
        {
            string[] values = csv.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            double[] result = new double[values.Length];
            int idx = 0;
            foreach (string num in values)
            {
                result[idx++] = Double.Parse(num.Trim());
            }
            return result;
        }

        protected string[] ToStringArray(string csv)
        {
            string[] values = csv.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            string[] result = new string[values.Length];
            int idx = 0;
            foreach (string num in values)
            {
                result[idx++] = num.Trim();
            }
            return result;
        }

        protected NAServerLocations GetLocations(string locationsStr, bool applyDoNotLocateOnRestrictedElements)
        {
            return GetLocations(locationsStr, applyDoNotLocateOnRestrictedElements, null);
        }

        /// <summary>
        /// locationsStr must not be empty, because its first character is read. Text that does not
        /// start with '{' is treated as semicolon-separated x,y pairs, and anything else as JSON.
        /// </summary>
        protected NAServerLocations GetLocations(string locationsStr, bool applyDoNotLocateOnRestrictedElements, List<String> tfAliases)
        {
            NAServerLocations locations = null;            
            if (locationsStr[0] != '{')  // allow simple syntax, x,y;x,y;
            {
                locations = CreateLocationsFromSimpleSyntax(locationsStr); //  NAServerPropertySets (in JSON terms it's an array of nodes)
            }
            else
            {
                // An empty JSON object gives an empty set of locations, and the
                // doNotLocateOnRestrictedElements handling is skipped.
                if (locationsStr == "{}")
                {
                    NAServerPropertySets propSets = new NAServerPropertySets();
                    propSets.PropertySets = new PropertySet[0];  // Set stops to empty array.
                    return propSets;
                }
                else
                {
                    JavaScriptSerializer deserializer = new JavaScriptSerializer();
                    var dobj = (Dictionary<string, Object>)deserializer.DeserializeObject(locationsStr);

                    // handle json syntax
                    string inputJsonType = "features"; // see contains feature set, sets to layer if type is different, it's optional anyway
                    // With no "type" property the input counts as a feature set; the type name is
                    // compared ignoring case.
                    if (dobj.ContainsKey("type"))
                    {
                        inputJsonType = (string)dobj["type"];
                    }
                    if (string.Compare("features", inputJsonType, true) == 0)
                    {
                        locations = (NAServerLocations) CreateLocations(dobj, tfAliases);
                    }
                    else if (string.Compare("layer", inputJsonType, true) == 0)
                    {
                        locations = GetLayerLocations(dobj);
                    }
                    else
                    {
                        // if type property found, but not one of the two valid types of inputs,
                        // throw an exception
                        throw new ArgumentException("Unrecognized json type.");
                    }
                    // The flag is copied only when the JSON has the property; its value must be a
                    // JSON boolean, or the cast throws.
                    if (applyDoNotLocateOnRestrictedElements)
                    {
                        // if we have a doNotLocateOnRestrictedElements property, we apply it.
                        bool doNotLocateOnRestrictedElements = false;
                        object doNotLocate = null;
                        if (dobj.TryGetValue("doNotLocateOnRestrictedElements", out doNotLocate))
                        {
                            doNotLocateOnRestrictedElements = (bool)doNotLocate;
                            locations.DoNotLocateOnRestrictedElements = doNotLocateOnRestrictedElements;
                            locations.DoNotLocateOnRestrictedElementsSpecified = true;
                        }
                    }
                }
            }
            return locations;            
        }

        /// <summary>
        /// Builds a data-layer location from JSON such as
        /// {"type":"layer","layerName":"Stops","where":"...","geometry":{...},"geometryType":"...","spatialRel":"..."}.
        /// Only layerName is required.
        /// </summary>
        private NAServerLocations GetLayerLocations(Dictionary<String, Object> inputObj)
        {            
            String layerName = null; // mandatory
            String where = null; // optional
            Geometry spatialFilter = null; // optional
            esriSpatialRelEnum spatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
            Object o = null;
            if (inputObj.TryGetValue("layerName", out o))
            {
                // The type name check accepts only string values; a number or other JSON value
                // leaves layerName null, which leads to the exception below.
                if (string.Compare(o.GetType().Name, "string", true) == 0)
                {
                    layerName = (string)o;
                }
            } 
            if (string.IsNullOrEmpty(layerName)) 
            {
                throw new ArgumentException("Missing or invalid layer name in Layer json.");
            }
            if (inputObj.TryGetValue("where", out o))
            {
                if (string.Compare(o.GetType().Name, "string", true) == 0)
                {
                    where = (string)o;
                }
            }
            if (inputObj.TryGetValue("geometry", out o))
            {              
                // GeomType is a utility class
                GeomType geomType = new GeomType(inputObj);
                // GeomType reads geometryType from the outer layer object, not from inside
                // geometry; envelopes are built with GetEnvelope, and other types with
                // GetGeometry.
                if (geomType.isEnvelope == true)
                {
                    spatialFilter = RestUtils.GetEnvelope (o as Dictionary <String, Object> , null);
                }
                else
                {
                    spatialFilter = RestUtils.GetGeometry(o as Dictionary<String, Object>, geomType.geomType, null);
                }
            }
            // The name is parsed case-sensitively; without it, the relation stays
            // esriSpatialRelIntersects.
            if (inputObj.TryGetValue("spatialRel", out o))
            {
                spatialRel = (esriSpatialRelEnum)Enum.Parse(typeof(esriSpatialRelEnum), (string)o);
            }
            NAServerDataLayer dataLayer = new NAServerDataLayer(); // NA Spatialfilter sub class
            dataLayer.DataLayerName = layerName;
            // A filter is attached only when there is a where clause or a geometry; spatialRel on
            // its own has no effect.
            if (!string.IsNullOrEmpty(where) || spatialFilter != null)
            {
                SpatialFilter spFilter = new SpatialFilter();
                if (spatialFilter != null)
                {
                    spFilter.FilterGeometry = spatialFilter as Geometry;              
                    spFilter.SpatialRel = spatialRel;
                }
                if (!string.IsNullOrEmpty(where))
                {
                    spFilter.WhereClause = where;
                }

                dataLayer.QueryFilter = spFilter;
            }
            return dataLayer;
        } 

        /// <summary>
        /// Turns one JSON feature into a property set: a "Shape" entry first when there is a
        /// geometry, then one entry per attribute in the order the dictionary lists them. At least
        /// one of geometry or attributes must exist.
        /// </summary>
        private PropertySet ToPropertySet(Dictionary<String, Object> locationFeature, List<String> timefieldAliases)
        {
            Object gObj = null;
            bool hasGeometry = locationFeature.TryGetValue("geometry", out gObj);
            Object attObj = null;
            bool hasAttributes = locationFeature.TryGetValue("attributes", out attObj);
            if (!hasGeometry && !hasAttributes)
            {
                throw new ArgumentException("invalid location feature (no geometry or attributes property found.)");
            }
            ArrayList propertyArray = new ArrayList();

            // If we have a geometry, create the shape property first, and nest
            // the construction of the geometry inside, guessing the geometry type
            // as far as necessary.
            if (hasGeometry)
            {
                esriGeometryType gType;
                Dictionary<string, object> shape = (Dictionary<string, object>)gObj;
                // The geometry type is guessed from the first key found, in this order: x for a
                // point, paths for a polyline, rings for a polygon, points for a multipoint.
                if (shape.ContainsKey("x"))
                {
                    gType = esriGeometryType.esriGeometryPoint;
                }
                else if (shape.ContainsKey("paths"))
                {
                    gType = esriGeometryType.esriGeometryPolyline;
                }
                else if (shape.ContainsKey("rings"))
                {
                    gType = esriGeometryType.esriGeometryPolygon;
                }
                else if (shape.ContainsKey("points"))
                {
                    gType = esriGeometryType.esriGeometryMultipoint;
                }
                else
                {
                    throw new ArgumentException("Unsupported geometry type for location.");
                }
                Geometry geom = RestUtils.GetGeometry(shape, gType, null);
                PropertySetProperty psGeom = new PropertySetProperty();
                psGeom.Key = "Shape";
                psGeom.Value = geom;
                propertyArray.Add (psGeom);
            }

            if (hasAttributes)
            {
                Dictionary<string, object> attObject = (Dictionary<string, object>)attObj;
                PropertySetProperty psProperty;
                foreach (KeyValuePair<string, Object> kvp in attObject)
                {                    
                    psProperty = new PropertySetProperty();                    
                    psProperty.Key = kvp.Key;
                    if (kvp.Value == null)
                    {                  
                        psProperty.Value = kvp.Value;            
                    }
                    else
                    {
                        // If its a time window value, and its a number, convert to DateTime
                        if (timefieldAliases != null && timefieldAliases.Contains(psProperty.Key))
                        {
                            // For an attribute named in the time-field alias list, a numeric value
                            // goes to RestUtils.ToDateTimeUTC, and text that is not a number stays
                            // unchanged.
                            try 
                            {
                                psProperty.Value = RestUtils.ToDateTimeUTC(Convert.ToDouble(kvp.Value, CultureInfo.InvariantCulture));
                            }
                            catch (Exception) // attribute not numeric, keep it as it comes in
                            {
                                psProperty.Value = kvp.Value;
                            }
                        }
                        // if we got decimal, the server will not accept it, apparently .Net serializer does not like it.                   
                        else if (kvp.Value.GetType().Name == "Decimal") 
                        {
                            // JavaScriptSerializer gives decimal for numbers with a fraction, so
                            // 1.5 arrives as decimal and is stored as the double 1.5.
                            psProperty.Value = Convert.ToDouble(kvp.Value, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            psProperty.Value = kvp.Value;
                        }
                    }
                    propertyArray.Add(psProperty);
                }
            }
            // Copies the ArrayList into the typed array the PropertySet needs, keeping the order.
            int current = 0;
            PropertySet retval = new PropertySet();
            retval.PropertyArray = new PropertySetProperty[propertyArray.Count];
            foreach (PropertySetProperty psProperty in propertyArray)
            {
                retval.PropertyArray[current++] = psProperty;
            }
            return retval;
        }

        /// <summary>
        /// Needs a "features" entry holding a JSON array; each element must be an object and gives
        /// one property set at the same index.
        /// </summary>
        private NAServerPropertySets CreateLocations(Dictionary<String, Object> inputObj, List<String> tfAliases)
        {
            object features = inputObj["features"];
            object [] featureList = features as object [];
            NAServerPropertySets psReturn = new NAServerPropertySets();
            psReturn.PropertySets = new PropertySet[featureList.GetLength(0)];
            int cnt = 0;
            foreach (object anObject in featureList)
            {
                psReturn.PropertySets[cnt++] = ToPropertySet((Dictionary<String, Object>)anObject, tfAliases);
            }
            return psReturn;
        }

        /// <summary>
        /// Example: "1,2;3,4;" gives two locations, X=1 Y=2 and X=3 Y=4, because empty segments are
        /// dropped.
        /// </summary>
        private NAServerPropertySets CreateLocationsFromSimpleSyntax(string stops)
        {
            string[] dataItem = stops.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            PropertySet[] retval = new PropertySet[dataItem.GetLength(0)];
            int idx = 0;
            foreach (String locString in dataItem)
            {
                string[] xy = locString.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Each segment needs at least two numbers; with only one, xy[1] throws, and any
                // numbers after the second are ignored.
                retval[idx++] = CreateLocation(xy[0], xy[1]);
            }
            NAServerPropertySets psNodes = new NAServerPropertySets();
            psNodes.PropertySets = retval;
            return psNodes;
        }

        private PropertySet CreateLocation(string x, string y)
        {           
            PropertySet ps = new PropertySet();
            ps.PropertyArray = CreateLocationProperty(x, y);                       
            return ps;
        }

        /// <summary>
        /// Builds exactly two properties, X and Y, parsed as doubles in the current culture.
        /// </summary>
        private PropertySetProperty[] CreateLocationProperty(string x, string y)
        {
            PropertySetProperty[] retval = new PropertySetProperty[2];
            retval[0] = new PropertySetProperty();
            retval[0].Key = "X";
            retval[0].Value = Double.Parse(x);

            retval[1] = new PropertySetProperty();
            retval[1].Key = "Y";
            retval[1].Value = Double.Parse(y);
            
            return retval;
        }

        /// <summary>
        /// Each JSON entry must name an attributeName and parameterName pair that already exists in
        /// solverParams.AttributeParameterValues; its "value" is then written to that entry.
        /// Unknown pairs throw.
        /// </summary>
        protected void SetAttributeParameterValues(NAServerSolverParams solverParams, String attParamValuesStr)
        {           
            JavaScriptSerializer deserializer = new JavaScriptSerializer();
            // The text must be a JSON array of objects, or the casts throw.
            object[] parmValues = (object[])deserializer.DeserializeObject(attParamValuesStr);
            
            Dictionary<string, NAAttributeParameterValue> parmDict = ToDictionary(solverParams.AttributeParameterValues);
            String parameterName = null;
            String attributeName = null;
            Object parameterValue = null;
            foreach (Object o in parmValues)
            {
                Dictionary<string, Object> val = (Dictionary<string, object>)o;
                Object tempO = null;
                if (val.TryGetValue("attributeName", out tempO))
                {
                    attributeName = tempO as string;            
                }
                if (string.IsNullOrEmpty(attributeName))
                {
                    throw new InvalidOperationException("The attribute parameter value doesn't have an attributeName property.");
                }
                if (val.TryGetValue("parameterName", out tempO))
                {
                    parameterName = tempO as string;
                }
                if (string.IsNullOrEmpty(parameterName))
                {
                    throw new InvalidOperationException("The attribute parameter value doesn't have a parameterName property.");
                }
                val.TryGetValue("value", out parameterValue);
                
                // The lookup key is "attribute:parameter", matched exactly, case included, as
                // built by ToDictionary.
                string key = attributeName + ":" + parameterName;
                NAAttributeParameterValue attParmVal = null;
                if (!parmDict.TryGetValue(key, out attParmVal))
                {
                    throw new InvalidOperationException(string.Format("The attribute name {0} or parameter name {1} is invalid.", attributeName, parameterName));
                }
                // A missing or null value is stored as null; anything else is stored as its
                // ToString text, so 5 becomes "5" and true becomes "True".
                if (parameterValue == null)
                {
                    attParmVal.Value = parameterValue;
                }
                else
                {
                    attParmVal.Value = (object)parameterValue.ToString(); // Value is expected to be of type string
                }
            }
        }

        /// <summary>
        /// Indexes the entries by "attributeName:parameterName"; two entries with the same pair
        /// make Add throw.
        /// </summary>
        private Dictionary<string, NAAttributeParameterValue> ToDictionary(NAAttributeParameterValue[] attParmValues)
        {
            Dictionary<string, NAAttributeParameterValue> retval = new Dictionary<string, NAAttributeParameterValue>(attParmValues.Length);
            foreach (NAAttributeParameterValue val in attParmValues)
            {
                retval.Add(val.AttributeName + ":" + val.ParameterName, val);
            }
            return retval;
        }

        /// <summary>
        /// Gathers the stop field names that take time-window values: for route parameters only,
        /// each Stops field map whose FieldName contains "TimeWindow" adds that name and all of its
        /// candidate names. Other parameter types give an empty list.
        /// </summary>
        public static List<String> getDateTypeAliases (NAServerSolverParams solverParams) 
        {
            List<String> aliases = new List<string>();

            if (solverParams != null && solverParams is NAServerRouteParams) 
            {
                NAServerRouteParams routeParams = solverParams as NAServerRouteParams;
                NAClassCandidateFieldMap[] NAClassCandidateFieldMaps = routeParams.NAClassCandidateFieldMaps;
                if (NAClassCandidateFieldMaps != null)
                {
                    foreach (NAClassCandidateFieldMap naFieldMap in NAClassCandidateFieldMaps)
                    {
                        if (string.Compare("Stops", naFieldMap.NAClassName, true) == 0)
                        {
                            NACandidateFieldMap[] fieldMaps = naFieldMap.CandidateFieldMaps;
                            if (fieldMaps != null)
                            {
                                foreach (NACandidateFieldMap fieldMap in fieldMaps)
                                {
                                    string fieldName = fieldMap.FieldName;
                                    // Contains is case-sensitive, so only the exact spelling
                                    // "TimeWindow" matches.
                                    if (fieldName.Contains("TimeWindow"))
                                    {
                                        aliases.Add(fieldName);
                                        aliases.AddRange(fieldMap.CandidateFieldNames);
                                    }
                                }                                
                            }
                        }
                    }
                }
            }
            return aliases;
        }

        /// <summary>
        /// Reads the geometryType text of a layer location: an envelope only sets isEnvelope, and
        /// any other name must be a defined esriGeometryType member.
        /// </summary>
        private class GeomType
        {
            public esriGeometryType geomType;
            public bool isEnvelope;
            public GeomType(Dictionary<string, object> inputObj)
            {
                Object o = null;
                if (!inputObj.TryGetValue("geometryType", out o))
                {
                    throw new ArgumentException("Missing json element: geometryType.");
                }

                string sGeomType = (string)o;
                // The envelope name is matched ignoring case, but other names must match the enum
                // member exactly, since IsDefined and Parse are both case-sensitive here.
                if (string.Compare(sGeomType, "esriGeometryEnvelope", true) == 0)
                {
                    isEnvelope = true;
                }
                if (!isEnvelope && !Enum.IsDefined(typeof(esriGeometryType), sGeomType))
                {
                    throw new ArgumentException(string.Format(RestUtils.GetString("Rest_InvalidGeometryTypeValue"), sGeomType));
                }
                if (!isEnvelope)
                {
                    this.geomType = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), sGeomType);
                }
            }
        }
    }
}
