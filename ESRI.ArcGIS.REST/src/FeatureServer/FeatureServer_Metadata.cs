/*
 * Renders the HTML pages for feature service resources: a layer or table metadata page, a
 * single-feature page, and a deleteAttachments form or result page. The three formatters form an
 * inheritance chain. FeatureLayerHtmlFormatter writes layer or table metadata and holds the shared
 * form and feature-writing helpers. FeatureHtmlFormatter fetches one feature in Init and renders
 * it in place of the metadata. DeleteAttachmentsHtmlFormatter replaces that Init and renders
 * either a POST form or the delete results. Each class keeps its own typed handler field, and the
 * body code finds the current DataObjectTable through handler.FeatureServiceInfo and
 * handler.TableID.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using ESRI.ArcGIS.REST;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

#endregion

namespace ESRI.ArcGIS.REST.FeatureServer
{   
    /// <summary>
    /// Renders the page for the table whose ID is handler.TableID. A GraphicFeatureLayer gets the
    /// full layer property set; any other DataObjectTable gets only the table subset.
    /// </summary>
    internal class FeatureLayerHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Kept as the concrete handler type so that FeatureServiceInfo, TableID, ImagesUrl and the
        /// config objects can be reached without casts.
        /// </summary>
        private FeatureLayerRequestHandler handler;
        /// <summary>
        /// title and header are lazy caches. Null means not yet computed, and once a getter sets a
        /// value it is reused for the life of this formatter.
        /// </summary>
        private string title;
        private string header;

        public FeatureLayerHtmlFormatter(FeatureLayerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFeatureLayerBreadcrumbs(handler);
        }

        protected override string Title
        {
            get
            {
                // Any exception during the lookup or formatting falls through to the not-found
                // text. For example, if GetDataObjectTable returns null, layer is null, table.Name
                // then throws, and the catch produces the Rest_FeatureLayerNotFound text for the
                // TableID.
                if(title == null)
                {
                    try
                    {                        
                        DataObjectTable table = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID);

                        GraphicFeatureLayer layer = table as GraphicFeatureLayer;

                        if (layer != null)
                        {
                            // The format arguments are the layer name as {0} and the table ID as
                            // {1}; for a layer "Roads" with TableID 2 they are "Roads" and 2.
                            title = string.Format(GetString("Rest_FeatureLayerTitle"), layer.Name, handler.TableID);
                        }
                        else
                        {
                            title = string.Format(GetString("Rest_TableAndIDValues"), table.Name, handler.TableID);
                        }
                    }
                    catch
                    {
                        title = string.Format(GetString("Rest_FeatureLayerNotFound"), handler.TableID);
                    }
                }

                return title;
            }                
        }

        /// <summary>
        /// Built the same way as Title and cached separately, but layers use the
        /// Rest_FeatureLayerHeader key, while plain tables share Rest_TableAndIDValues with Title.
        /// </summary>
        protected override string Header
        {
            get
            {
                if (header == null)
                {
                    try
                    {
                        DataObjectTable table = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID);

                        GraphicFeatureLayer layer = table as GraphicFeatureLayer;

                        if (layer != null)
                        {
                            header = string.Format(GetString("Rest_FeatureLayerHeader"), layer.Name, handler.TableID);
                        }
                        else
                        {
                            header = string.Format(GetString("Rest_TableAndIDValues"), table.Name, handler.TableID);
                        }
                    }
                    catch
                    {
                        header = string.Format(GetString("Rest_FeatureLayerNotFound"), handler.TableID);
                    }
                }

                return header;
            }
        }
        
        /// <summary>
        /// Sections are written in a fixed order: identity properties, time info, drawing info,
        /// attachment and popup flags, key fields, fields, types or templates, relationships, the
        /// REST link, then supported operations. Nothing is written at all when errors were
        /// recorded or the service info is missing.
        /// </summary>
        protected override void WriteBody()
        {
            if (Errors.Count > 0 || handler.FeatureServiceInfo == null)
            {
                return;
            }

            DataObjectTable table = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID);

            GraphicFeatureLayer layer = table as GraphicFeatureLayer;

            if (layer == null)
            {                
                WritePropertyLoc("Rest_DisplayField", table.DisplayPropName);
                WritePropertyLoc("Rest_Type", "Table");
                WritePropertyLoc("Rest_Description", table.Description);
                WritePropertyLoc("Rest_CopyrightText", table.CopyrightText);
            }
            else
            {
                WriteViewInOptions();

                // general information about the layer
                WritePropertyLoc("Rest_DisplayField", layer.DisplayPropName);
                WritePropertyLoc("Rest_Type", "Feature Layer");
                WritePropertyLoc("Rest_GeometryType", layer.GeometryType.ToString());
                WritePropertyLoc("Rest_Description", layer.Description);
                WritePropertyLoc("Rest_CopyrightText", layer.CopyrightText);
                WritePropertyLoc("Rest_MinScale", layer.MinScale.ToString());
                WritePropertyLoc("Rest_MaxScale", layer.MaxScale.ToString());
                // The explicit cast requires SpatialExtent to be an EnvelopeN at runtime; any
                // other type throws InvalidCastException.
                WriteExtentPropertyLoc("Rest_Extent", (EnvelopeN)layer.SpatialExtent);
            }
            
            // Called for both layers and tables. WriteTimeInfo itself decides whether anything
            // appears.
            WriteTimeInfo("Rest_TimeInfo", table);

            if (layer != null)
            {
                // Drawing information exists only on layers, so tables skip it.
                WriteLayerDrawingDescription(handler, "Rest_DrawingInfoLabel", layer.LayerDrawingDescription, handler.ImagesUrl);
            }

            WritePropertyLoc("Rest_HasAttachments", handler.HasAttachments.ToString());
            WritePropertyLoc("Rest_HtmlPopupType", handler.HTMLPopupType.ToString());

            WritePropertyLoc("Rest_ObjectIDField", table.OIDPropName);
            WritePropertyLoc("Rest_GlobalIDField", table.GlobalIDPropName);
            WritePropertyLoc("Rest_TypeIDField", table.TypeIDPropName);

            // Each field becomes one list item: the HTML-encoded name followed by an italic,
            // comma-separated detail group that opens with " (" and closes with ")".
            WritePropertyNoBrLoc("Rest_Fields", "");
            Write("<ul>");
            foreach (PropertyInfo pInfo in table.PropertyInfos)
            {
                // determine if there are coded values
                string domainValue = null;

                if (pInfo.Domain != null)
                {
                    // The second argument is true here and false in WriteDomains, so the two
                    // places may render the same domain differently.
                    domainValue = GetDomainAsString(pInfo.Domain, true);
                }

                Write("<li>");
                Write(HttpUtility.HtmlEncode(pInfo.Name));

                // set field info
                StringBuilder sb = new StringBuilder(50);
                // The type is always first and the alias second. Length appears only for the five
                // types tested below, then the editable flag, then the domain text if there is
                // one.
                sb.AppendFormat("<i> ({0}: {1}", GetString("Rest_Type"), pInfo.Type.ToString());

                sb.AppendFormat(", {0} {1}", GetString("Rest_AliasLabel"), HttpUtility.HtmlEncode(pInfo.AliasName));

                // do a check if it is one of these field types, as they include a 'length' attrib
                if ((pInfo.Type == esriFieldType.esriFieldTypeString) ||
                    (pInfo.Type == esriFieldType.esriFieldTypeDate) ||
                    (pInfo.Type == esriFieldType.esriFieldTypeXML) ||
                    (pInfo.Type == esriFieldType.esriFieldTypeRaster) ||
                    (pInfo.Type == esriFieldType.esriFieldTypeGlobalID))
                {
                    sb.Append(", ");
                    // Rest_LengthLabel is used as a format string with the field length as {0}, so
                    // for a 50-character string field the localized text receives 50.
                    sb.AppendFormat(GetString("Rest_LengthLabel"), pInfo.Length);                    
                }

                sb.Append(", ");
                sb.AppendFormat(GetString("Rest_EditableLabel"), pInfo.Editable);

                // A domain that produces a null or empty string adds nothing, not even a
                // separator.
                if (!string.IsNullOrEmpty(domainValue))
                {
                    sb.Append(", ");
                    sb.Append(domainValue);
                }

                sb.Append(")</i>");

                Write(sb.ToString());

                Write("</li>");
            }

            Write("</ul>");

            // show DataObjectTypes, or DataObjectTable templates if there are no types.
            DataObjectType[] dataObjTypes = table.Types;
            // Types take precedence. Templates declared directly on the table are shown only when
            // there are no types.
            TemplateInfo[] dataObjTemplates = table.Templates;
            if ((dataObjTypes != null) && (dataObjTypes.GetLength(0) > 0))
            {
                WritePropertyNoBrLoc("Rest_Types", "");
                
                Write("<ul>");
                foreach (DataObjectType dataObjtype in dataObjTypes)
                {
                    // Each type lists its ID, or Rest_NotAvailable when TypeID is null, then its
                    // name, domains and templates, and ends with a horizontal rule.
                    WritePropertyLocNoBoldNoBr("Rest_ID", dataObjtype.TypeID == null ? GetString("Rest_NotAvailable") : dataObjtype.TypeID.ToString());

                    WritePropertyLocNoBoldNoBr("Rest_Name", dataObjtype.Name);
                    
                    WriteDomains(dataObjtype.PropDomains);
                    
                    WritePropertyLocNoBoldNoBr("Rest_Templates", "");
                    WriteTemplates(dataObjtype.Templates);

                    Write("<hr>");
                }
                Write("</ul>");
            }
            else if ((dataObjTemplates != null) && (dataObjTemplates.GetLength(0) > 0))
            {
                WritePropertyNoBrLoc("Rest_Templates", "");
                
                WriteTemplates(dataObjTemplates);
            }

            RelateInfo[] relInfos = table.Relations;
            // Computed once and reused below to decide whether queryRelatedRecords is offered;
            // null and zero-length arrays both count as no relationships.
            bool hasRelationships = relInfos != null && relInfos.GetLength(0) > 0;
            if (hasRelationships)
            {
                WriteRelations(table.Relations);                
            }

            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // Links to the JSON form of this same resource by appending f=pjson to the encoded raw
            // REST URI under the services path.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=pjson\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            WriteBreakingLine();
            WriteBreakingLine();

            // Each Pair holds the operation path segment and its localized label. Query adds
            // query, plus queryRelatedRecords only when relationships exist, and Editing adds the
            // four edit operations. With neither capability an empty list is passed on.
            List<Pair> operations = new List<Pair>();

            if (handler.FeatureServiceInfo.HasCapability("Query"))
            {
                operations.Add(new Pair("query", GetString("Rest_QueryFeatures")));

                if (hasRelationships)
                {
                    operations.Add(new Pair("queryRelatedRecords", GetString("Rest_QueryRelatedRecords")));
                }
            }

            if (handler.FeatureServiceInfo.HasCapability("Editing"))
            {
                operations.Add(new Pair("addFeatures", GetString("Rest_AddFeatures")));
                operations.Add(new Pair("updateFeatures", GetString("Rest_UpdateFeatures")));
                operations.Add(new Pair("deleteFeatures", GetString("Rest_DeleteFeatures")));
                operations.Add(new Pair("applyEdits", GetString("Rest_ApplyEdits")));
            }
            WriteSupportedOperations(operations); 
        }

        /// <summary>
        /// Builds servicesPath/serviceName/FeatureServer/id; for related table 3 the URL ends in
        /// "/FeatureServer/3". It is internal so other code can build the same link.
        /// </summary>
        internal string GetRelatedTableUrl(int relatedTableID)
        {
            return string.Format("{0}/{1}/{2}/{3}", handler.ServicesPath, handler.FeatureServiceName, "FeatureServer", relatedTableID);
        }
      

        /// <summary>
        /// For each relation the target table is looked up again through FeatureServiceInfo to get
        /// its display name. The list item then shows relation name, relationship ID, a link to the
        /// related table, its name and its ID.
        /// </summary>
        private void WriteRelations(RelateInfo[] relInfos)                    
        {            
            WritePropertyNoBrLoc("Rest_Relationships", "");

            Write("<ul>");
            foreach (RelateInfo rel in relInfos)
            {
                string url = GetRelatedTableUrl(rel.RelatedTableID);
                string name = handler.FeatureServiceInfo.GetDataObjectTable(rel.RelatedTableID).Name;

                Write("<li>");
                Write(string.Format("{0} ({1}) -- <i>Related To</i> <a href='{2}'>{3}</a> ({4})", 
                    rel.Name, rel.RelationshipID, url, name, rel.RelatedTableID));
                Write("</li>");
            }
            Write("</ul>");
                   
        }


        private void WriteTimeInfo(string name, DataObjectTable table)
        {
            // Both flags must be true; otherwise the section, including its heading, is left out
            // entirely.
            if ((!table.SupportsTimeSpecified) || (!table.SupportsTime ))
            {
                return;
            }

            WritePropertyNoBrLoc(name, "");            

            Write("<ul>");

            // Empty field names are passed through ReturnNAIfEmpty before being written, for
            // start, end and track ID alike.
            WritePropertyLocNoBoldNoBr("Rest_StartTimeField", ReturnNAIfEmpty(table.StartTimeFieldName));

            WritePropertyLocNoBoldNoBr("Rest_EndTimeField", ReturnNAIfEmpty(table.EndTimeFieldName));

            WritePropertyLocNoBoldNoBr("Rest_TrackIdField", ReturnNAIfEmpty(table.TrackIDFieldName));                        

            WriteLayerTimeInfoProperty(table.FullTimeExtent, table.TimeReference);

            // This variant leaves the line open so the optional units can follow on the same line,
            // and WriteBreakingLine below closes it.
            WritePropertyLocNoBoldNoBrNoBr("Rest_TimeInterval", table.TimeInterval.ToString());            

            // time units are optional; the default is milliseconds
            if (table.TimeIntervalUnitsSpecified)
            {
                Write("<i> (");
                Write(table.TimeIntervalUnits.ToString());
                Write(")</i>");
            }

            WriteBreakingLine();

            Write("</ul>");
        }

        /// <summary>
        /// Only entries whose Value is a DomainInfo are written; any other value is skipped without
        /// output. The heading and list tags are written even when nothing qualifies.
        /// </summary>
        private void WriteDomains(PropertySet domains)
        {
            WritePropertyLocNoBoldNoBr("Rest_Domains", "");

            Write("<ul>");
            foreach (PropertySetProperty domain in domains.PropertyArray)
            {
                DomainInfo domainInfo = domain.Value as DomainInfo;

                if (domainInfo != null)
                {
                    Write("<li>");
                    WritePropertyLocNoBoldNoBr("Rest_FieldName", domain.Key);

                    // Inherited is trusted only when InheritedSpecified is also true; otherwise
                    // the domain itself is rendered.
                    if (domainInfo.InheritedSpecified && domainInfo.Inherited)
                    {
                        WriteBreakingLine("<i>Inherited</i>");
                    }
                    else
                    {
                        WriteBreakingLine(GetDomainAsString(domainInfo.Domain, false));
                    }

                    Write("</li>");
                }
            }
            Write("</ul>");
        }
        /// <summary>
        /// Each template shows name, description, default drawing tool and prototype. Enum.GetName
        /// returns null when DefaultTool is not a defined esriFeatureEditTool member.
        /// </summary>
        private void WriteTemplates(TemplateInfo[] templates)
        {
            Write("<ul>");
            foreach (TemplateInfo template in templates)
            {
                WritePropertyLocNoBoldNoBr("Rest_Name", template.Name);

                WritePropertyLocNoBoldNoBr("Rest_Description", template.Description);
                
                WritePropertyLocNoBoldNoBr("Rest_DrawingTool", Enum.GetName(typeof(esriFeatureEditTool), template.DefaultTool));

                WritePrototype(template.Prototype);
            }
            Write("</ul>");
        }

        /// <summary>
        /// The Prototype label is always written; a null prototype is followed by the not-available
        /// text instead of attributes.
        /// </summary>
        private void WritePrototype(DataObject proto)
        {
            WritePropertyLocNoBoldNoBr("Rest_Prototype", "");

            if (proto == null)
            {
                Write(GetString("Rest_NotAvailable"));
                return;
            }            

            // Prototypes hide null attributes and get no object ID link, so the last two arguments
            // are unused.
            WriteGraphicFeature(proto, false, false, null, null);  
        }


        /// <summary>
        /// Writes the attributes of one data object, then its geometry when it is a GraphicFeature.
        /// includeNulls decides whether null attributes get a not-available line. addDataObjectLink
        /// makes the attribute whose key matches oidPropName, compared case-insensitively, into a
        /// link under dataTableURL.
        /// </summary>
        protected void WriteGraphicFeature(DataObject dataObject, bool includeNulls, bool addDataObjectLink, string dataTableURL, string oidPropName)
        {
            Write("<ul>");

            // The attributes heading and inner list appear only when there is at least one
            // property, but the outer list tags are always written.
            if ((dataObject.Properties != null) && (dataObject.Properties.PropertyArray != null) && (dataObject.Properties.PropertyArray.Length > 0))
            {
                WritePropertyLocNoBoldNoBr("Rest_Attributes", "");
                Write("<ul>");
                foreach (PropertySetProperty property in dataObject.Properties.PropertyArray)
                {
                    string s = null;
                    string key = HttpUtility.HtmlEncode(property.Key);

                    // With a null value and includeNulls false, s stays null and nothing is
                    // formatted for that property.
                    if (property.Value == null)
                    {
                        if (includeNulls)
                        {
                            // null values are OK, as they're normally appended items
                            s = string.Format("<li><i>{0}</i>: {1}</li>", key, GetString("Rest_NotAvailable"));
                        }
                    }
                    else if (addDataObjectLink && string.Compare(property.Key, oidPropName, true) == 0)
                    {
                        // build up a link for a dataobject URL
                        string link = string.Format("<a href=\"{0}/{1}\">{2}</a>", HttpUtility.HtmlAttributeEncode(dataTableURL), HttpUtility.HtmlAttributeEncode(property.Value.ToString()), HttpUtility.HtmlEncode(property.Value.ToString()));
                        // With dataTableURL ".../FeatureServer/0" and an object ID of 12, the link
                        // target is ".../FeatureServer/0/12" and the link text is "12".
                        s = string.Format("<li><i>{0}</i>: {1}</li>", key, link);                        
                    }
                    else if (property.Value is DateTime)
                    {
                        // do a conversion to to display with 'Z'
                        string utcDateTime = "";

                        DateTime time = (DateTime)property.Value;

                        // show this as a UTC time. NOTE - for now, just roundtrip time values as UTC
                        // NOTE: ArcGIS Server always gives you datetimes in universal
                        if (time.Kind == DateTimeKind.Unspecified)
                        {
                            // An Unspecified kind is re-tagged as Utc with the same ticks, so the
                            // stored clock value is shown unchanged as UTC rather than shifted
                            // from local time. Local and Utc values are passed through as they
                            // are.
                            DateTime timeUTC = new DateTime(((DateTime)property.Value).Ticks, DateTimeKind.Utc);
                            utcDateTime = DateTimeToUTCString(timeUTC);
                        }
                        else
                        {
                            utcDateTime = DateTimeToUTCString((DateTime)property.Value);
                        }

                        s = string.Format("<li><i>{0}</i>: {1}</li>", key, HttpUtility.HtmlEncode(utcDateTime));
                    }
                    else
                    {
                        s = string.Format("<li><i>{0}</i>: {1}</li>", key, HttpUtility.HtmlEncode(property.Value.ToString()));
                    }

                    Write(s);
                }
                Write("</ul>");
            }
            Write("</ul>");

            // Geometry is written only for GraphicFeature instances with a non-null geometry;
            // plain DataObjects stop after the attributes.
            GraphicFeature gf = dataObject as GraphicFeature;

            if(gf != null && gf.Geometry != null)
            {
                WriteGeometry(gf.Geometry);
            }
        }

        /// <summary>
        /// Compares case-insensitively and returns the selected attribute text for a match or an
        /// empty string otherwise. Callers concatenate the result directly into the option tag.
        /// </summary>
        protected string WriteSelected(string selectItem, string chosenItem)
        {
            if (string.Compare(selectItem, chosenItem, true) == 0)
            {
                return ("selected = \"true\"");
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes one table row with the localized label and a textarea. Only the value is
        /// HTML-encoded; name, rows and cols are inserted as given.
        /// </summary>
        protected void WriteTextArea(string label, string name, string value, string rows, string cols)
        {            
            WriteLine("<tr valign=\"top\">");
            WriteLine("<td>");
            Write(GetString(label));
            WriteLine("</td>");
            WriteLine(string.Format("<td><textarea name=\"{0}\" rows=\"{1}\" cols=\"{2}\">{3}</textarea></td>", name, rows, cols, HttpUtility.HtmlEncode(value)));
            WriteLine("</tr>");
        }

        protected void WriteYesNoRadio(string label, string name, string value)
        {
            // bool.Parse accepts "true" or "false" in any case and throws FormatException for
            // other text and ArgumentNullException for null.
            bool boolvalue = bool.Parse(value);
            WriteYesNoRadio(label, name, boolvalue);
        }

        /// <summary>
        /// Writes two radio inputs sharing one name, so exactly one is marked checked: the true
        /// button when value is true, the false button otherwise.
        /// </summary>
        protected void WriteYesNoRadio(string label, string name, bool value)
        {
            WriteLine("<tr>");

            Write("<td>");
            Write(GetString(label));
            WriteLine("</td>");

            WriteLine("<td>");            
            Write(string.Format("<input type=\"radio\" name=\"{0}\" value=\"true\"{1}/>",
                name, value ? " checked='true'" : ""));

            Write(GetString("Rest_True"));

            WriteLine("&nbsp;");

            Write(string.Format("<input type=\"radio\" name=\"{0}\" value=\"false\"{1}/>",
                name, !value ? " checked='true'" : ""));

            Write(GetString("Rest_False"));
            WriteLine("</td>");

            WriteLine("</tr>");
        }

        /// <summary>
        /// Option values are the esriGeometry names submitted as geometryType; chosenItem selects
        /// one of them case-insensitively, and no match leaves the browser default.
        /// </summary>
        protected void WriteGeometryTypeCombo(string chosenItem)
        {
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_GeometryType")));
            WriteLine("<td>");
            WriteLine("<select name='geometryType'>");
            WriteLine("<option value='esriGeometryEnvelope'" + WriteSelected("esriGeometryEnvelope", chosenItem) + ">" + GetString("Rest_Envelope") + "</option>");
            WriteLine("<option value='esriGeometryPoint' " + WriteSelected("esriGeometryPoint", chosenItem) + ">" + GetString("Rest_Point") + "</option>");
            WriteLine("<option value='esriGeometryPolyline' " + WriteSelected("esriGeometryPolyline", chosenItem) + ">" + GetString("Rest_Polyline") + "</option>");
            WriteLine("<option value='esriGeometryPolygon' " + WriteSelected("esriGeometryPolygon", chosenItem) + ">" + GetString("Rest_Polygon") + "</option>");
            WriteLine("<option value='esriGeometryMultipoint' " + WriteSelected("esriGeometryMultipoint", chosenItem) + ">" + GetString("Rest_Multipoint") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");
        }

        /// <summary>
        /// Same pattern as the geometry combo for the spatialRel parameter, with nine relationship
        /// options.
        /// </summary>
        protected void WriteSpatialRelCombo(string chosenItem)
        {
            WriteLine("<tr>");
            WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRelationship")));
            WriteLine("<td>");
            WriteLine("<select name='spatialRel'>");
            WriteLine("<option value='esriSpatialRelIntersects' " + WriteSelected("esriSpatialRelIntersects", chosenItem) + " >" + GetString("Rest_Intersects")+"</option> ");
            WriteLine("<option value='esriSpatialRelContains'" + WriteSelected("esriSpatialRelContains", chosenItem) + " >" + GetString("Rest_Contains")+"</option> ");
            WriteLine("<option value='esriSpatialRelCrosses'" + WriteSelected("esriSpatialRelCrosses", chosenItem) + " >" + GetString("Rest_Crosses") + "</option> ");
            WriteLine("<option value='esriSpatialRelEnvelopeIntersects'" + WriteSelected("esriSpatialRelEnvelopeIntersects", chosenItem) + " >" + GetString("Rest_EnvelopeIntersects")+"</option> ");
            WriteLine("<option value='esriSpatialRelIndexIntersects'" + WriteSelected("esriSpatialRelIndexIntersects", chosenItem) + " >" + GetString("Rest_IndexIntersects") + "</option> ");
            WriteLine("<option value='esriSpatialRelOverlaps'" + WriteSelected("esriSpatialRelOverlaps", chosenItem) + " >" + GetString("Rest_Overlaps")+"</option> ");
            WriteLine("<option value='esriSpatialRelTouches'" + WriteSelected("esriSpatialRelTouches", chosenItem) + " >" + GetString("Rest_Touches") + "</option> ");
            WriteLine("<option value='esriSpatialRelWithin'" + WriteSelected("esriSpatialRelWithin", chosenItem) + " >" + GetString("Rest_Within")+"</option> ");
            WriteLine("<option value='esriSpatialRelRelation'" + WriteSelected("esriSpatialRelRelation", chosenItem) + " >" + GetString("Rest_Relation")+"</option> ");
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");
        }


        /// <summary>
        /// The one-argument overload limits the list to HTML and JSON; passing false also adds the
        /// AMF option.
        /// </summary>
        protected void WriteFormatComboBox(string chosenItem)
        {
            WriteFormatComboBox(chosenItem, true);
        }

        protected void WriteFormatComboBox(string chosenItem, bool htmlAndJsonOnly)
        {
            WriteLine("<tr>");
            WriteLine("<td>");
            Write(GetString("Rest_Format"));
            WriteLine("</td>");
            WriteLine("<td>");
            // The select is named f, the format parameter. The pjson option is marked selected
            // when chosenItem is "json".
            WriteLine(string.Format("<select name=\"{0}\">", "f"));
            WriteLine("<option value='html'" + WriteSelected("html", chosenItem) + ">" + GetString("Rest_HTML") + "</option>");
            // NOTE - ADSF resolves 'pjson' as json (we never write json out without the 'p')
            WriteLine("<option value='pjson'" + WriteSelected("json", chosenItem) + ">" + GetString("Rest_JSON") + "</option>");
            if (!htmlAndJsonOnly)
            {
                WriteLine("<option value='amf'" + WriteSelected("amf", chosenItem) + ">" + GetString("Rest_AMF") + "</option>");
            }
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");
        }


        /// <summary>
        /// The View In heading is always written. The ArcGIS.com link appears only when security is
        /// off or the service allows KML, and also requires a configured ArcGISDotCOM address. The
        /// service URL is URL-encoded into the url parameter with source=sd.
        /// </summary>
        private void WriteViewInOptions()
        {
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ViewInLabel")));

            if (!handler.RestAppConfig.SecurityEnabled || handler.FeatureServiceInfo.AllowKML)
            {
                if (!string.IsNullOrEmpty(handler.RestConfig.JsApi.ArcGISDotCOM))
                {
                    // link through REST API uri to ArcGIS.com, escaping to be able to send thru as param string
                    string urlToMap = string.Format("{0}/{1}", handler.ServicesApplicationPath, handler.RawRestUri);
                    urlToMap = HttpUtility.UrlEncode(urlToMap);
                    string jsAppLink = string.Format("{0}?url={1}&source={2}", handler.RestConfig.JsApi.ArcGISDotCOM, urlToMap, HttpUtility.UrlEncode("sd"));
                    WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}\" target=\"_blank\">{1}</a>", jsAppLink, GetString("Rest_ArcGISDotCOM")));
                }
            }
            WriteBreakingLine("<br/>");
         }   

    }

    /// <summary>
    /// Renders a single feature instead of layer metadata while reusing the layer formatter's
    /// helpers. Its handler, title and header fields hide the base fields of the same names.
    /// </summary>
    internal class FeatureHtmlFormatter : FeatureLayerHtmlFormatter
    {
        private FeatureRequestHandler handler;
        private string header;
        private string title;

        public FeatureHtmlFormatter(FeatureRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFeatureBreadcrumbs(handler);
        }


        /// <summary>
        /// base.Init runs first, then the request is executed here so that handler.result is filled
        /// before Title, Header or WriteBody read it.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // get the feature first, if any
            handler.ExecuteRequest();
        }

        protected override string Title
        {
            get
            {
                if (title != null)
                {
                    return title;
                }

                // The title counts as found only when there are no errors and at least one result
                // feature. Either outcome is formatted with handler.featureID and then cached.
                if (handler.Errors.Count == 0 && handler.result.resultFeatures.Length > 0)
                {
                    title = string.Format(GetString("Rest_Feature"), handler.featureID);
                }
                else
                {
                    title = string.Format(GetString("Rest_ErrorFeatureNotFound"), handler.featureID);
                }

                return title;
            }
        }

        protected override string Header
        {
            get
            {
                if (header != null)
                {
                    return header;
                }

                // Uses the same test and the same resource keys as Title, so the two values match
                // but are cached separately.
                if (handler.Errors.Count == 0 && handler.result.resultFeatures.Length > 0)
                {
                    header = string.Format(GetString("Rest_Feature"), handler.featureID);
                }
                else
                {
                    header = string.Format(GetString("Rest_ErrorFeatureNotFound"), handler.featureID);
                }

                return header;
            }
        }

        /// <summary>
        /// On errors or an empty result the body is only the code label formatted with 404; the
        /// rest of the page is skipped.
        /// </summary>
        protected override void WriteBody()
        {
            if (handler.Errors.Count > 0 || handler.result.resultFeatures.Length == 0)
            {
                Write("<b>");
                Write(string.Format(GetString("Rest_CodeLabel"), 404));
                WriteLine("</b>");
                WriteBreakingLine();
                WriteBreakingLine();
                return;
            }

            // Only the first result feature is shown. The table URL is RawUrl with its last
            // segment removed, so ".../FeatureServer/0/12" becomes ".../FeatureServer/0", and it
            // is used to link the object ID attribute.
            DataObject dataObject = handler.result.resultFeatures[0];

            // add a link after the Object ID field to link to the feature positively

            // compose the URL for the data object table url that we're in
            string tableURL = handler.RawUrl.Substring(0, handler.RawUrl.LastIndexOf('/'));

            string oidPropName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).OIDPropName; 

            // Null attributes are shown and the object ID field is linked, unlike the prototype
            // rendering.
            WriteGraphicFeature(dataObject, true, true, tableURL, oidPropName);

            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));

            // This link asks for f=json with pretty=true, where the layer page uses f=pjson.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));

            Write("<br/><br/>");

            // The child resources heading appears only when at least one of the two links below
            // will be written.
            if (handler.HasAttachments || handler.HTMLPopupType != esriServerHTMLPopupType.esriServerHTMLPopupTypeNone)
            {
                WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ChildResourcesLabel")));
            }

            string url = handler.RawUrl;

            // A trailing slash is ensured before encoding so the child names append cleanly:
            // ".../0/12" becomes ".../0/12/attachments".
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            url = HttpUtility.HtmlAttributeEncode(url);

            if (handler.HasAttachments)
            {
                WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}{1}\">{2}</a>", url, "attachments", GetString("Rest_AtttachmentInfos")));
            }

            if (handler.HTMLPopupType != esriServerHTMLPopupType.esriServerHTMLPopupTypeNone)
            {
                WriteLine(string.Format("&nbsp;&nbsp;<a href=\"{0}{1}\">{2}</a>", url, "htmlPopup", GetString("Rest_HtmlPopup")));
            }
            Write("<br/><br/>");

            // Attachment operations are offered only when the layer has attachments; otherwise no
            // operations section is written.
            if (handler.HasAttachments)
            {
                List<Pair> operations = new List<Pair>();

                operations.Add(new Pair("addAttachment", GetString("Rest_AddAttachment")));
                operations.Add(new Pair("updateAttachment", GetString("Rest_UpdateAttachment")));                
                operations.Add(new Pair("deleteAttachments", GetString("Rest_DeleteAttachments")));
                WriteSupportedOperations(operations);                
            }
        }            
    }

    /// <summary>
    /// Renders the deleteAttachments operation page for one feature: a POST form when the handler
    /// cannot execute, otherwise the edit results.
    /// </summary>
    internal class DeleteAttachmentsHtmlFormatter : FeatureHtmlFormatter
    {
        private DeleteAttachmentsRequestHandler handler;
       
        public DeleteAttachmentsHtmlFormatter(DeleteAttachmentsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            // base.Init is not called, so neither the base initialization nor the feature fetch
            // runs. A format of exactly "help" (case-sensitive) only sets a redirect to the help
            // page.
            if (handler.Format == "help")
            {
                handler.RedirectUrl = string.Format("{0}{1}", handler.HelpURLBase, handler.HelpPage);
            }
        }

        /// <summary>
        /// Not cached: the localized text is formatted with featureID on every access.
        /// </summary>
        protected override string Title
        {
            get
            {
                return string.Format(GetString("Rest_DeleteAttachmentsTitle"), handler.featureID);
            }
        }

        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_DeleteAttachmentsHeader"), handler.featureID);
            }

        }

        /// <summary>
        /// handler.CanExecute chooses between running the delete and showing the input form.
        /// </summary>
        protected override void WriteBody()
        {
            if (handler.CanExecute())
            {
                WriteResults();
            }
            else
            {
                WriteForm();
            }
        }

        /// <summary>
        /// Writes a POST form with an attachmentIds text box prefilled from
        /// handler.inAttachmentIdsStr, an f select limited to HTML and JSON, and a submit button.
        /// Three line breaks follow the POST-only notice.
        /// </summary>
        private void WriteForm()
        {
            WriteLine("<i>");
            WriteLine(GetString("Rest_POSTOnly_Operation"));
            WriteLine("</i>");
            WriteBreakingLine();
            WriteBreakingLine();
            WriteBreakingLine();

            WriteLine("<form method='post'>");
            WriteLine("<table class='formTable'>");

            WriteTextInput("Rest_AttachmentIDs", "attachmentIds", handler.inAttachmentIdsStr, null);

            string format = handler.Format;
            WriteLine("<tr>");
            WriteLine("<td>");
            WriteLabelLoc("Rest_Format");
            WriteLine("</td>");
            WriteLine("<td>");
            WriteLine(string.Format("<select name=\"{0}\">", "f"));
            WriteLine("<option value='html'" + WriteSelected("html", format) + ">" + GetString("Rest_HTML") + "</option>");
            // NOTE - ADSF resolves 'pjson' as json (we never write json out without the 'p')
            WriteLine("<option value='pjson'" + WriteSelected("json", format) + ">" + GetString("Rest_JSON") + "</option>");
            WriteLine("</select>");
            WriteLine("</td>");

            WriteLine("</tr>");
            WriteLine("<tr><td colspan='2' align='left'><input type='submit' value='" + GetString("Rest_DeleteAttachments") + "' /></td></tr>");

            WriteLine("</table>");
            WriteLine("</form>");
        }

        private void WriteResults()
        {
            // A GET request records an error and returns before the handler executes; the
            // comparison is exact and case-sensitive.
            if (handler.Context.Request.HttpMethod == "GET")
            {
                handler.Errors.Add("'GET' method not supported.");
                return;
            }

            handler.ExecuteRequest();

            // Nothing is written when the handler produced no results or recorded errors, so the
            // page shows only what the base writes for those errors.
            if (handler.deleteAttachmentResults == null || handler.Errors.Count > 0)
            {
                return;
            }

            WriteLine(GetString("Rest_DeleteAttachmentsResultsLabel"));
            WriteBreakingLine();
            WriteBreakingLine();
            
            // fullUrl stays null and is passed as null to the shared edit-results writer.
            string fullUrl = null;

            AddFeaturesHtmlFormatter.WriteEditResults(this, handler.deleteAttachmentResults, fullUrl);
        }
    }


   
}
