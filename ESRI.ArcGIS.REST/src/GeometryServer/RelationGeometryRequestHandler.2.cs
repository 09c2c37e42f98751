/*
 * Handles the geometry service Relation request. Query parameters sr, geometries1, geometries2,
 * relation and relationparam are parsed into fields, and problems are recorded in Errors instead
 * of being thrown. The service call happens lazily, the first time OutRelation is read with both
 * geometry sets and a spatial reference present. GetFormatter returns the HTML or JSON formatter
 * for the requested format. The constructor builds a map from relation values to display labels,
 * and SetInRelation accepts only relations that are keys of that map.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    #region Namespace Imports

    using ESRI.ArcGIS.ADF.ArcGISServer;
    using Connection = ESRI.ArcGIS.ADF.Connection;
    using System;
    using System.Web;
    using System.Collections;
    #endregion Namespace Imports

    #region Relation Request Handler Class
    internal class RelationGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// Stays null until the sr parameter parses; OutRelation does not run without it.
        /// </summary>
        private SpatialReference sr = null;
        private Geometry[] inGeometry1 = null;
        private Geometry[] inGeometry2 = null;

        /// <summary>
        /// The raw parameter strings are kept even when invalid so formatters can echo them back.
        /// </summary>
        private string inSRString = "";
        private string inGeometry1String = "";
        private string inGeometry2String = "";

        private esriGeometryType? geom1Type = null;
        private esriGeometryType? geom2Type = null;

        /// <summary>
        /// Null when the relation parameter is missing or does not match a supported name.
        /// </summary>
        private esriGeometryRelationEnum? inGeometryRelation = null;
        private string inGeometryRelationString = "";
        private string inGeometryRelationString1 = "";
        private string inRelationParamString = "";

        /// <summary>
        /// Cached service result; null until a successful call.
        /// </summary>
        private RelationResult[] outRelation = null;
        /// <summary>
        /// Keyed by esriGeometryRelationEnum, with display labels as values.
        /// </summary>
        private Hashtable rels;

        public RelationGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            OperationName = "Relation";
            rels = new Hashtable();
            // Every enum value is visited; one without a case in the switch gets no entry and so
            // can never be chosen by SetInRelation.
            foreach (esriGeometryRelationEnum re in  Enum.GetValues(typeof(esriGeometryRelationEnum)))
            {
                switch (re)
                {
                    case esriGeometryRelationEnum.esriGeometryRelationCross:
                        rels[re] = "Cross";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationDisjoint:
                        rels[re] = "Disjoint";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationIn:
                        rels[re] = "In";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationInteriorIntersection:
                        rels[re] = "Interior Intersection";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationIntersection:
                        rels[re] = "Intersection";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationLineCoincidence:
                        rels[re] = "Line Coincidence";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationLineTouch:
                        rels[re] = "Line Touch";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationOverlap:
                        rels[re] = "Overlap";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationPointTouch:
                        rels[re] = "Point Touch";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationTouch:
                        rels[re] = "Relation Touch";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationWithin:
                        rels[re] = "Within";
                        break;
                    case esriGeometryRelationEnum.esriGeometryRelationRelation:
                        rels[re] = "Relation Relation";
                        break;
                }
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            switch (Format)
            {
                case "html":
                    return new RelationGeometryHtmlFormatter(this);
                case "json":
                    return new RelationGeometryJsonFormatter(this);
                default:
                    // An unrecognized format still gets the HTML formatter, carrying the
                    // invalid-format exception as its RestException.
                    return new RelationGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
            }
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            // Dynamic because the response depends entirely on the query parameters.
            get { return ResponseCacheMode.DYNAMIC; }
        }

        public override string HelpPage
        {
            get { return this.RestConfig.Help.GeometryService.Relation; }
        }

        public Hashtable SupportedRelations
        {
            get { return rels; }
        }

        public string SpatialReferenceString
        {
            get { return inSRString; }
        }

        public string InGeometry1String
        {
            get { return inGeometry1String; }
        }

        public string InGeometry2String
        {
            get { return inGeometry2String; }
        }

        public esriGeometryType? Geometry1Type
        {
            get { return geom1Type; }
        }

        public esriGeometryType? Geometry2Type
        {
            get { return geom2Type; }
        }

        public esriGeometryRelationEnum? InGeometryRelation
        {
            get { return inGeometryRelation; }
        }

        public string InGeometryRelationString
        {
            get { return inGeometryRelationString; }
        }

        public string InGeometryRelationString1
        {
            get { return inGeometryRelationString1; }
        }

        public string InRelationParamString
        {
            get { return inRelationParamString; }
        }
        
        public RelationResult[] OutRelation
        {
            get
            {
                // Missing geometries or SR simply yield null, since their errors were already
                // added while parsing; a failed call leaves outRelation null, so a later read
                // repeats the attempt.
                if (outRelation == null &&
                    inGeometry1 != null && inGeometry2 != null &&
                    sr != null)
                {
                    // relationparam is required only for the Relation relation type.
                    if (inGeometryRelation == esriGeometryRelationEnum.esriGeometryRelationRelation && string.IsNullOrEmpty(inRelationParamString))
                    {
                        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "relationparam"));
                        return outRelation;
                    }

                    try
                    {
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            // If relation was missing or invalid, inGeometryRelation.Value throws
                            // inside this try and is reported through the generic relation error
                            // below.
                            outRelation = proxy.Relation(sr, inGeometry1, inGeometry2, inGeometryRelation.Value, inGeometryRelation == esriGeometryRelationEnum.esriGeometryRelationRelation ? inRelationParamString : "");
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException ex)
                    {
                        // Matching ETag can be handled by outter handler.
                        throw ex;
                    }
                    catch
                    {
                        // The underlying exception detail is dropped; only the localized message
                        // is added.
                        Errors.Add(GetString("Rest_RelationGeomError"));
                    }
                }
                return outRelation;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Only "sr" is matched ignoring case; the other names must match exactly, so "SR" is
            // handled here but "Geometries1" goes to the base class.
            if (String.Compare(name, "sr", true) == 0)
            {
                SetSpatialReference(value);
            }
            else if (name == "geometries1")
            {
                // Fills the type, raw string and parsed array for the first geometry set through
                // the out parameters.
                SetInGeometries(value, "geometries1", out geom1Type, out inGeometry1String, out inGeometry1);
            }
            else if (name == "geometries2")
            {
                SetInGeometries(value, "geometries2", out geom2Type, out inGeometry2String, out inGeometry2);
            }
            else if (name == "relation")
            {
                inGeometryRelation = SetInRelation(value);
            }
            else if (name == "relationparam")
            {
                SetInRelationParam(value);
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        /// <summary>
        /// geomType defaults to point and the raw value is stored before any check, so the echo
        /// string is set even for empty input; an empty value adds a not-specified error and leaves
        /// inGeom null.
        /// </summary>
        private void SetInGeometries(string value, string qs,
            out esriGeometryType? geomType, out string inGeomString, out Geometry[] inGeom)
        {
            geomType = esriGeometryType.esriGeometryPoint;
            inGeom = null;
            inGeomString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), qs));
                return;
            }
            try
            {
                inGeom = RestUtils.JsonToGeometries2(value, true, out geomType);
            }
            catch (Exception ex)
            {
                // A parse failure adds the exception message, and inGeom keeps the null set above.
                Errors.Add(ex.Message);
            }
        }

        /// <summary>
        /// Matches against enum member names, ignoring case, not against the display labels:
        /// "esriGeometryRelationWithin" or "ESRIGEOMETRYRELATIONWITHIN" selects Within, but
        /// "Within" is rejected as invalid.
        /// </summary>
        private esriGeometryRelationEnum? SetInRelation(string s)
        {
            inGeometryRelationString = s;
            if (string.IsNullOrEmpty(inGeometryRelationString))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "relation"));
                return null;
            }
            foreach (esriGeometryRelationEnum r in SupportedRelations.Keys)
            {
                string name = Enum.GetName(typeof(esriGeometryRelationEnum), r);
                if (string.Compare(inGeometryRelationString, name, true) == 0)
                {
                    return r;
                }
            }

            Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "relation"));
            return null;
        }

        private void SetSpatialReference(string value)
        {
            inSRString = value;
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "sr"));
                return;
            }
            try
            {
                int wkid;
                // A whole number is taken as a WKID, e.g. "4326"; anything else, such as
                // {"wkid":4326}, is parsed as spatial reference JSON.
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
                // On failure sr keeps whatever value it held before.
                Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "sr"));
            }
        }

        private void SetInRelationParam(string value)
        {
            // Stored without checks; OutRelation checks it only when the relation is Relation.
            inRelationParamString = value;
         }
    }
    #endregion Relation Request Handler Class
}
