/*
 * Renders the HTML page for one network analysis layer, drawing every value from the request
 * handler passed to the constructor. WriteBody writes the layer type and then the solver defaults
 * for a route, closest facility or service area layer. It follows with nested lists of candidate
 * field maps per class and the network dataset's attributes and sources, and ends with the
 * supported solve operation. All output goes through the base class's sequential Write helpers, so
 * the order of calls here is the order of the page. Header, Title and WriteBreadcrumbs supply the
 * page chrome around the body.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.NAServer
{
    /// <summary>
    /// Custom NAServerLayerHtmlFormatter class implementation which overrides the predefined methods for generating the HTML response of this resource.
    /// </summary>
    internal class NAServerLayerHtmlFormatter : HtmlFormatter
    {
        #region Private Members

        /// <summary>
        /// Kept with its concrete type so the overrides can read layer-specific members such as
        /// LayerType, DefaultSolverParams and Description, which the base class does not expose
        /// through this reference.
        /// </summary>
        NAServerLayerRequestHandler handler;

        #endregion // Private Members

        #region Constructors

        public NAServerLayerHtmlFormatter(NAServerLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        #endregion // Constructors

        #region Overrides

        protected override string Header
        {
            // The localized format string receives the layer name as its {0} argument.
            get { return string.Format(GetString("Rest_NetworkLayerLabel"), handler.LayerName); }
        }

        protected override string Title
        {
            // For a layer named "Route" on a service named "Network", the title reads "Route -
            // Network".
            get { return handler.LayerName + " - " + handler.NAServiceName; }
        }

        protected override void WriteBody()
        {
            // The layer type is shown as its enum member name; Enum.GetName returns null for a
            // value that is not a defined member.
            WritePropertyLoc("Rest_LayerType", Enum.GetName(typeof(esriNAServerLayerType), handler.LayerType));
            // Each case casts DefaultSolverParams with "as" to the subclass matching LayerType, so
            // the two must agree or the layer-specific writer receives null. Any other layer type
            // writes no solver section here, but WriteOperations throws NotSupportedException for
            // it at the end of the body.
            switch (handler.LayerType)
            {
                case esriNAServerLayerType.esriNASLTRoute:
                    WriteRouteLayerProperties(handler.DefaultSolverParams as NAServerRouteParams);
                    break;
                case esriNAServerLayerType.esriNASLTClosestFacility:
                    WriteClosestFacilityLayerProperties(handler.DefaultSolverParams as NAServerClosestFacilityParams);
                    break;
                case esriNAServerLayerType.esriNASLTServiceArea:
                    WriteServiceAreaLayerProperties(handler.DefaultSolverParams as NAServerServiceAreaParams);
                    break;
            }

            Write("<b>");
            Write(GetString("Rest_NetworkClassesLabel"));
            WriteLine("</b>");
            WriteLine("<ul>");
            // Builds a two-level list: one outer item per network analysis class and one inner
            // item per candidate field map of that class.
            foreach (NAClassCandidateFieldMap fieldMap in handler.DefaultSolverParams.NAClassCandidateFieldMaps)
            {
                WriteLine("<li>");
                WriteLine(string.Format(GetString("Rest_ClassNameValue"), fieldMap.NAClassName));
                WriteLine("<ul>");
                foreach (NACandidateFieldMap candFieldMap in fieldMap.CandidateFieldMaps)
                {
                    Write("<li>");
                    WriteLine(string.Format(GetString("Rest_FieldNameValue"), candFieldMap.FieldName));
                    WriteLine("<i>");
                    WriteLine("<ul>");

                    // The default value passes through FormatValue, so a null value or an XML node
                    // array shows as an empty string.
                    WriteBreakingLine(string.Format(GetString("Rest_DefaultValueValue"), FormatValue(candFieldMap.DefaultValue)));

                    WriteLine(GetString("Rest_CandidateFieldsLabel"));
                    // The flag starts true so the first name gets no leading separator, and it is
                    // cleared after each name so every later one is preceded by ", ". For ["A",
                    // "B", "C"] the output is "A, B, C". A null array leaves only the label.
                    bool needDelimiter = true;
                    if (candFieldMap.CandidateFieldNames != null)
                    {
                        foreach (string s in candFieldMap.CandidateFieldNames)
                        {
                            if (!needDelimiter)
                                Write(", ");
                            Write(s);
                            needDelimiter = false;
                        }
                    }

                    WriteLine("</ul>");
                    WriteLine("</i>");
                }
                WriteLine("</ul>");

                WriteLine("</li>");
            }
            WriteLine("</ul>");

            // The dataset name is followed by one outer list holding two items, the network
            // attributes first and the network sources second.
            WritePropertyLoc("Rest_NetworkDataset", handler.Description.Name);

            WriteLine("<ul>");
            WriteLine("<li>");
            WritePropertyNoBrLoc("Rest_NetworkAttributes", "");
            WriteLine("<ul>");
            foreach (NAServerNetworkAttribute attr in handler.Description.NetworkAttributes)
            {
                Write("<li>");
                WriteLine(string.Format("<b>{0}</b>", attr.Name));
                WriteLine("<i>");
                WriteLine("<ul>");

                // Usage type, units and data type are each shown as enum member names inside the
                // attribute's italic sub-list.
                WriteBreakingLine(string.Format(GetString("Rest_UsageTypeValue"),
                    Enum.GetName(typeof(esriNetworkAttributeUsageType), attr.UsageType)));
                WriteBreakingLine(string.Format(GetString("Rest_UnitsValue"),
                    Enum.GetName(typeof(esriNetworkAttributeUnits), attr.Units)));
                WriteBreakingLine(string.Format(GetString("Rest_DataTypeValue"),
                    Enum.GetName(typeof(esriNetworkAttributeDataType), attr.DataType)));

                WriteLine(GetString("Rest_ParameterNamesLabel"));
                // Same separator pattern as the candidate field names: the first parameter name is
                // bare, later ones get ", " before them, and a null array writes nothing after the
                // label.
                bool needDelimiter = true;
                if (attr.ParameterNames != null)
                {
                    foreach (string s in attr.ParameterNames)
                    {
                        if (!needDelimiter)
                            Write(", ");
                        Write(s);
                        needDelimiter = false;
                    }
                }

                WriteLine("</ul>");
                WriteLine("</i>");
                WriteLine("</li>");
            }
            WriteLine("</ul>");
            WriteLine("</li>");

            WriteLine("<li>");
            WritePropertyNoBrLoc("Rest_NetworkSources", "");
            WriteLine("<ul>");
            // Each source is listed by name with its element type, source type and numeric ID.
            foreach (NAServerNetworkSource source in handler.Description.NetworkSources)
            {
                Write("<li>");
                WriteLine(string.Format("<b>{0}</b>", source.Name));
                WriteLine("<i>");
                WriteLine("<ul>");

                WriteBreakingLine(string.Format(GetString("Rest_ElementTypeValue"),
                    Enum.GetName(typeof(esriNetworkElementType), source.ElementType)));
                WriteBreakingLine(string.Format(GetString("Rest_SourceTypeValue"),
                    Enum.GetName(typeof(esriNetworkSourceType), source.SourceType)));
                WriteBreakingLine(string.Format(GetString("Rest_ID_Value"), source.ID.ToString()));

                WriteLine("</ul>");
                WriteLine("</i>");
                WriteLine("</li>");
            }
            WriteLine("</ul>");
            WriteLine("</li>");
            WriteLine("</ul>");

            // The operations section comes last so it follows all layer and dataset properties on
            // the page.
            WriteOperations();
        }

        #endregion // Overrides

        #region Write Layer Properties

        /// <summary>
        /// Writes the route solver defaults in a fixed order. Booleans are lowercased, so True
        /// appears as "true". Enum values appear as member names.
        /// </summary>
        private void WriteRouteLayerProperties(NAServerRouteParams naParams)
        {
            WritePropertyLoc("Rest_Impedance", naParams.ImpedanceAttributeName);
            WriteArrayPropertyLoc("Rest_Restrictions", naParams.RestrictionAttributeNames);
            WriteArrayPropertyLoc("Rest_AccumulateAttrNames", naParams.AccumulateAttributeNames);
            WriteAttributeParamValues(naParams.AttributeParameterValues);
            WritePropertyLoc("Rest_UseHierarchy", naParams.UseHierarchy.ToString().ToLower());
            WritePropertyLoc("Rest_HierarchyAttrName", naParams.HierarchyAttributeName);
            WritePropertyLoc("Rest_HierarchyLevelCount", naParams.HierarchyLevelCount.ToString());
            WriteArrayPropertyLoc("Rest_HierarchyMaxValues", naParams.HierarchyMaxValues);
            WriteArrayPropertyLoc("Rest_HierarchyNumTransitions", naParams.HierarchyNumTransitions);
            WritePropertyLoc("Rest_SnapTolerance", naParams.SnapTolerance.ToString());
            WritePropertyLoc("Rest_MaxSnapTolerance", naParams.MaxSnapTolerance.ToString());
            WritePropertyLoc("Rest_SnapToleranceUnits",
                Enum.GetName(typeof(esriUnits), naParams.SnapToleranceUnits));
            WritePropertyLoc("Rest_IgnoreInvalidLocations", naParams.IgnoreInvalidLocations.ToString().ToLower());
            WritePropertyLoc("Rest_RestrictUTurns", Enum.GetName(typeof(esriNetworkForwardStarBacktrack), naParams.RestrictUTurns));
            WritePropertyLoc("Rest_OutputSpatialReference",
                SpatialReferenceToString(naParams.OutputSpatialReference));
            WritePropertyLoc("Rest_FindBestSequence", naParams.FindBestSequence.ToString().ToLower());
            WritePropertyLoc("Rest_UseStartTime", naParams.UseStartTime.ToString().ToLower());
            // The start time is shown through DateTimeToString, while UseStartTime above indicates
            // whether that time is applied.
            WritePropertyLoc("Rest_StartTime", DateTimeToString(naParams.StartTime));
            WritePropertyLoc("Rest_UseTimeWindows", naParams.UseTimeWindows.ToString().ToLower());
            WritePropertyLoc("Rest_PreserveFirstStop", naParams.PreserveFirstStop.ToString().ToLower());
            WritePropertyLoc("Rest_PreserveLastStop", naParams.PreserveLastStop.ToString().ToLower());
            // A straight output line type is reported as esriNAOutputLineNone, and every other
            // value is reported as is. For example, esriNAOutputLineStraight is written as
            // "esriNAOutputLineNone".
            WritePropertyLoc("Rest_OutputLineType",
                Enum.GetName(typeof(esriNAOutputLineType),
                             naParams.OutputLines == esriNAOutputLineType.esriNAOutputLineStraight
                                 ? esriNAOutputLineType.esriNAOutputLineNone
                                 : naParams.OutputLines));
            WritePropertyLoc("Rest_DirectionsLanguage", naParams.DirectionsLanguage);
            // Direction style names come from the service's network description rather than from
            // the solver parameters, so they are the same for any layer of the service.
            WriteArrayPropertyLoc("Rest_DirectionStyleName", handler.Description.NetworkDirections.AvailableStyleNames);
            WritePropertyLoc("Rest_DirectionsLengthUnits",
                Enum.GetName(typeof(esriNetworkAttributeUnits), naParams.DirectionsLengthUnits));
            WritePropertyLoc("Rest_DirectionsTimeAttribute", naParams.DirectionsTimeAttributeName);
        }

        /// <summary>
        /// The label is written even when the array is null or empty. The nested list appears only
        /// when there is at least one value, and each value yields an item with attribute name,
        /// parameter name and value.
        /// </summary>
        private void WriteAttributeParamValues(NAAttributeParameterValue[] values)
        {
            WritePropertyLoc("Rest_AttributeParamValues", "");
            if (values != null && values.Length > 0)
            {
                WriteLine("<ul>");
                foreach (NAAttributeParameterValue val in values)
                {
                    WriteLine("<li>");
                    WritePropertyNoBrLoc("Rest_AttributeName", val.AttributeName);
                    WritePropertyNoBrLoc("Rest_ParameterName", val.ParameterName);
                    // A null parameter value is written as an empty string instead of calling
                    // ToString on it.
                    WritePropertyNoBrLoc("Rest_ParameterValue", val.Value == null ? "" : val.Value.ToString());
                    WriteLine("</li>");
                }
                WriteLine("</ul>");
            }
        }

        /// <summary>
        /// Writes the closest facility defaults. The first block matches the route writer; the
        /// route-specific sequencing and timing settings are replaced by cutoff, target facility
        /// count and travel direction.
        /// </summary>
        private void WriteClosestFacilityLayerProperties(NAServerClosestFacilityParams naParams)
        {
            WritePropertyLoc("Rest_Impedance", naParams.ImpedanceAttributeName);
            WriteArrayPropertyLoc("Rest_Restrictions", naParams.RestrictionAttributeNames);
            WriteArrayPropertyLoc("Rest_AccumulateAttrNames", naParams.AccumulateAttributeNames);
            WriteAttributeParamValues(naParams.AttributeParameterValues);
            WritePropertyLoc("Rest_UseHierarchy", naParams.UseHierarchy.ToString().ToLower());
            WritePropertyLoc("Rest_HierarchyAttrName", naParams.HierarchyAttributeName);
            WritePropertyLoc("Rest_HierarchyLevelCount", naParams.HierarchyLevelCount.ToString());
            WriteArrayPropertyLoc("Rest_HierarchyMaxValues", naParams.HierarchyMaxValues);
            WriteArrayPropertyLoc("Rest_HierarchyNumTransitions", naParams.HierarchyNumTransitions);
            WritePropertyLoc("Rest_SnapTolerance", naParams.SnapTolerance.ToString());
            WritePropertyLoc("Rest_MaxSnapTolerance", naParams.MaxSnapTolerance.ToString());
            WritePropertyLoc("Rest_SnapToleranceUnits",
                Enum.GetName(typeof(esriUnits), naParams.SnapToleranceUnits));
            WritePropertyLoc("Rest_IgnoreInvalidLocations", naParams.IgnoreInvalidLocations.ToString().ToLower());
            WritePropertyLoc("Rest_RestrictUTurns", Enum.GetName(typeof(esriNetworkForwardStarBacktrack), naParams.RestrictUTurns));
            WritePropertyLoc("Rest_OutputSpatialReference", SpatialReferenceToString(naParams.OutputSpatialReference));
            // The cutoff goes through FormatValue, so a missing cutoff or one held as XML nodes is
            // shown blank.
            WritePropertyLoc("Rest_DefaultCutoffValue", FormatValue(naParams.DefaultCutoff));
            // DefaultTargetFacilityCount is written as its plain numeric text, for example "1".
            WritePropertyLoc("Rest_FacilityCount", naParams.DefaultTargetFacilityCount.ToString());
            WritePropertyLoc("Rest_TravelDirection", Enum.GetName(typeof(esriNATravelDirection), naParams.TravelDirection));
            // Same mapping as for routes: straight lines are reported as none.
            WritePropertyLoc("Rest_OutputLineType",
                Enum.GetName(typeof(esriNAOutputLineType),
                             naParams.OutputLines == esriNAOutputLineType.esriNAOutputLineStraight
                                 ? esriNAOutputLineType.esriNAOutputLineNone
                                 : naParams.OutputLines));
            WritePropertyLoc("Rest_DirectionsLanguage", naParams.DirectionsLanguage);
            WriteArrayPropertyLoc("Rest_DirectionStyleName", handler.Description.NetworkDirections.AvailableStyleNames);
            WritePropertyLoc("Rest_DirectionsLengthUnits",
                Enum.GetName(typeof(esriNetworkAttributeUnits), naParams.DirectionsLengthUnits));
            WritePropertyLoc("Rest_DirectionsTimeAttribute", naParams.DirectionsTimeAttributeName);
        }

        /// <summary>
        /// Writes the service area defaults. No hierarchy or directions settings are written; the
        /// output adds breaks, polygon generation and line generation options.
        /// </summary>
        private void WriteServiceAreaLayerProperties(NAServerServiceAreaParams naParams)
        {
            WritePropertyLoc("Rest_Impedance", naParams.ImpedanceAttributeName);
            WriteArrayPropertyLoc("Rest_Restrictions", naParams.RestrictionAttributeNames);
            WriteArrayPropertyLoc("Rest_AccumulateAttrNames", naParams.AccumulateAttributeNames);
            WriteAttributeParamValues(naParams.AttributeParameterValues);
            WritePropertyLoc("Rest_SnapTolerance", naParams.SnapTolerance.ToString());
            WritePropertyLoc("Rest_MaxSnapTolerance", naParams.MaxSnapTolerance.ToString());
            WritePropertyLoc("Rest_SnapToleranceUnits",
                Enum.GetName(typeof(esriUnits), naParams.SnapToleranceUnits));
            WritePropertyLoc("Rest_IgnoreInvalidLocations", naParams.IgnoreInvalidLocations.ToString().ToLower());
            WritePropertyLoc("Rest_RestrictUTurns", Enum.GetName(typeof(esriNetworkForwardStarBacktrack), naParams.RestrictUTurns));
            WritePropertyLoc("Rest_OutputSpatialReference", SpatialReferenceToString(naParams.OutputSpatialReference));
            // The default break values are joined into one comma-separated string by
            // RestUtils.DoublesToCSV.
            WritePropertyLoc("Rest_DefaultBreaks", RestUtils.DoublesToCSV(naParams.DefaultBreaks));
            WritePropertyLoc("Rest_TravelDirection", Enum.GetName(typeof(esriNATravelDirection), naParams.TravelDirection));
            WritePropertyLoc("Rest_OutputPolygons", Enum.GetName(typeof(esriNAOutputPolygonType), naParams.OutputPolygons));
            WritePropertyLoc("Rest_SplitPolygonsAtBreaks", naParams.SplitPolygonsAtBreaks.ToString().ToLower());
            WritePropertyLoc("Rest_OverlapPolygons", naParams.OverlapPolygons.ToString().ToLower());
            WritePropertyLoc("Rest_MergeSimilarPolygonRanges", naParams.MergeSimilarPolygonRanges.ToString().ToLower());
            // TrimOuterPolygon is written under the plural label key Rest_TrimOuterPolygons,
            // lowercased like the other booleans.
            WritePropertyLoc("Rest_TrimOuterPolygons", naParams.TrimOuterPolygon.ToString().ToLower());
            WritePropertyLoc("Rest_TrimPolygonDistance", naParams.TrimPolygonDistance.ToString());
            WritePropertyLoc("Rest_TrimPolygonDistanceUnits",
                Enum.GetName(typeof(esriUnits), naParams.TrimPolygonDistanceUnits));
            WriteArrayPropertyLoc("Rest_ExcludeSourcesFromPolygons", naParams.ExcludeSourcesFromPolygons);
            // Unlike the route and closest facility writers, the output line type is written
            // without mapping straight lines to none.
            WritePropertyLoc("Rest_OutputLines", Enum.GetName(typeof(esriNAOutputLineType), naParams.OutputLines));
            WritePropertyLoc("Rest_SplitLinesAtBreaks", naParams.SplitLinesAtBreaks.ToString().ToLower());
            WritePropertyLoc("Rest_IncludeSourceInfoOnLines", naParams.IncludeSourceInformationOnLines.ToString().ToLower());
            WritePropertyLoc("Rest_OverlapLines", naParams.OverlapLines.ToString().ToLower());
        }

        #endregion

        /// <summary>
        /// Turns an arbitrary default value into display text. Null becomes "", and an XmlNode
        /// array also becomes "" rather than its type name. Anything else uses ToString, so a
        /// double 5.0 becomes "5" under the current culture.
        /// </summary>
        private string FormatValue(object o)
        {
            if (o == null)
                return "";
            if (o is System.Xml.XmlNode[])
                return "";
            return o.ToString();
        }

        protected override void WriteBreadcrumbs()
        {
            // Breadcrumb rendering for this layer is delegated to BreadcrumbWriter with the
            // handler.
            BreadcrumbWriter.WriteNAServerLayerBreadcrumbs(handler);
        }

        /// <summary>
        /// Maps the layer type to one operation name and the resource key of its label, then passes
        /// that single pair to the base class's operations list. For example, a route layer yields
        /// ("solve", label for Rest_SolveRoute). An unrecognized type throws NotSupportedException
        /// before anything is written for this section.
        /// </summary>
        private void WriteOperations()
        {
            string op = null;
            string opNameKey = null;

            switch (handler.LayerType)
            {
                case esriNAServerLayerType.esriNASLTRoute:
                    op = "solve";
                    opNameKey = "Rest_SolveRoute";
                    break;
                case esriNAServerLayerType.esriNASLTClosestFacility:
                    op = "solveClosestFacility";
                    opNameKey = "Rest_SolveClosestFacility";
                    break;
                case esriNAServerLayerType.esriNASLTServiceArea:
                    op = "solveServiceArea";
                    opNameKey = "Rest_SolveServiceArea";
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unrecognized layer type {0}", handler.LayerType.ToString()));
            }

            if (!string.IsNullOrEmpty(op))
            {
                List<Pair> list = new List<Pair>();
                // The pair holds the operation name as its first element and the localized label
                // as its second.
                list.Add(new Pair(op, GetString(opNameKey)));
                WriteSupportedOperations(list);
            }
        }
    }
}
