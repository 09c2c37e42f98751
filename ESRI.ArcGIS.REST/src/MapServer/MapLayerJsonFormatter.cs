/*
 * Writes the JSON description of one map layer or standalone table. The constructor prepares a
 * JsonWriter, and WriteJsonResponse fills one root object from properties read off the handler.
 * Common identity fields come first, then map-only geometry, scale and extent fields, then a
 * timeInfo block whose sources differ for tables and layers, then fields, subtypes, relationships
 * and capabilities. IsStandAloneTable decides which branches run, so only one of MapLayerInfo and
 * StandAloneTableInfo is dereferenced. The writer is disposed at the end of the method, so it
 * serves a single response.
 */
using System.Net;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Logging;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.MapServer
{
    #region Formatters

    internal class MapLayerJsonFormatter : JsonFormatter
    {
        private MapLayerRequestHandler handler;
        /// <summary>
        /// Created in the constructor and consumed by the using block in WriteJsonResponse.
        /// </summary>
        internal JsonWriter json;

        public MapLayerJsonFormatter(MapLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Set before GetJsonWriter is called. PrependString is accessed through the JsonWriter
            // type, so the value is shared state rather than part of this formatter's writer.
            JsonWriter.PrependString = CurrentVersionString;
            this.json = GetJsonWriter();
        }

        protected override void WriteJsonResponse()
        {
            // With errors already recorded, nothing is written here and the writer is not used.
            if (handler.Errors.Count > 0)
                return;
            // Only when both info objects are null is the layer treated as missing, giving a 400
            // that names the requested LayerID.
            if (handler.MapLayerInfo == null && handler.StandAloneTableInfo == null)
            {
                string msg = string.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID);
                throw new RestException(msg, null, HttpStatusCode.BadRequest);
            }
            using (this.json)
            {
                MapLayerInfo mapLayerInfo = handler.MapLayerInfo;
                StandaloneTableInfo standAloneTableInfo = handler.StandAloneTableInfo;
                // The first property of an object uses a Write call, and later ones use Append
                // calls or an explicit AddSeparator. Reordering properties means swapping between
                // these forms so separators stay between properties.
                json.StartObject();
                json.WritePropertyIndented("id", handler.LayerID);
                json.AppendPropertyIndented("name", handler.LayerName);
                json.AppendPropertyIndented("type", handler.LayerType);
                json.AppendPropertyIndented("description", handler.Description);
                json.AppendPropertyIndented("definitionExpression", handler.LayerDefinitionExpression);

                // These properties appear only for map layers; a table's JSON lacks them
                // altogether rather than carrying nulls.
                if (handler.IsStandAloneTable == false)
                {
                    json.AppendPropertyIndented("geometryType", handler.GeometryType);
                    json.AppendPropertyIndented("copyrightText", handler.CopyrightText);
                    json.AppendMapLayerInfoProperty("parentLayer", handler.ParentLayerInfo);
                    json.AppendMapLayerInfoArrayProperty("subLayers", handler.SubLayerInfos);
                    json.AppendPropertyIndented("minScale", handler.MinScale);
                    json.AppendPropertyIndented("maxScale", handler.MaxScale);
                    // defaultVisibility comes from the layer description's Visible flag, not from
                    // MapLayerInfo.
                    json.AppendPropertyIndented("defaultVisibility", handler.LayerDescription.Visible);
                    json.AppendExtentProperty("extent", handler.Extent);
                }
                
                json.AppendPropertyIndented("hasAttachments", handler.HasAttachments);
                json.AppendPropertyIndented("htmlPopupType", handler.HTMLPopupType.ToString());

                // Both branches emit the same timeInfo shape. The table branch reads
                // StandAloneTableInfo and TableDescription; the layer branch reads MapLayerInfo
                // and LayerDescription.
                if (handler.IsStandAloneTable)
                {
                    // timeInfo is written only when SupportsTime is both specified and true;
                    // otherwise the property is absent, not null.
                    if (standAloneTableInfo.SupportsTimeSpecified && standAloneTableInfo.SupportsTime)
                    {
                        json.AddSeparatorIndented();
                        json.StartProperty("timeInfo");
                        json.StartObject();
                        json.WritePropertyIndented("startTimeField", standAloneTableInfo.StartTimeFieldName);
                        json.AddSeparator();
                        json.WritePropertyIndented("endTimeField", standAloneTableInfo.EndTimeFieldName);
                        json.AddSeparator();
                        json.WritePropertyIndented("trackIdField", standAloneTableInfo.TrackIDFieldName);

                        TimeExtent timeExtent = standAloneTableInfo.FullTimeExtent;
                        json.AppendTimeArrayProperty("timeExtent", timeExtent);

                        json.AppendTimeReferenceProperty("timeReference", standAloneTableInfo.TimeReference);
                        json.AppendPropertyIndented("timeInterval", standAloneTableInfo.TimeInterval);

                        // An unspecified unit becomes an explicit null, so timeIntervalUnits is
                        // always present inside timeInfo.
                        if (standAloneTableInfo.TimeIntervalUnitsSpecified)
                            json.AppendPropertyIndented("timeIntervalUnits", standAloneTableInfo.TimeIntervalUnits.ToString());
                        else
                            json.AppendNullProperty("timeIntervalUnits");

                        json.AddSeparatorIndented();
                        json.StartProperty("exportOptions");
                        json.StartObject();

                        var tableDescription = handler.TableDescription;
                        if (tableDescription.UseTimeSpecified)
                            json.WritePropertyIndented("useTime", tableDescription.UseTime);
                        else
                            json.WriteNullProperty("useTime");

                        if (tableDescription.TimeDataCumulativeSpecified)
                            json.AppendPropertyIndented("timeDataCumulative", tableDescription.TimeDataCumulative);
                        else
                            json.AppendNullProperty("timeDataCumulative");

                        // Offset and its units are written only as a pair: if either is
                        // unspecified, both come out null, so the output never carries an offset
                        // without its units.
                        if (tableDescription.TimeOffsetSpecified && tableDescription.TimeOffsetUnitsSpecified)
                        {
                            json.AppendPropertyIndented("timeOffset", tableDescription.TimeOffset);
                            json.AppendPropertyIndented("timeOffsetUnits", tableDescription.TimeOffsetUnits.ToString());
                        }
                        else
                        {
                            json.AppendNullProperty("timeOffset");
                            json.AppendNullProperty("timeOffsetUnits");
                        }

                        // The first call closes exportOptions and the second closes timeInfo.
                        json.EndObjectIndented();
                        json.EndObjectIndented();
                    }
                }
                else
                {
                    if (mapLayerInfo.SupportsTimeSpecified && mapLayerInfo.SupportsTime)
                    {
                        json.AddSeparatorIndented();
                        json.StartProperty("timeInfo");
                        json.StartObject();
                        json.WritePropertyIndented("startTimeField", mapLayerInfo.StartTimeFieldName);
                        json.AddSeparator();
                        json.WritePropertyIndented("endTimeField", mapLayerInfo.EndTimeFieldName);
                        json.AddSeparator();
                        json.WritePropertyIndented("trackIdField", mapLayerInfo.TrackIDFieldName);

                        TimeExtent timeExtent = mapLayerInfo.FullTimeExtent;
                        json.AppendTimeArrayProperty("timeExtent", timeExtent);

                        json.AppendTimeReferenceProperty("timeReference", mapLayerInfo.TimeReference);
                        json.AppendPropertyIndented("timeInterval", mapLayerInfo.TimeInterval);

                        if (mapLayerInfo.TimeIntervalUnitsSpecified)
                            json.AppendPropertyIndented("timeIntervalUnits", mapLayerInfo.TimeIntervalUnits.ToString());
                        else
                            json.AppendNullProperty("timeIntervalUnits");

                        json.AddSeparatorIndented();
                        json.StartProperty("exportOptions");
                        json.StartObject();
                        if (handler.LayerDescription.UseTimeSpecified)
                            json.WritePropertyIndented("useTime", handler.LayerDescription.UseTime);
                        else
                            json.WriteNullProperty("useTime");

                        if (handler.LayerDescription.TimeDataCumulativeSpecified)
                            json.AppendPropertyIndented("timeDataCumulative", handler.LayerDescription.TimeDataCumulative);
                        else
                            json.AppendNullProperty("timeDataCumulative");

                        if (handler.LayerDescription.TimeOffsetSpecified && handler.LayerDescription.TimeOffsetUnitsSpecified)
                        {
                            json.AppendPropertyIndented("timeOffset", handler.LayerDescription.TimeOffset);
                            json.AppendPropertyIndented("timeOffsetUnits", handler.LayerDescription.TimeOffsetUnits.ToString());
                        }
                        else
                        {
                            json.AppendNullProperty("timeOffset");
                            json.AppendNullProperty("timeOffsetUnits");
                        }

                        json.EndObjectIndented();
                        json.EndObjectIndented();
                    }

                    // drawingInfo is written for map layers only, after any timeInfo.
                    json.WriteLayerDrawingDescription("drawingInfo", handler.LayerDrawingDescription, true);
                }

                json.AppendPropertyIndented("displayField", handler.DisplayField);
                json.AppendFieldsProperty("fields", handler.Fields, false, true, false, true);

                MapTableSubtypeInfo subtypeInfo = handler.SubTypeInfo;
                // No subtype info gives explicit nulls for both typeIdField and types.
                if (subtypeInfo == null)
                {
                    json.AppendNullPropertyIndented("typeIdField");
                    json.AppendNullPropertyIndented("types");
                }
                else
                {
                    string field = subtypeInfo.SubtypeFieldName; ;
                    SubtypeInfo[] subtypeInfos = subtypeInfo.SubtypeInfos;
                    // With subtype info present, an empty field name or an empty subtype list
                    // drops the matching property instead of writing null, so the output can lack
                    // typeIdField or types altogether.
                    if (!string.IsNullOrEmpty(field))
                    {
                        json.AppendPropertyIndented("typeIdField", field);
                    }

                    if (subtypeInfos != null && subtypeInfos.GetLength(0) > 0)
                    {
                        json.StartAppendPropertyIndented("types");

                        bool first = true;
                        json.StartArray();
                        foreach (SubtypeInfo info in subtypeInfos)
                        {
                            // The first subtype object opens with StartObjectIndented and each
                            // later one with StartAppendObjectIndented, matching the Write/Append
                            // pattern used for properties.
                            if (first)
                            {
                                json.StartObjectIndented();
                                first = false;
                            }
                            else
                            {
                                json.StartAppendObjectIndented();
                            }
                            json.WritePropertyIndented("id", info.SubtypeCode);
                            json.AppendPropertyIndented("name", info.SubtypeName);
                            // WriteDomains receives the subtype field name, which may be empty
                            // here because the check above only guarded typeIdField.
                            json.WriteDomains(field, info);
                            json.EndObjectIndented();
                        }
                        json.EndArrayIndented();
                    }
                }

                json.AppendRelationshipsProperty("relationships", handler.RelateInfos);
                // capabilities is taken from the whole map service, not from the layer.
                json.AppendPropertyIndented("capabilities", handler.MapServiceInfo.CapabilitiesString);

                // Closes the root object opened at the top; leaving the using block then disposes
                // the writer.
                json.EndObjectIndented();
            }
        }
    }


    #endregion
}
