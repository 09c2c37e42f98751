// Stand-in for the GIS server's feature and mobile services (the FeatureServer and MobileServer
// extensions of a map service) behind the SDK's proxies FeatureServerProxy, FeatureServerDcomProxy
// and MobileServerDcomProxy. They answer from the map service's data (services/[folder/]name.MapServer/,
// see MapService.cs), read each time: FeatureLayers.xml (GraphicFeatureLayer[]) and FeatureTables.xml
// (DataObjectTable[]), the feature view of the map's layers and tables with the map's ids;
// FeaturePopups.xml (PropertySet: table id -> URL popup with {FIELD} placeholders); MobileMapInfo.xml.
// The rows are the map's Table<id>.xml, the attachments its Attachments<id>.xml and files
// attachments/<id>/<attachment id>/<name>: edits write them back, so a map query shows them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public partial class FeatureServerProxy : ETagSupport, IDisposable
    {
        [NonSerialized]
        private SiteServerContext context;

        public static FeatureServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            FeatureServerProxy proxy = new FeatureServerProxy();
            proxy.Open(SiteServerContext.Open(server, service, "MapServer", identity, userInfo));
            return proxy;
        }

        protected void Open(ESRI.ArcGIS.Server.IServerContext serverContext)
        {
            context = Extension(serverContext, "FeatureServer");
        }

        /// <summary>A map service's context whose extension of that type is enabled; else it throws.</summary>
        internal static SiteServerContext Extension(ESRI.ArcGIS.Server.IServerContext serverContext, string type)
        {
            SiteServerContext site = SiteData.Context(serverContext);
            MapDocumentData.LayOut(site);
            if (!string.Equals(site.TypeName, "MapServer", StringComparison.OrdinalIgnoreCase) || site.Extension(type) == null || !Directory.Exists(site.DataPath))
                throw new InvalidOperationException("The service " + site.Name + " has no enabled " + type + " extension.");
            return site;
        }

        private DataObjectTable Table(int tableID)
        {
            DataObjectTable table = SiteData.Read<GraphicFeatureLayer[]>(context, "FeatureLayers.xml").FirstOrDefault(l => l.ID == tableID)
                ?? SiteData.Read<DataObjectTable[]>(context, "FeatureTables.xml").FirstOrDefault(t => t.ID == tableID);
            if (table == null)
                throw new ArgumentException("The feature service has no layer or table " + tableID + ".");
            return table;
        }

        private static string RowsFile(int tableID)
        {
            return "Table" + tableID.ToString(CultureInfo.InvariantCulture) + ".xml";
        }

        private RecordSet Rows(int tableID)
        {
            return SiteData.Read<RecordSet>(context, RowsFile(tableID));
        }

        private MapServerProxy Map()
        {
            return new MapServerDcomProxy(context, false);
        }

        /// <summary>
        /// The layers come from FeatureLayers.xml, reread on each call, instead of from a request
        /// to the server. The options are ignored, so symbols come back as stored, whatever picture
        /// output the options ask for.
        /// </summary>
        public GraphicFeatureLayer[] GetLayers(ServerSymbolOutputOptions options)
        {
            return Answer(SiteData.Read<GraphicFeatureLayer[]>(context, "FeatureLayers.xml"));
        }

        /// <summary>
        /// The options and the flag are ignored here. The tables are those of FeatureTables.xml,
        /// exactly as stored.
        /// </summary>
        public DataObjectTable[] GetTables(ServerSymbolOutputOptions options, bool flag)
        {
            return Answer(SiteData.Read<DataObjectTable[]>(context, "FeatureTables.xml"));
        }

        private Record[] Select(int tableID, QueryFilter filter, out RecordSet rows)
        {
            DataObjectTable table = Table(tableID);
            rows = Rows(tableID);
            return RecordSelection.Select(rows, filter, null, table.StartTimeFieldName, table.EndTimeFieldName);
        }

        /// <summary>
        /// The selected rows with the filter's fields (empty: the object id alone), projected to its
        /// output spatial reference: as DataObjects (Native) or as feature-set JSON or AMF bytes.
        /// </summary>
        public ServiceData Query(int tableID, string version, QueryFilter filter, ServiceDataOptions options)
        {
            // The version is ignored, so every version sees the same rows. The options'
            // TransportType is never read, so JSON and AMF bytes always come back embedded, unlike
            // the SDK's service, where the transport type chooses between embedded data and a URL.
            RecordSet rows;
            Record[] selected = Select(tableID, filter, out rows);
            string subFields = string.IsNullOrEmpty(filter.SubFields) ? Table(tableID).OIDPropName : filter.SubFields;
            RecordSet result = RecordSelection.Output(rows.Fields, selected, subFields, filter.OutputSpatialReference);
            ServiceData data = new ServiceData();
            if (options.Format == "JSON")
                data.EmbeddedData = FeatureJson.Bytes(FeatureJson.FeatureSet(result, Table(tableID).DisplayPropName));
            else if (options.Format == "AMF")
                data.EmbeddedData = Amf3Writer.Serialize(FeatureJson.FeatureSet(result, Table(tableID).DisplayPropName));
            else
                data.Object = new DataObjects { DataObjectArray = DataObjectsOf(result.Fields, result.Records), SpatialReference = RecordSelection.SpatialReferenceOf(result.Fields) };
            return Answer(data);
        }

        /// <summary>Records as data objects: GraphicFeature with its geometry where the fields have one, else DataObject.</summary>
        private static DataObject[] DataObjectsOf(Fields fields, Record[] records)
        {
            int shape = RecordSelection.FieldIndex(fields, esriFieldType.esriFieldTypeGeometry);
            return (records ?? new Record[0]).Select(r =>
            {
                PropertySet properties = new PropertySet
                {
                    PropertyArray = fields.FieldArray.Select((f, i) => new PropertySetProperty { Key = f.Name, Value = r.Values[i] })
                        .Where((p, i) => i != shape).ToArray(),
                };
                return shape < 0 ? new DataObject { Properties = properties } : new GraphicFeature { Properties = properties, Geometry = r.Values[shape] as Geometry };
            }).ToArray();
        }

        public int[] QueryIDs(int tableID, string version, QueryFilter filter)
        {
            // As in Query, QueryIDs and GetCount ignore the version and count or list the same
            // rows for any version name.
            RecordSet rows;
            Record[] selected = Select(tableID, filter, out rows);
            return Answer(selected.Select(r => RecordSelection.ObjectId(rows.Fields, r)).ToArray());
        }

        public int GetCount(int tableID, string version, QueryFilter filter)
        {
            RecordSet rows;
            return Answer(Select(tableID, filter, out rows).Length);
        }

        /// <summary>
        /// The rows related to each id through the map's relationship, as DataObjectGroups (GroupID =
        /// the id) or as the related-records JSON or AMF of the map service.
        /// </summary>
        public ServiceData QueryRelatedObjects(int tableID, int[] objectIDs, int relationshipID, string definitionExpression, string outFields, bool flag, SpatialReference outputSpatialReference, TimeReference outputTimeReference, ServiceDataOptions options)
        {
            // The flag and outputTimeReference are never read here, so related dates come back as
            // stored rather than in a requested time reference.
            Table(tableID);
            RelateDescription relate = new RelateDescription
            {
                RelationshipID = relationshipID,
                RelatedTableFields = outFields,
                RelatedTableDefinitionExpression = definitionExpression,
                OutputSpatialReference = outputSpatialReference,
                IncludeGeometry = true,
                ResultFormat = options.Format == "JSON" ? esriRelateResultFormat.esriRelateResultJSONAsMime
                    : options.Format == "AMF" ? esriRelateResultFormat.esriRelateResultAMFAsMime : esriRelateResultFormat.esriRelateResultRelatedRecordSetObject,
            };
            QueryResult result;
            using (MapServerProxy map = Map())
                result = map.QueryRelatedRecords(null, tableID, new FIDSet { FIDArray = objectIDs }, relate);
            if (result.MimeData != null)
                return Answer(new ServiceData { EmbeddedData = result.MimeData });
            RelatedRecordSet related = (RelatedRecordSet)result.Object;
            return Answer(new ServiceData
            {
                Object = new DataObjectGroups
                {
                    DataObjectGroupArray = related.RelatedRecordGroups.Select(g => new DataObjectGroup { GroupID = g.SourceRowID, DataObjectArray = DataObjectsOf(related.RelatedRecordFields, g.Records) }).ToArray(),
                },
            });
        }

        /// <summary>
        /// Each feature's popup: the map service's for HTML text, the table's URL (FeaturePopups.xml)
        /// with {FIELD} filled from the row for a URL popup; a table without popups throws.
        /// </summary>
        public string[] QueryHTMLPopups(int tableID, int[] objectIDs)
        {
            DataObjectTable table = Table(tableID);
            if (table.HTMLPopupType == esriServerHTMLPopupType.esriServerHTMLPopupTypeAsHTMLText)
                using (MapServerProxy map = Map())
                    return Answer(map.QueryHTMLPopups(null, tableID, objectIDs));
            if (table.HTMLPopupType != esriServerHTMLPopupType.esriServerHTMLPopupTypeAsURL)
                throw new ArgumentException("The table " + tableID + " has no popups.");
            string popup = (string)SiteData.Read<PropertySet>(context, "FeaturePopups.xml").PropertyArray.First(p => p.Key == tableID.ToString(CultureInfo.InvariantCulture)).Value;
            RecordSet rows = Rows(tableID);
            List<string> popups = new List<string>();
            foreach (int id in objectIDs)
            {
                Record row = Find(rows, id);
                if (row != null)
                    popups.Add(Regex.Replace(popup, @"\{(\w+)\}", m => Uri.EscapeDataString(Convert.ToString(row.Values[RecordSelection.FieldIndex(rows.Fields, m.Groups[1].Value)], CultureInfo.InvariantCulture) ?? "")));
            }
            return Answer(popups.ToArray());
        }

        private static Record Find(RecordSet rows, int id)
        {
            return (rows.Records ?? new Record[0]).FirstOrDefault(r => RecordSelection.ObjectId(rows.Fields, r) == id);
        }

        private static EditResult Failed(int id, int code, string description)
        {
            return new EditResult { OID = id, Succeeded = false, Code = code, Description = description };
        }

        /// <summary>
        /// Sets a row's values from a data object: attributes by field name in any case (null entries
        /// and the object id skipped), the geometry in the layer's spatial reference; a value that
        /// doesn't fit its field's type throws FormatException.
        /// </summary>
        private static void SetValues(Fields fields, object[] values, DataObject dataObject)
        {
            Field[] array = fields.FieldArray;
            foreach (PropertySetProperty property in (dataObject.Properties == null ? null : dataObject.Properties.PropertyArray) ?? new PropertySetProperty[0])
            {
                int index = property == null ? -1 : RecordSelection.FieldIndex(fields, property.Key);
                if (index < 0 || array[index].Type == esriFieldType.esriFieldTypeOID || array[index].Type == esriFieldType.esriFieldTypeGeometry)
                    continue;
                values[index] = FieldValue(array[index], property.Value);
            }
            GraphicFeature feature = dataObject as GraphicFeature;
            int shape = RecordSelection.FieldIndex(fields, esriFieldType.esriFieldTypeGeometry);
            if (feature != null && feature.Geometry != null && shape >= 0)
            {
                SpatialReference sr = RecordSelection.SpatialReferenceOf(fields);
                values[shape] = GeometryEngine.Project(feature.Geometry, GeometryEngine.SpatialReferenceOf(feature.Geometry) ?? sr, sr);
            }
        }

        private static object FieldValue(Field field, object value)
        {
            if (value == null)
                return null;
            try
            {
                switch (field.Type)
                {
                    case esriFieldType.esriFieldTypeSmallInteger:
                    case esriFieldType.esriFieldTypeInteger:
                        double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        if (number != Math.Floor(number) || number < int.MinValue || number > int.MaxValue)
                            throw new FormatException();
                        return (int)number;
                    case esriFieldType.esriFieldTypeSingle:
                    case esriFieldType.esriFieldTypeDouble:
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case esriFieldType.esriFieldTypeDate:
                        return value is DateTime ? ((DateTime)value).ToUniversalTime() : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                    default:
                        string text = Convert.ToString(value, CultureInfo.InvariantCulture);
                        if (field.Length > 0 && text.Length > field.Length)
                            throw new FormatException();
                        return text;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                throw new FormatException("The value " + value + " doesn't fit the field " + field.Name + " (" + field.Type + ").");
            }
        }

        private void Save(int tableID, RecordSet rows)
        {
            SiteData.Write(context, RowsFile(tableID), rows);
        }

        /// <summary>Adds each object as a new row with the next object id.</summary>
        public EditResult[] Add(int tableID, DataObjects dataObjects)
        {
            Table(tableID);
            RecordSet rows = Rows(tableID);
            List<Record> records = (rows.Records ?? new Record[0]).ToList();
            int next = records.Select(r => RecordSelection.ObjectId(rows.Fields, r)).DefaultIfEmpty(0).Max() + 1;
            int oid = RecordSelection.FieldIndex(rows.Fields, esriFieldType.esriFieldTypeOID);
            List<EditResult> results = new List<EditResult>();
            foreach (DataObject dataObject in dataObjects.DataObjectArray ?? new DataObject[0])
            {
                object[] values = new object[rows.Fields.FieldArray.Length];
                try
                {
                    SetValues(rows.Fields, values, dataObject);
                }
                catch (FormatException e)
                {
                    results.Add(Failed(-1, 1000, e.Message));
                    continue;
                }
                values[oid] = next;
                records.Add(new Record { Values = values });
                results.Add(new EditResult { OID = next++, Succeeded = true });
            }
            rows.Records = records.ToArray();
            Save(tableID, rows);
            return results.ToArray();
        }

        /// <summary>Updates the rows that the objects' ids (the table's OIDPropName) name.</summary>
        public EditResult[] Update(int tableID, DataObjects dataObjects)
        {
            DataObjectTable table = Table(tableID);
            RecordSet rows = Rows(tableID);
            List<EditResult> results = new List<EditResult>();
            foreach (DataObject dataObject in dataObjects.DataObjectArray ?? new DataObject[0])
            {
                PropertySetProperty key = (dataObject.Properties == null ? null : dataObject.Properties.PropertyArray ?? new PropertySetProperty[0])
                    .FirstOrDefault(p => p != null && string.Equals(p.Key, table.OIDPropName, StringComparison.OrdinalIgnoreCase));
                int id = key == null || key.Value == null ? -1 : Convert.ToInt32(key.Value, CultureInfo.InvariantCulture);
                Record row = Find(rows, id);
                if (row == null)
                {
                    results.Add(Failed(id, 1019, "The " + table.Name + " has no object " + id + "."));
                    continue;
                }
                object[] values = (object[])row.Values.Clone();
                try
                {
                    SetValues(rows.Fields, values, dataObject);
                }
                catch (FormatException e)
                {
                    results.Add(Failed(id, 1000, e.Message));
                    continue;
                }
                row.Values = values;
                results.Add(new EditResult { OID = id, Succeeded = true });
            }
            Save(tableID, rows);
            return results.ToArray();
        }

        public EditResult[] DeleteByID(int tableID, int[] objectIDs)
        {
            DataObjectTable table = Table(tableID);
            RecordSet rows = Rows(tableID);
            List<EditResult> results = new List<EditResult>();
            foreach (int id in objectIDs ?? new int[0])
            {
                Record row = Find(rows, id);
                if (row == null)
                {
                    results.Add(Failed(id, 1019, "The " + table.Name + " has no object " + id + "."));
                    continue;
                }
                rows.Records = rows.Records.Where(r => r != row).ToArray();
                results.Add(new EditResult { OID = id, Succeeded = true });
            }
            Save(tableID, rows);
            DeleteAttachmentsOf(tableID, results.Where(r => r.Succeeded).Select(r => r.OID));
            return results.ToArray();
        }

        // A deleted row's attachments go with it; a table without attachments has none to delete.
        private void DeleteAttachmentsOf(int tableID, IEnumerable<int> objectIDs)
        {
            DataObjectTable table = Table(tableID);
            if (!table.HasAttachmentsSpecified || !table.HasAttachments)
                return;
            int[] attachmentIDs = Attachments(tableID).Where(a => objectIDs.Contains(a.ParentID)).Select(a => a.AttachmentID).ToArray();
            if (attachmentIDs.Length > 0)
                DeleteAttachments(tableID, attachmentIDs);
        }

        /// <summary>Deletes the rows that the filter selects.</summary>
        public void Delete(int tableID, string version, QueryFilter filter)
        {
            // The version is ignored here too: the rows the filter selects are removed from the
            // single stored table for every version.
            RecordSet rows;
            Record[] selected = Select(tableID, filter, out rows);
            rows.Records = rows.Records.Except(selected).ToArray();
            Save(tableID, rows);
            DeleteAttachmentsOf(tableID, selected.Select(r => RecordSelection.ObjectId(rows.Fields, r)));
        }

        public TableEditResult[] ApplyEdits(TableEdit[] tableEdits)
        {
            return tableEdits.Select(edit => new TableEditResult
            {
                AddResults = edit.Adds == null ? new EditResult[0] : Add(edit.LayerOrTableID, edit.Adds),
                UpdateResults = edit.Updates == null ? new EditResult[0] : Update(edit.LayerOrTableID, edit.Updates),
                DeleteResults = edit.Deletes == null ? new EditResult[0] : DeleteByID(edit.LayerOrTableID, edit.Deletes),
            }).ToArray();
        }

        public AttachmentInfo[] QueryAttachmentInfos(int tableID, int[] objectIDs)
        {
            Table(tableID);
            using (MapServerProxy map = Map())
                return Answer(map.QueryAttachmentInfos(null, tableID, objectIDs));
        }

        public AttachmentData[] QueryAttachmentData(int tableID, int[] attachmentIDs, esriTransportType transportType)
        {
            Table(tableID);
            using (MapServerProxy map = Map())
                return Answer(map.QueryAttachmentData(null, tableID, attachmentIDs, transportType));
        }

        private static string AttachmentsFile(int tableID)
        {
            return "Attachments" + tableID.ToString(CultureInfo.InvariantCulture) + ".xml";
        }

        /// <summary>The attachments of a table that has them; a table without throws.</summary>
        private List<AttachmentInfo> Attachments(int tableID)
        {
            DataObjectTable table = Table(tableID);
            if (!table.HasAttachmentsSpecified || !table.HasAttachments)
                throw new ArgumentException("The " + table.Name + " has no attachments.");
            return File.Exists(System.IO.Path.Combine(context.DataPath, AttachmentsFile(tableID)))
                ? SiteData.Read<AttachmentInfo[]>(context, AttachmentsFile(tableID)).ToList() : new List<AttachmentInfo>();
        }

        private string AttachmentFolder(int tableID, int attachmentID)
        {
            return System.IO.Path.Combine(context.DataPath, "attachments", tableID.ToString(CultureInfo.InvariantCulture), attachmentID.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Writes an attachment's file (in a folder of its own) and takes its size.</summary>
        private void WriteAttachment(int tableID, AttachmentData data)
        {
            string folder = AttachmentFolder(tableID, data.AttachmentInfo.AttachmentID);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(System.IO.Path.Combine(folder, System.IO.Path.GetFileName(data.AttachmentInfo.Name)), data.Data ?? new byte[0]);
            data.AttachmentInfo.Size = (data.Data ?? new byte[0]).Length;
        }

        /// <summary>
        /// Writes each attachment that place puts among the table's attachment infos (it answers
        /// null, else why not) and saves the infos.
        /// </summary>
        private EditResult[] WriteAttachments(int tableID, AttachmentData[] attachments, Func<List<AttachmentInfo>, AttachmentInfo, string> place)
        {
            List<AttachmentInfo> infos = Attachments(tableID);
            List<EditResult> results = new List<EditResult>();
            foreach (AttachmentData data in attachments)
            {
                string error = place(infos, data.AttachmentInfo);
                if (error != null)
                {
                    results.Add(Failed(data.AttachmentInfo.AttachmentID, 1019, error));
                    continue;
                }
                WriteAttachment(tableID, data);
                results.Add(new EditResult { OID = data.AttachmentInfo.AttachmentID, Succeeded = true });
            }
            SiteData.Write(context, AttachmentsFile(tableID), infos.ToArray());
            return results.ToArray();
        }

        /// <summary>Adds each attachment with a new id to its feature, which must exist.</summary>
        public EditResult[] AddAttachments(int tableID, AttachmentData[] attachments)
        {
            RecordSet rows = Rows(tableID);
            return WriteAttachments(tableID, attachments, (infos, info) =>
            {
                if (Find(rows, info.ParentID) == null)
                    return "There is no feature " + info.ParentID + ".";
                info.AttachmentID = infos.Select(a => a.AttachmentID).DefaultIfEmpty(0).Max() + 1;
                infos.Add(info);
                return null;
            });
        }

        /// <summary>Replaces the attachments that AttachmentInfo.AttachmentID names.</summary>
        public EditResult[] UpdateAttachments(int tableID, AttachmentData[] attachments)
        {
            return WriteAttachments(tableID, attachments, (infos, info) =>
            {
                int index = infos.FindIndex(a => a.AttachmentID == info.AttachmentID && a.ParentID == info.ParentID);
                if (index < 0)
                    return "The feature " + info.ParentID + " has no attachment " + info.AttachmentID + ".";
                infos[index] = info;
                return null;
            });
        }

        public EditResult[] DeleteAttachments(int tableID, int[] attachmentIDs)
        {
            List<AttachmentInfo> infos = Attachments(tableID);
            List<EditResult> results = new List<EditResult>();
            foreach (int id in attachmentIDs)
            {
                if (infos.RemoveAll(a => a.AttachmentID == id) == 0)
                {
                    results.Add(Failed(id, 1019, "There is no attachment " + id + "."));
                    continue;
                }
                if (Directory.Exists(AttachmentFolder(tableID, id)))
                    Directory.Delete(AttachmentFolder(tableID, id), true);
                results.Add(new EditResult { OID = id, Succeeded = true });
            }
            SiteData.Write(context, AttachmentsFile(tableID), infos.ToArray());
            return results.ToArray();
        }

        /// <summary>
        /// Disposing releases nothing in this stub, where the SDK's proxy frees its connection.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class FeatureServerDcomProxy
    {
        public FeatureServerDcomProxy(ESRI.ArcGIS.Server.IServerContext serverContext, bool releaseContext)
        {
            // The releaseContext argument is ignored and Dispose is empty, so the server context
            // is never released through this proxy, unlike the SDK's DCOM proxy.
            Open(serverContext);
        }
    }

    public partial class MobileServerProxy
    {
        [NonSerialized]
        private SiteServerContext context;

        protected void Open(ESRI.ArcGIS.Server.IServerContext serverContext)
        {
            context = FeatureServerProxy.Extension(serverContext, "MobileServer");
        }

        /// <summary>The map's mobile description (MobileMapInfo.xml).</summary>
        public MobileMapInfo GetMobileMapInfo()
        {
            // The mobile map description is read from MobileMapInfo.xml on each call, instead of
            // being asked of the server's mobile service.
            return SiteData.Read<MobileMapInfo>(context, "MobileMapInfo.xml");
        }
    }
}
