/*
 * Handles a QueryRelation request between two JSON geometries. ProcessQueryParameter sends
 * geometry1, geometry2 and relation to setters that parse them into fields and add any problem to
 * the shared Errors list, and it passes every other name to the base class. The query does not run
 * while parameters are read: it runs the first time OutRelation is read with both geometries
 * parsed, and a result that is not null is cached in outResult. GetFormatter picks the HTML or
 * JSON formatter, which read Errors and OutRelation.
 */
namespace ESRI.ArcGIS.REST.GeometryServer
{
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System;
    using System.Web;

    /// <summary>
    /// Handles QueryRelation between geometry1 and geometry2 under the relation given in the
    /// request.
    /// </summary>
    internal class RelationGeometryRequestHandler : GeometryServerRequestHandler
    {
        /// <summary>
        /// Stays null until a query returns a result, so a read after a failed query runs the query
        /// again and adds another error.
        /// </summary>
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] outResult;
        /// <summary>
        /// Filled through JsonToGeometry's out parameter; they keep the enum's default value until
        /// the matching geometry parses.
        /// </summary>
        private esriGeometryType geomType_1;
        private esriGeometryType geomType_2;
        private esriSpatialRelationEnum rel;
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry geom1;
        private ESRI.ArcGIS.ADF.ArcGISServer.Geometry geom2;
        /// <summary>
        /// Starts as an empty string, so Geom1String and Geom2String never return null even when
        /// the parameter was never sent.
        /// </summary>
        private string geom1String = "";
        private string geom2String = "";


        public RelationGeometryRequestHandler(HttpContext context, string folder, string geometryServiceName)
            : base(context, folder, geometryServiceName)
        {
            base.OperationName = "QueryRelation";
        }

        protected sealed override ResponseFormatter GetFormatter()
        {
            string format;
            // Format is compared case-sensitively, so "JSON" or "Html" are not matched and fall
            // through to the invalid-format formatter below.
            if ((format = Format) != null)
            {
                if (format == "html")
                    return new RelationGeometryHtmlFormatter(this);
                if (format == "json")
                    return new RelationGeometryJsonFormatter(this);
            }
            // A missing or unknown format still yields the HTML formatter, carrying an
            // invalid-format exception instead of a normal page.
            return new RelationGeometryHtmlFormatter(this) { RestException = RequestHandlerUtils.GetInvalidFormatException() };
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
                return RestConfig.Help.GeometryService.QueryRelation;
            }
        }

        /// <summary>
        /// Returns the raw parameter text as received, including text that failed to parse.
        /// </summary>
        public string Geom1String
        {
            get
            {
                return geom1String;
            }
        }

        public string Geom2String
        {
            get
            {
                return geom2String;
            }
        }

        public esriSpatialRelationEnum Relation
        {
            get
            {
                return rel;
            }
        }

        public esriGeometryType GeometryType1
        {
            get
            {
                return geomType_1;
            }
        }

        public esriGeometryType GeometryType2
        {
            get
            {
                return geomType_2;
            }
        }

        public ESRI.ArcGIS.ADF.ArcGISServer.Geometry[] OutRelation
        {
            get
            {
                // The query runs only when both geometries parsed. rel is never checked here, so
                // if the relation parameter is absent, the enum's default value is used.
                if (outResult == null && geom1 != null && geom2 != null)
                {
                    try
                    {
                        // A new proxy is taken for each query and disposed when the call returns
                        // or throws.
                        using (GeometryServerProxy proxy = GetProxy())
                        {
                            outResult = proxy.QueryRelation(geom1, geom2, rel);
                        }
                    }
                    catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException exc)
                    {
                        // Matching-ETag exceptions pass through unchanged so a not-modified reply
                        // can be sent.
                        throw exc;
                    }
                    catch {
                        // Any other failure is recorded, and OutRelation returns null.
                        Errors.Add("Error during geometry operation");
                    }
                }
                return outResult;
            }
        }

        protected override void ProcessQueryParameter(string name, string value)
        {
            // Names are matched ignoring case, so "Geometry1" and "GEOMETRY1" both reach
            // SetGeometry1.
            if (string.Compare(name, "geometry1", true) == 0)
            {
                SetGeometry1(value);
            }
            else if (string.Compare(name, "geometry2", true) == 0)
            {
                SetGeometry2(value);
            }
            else if (string.Compare(name, "relation", true) == 0)
            {
                SetRelation(value);
            }
            else
            {
                // Any other name, such as f, goes to the base handler.
                base.ProcessQueryParameter(name, value);
            }
        }

        private void SetGeometry1(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty value records a not-specified error and leaves geom1 null, so
                // OutRelation will not run the query.
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometry1"));
            }
            else
            {
                // The text is kept before parsing, so it is set even when JsonToGeometry throws.
                geom1String = value;
                try
                {
                    // Each geometry's type is kept in its own field so the two inputs can be of
                    // different kinds.
                    geom1 = RestUtils.JsonToGeometry(value, out geomType_1);
                }
                catch (Exception exception)
                {
                    // Only the exception message is kept; geom1 stays null unless an earlier
                    // geometry1 value parsed, in which case that earlier geometry is still used.
                    Errors.Add(exception.Message);
                }
            }
        }

        private void SetGeometry2(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "geometry2"));
            }
            else
            {
                geom2String = value;
                try
                {
                    // Same steps as SetGeometry1, writing geom2 and geomType_2 instead.
                    geom2 = RestUtils.JsonToGeometry(value, out geomType_2);
                }
                catch (Exception exception)
                {
                    Errors.Add(exception.Message);
                }
            }
        }

        private void SetRelation(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // An empty relation records an error but leaves rel at its current value; the
                // query can still run later if both geometries parsed.
                Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "relation"));
            }
            else
            {
                try
                {
                    // Relation names are matched without regard to case. Each name is set to the
                    // enum value shown on its branch, and any name not listed gives an
                    // invalid-parameter error while leaving rel unchanged.
                    if (value.ToLower() == "contains")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelContains;
                    }
                    else if (value.ToLower() == "crosses")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelCrosses;
                    }
                    else if (value.ToLower() == "equals")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelIndeterminate;
                    }
                    else if (value.ToLower() == "disjoint")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelDisjoint;
                    }
                    else if (value.ToLower() == "intersect")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelIntersection;
                    }
                    else if (value.ToLower() == "identical")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelIdentical;
                    }
                    else if (value.ToLower() == "touches")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelTouches;
                    }
                    else if (value.ToLower() == "overlaps")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelOverlaps;
                    }
                    else if (value.ToLower() == "within")
                    {
                        rel = esriSpatialRelationEnum.esriSpatialRelWithin;
                    }
                    else
                    {
                        Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "relation"));
                    }
                }
                catch
                {
                    // ToLower cannot throw on a non-empty string, so this catch only guards
                    // against unexpected failures.
                    Errors.Add(string.Format(GetString("Rest_ParamInvalid"), "relation"));
                }
            }
        }
    }
}
