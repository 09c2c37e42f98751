/*
 * Serialises one network analysis layer as JSON: its name and type, the default solver parameters
 * for route, closest facility or service area layers, its network classes, and its network
 * dataset. Every member follows the JsonWriter comma convention: the first item in an object or
 * array is opened with a Write/Start variant, and each later item with an Append/StartAppend
 * variant that adds the separator first. Arrays of objects use a local "first" flag to choose
 * between the two. WriteAttributeParameterValues is static and internal, so other formatters can
 * write the same array.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;using System.Net;
namespace ESRI.ArcGIS.REST.NAServer
{
    class NAServerLayerJsonFormatter : JsonFormatter
    {
        /// <summary>
        /// Kept as the concrete NAServerLayerRequestHandler, which supplies LayerName, LayerType,
        /// DefaultSolverParams and Description.
        /// </summary>
        NAServerLayerRequestHandler handler;

        public NAServerLayerJsonFormatter(NAServerLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteJsonResponse()
        {
            using (JsonWriter json = GetJsonWriter())
            {
                // The static PrependString holds CurrentVersionString only while StartObject runs
                // and is cleared immediately afterwards, so the prefix applies to the opening of
                // the object alone.
                JsonWriter.PrependString = CurrentVersionString;
                json.StartObject();

                JsonWriter.PrependString = string.Empty;
                // layerName is the first property, so it uses WritePropertyIndented. Every later
                // sibling uses an Append variant.
                json.WritePropertyIndented("layerName", handler.LayerName);
                // Enum.GetName writes the member name as text, for example
                // "esriNAServerRouteLayer", rather than its number.
                json.AppendPropertyIndented("layerType", Enum.GetName(typeof(esriNAServerLayerType), handler.LayerType));

                // DefaultSolverParams is cast with "as" to the parameter type that matches
                // LayerType. Any other layer type gets no type-specific properties and goes
                // straight to the network classes.
                if (handler.LayerType == esriNAServerLayerType.esriNAServerRouteLayer)
                    AppendRouteLayerProperties(handler.DefaultSolverParams as NAServerRouteParams, json);
                else if (handler.LayerType == esriNAServerLayerType.esriNAServerClosestFacilityLayer)
                    AppendClosestFacilityLayerProperties(handler.DefaultSolverParams as NAServerClosestFacilityParams, json);
                else if (handler.LayerType == esriNAServerLayerType.esriNAServerServiceAreaLayer)
                    AppendServiceAreaLayerProperties(handler.DefaultSolverParams as NAServerServiceAreaParams, json);

                // The network classes and the network dataset follow the type-specific block for
                // every layer type, and the dataset is always last.
                AppendNetworkClasses(json);
                AppendNetworkDataset(json);

                json.EndObjectIndented();
            }
        }

        /// <summary>
        /// Writes route defaults. The part up to outputSpatialReference matches the closest
        /// facility writer, and the route-only sequencing, start time and time window settings
        /// follow.
        /// </summary>
        private void AppendRouteLayerProperties(NAServerRouteParams naParams, JsonWriter json)
        {
            json.AppendPropertyIndented("impedance", naParams.ImpedanceAttributeName);
            // The third argument is true for every list of names and false for the
            // hierarchyMaxValues, hierarchyNumTransitions and defaultBreaks arrays.
            json.AppendArrayProperty("restrictions", naParams.RestrictionAttributeNames, true);
            json.AppendPropertyIndented("snapTolerance", naParams.SnapTolerance);
            json.AppendPropertyIndented("maxSnapTolerance", naParams.MaxSnapTolerance);
            json.AppendPropertyIndented("snapToleranceUnits", Enum.GetName(typeof(esriUnits), naParams.SnapToleranceUnits));
            json.AppendPropertyIndented("ignoreInvalidLocations", naParams.IgnoreInvalidLocations);
            json.AppendPropertyIndented("restrictUTurns", Enum.GetName(typeof(esriNetworkForwardStarBacktrack), naParams.RestrictUTurns));
            json.AppendArrayProperty("accumulateAttributeNames", naParams.AccumulateAttributeNames, true);
            json.AppendPropertyIndented("useHierarchy", naParams.UseHierarchy);
            json.AppendPropertyIndented("hierarchyAttributeName", naParams.HierarchyAttributeName);
            json.AppendPropertyIndented("hierarchyLevelCount", naParams.HierarchyLevelCount);
            json.AppendArrayProperty("hierarchyMaxValues", naParams.HierarchyMaxValues, false);
            json.AppendArrayProperty("hierarchyNumTransitions", naParams.HierarchyNumTransitions, false);

            // attributeParameterValues reads handler.DefaultSolverParams, which is the same object
            // as naParams before the cast, and sits between the hierarchy fields and
            // outputSpatialReference.
            AppendAttributeParameterValues(json);

            json.AppendSpatialReferenceProperty("outputSpatialReference", naParams.OutputSpatialReference);

            json.AppendPropertyIndented("findBestSequence", naParams.FindBestSequence);
            json.AppendPropertyIndented("useStartTime", naParams.UseStartTime);
            json.AppendPropertyIndented("startTime", naParams.StartTime);
            json.AppendPropertyIndented("useTimeWindows", naParams.UseTimeWindows);
            json.AppendPropertyIndented("preserveFirstStop", naParams.PreserveFirstStop);
            json.AppendPropertyIndented("preserveLastStop", naParams.PreserveLastStop);
            json.AppendPropertyIndented("outputLineType", Enum.GetName(typeof(esriNAOutputLineType), naParams.OutputLines));
            json.AppendPropertyIndented("directionsLanguage", naParams.DirectionsLanguage);
            // The style names come from handler.Description.NetworkDirections, not from the solver
            // parameters.
            json.AppendArrayProperty("directionsStyleNames", handler.Description.NetworkDirections.AvailableStyleNames, true);
            json.AppendPropertyIndented("directionsLengthUnits", Enum.GetName(typeof(esriNetworkAttributeUnits), naParams.DirectionsLengthUnits));
            json.AppendPropertyIndented("directionsTimeAttribute", naParams.DirectionsTimeAttributeName);
        }

        /// <summary>
        /// Writes closest facility defaults. It repeats the route prefix, including the hierarchy
        /// fields, then adds the cutoff, facility count, travel direction and directions settings.
        /// </summary>
        private void AppendClosestFacilityLayerProperties(NAServerClosestFacilityParams naParams, JsonWriter json)
        {
            json.AppendPropertyIndented("impedance", naParams.ImpedanceAttributeName);
            json.AppendArrayProperty("restrictions", naParams.RestrictionAttributeNames, true);
            json.AppendPropertyIndented("snapTolerance", naParams.SnapTolerance);
            json.AppendPropertyIndented("maxSnapTolerance", naParams.MaxSnapTolerance);
            json.AppendPropertyIndented("snapToleranceUnits", Enum.GetName(typeof(esriUnits), naParams.SnapToleranceUnits));
            json.AppendPropertyIndented("ignoreInvalidLocations", naParams.IgnoreInvalidLocations);
            json.AppendPropertyIndented("restrictUTurns", Enum.GetName(typeof(esriNetworkForwardStarBacktrack), naParams.RestrictUTurns));
            json.AppendArrayProperty("accumulateAttributeNames", naParams.AccumulateAttributeNames, true);
            json.AppendPropertyIndented("useHierarchy", naParams.UseHierarchy);
            json.AppendPropertyIndented("hierarchyAttributeName", naParams.HierarchyAttributeName);
            json.AppendPropertyIndented("hierarchyLevelCount", naParams.HierarchyLevelCount);
            json.AppendArrayProperty("hierarchyMaxValues", naParams.HierarchyMaxValues, false);
            json.AppendArrayProperty("hierarchyNumTransitions", naParams.HierarchyNumTransitions, false);

            AppendAttributeParameterValues(json);

            json.AppendSpatialReferenceProperty("outputSpatialReference", naParams.OutputSpatialReference);

            // The JSON names differ from the source properties: DefaultCutoff becomes
            // defaultCutoffValue, and DefaultTargetFacilityCount becomes facilityCount.
            json.AppendPropertyIndented("defaultCutoffValue", naParams.DefaultCutoff);
            json.AppendPropertyIndented("facilityCount", naParams.DefaultTargetFacilityCount);
            json.AppendPropertyIndented("travelDirection", Enum.GetName(typeof(esriNATravelDirection), naParams.TravelDirection));
            json.AppendPropertyIndented("outputLineType", Enum.GetName(typeof(esriNAOutputLineType), naParams.OutputLines));
            json.AppendPropertyIndented("directionsLanguage", naParams.DirectionsLanguage);
            json.AppendArrayProperty("directionsStyleNames", handler.Description.NetworkDirections.AvailableStyleNames, true);
            json.AppendPropertyIndented("directionsLengthUnits", Enum.GetName(typeof(esriNetworkAttributeUnits), naParams.DirectionsLengthUnits));
            json.AppendPropertyIndented("directionsTimeAttribute", naParams.DirectionsTimeAttributeName);
        }

        /// <summary>
        /// Writes service area defaults. There are no hierarchy or directions fields; after the
        /// shared prefix come the break values and the polygon and line output options.
        /// </summary>
        private void AppendServiceAreaLayerProperties(NAServerServiceAreaParams naParams, JsonWriter json)
        {
            json.AppendPropertyIndented("impedance", naParams.ImpedanceAttributeName);
            json.AppendArrayProperty("restrictions", naParams.RestrictionAttributeNames, true);
            json.AppendPropertyIndented("snapTolerance", naParams.SnapTolerance);
            json.AppendPropertyIndented("maxSnapTolerance", naParams.MaxSnapTolerance);
            json.AppendPropertyIndented("snapToleranceUnits", Enum.GetName(typeof(esriUnits), naParams.SnapToleranceUnits));
            json.AppendPropertyIndented("ignoreInvalidLocations", naParams.IgnoreInvalidLocations);
            json.AppendPropertyIndented("restrictUTurns", Enum.GetName(typeof(esriNetworkForwardStarBacktrack), naParams.RestrictUTurns));
            json.AppendArrayProperty("accumulateAttributeNames", naParams.AccumulateAttributeNames, true);

            AppendAttributeParameterValues(json);

            json.AppendSpatialReferenceProperty("outputSpatialReference", naParams.OutputSpatialReference);

            json.AppendArrayProperty("defaultBreaks", naParams.DefaultBreaks, false);
            json.AppendPropertyIndented("splitPolygonsAtBreaks", naParams.SplitPolygonsAtBreaks);
            json.AppendPropertyIndented("mergeSimilarPolygonRanges", naParams.MergeSimilarPolygonRanges);
            json.AppendArrayProperty("excludeSourcesFromPolygons", naParams.ExcludeSourcesFromPolygons, true);
            json.AppendPropertyIndented("splitLinesAtBreaks", naParams.SplitLinesAtBreaks);
            json.AppendPropertyIndented("overlapLines", naParams.OverlapLines);
            json.AppendPropertyIndented("outputPolygons", Enum.GetName(typeof(esriNAOutputPolygonType), naParams.OutputPolygons));
            // This layer type uses the key "outputLines", while route and closest facility write
            // the same enum under "outputLineType".
            json.AppendPropertyIndented("outputLines", Enum.GetName(typeof(esriNAOutputLineType), naParams.OutputLines));
            json.AppendPropertyIndented("includeSourceInformationOnLines", naParams.IncludeSourceInformationOnLines);
            json.AppendPropertyIndented("overlapPolygons", naParams.OverlapPolygons);
            json.AppendPropertyIndented("trimOuterPolygon", naParams.TrimOuterPolygon);
            json.AppendPropertyIndented("trimPolygonDistance", naParams.TrimPolygonDistance);
            json.AppendPropertyIndented("trimPolygonDistanceUnits", Enum.GetName(typeof(esriUnits), naParams.TrimPolygonDistanceUnits));
            json.AppendPropertyIndented("travelDirection", Enum.GetName(typeof(esriNATravelDirection), naParams.TravelDirection));
        }

        /// <summary>
        /// The property key is written with StartAppend, so a separator comes before it. The array
        /// value is then written by the static helper.
        /// </summary>
        private void AppendAttributeParameterValues(JsonWriter json)
        {
            json.StartAppendPropertyIndented("attributeParameterValues");
            WriteAttributeParameterValues(json, handler.DefaultSolverParams.AttributeParameterValues);
        }

        /// <summary>
        /// Expects the writer to be positioned right after a property key, because it writes only
        /// the array value.
        /// </summary>
        internal static void WriteAttributeParameterValues(JsonWriter json, NAAttributeParameterValue[] attParamValues)
        {
            // With no values, an empty indented array is written and the object loop is skipped.
            if (attParamValues.Length == 0)
            {
                json.StartArrayIndented();
                json.EndArrayIndented();
                return;
            }

            // The first object is opened without a separator and each later one with one. Two
            // values therefore come out as {...},{...} inside the array.
            bool first = true;
            json.StartArray();
            foreach (NAAttributeParameterValue a in attParamValues)
            {
                if (first)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }

                // The flag is cleared after the opening call, so only the first element skips the
                // separator.
                first = false;
                json.WritePropertyIndented("attributeName", a.AttributeName);
                json.AppendPropertyIndented("parameterName", a.ParameterName);
                // Each object always has exactly the three members attributeName, parameterName
                // and value, in that order.
                json.AppendPropertyIndented("value", a.Value);
                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }

        /// <summary>
        /// networkDataset is a nested object. Its name is written first, followed by the
        /// networkAttributes and networkSources arrays.
        /// </summary>
        private void AppendNetworkDataset(JsonWriter json)
        {
            json.StartAppendPropertyIndented("networkDataset");
            json.StartObject();
            // name is the first member of the nested object, so it uses Write. The two helpers
            // that follow each start with StartAppend.
            json.WritePropertyIndented("name", handler.Description.Name);
            AppendNetworkAttributes(json);
            AppendNetworkSources(json);
            json.EndObjectIndented();
        }

        /// <summary>
        /// Writes one object per class candidate field map, each holding className and a nested
        /// "fields" array. The inner and outer arrays track separators with separate flags.
        /// </summary>
        private void AppendNetworkClasses(JsonWriter json)
        {
            json.StartAppendPropertyIndented("networkClasses");

            bool firstNaClass = true;
            json.StartArray();
            foreach (NAClassCandidateFieldMap naCCFM in handler.DefaultSolverParams.NAClassCandidateFieldMaps)
            {
                if (firstNaClass)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }

                json.WritePropertyIndented("className", naCCFM.NAClassName);
                json.StartAppendPropertyIndented("fields");
                json.StartArray();
                // Reset for each class, so every nested "fields" array begins without a separator.
                bool firstFM = true;
                foreach (NACandidateFieldMap fm in naCCFM.CandidateFieldMaps)
                {
                    if (firstFM)
                        json.StartObjectIndented();
                    else
                        json.StartAppendObjectIndented();

                    json.WritePropertyIndented("fieldName", fm.FieldName);
                    json.AppendPropertyIndented("defaultValue", fm.DefaultValue);
                    // candidateFields lists the field names that can supply this field, written
                    // with the same flag value as the other name lists.
                    json.AppendArrayProperty("candidateFields", fm.CandidateFieldNames, true);
                    json.EndObjectIndented();

                    firstFM = false;
                }
                json.EndArrayIndented();
                json.EndObjectIndented();
                // Cleared only after the whole class object, including its fields array, has been
                // closed.
                firstNaClass = false;
            }
            json.EndArrayIndented();
        }

        /// <summary>
        /// Writes one object per network attribute from handler.Description, giving its name, its
        /// enum-named data type, units and usage type, and its parameter names.
        /// </summary>
        private void AppendNetworkAttributes(JsonWriter json)
        {
            json.StartAppendPropertyIndented("networkAttributes");
            bool first = true;
            json.StartArray();
            foreach (NAServerNetworkAttribute a in handler.Description.NetworkAttributes)
            {
                if (first)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }

                first = false;

                json.WritePropertyIndented("name", a.Name);
                json.AppendPropertyIndented("dataType", Enum.GetName(typeof(esriNetworkAttributeDataType), a.DataType));
                json.AppendPropertyIndented("units", Enum.GetName(typeof(esriNetworkAttributeUnits), a.Units));
                json.AppendPropertyIndented("usageType", Enum.GetName(typeof(esriNetworkAttributeUsageType), a.UsageType));
                // The separator is added explicitly before WriteArrayProperty, so parameterNames
                // follows usageType as a further member of the same object.
                json.AddSeparator();
                json.WriteArrayProperty("parameterNames", a.ParameterNames, true);
                json.EndObjectIndented();
            }
            json.EndArrayIndented();
        }

        /// <summary>
        /// Writes one object per network source with its name, enum-named element and source types,
        /// and ID.
        /// </summary>
        private void AppendNetworkSources(JsonWriter json)
        {
            json.StartAppendPropertyIndented("networkSources");
            json.StartArray();
            bool first = true;

            foreach (NAServerNetworkSource ns in handler.Description.NetworkSources)
            {
                if (first)
                {
                    json.StartObjectIndented();
                }
                else
                {
                    json.StartAppendObjectIndented();
                }

                json.WritePropertyIndented("name", ns.Name);
                json.AppendPropertyIndented("elementType", Enum.GetName(typeof(esriNetworkElementType), ns.ElementType));
                json.AppendPropertyIndented("sourceType", Enum.GetName(typeof(esriNetworkSourceType), ns.SourceType));
                // id is written from ns.ID as it stands, with no Enum.GetName conversion, unlike
                // the two type fields above it.
                json.AppendPropertyIndented("id", ns.ID);
                json.EndObjectIndented();
                // The flag is cleared at the end of the loop body, so only the first source is
                // opened without a separator.
                first = false;
            }
            json.EndArrayIndented();
        }

    }
}
