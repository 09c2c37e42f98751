/*
 * Renders the HTML description page of one map layer or standalone table, and provides the record
 * printer that the feature page reuses. The title and header come from the layer and service
 * names, with not-found wording when reading them throws; both are cached on first access. When
 * there are no errors and table info exists, WriteBody writes properties, then a link to the JSON
 * interface, then the supported operations. Properties branch on IsStandAloneTable: layers add
 * parent and sublayer links, geometry, scales, visibility, extent, drawing info and layer time
 * info, while tables get table time info. The static WriteRecords prints query records as
 * name-value lines with id links and geometry.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Text;
using System.Collections.Generic;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    /// <summary>
    /// Typed copy of the handler given to the base, used for all layer metadata on this page.
    /// </summary>
    class MapLayerHtmlFormatter : HtmlFormatter
    {
        private MapLayerRequestHandler handler;
        private string header;
        private string title;

        public MapLayerHtmlFormatter(MapLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapLayerBreadcrumbs(handler);
        }

        protected override string Title
        {
            get
            {
                if (title == null)
                {
                    try
                    {
                        // Any exception while reading the layer or service name is caught and
                        // turned into the not-found title built from LayerID. The result is cached
                        // either way.
                        title = string.Format("{0} - {1}", handler.LayerName, handler.MapServiceName);
                    }
                    catch
                    {
                        title = string.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID);
                    }
                }
                return title;
            }
        }

        protected override string Header
        {
            get
            {
                if (header == null)
                {
                    try
                    {
                        // Tables and layers use different localized patterns, both filled with the
                        // name and the id. Errors fall back to the not-found header, as in Title.
                        if (handler.IsStandAloneTable)
                        {
                            header = string.Format(GetString("Rest_TableAndIDValues"), handler.LayerName, handler.LayerID);
                        }
                        else
                        {
                            header = string.Format(GetString("Rest_LayerAndIDValues"), handler.LayerName, handler.LayerID);
                        }
                    }
                    catch
                    {
                        header = string.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID);
                    }
                }
                return header;
            }
        }

        protected override void WriteBody()
        {
            // With errors present or no table info, the body stays empty.
            if(this.Errors.Count==0 && handler.MapTableInfo!=null)
            {
                // The order here sets the page layout: properties first, then the REST link, then
                // the operations list.
                WriteProperties();
                WriteSupportedInterfaces();
                WriteOperations();
            }
        }

        internal void WriteProperties()
        {
            // Parent and sublayer links exist only for layers, so tables skip them.
            if (!handler.IsStandAloneTable)
            {
                //parentlayer
                if (handler.ParentLayerInfo != null)
                {
                    // GetParentLayerLink needs ParentLayerInfo to be non-null, which is checked
                    // just above.
                    WritePropertyLoc("Rest_ParentLayer", GetParentLayerLink());
                }
                //sublayers
                if (handler.SubLayerInfos.Count > 0)
                {
                    WriteListPropertyLoc("Rest_SubLayers", GetSublayerLinksList());
                }
            }

            //display field
            WritePropertyLoc("Rest_DisplayField", handler.DisplayField);
            //type
            WritePropertyLoc("Rest_Type", handler.LayerType);
            // Geometry type is written only for layers.
            if (!handler.IsStandAloneTable)
            {
                //geometry type
                WritePropertyLoc("Rest_GeometryType", handler.GeometryType);
            }
            //description
            WritePropertyLoc("Rest_Description", handler.Description);
            // The definition expression is written for both layers and tables.
            WritePropertyLoc("Rest_DefinitionExpression", handler.LayerDefinitionExpression);
            
            if (!handler.IsStandAloneTable)
            {
                WritePropertyLoc("Rest_CopyrightText", handler.CopyrightText);
                WritePropertyLoc("Rest_MinScale", handler.MinScale.ToString());
                WritePropertyLoc("Rest_MaxScale", handler.MaxScale.ToString());
                WritePropertyLoc("Rest_DefaultVisibility", handler.LayerDescription.Visible.ToString());
                //Extent

                WriteExtentPropertyLoc("Rest_Extent", handler.Extent);
            }
            //HasAttachments
            WritePropertyLoc("Rest_HasAttachments", handler.HasAttachments.ToString());
            //HtmlPopupType
            WritePropertyLoc("Rest_HtmlPopupType", handler.HTMLPopupType.ToString());
            //TimeProperties
            if (handler.IsStandAloneTable)
            {
                // Tables read their time settings from StandAloneTableInfo and TableDescription.
                // Layers read theirs from MapLayerInfo and LayerDescription.
                WriteTableTimePropertyLoc("Rest_TimeInfo", handler.StandAloneTableInfo);
            }
            else
            {
                WriteLayerTimePropertyLoc("Rest_TimeInfo", handler.MapLayerInfo);
                //drawingInfo
                WriteLayerDrawingDescription(handler, "Rest_DrawingInfoLabel", handler.LayerDrawingDescription, handler.ImagesUrl);
            }
            //fields
            WriteFieldsPropertyLoc("Rest_Fields", handler.Fields, false, true, false, true);
            // With no subtype info, the type id field is shown as not available and no types list
            // is written.
            MapTableSubtypeInfo subTypeInfo = handler.SubTypeInfo;
            if (subTypeInfo == null)
            {
                WritePropertyLoc("Rest_TypeIDField", GetString("Rest_NotAvailable"));
            }
            else
            {
                String subTypeField = subTypeInfo.SubtypeFieldName;
                SubtypeInfo[] subTypes = subTypeInfo.SubtypeInfos;
                // The type id field line is written only for a non-empty field name. The types
                // list is written only for a non-empty array, each entry going to WriteSubType
                // together with that field name.
                if (!String.IsNullOrEmpty(subTypeField))
                {
                    WritePropertyLoc("Rest_TypeIDField", subTypeField);
                }
                if (subTypes != null && subTypes.GetLength(0) > 0)
                {
                    WritePropertyNoBrLoc("Rest_Types", "");
                    Write("<ul>");
                    foreach (SubtypeInfo subType in subTypes)
                    {
                        WriteSubType(subTypeField, subType);
                    }
                    Write("</ul>");
                }
            }
            //relationships
            WriteRelationshipsPropertyLoc(handler.RelateInfos);
        }

        /// <summary>
        /// Shows an ArcGIS.com viewer link only when security is off or the service allows KML, and
        /// only when an ArcGIS.com address is configured. Otherwise only the label is written.
        /// </summary>
        private void WriteViewInOptions()
        {
            WriteLine("<b>" + GetString("Rest_ViewInLabel") + " </b>");
            if (!handler.RestAppConfig.SecurityEnabled || handler.MapServiceInfo.AllowKml)
            {
                if (!string.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGISDotCOM))
                {
                    // The viewer URL carries this resource's address in its url parameter. The
                    // whole assembled string is then passed through RestUtils.UrlEncode.
                    string url = string.Format("{0}?url={1}/{2}&source=sd",
                        handler.RestConfig.JsApi.ArcGISDotCOM,
                        handler.ServicesApplicationPath,
                        handler.RawRestUri);
                    url = RestUtils.UrlEncode(url);
                    WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a><br><br>",
                        url, GetString("Rest_ArcGISDotCOM")));
                }
            }
        }

        /// <summary>
        /// Writes nothing unless SupportsTime is both specified and true. Otherwise it opens an
        /// outer list of time fields, extent and interval, and nests the export-options list inside
        /// it.
        /// </summary>
        private void WriteLayerTimePropertyLoc(string name, MapLayerInfo mapLayerInfo)
        {
            //timeprops
            if (!mapLayerInfo.SupportsTimeSpecified || !mapLayerInfo.SupportsTime)
            {
                return;
            }
            WritePropertyNoBrLoc(name, "");
            Write("<ul>");
            //fields
            WritePropertyLocNoBoldNoBr("Rest_StartTimeField", this.ReturnNAIfEmpty(mapLayerInfo.StartTimeFieldName));
            WritePropertyLocNoBoldNoBr("Rest_EndTimeField", this.ReturnNAIfEmpty(mapLayerInfo.EndTimeFieldName));
            WritePropertyLocNoBoldNoBr("Rest_TrackIdField", this.ReturnNAIfEmpty(mapLayerInfo.TrackIDFieldName));
            WriteLayerTimeInfoProperty(mapLayerInfo.FullTimeExtent, mapLayerInfo.TimeReference);
            //time interval
            WritePropertyLocNoBoldNoBrNoBr("Rest_TimeInterval", mapLayerInfo.TimeInterval.ToString());
            // The NoBrNoBr variant leaves the line open, so the units can be appended in italics
            // on the same line before WriteBreakingLine ends it.
            if (mapLayerInfo.TimeIntervalUnitsSpecified)
            {
                Write("<i> (");
                Write(mapLayerInfo.TimeIntervalUnits.ToString());
                Write(")</i>");
            }
            WriteBreakingLine();

            //export options
            var layerDescription = handler.LayerDescription;
            // The export options come from the handler's LayerDescription, not from MapLayerInfo,
            // and are nested one level deeper.
            WritePropertyLocNoBoldNoBr("Rest_ExportOptions", "");
            Write("<ul>");
            WritePropertyLocNoBoldNoBr("Rest_UseTime", layerDescription.UseTime.ToString());
            WritePropertyLocNoBoldNoBr("Rest_TimeDataCumulative", layerDescription.TimeDataCumulative.ToString());
            WritePropertyLocNoBoldNoBrNoBr("Rest_TimeOffset", layerDescription.TimeOffset.ToString());
            if (layerDescription.TimeOffsetUnitsSpecified)
            {
                Write("<i> (");
                Write(layerDescription.TimeOffsetUnits.ToString());
                Write(")</i>");
            }
            WriteBreakingLine();
            Write("</ul>");

            // This closes the outer list opened after the section label. The inner list is closed
            // just above.
            Write("</ul>");
        }

        /// <summary>
        /// Mirrors WriteLayerTimePropertyLoc for standalone tables, reading StandaloneTableInfo and
        /// the handler's TableDescription instead.
        /// </summary>
        private void WriteTableTimePropertyLoc(string name, StandaloneTableInfo tableInfo)
        {
            //timeprops
            if (!tableInfo.SupportsTimeSpecified || !tableInfo.SupportsTime)
            {
                return;
            }
            WritePropertyNoBrLoc(name, "");
            Write("<ul>");
            //fields
            WritePropertyLocNoBoldNoBr("Rest_StartTimeField", this.ReturnNAIfEmpty(tableInfo.StartTimeFieldName));
            WritePropertyLocNoBoldNoBr("Rest_EndTimeField", this.ReturnNAIfEmpty(tableInfo.EndTimeFieldName));
            WritePropertyLocNoBoldNoBr("Rest_TrackIdField", this.ReturnNAIfEmpty(tableInfo.TrackIDFieldName));
            WriteLayerTimeInfoProperty(tableInfo.FullTimeExtent, tableInfo.TimeReference);
            //time interval
            WritePropertyLocNoBoldNoBrNoBr("Rest_TimeInterval", tableInfo.TimeInterval.ToString());
            if (tableInfo.TimeIntervalUnitsSpecified)
            {
                Write("<i> (");
                Write(tableInfo.TimeIntervalUnits.ToString());
                Write(")</i>");
            }
            WriteBreakingLine();

            //export options
            var layerDescription = handler.TableDescription;
            WritePropertyLocNoBoldNoBr("Rest_ExportOptions", "");
            Write("<ul>");
            WritePropertyLocNoBoldNoBr("Rest_UseTime", layerDescription.UseTime.ToString());
            WritePropertyLocNoBoldNoBr("Rest_TimeDataCumulative", layerDescription.TimeDataCumulative.ToString());
            WritePropertyLocNoBoldNoBrNoBr("Rest_TimeOffset", layerDescription.TimeOffset.ToString());
            if (layerDescription.TimeOffsetUnitsSpecified)
            {
                Write("<i> (");
                Write(layerDescription.TimeOffsetUnits.ToString());
                Write(")</i>");
            }
            WriteBreakingLine();
            Write("</ul>");

            Write("</ul>");
        }

        /// <summary>
        /// Writes the supported-interfaces label and a link to the JSON form of this resource,
        /// opened in a new window.
        /// </summary>
        private void WriteSupportedInterfaces()
        {
            WriteLine("<b>" + GetString("Rest_SupportedInterfacesLabel") + " </b>");

            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            WriteBreakingLine("<br/>");
        }

        /// <summary>
        /// A null array writes nothing, not even the label. An empty array writes the label and an
        /// empty list.
        /// </summary>
        private void WriteRelationshipsPropertyLoc(RelateInfo[] relationships)
        {
            if (relationships == null)
            {
                return;
            }
            Write("<b>");
            Write(GetString("Rest_RelationshipsLabel"));
            WriteLine("</b>");
            WriteLine("<ul>");
            Dictionary<int, string> lookup = handler.LayerIdsAndNames;
            char[] digitsWithSlash = { '/', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
            // Trimming trailing digits and slashes turns "M/MapServer/3" into "M/MapServer", so
            // each related table links as a sibling, for example "M/MapServer/7".
            string parentResource = handler.RawRestUriEncoded.TrimEnd(digitsWithSlash);
            foreach(RelateInfo relationship in relationships)
            {
                Write("<li>");
                Write(string.Format("{0} ({1}) <i> -- Related To: </i>", relationship.Name, relationship.RelationshipID));
                // The link text comes from LayerIdsAndNames. A related table id missing from that
                // dictionary makes the indexer throw KeyNotFoundException.
                Write(string.Format("<a href=\"{0}/{1}/{2}\">{3}</a> ",
                    handler.ServicesPath, parentResource, relationship.RelatedTableID, lookup[relationship.RelatedTableID]));
                Write(string.Format(GetString("Rest_ParentheticInfo"), relationship.RelatedTableID));
                WriteLine("</li>");
            }
            WriteLine("</ul>");
        }

        /// <summary>
        /// Same as the overload below with no field-name replacements, so raw field names are
        /// shown.
        /// </summary>
        internal static void WriteRecords(HtmlFormatter html, string parentResourceUrl, RecordsResult recordsResult)
        {
            WriteRecords(html, parentResourceUrl, recordsResult, null);
        }

        /// <summary>
        /// Field labels are resolved once, in the order of returnFieldIndices, with
        /// nameReplacements keyed by the original field name. For each record with values, the
        /// display field is printed first in italics, then the id as a link. Each remaining
        /// requested field follows as a name-value line, and the geometry comes last.
        /// </summary>
        internal static void WriteRecords(HtmlFormatter html, string parentResourceUrl, RecordsResult recordsResult, Dictionary<string, string> nameReplacements)
        {
            RecordSet recordSet = recordsResult.recordSet;
            Record[] records = recordSet.Records;
            Field[] legalFields = recordSet.Fields.FieldArray;
            List<int> requestedFieldIndices = recordsResult.returnFieldIndices;
            int numFields = requestedFieldIndices.Count;
            string[] attributeNames = new string[numFields];
            Field legalField;
            string temp = null;
            for (int i = 0; i < numFields; i++)
            {
                // attributeNames[i] lines up with requestedFieldIndices[i], which indexes both the
                // field array and each record's value array.
                legalField = legalFields[requestedFieldIndices[i]];
                if (nameReplacements!=null &&
                    nameReplacements.TryGetValue(legalField.Name,out temp))
                {
                    attributeNames[i] = temp;
                }
                else
                {
                    attributeNames[i] = legalField.Name;
                }
            }
            int fieldIndex;
            int displayFieldIndex = recordsResult.displayFieldIndex;
            int geometryFieldIndex = recordsResult.geometryFieldIndex;
            int idFieldIndex = recordsResult.idFieldIndex;
                   
            string genericValue = html.GetString("Rest_GenericValue");
            // Inserted text is not parsed again by string.Format. Any placeholders in the
            // localized pattern therefore survive behind the four non-breaking spaces and are
            // filled later with a name and a value.
            string differentIndentationGenericValue = string.Format("&nbsp;&nbsp;&nbsp;&nbsp;{0}", genericValue);
            string formattedDateString;
            DateTime parsedDate;
            foreach (Record record in records)
            {
                // Records whose Values array is null are skipped entirely.
                if ((object[])record.Values != null)
                {
                    // A negative index means the result has no display, id or geometry field, and
                    // that part is left out.
                    if (displayFieldIndex >= 0)
                    {
                        html.WriteBreakingLine(string.Format("<i>{0}</i>",
                            HttpUtility.HtmlEncode(string.Format("{0}", ((object[])record.Values)[displayFieldIndex]))));
                    }
                    if (idFieldIndex >= 0)
                    {
                        // The id value must be a boxed int; any other type makes this cast throw.
                        // The link label uses the raw field name, not a replacement.
                        int id = (int)(((object[])record.Values)[idFieldIndex]);
                        html.WriteBreakingLine(string.Format("{0}: <a href=\"{1}/{2}\">{3}</a>",
                            legalFields[idFieldIndex].Name, parentResourceUrl, id, id));
                    }
                    for (int i = 0; i < numFields; i++)
                    {
                        fieldIndex = requestedFieldIndices[i];
                        // Fields already shown as display, geometry or id are not repeated among
                        // the attribute lines.
                        if (fieldIndex != displayFieldIndex &&
                            fieldIndex != geometryFieldIndex &&
                            fieldIndex != idFieldIndex)
                        {
                            if (((Object[])(record.Values))[fieldIndex] is DateTime)
                            {
                                var dt = (DateTime)(((Object[])(record.Values))[fieldIndex]);
                                // An Unspecified date is relabeled as UTC with the same ticks, so
                                // no time-zone shift happens before formatting. Local and Utc
                                // values go to DateTimeToUTCString unchanged.
                                if (dt.Kind == DateTimeKind.Unspecified)
                                {
                                    parsedDate = new DateTime(((DateTime)(((Object[])(record.Values))[fieldIndex])).Ticks, DateTimeKind.Utc);
                                    formattedDateString = html.DateTimeToUTCString(parsedDate);
                                }
                                else
                                {
                                    formattedDateString = html.DateTimeToUTCString((DateTime)(((Object[])(record.Values))[fieldIndex]));    
                                }
                                
                                html.WriteBreakingLine(string.Format(differentIndentationGenericValue, attributeNames[i], formattedDateString));
                            }
                            else
                            {
                                // Non-date values are formatted with "{0}" and HTML-encoded. A
                                // null value becomes an empty string.
                                html.WriteBreakingLine(string.Format(differentIndentationGenericValue, attributeNames[i],
                                    HttpUtility.HtmlEncode(string.Format("{0}", ((Object[])(record.Values))[fieldIndex]))));
                            }
                        }
                    }
                    // After the geometry, an extra break is added only when there is no display
                    // field. Records without geometry always end with a break.
                    if (geometryFieldIndex >= 0)
                    {
                        html.WriteGeometry(((Object[])(record.Values))[geometryFieldIndex]);
                        if (displayFieldIndex < 0)
                        {
                            html.WriteBreakingLine();
                        }
                    }
                    else
                    {
                        html.WriteBreakingLine();
                    }
                }
            }
        }

        private List<string> GetSublayerLinksList()
        {
            List<string> linkList = new List<string>();
            string rawUrl = handler.RawUrl;
            // The cut keeps the last slash: ".../MapServer/3" becomes ".../MapServer/", so a
            // sublayer id can be appended directly.
            string parentUrl = HttpUtility.HtmlEncode(rawUrl.Substring(0, rawUrl.LastIndexOf('/') + 1));
            foreach (MapLayerInfo sublayerInfo in handler.SubLayerInfos)
            {
                linkList.Add(string.Format("<a href=\"{0}{1}\">{2}</a>", parentUrl, sublayerInfo.LayerID, sublayerInfo.Name));
            }
            return linkList;
        }

        private string GetParentLayerLink()
        {
            string rawUrl = handler.RawUrl;
            string parentUrl = HttpUtility.HtmlEncode(rawUrl.Substring(0, rawUrl.LastIndexOf('/') + 1));
            // Same parent-URL rule as the sublayer links, followed by the parent layer's id.
            parentUrl = parentUrl + handler.ParentLayerInfo.LayerID;
            return string.Format("<a href=\"{0}\">{1}</a>", parentUrl, handler.ParentLayerInfo.Name);
        }

        private void WriteOperations()
        {
            List<Pair> supportedOperations;
            // IsQueryable is read with .Value, so a null value throws InvalidOperationException. A
            // non-queryable layer writes no operations section.
            if (handler.IsQueryable.Value)
            {
                supportedOperations = new List<Pair>();
                supportedOperations.Add(new Pair("query", GetString("Rest_Query")));
                // Query is always listed for a queryable layer; queryRelatedRecords is added only
                // when the layer has relationships.
                if (handler.HasRelationships)
                {
                    supportedOperations.Add(new Pair("queryRelatedRecords", GetString("Rest_QueryRelatedRecords")));
                }
                WriteSupportedOperations(supportedOperations);
            }
        }
    }
}
