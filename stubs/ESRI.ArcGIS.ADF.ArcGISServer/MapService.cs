// Stand-in for the GIS server's map service object behind the SDK's map service proxies
// (MapServerProxy, MapServerDcomProxy). It answers from the service's data in the site folder,
// services/[folder/]name.MapServer/, read each time:
//   MapName.xml (string), DocumentInfo.xml and ConfigurationInfo.xml (PropertySet), MapServerInfo.xml,
//   DrawingDescriptions.xml (LayerDrawingDescription[]), SubtypeInfos.xml (MapTableSubtypeInfo[]),
//   CacheDescriptionInfo.xml and CacheStorageInfo.xml (a cached service only), Table<id>.xml
//   (RecordSet of a layer or table), Attachments<id>.xml (AttachmentInfo[]) with the files
//   attachments/<id>/<attachment id>/<name>, Relationships.xml (PropertySet: relationship id ->
//   "<origin table>.<key field>=<destination table>.<key field>").
// Drawing is not rebuilt: map images, legend swatches and tiles are blank images (BlankImage).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    public partial class MapServerProxy : ETagSupport, IDisposable
    {
        [NonSerialized]
        private SiteServerContext context;

        /// <summary>The objects that the REST app's layer file (f=lyr) asks of a map service's context.</summary>
        static MapServerProxy()
        {
            SiteServerContext.ObjectFactories["esriGISClient.AGSServerConnectionName.1"] = () => new ESRI.ArcGIS.GISClient.AGSServerConnectionName();
            SiteServerContext.ObjectFactories["esriGISClient.AGSServerObjectName.1"] = () => new ESRI.ArcGIS.GISClient.AGSServerObjectName();
            SiteServerContext.ObjectFactories["esriGISClient.AGSServerConnectionFactory.1"] = () => new ESRI.ArcGIS.GISClient.AGSServerConnectionFactory();
            SiteServerContext.ObjectFactories["esriSystem.PropertySet.1"] = () => new ESRI.ArcGIS.esriSystem.PropertySetClass();
            SiteServerContext.ObjectFactories["esriSystem.MemoryBlobStream.1"] = () => new ESRI.ArcGIS.esriSystem.MemoryBlobStream();
            SiteServerContext.ObjectFactories["esriCarto.MapServerLayer.1"] = () => new ESRI.ArcGIS.Carto.MapServerLayer();
            SiteServerContext.ObjectFactories["esriCarto.LayerFile.1"] = () => new ESRI.ArcGIS.Carto.LayerFile();
        }

        public static MapServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            MapServerProxy proxy = new MapServerProxy();
            proxy.Open(SiteServerContext.Open(server, service, "MapServer", identity, userInfo));
            return proxy;
        }

        /// <summary>Takes a map service's context: it must be a MapServer with data (laid out from its document if it has none).</summary>
        protected void Open(ESRI.ArcGIS.Server.IServerContext serverContext)
        {
            SiteServerContext site = SiteData.Context(serverContext);
            MapDocumentData.LayOut(site);
            if (!string.Equals(site.TypeName, "MapServer", StringComparison.OrdinalIgnoreCase) || !Directory.Exists(site.DataPath))
                throw new ArgumentException("The server context holds no map service: " + site.Name);
            context = site;
        }

        protected T Read<T>(string file)
        {
            return SiteData.Read<T>(context, file);
        }

        private bool Has(string file)
        {
            return File.Exists(System.IO.Path.Combine(context.DataPath, file));
        }

        /// <summary>The map's info; a map name other than the service's map (empty: the default) throws.</summary>
        private MapServerInfo Info(string mapName)
        {
            if (!string.IsNullOrEmpty(mapName) && mapName != Read<string>("MapName.xml"))
                throw new ArgumentException("The map service has no map " + mapName + ".");
            return Read<MapServerInfo>("MapServerInfo.xml");
        }

        public string GetDefaultMapName()
        {
            return Answer(Read<string>("MapName.xml"));
        }

        public MapServerInfo GetServerInfo(string mapName)
        {
            return Answer(Info(mapName));
        }

        public PropertySet GetServiceConfigurationInfo()
        {
            return Answer(Read<PropertySet>("ConfigurationInfo.xml"));
        }

        public LayerDrawingDescription[] GetDefaultLayerDrawingDescriptions(string mapName, int[] layerIDs, ServerSymbolOutputOptions options)
        {
            Info(mapName);
            return Answer(Read<LayerDrawingDescription[]>("DrawingDescriptions.xml").OfType<FeatureLayerDrawingDescription>()
                .Where(d => layerIDs == null || layerIDs.Contains(d.SourceLayerID)).ToArray<LayerDrawingDescription>());
        }

        public MapTableSubtypeInfo[] GetMapTableSubtypeInfos(string mapName, int[] tableIDs)
        {
            Info(mapName);
            return Answer(Read<MapTableSubtypeInfo[]>("SubtypeInfos.xml").Where(s => tableIDs == null || tableIDs.Contains(s.TableID)).ToArray());
        }

        /// <summary>The cache's description; null for a service without a cache.</summary>
        public CacheDescriptionInfo GetCacheDescriptionInfo(string mapName)
        {
            Info(mapName);
            return Answer(Has("CacheDescriptionInfo.xml") ? Read<CacheDescriptionInfo>("CacheDescriptionInfo.xml") : null);
        }

        /// <summary>The cache's storage; null for a service without a cache.</summary>
        public CacheStorageInfo GetCacheStorageInfo(string mapName)
        {
            Info(mapName);
            return Answer(Has("CacheStorageInfo.xml") ? Read<CacheStorageInfo>("CacheStorageInfo.xml") : null);
        }

        /// <summary>The url of a cached map's tiles: the site's cache directory url + the cache folder (CacheDir's last part) + map name + the layer's folder (`_alllayers` for -1).</summary>
        public string GetVirtualCacheDirectory(string mapName, int layerID)
        {
            Info(mapName);
            if (!Has("CacheDescriptionInfo.xml"))
                throw new InvalidOperationException("The map service has no cache.");
            string cacheDir = GISServerSite.Site.ReadValues(context.Service, "Properties")["CacheDir"];
            var directory = GISServerSite.Site.Load().ServerDirectories.First(d => (string)d.Attribute("type") == "esriSDTCache");
            string url = ((string)directory.Attribute("url")).TrimEnd('/') + "/" + System.IO.Path.GetFileName(cacheDir.TrimEnd('/', '\\')) + "/" + Read<string>("MapName.xml");
            return Answer(layerID < 0 ? url + "/_alllayers" : url + "/" + layerID.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>The cache's tiling scheme; a service without a cache fails.</summary>
        public TileCacheInfo GetTileCacheInfo(string mapName)
        {
            return CacheOf(mapName).TileCacheInfo;
        }

        /// <summary>The cache's tile image settings; a service without a cache fails.</summary>
        public TileImageInfo GetTileImageInfo(string mapName)
        {
            return CacheOf(mapName).TileImageInfo;
        }

        private CacheDescriptionInfo CacheOf(string mapName)
        {
            CacheDescriptionInfo info = GetCacheDescriptionInfo(mapName);
            if (info == null)
                throw new InvalidOperationException("The map service has no cache.");
            return info;
        }

        /// <summary>A blank tile of the cache's tile size in the format asked for (or the cache's).</summary>
        public byte[] GetMapTile(string mapName, int level, int row, int column, string format)
        {
            CacheDescriptionInfo cache = GetCacheDescriptionInfo(mapName);
            if (cache == null || cache.TileCacheInfo == null)
                throw new InvalidOperationException("The map service has no cache.");
            if (!cache.TileCacheInfo.LODInfos.Any(l => l.LevelID == level) || row < 0 || column < 0)
                throw new ArgumentException("The cache has no tile at level " + level + ", row " + row + ", column " + column + ".");
            string tileFormat = string.IsNullOrEmpty(format) ? cache.TileImageInfo.CacheTileFormat : format;
            // The tile is not read from a cache as the real map server does: any level the tiling
            // scheme lists and any non-negative row and column give a blank image of the cache's
            // tile size in the map's background colour.
            return Answer(BlankImage.Create(cache.TileCacheInfo.TileCols, cache.TileCacheInfo.TileRows, BlankImage.Parse(tileFormat),
                BlankImage.ToColor(Info(mapName).BackgroundColor), true));
        }

        /// <summary>A class per renderer symbol of each feature layer asked for (null: all), each with a blank swatch of the patch's size.</summary>
        public MapServerLegendInfo[] GetLegendInfo(string mapName, int[] layerIDs, MapServerLegendPatch legendPatch, ImageType imageType)
        {
            MapServerInfo info = Info(mapName);
            int width = legendPatch != null && legendPatch.Width > 0 ? legendPatch.Width : 20;
            int height = legendPatch != null && legendPatch.Height > 0 ? legendPatch.Height : 20;
            double dpi = legendPatch != null && legendPatch.ImageDPI > 0 ? legendPatch.ImageDPI : 96;
            List<MapServerLegendInfo> legend = new List<MapServerLegendInfo>();
            foreach (FeatureLayerDrawingDescription drawing in Read<LayerDrawingDescription[]>("DrawingDescriptions.xml").OfType<FeatureLayerDrawingDescription>())
            {
                if (layerIDs != null && !layerIDs.Contains(drawing.SourceLayerID))
                    continue;
                MapLayerInfo layer = info.MapLayerInfos.First(l => l.LayerID == drawing.SourceLayerID);
                legend.Add(new MapServerLegendInfo
                {
                    LayerID = layer.LayerID,
                    Name = layer.Name,
                    LegendGroups = new[]
                    {
                        new MapServerLegendGroup
                        {
                            // Each legend class gets a blank white swatch of the patch size, where
                            // the real map server draws the class's symbol; classes come only from
                            // simple, unique value and class breaks renderers, one per label.
                            LegendClasses = Labels(drawing.FeatureRenderer).Select(label => new MapServerLegendClass
                            {
                                Label = label,
                                SymbolImage = BlankImage.Result(context, width, height, imageType, System.Drawing.Color.White, true, dpi),
                            }).ToArray(),
                        },
                    },
                });
            }
            return Answer(legend.ToArray());
        }

        private static IEnumerable<string> Labels(FeatureRenderer renderer)
        {
            SimpleRenderer simple = renderer as SimpleRenderer;
            if (simple != null)
                return new[] { simple.Label ?? "" };
            UniqueValueRenderer unique = renderer as UniqueValueRenderer;
            if (unique != null)
                return unique.UniqueValueInfos.Select(u => u.Label ?? u.Value).Concat(unique.DefaultSymbol == null ? new string[0] : new[] { unique.DefaultLabel ?? "" });
            ClassBreaksRenderer breaks = renderer as ClassBreaksRenderer;
            if (breaks != null)
                return breaks.ClassBreakInfos.Select(b => b.Label ?? "");
            return new string[0];
        }

        /// <summary>
        /// A blank map image: the extent is the description's extent in its spatial reference, widened
        /// to the image's aspect; the scale comes from the extent, the width and the dpi.
        /// </summary>
        public MapImage ExportMapImage(MapDescription mapDescription, ImageDescription imageDescription)
        {
            MapServerInfo info = Info(null);
            ImageDisplay display = imageDescription.ImageDisplay;
            int maxWidth = Number("MaxImageWidth"), maxHeight = Number("MaxImageHeight");
            if ((maxWidth > 0 && display.ImageWidth > maxWidth) || (maxHeight > 0 && display.ImageHeight > maxHeight))
                throw new ArgumentException("The image size " + display.ImageWidth + "x" + display.ImageHeight + " is above the service's maximum.");
            double dpi = display.ImageDPI > 0 ? display.ImageDPI : 96;
            SpatialReference sr = mapDescription.SpatialReference ?? info.SpatialReference;
            EnvelopeN extent = MapExtent(mapDescription, sr, display);
            MapImage image = new MapImage
            {
                ImageWidth = display.ImageWidth,
                ImageHeight = display.ImageHeight,
                ImageDPI = dpi,
                Extent = extent,
                MapScale = (extent.XMax - extent.XMin) * MetersPerUnit(sr) / (display.ImageWidth / dpi * 0.0254),
            };
            // The map is not drawn: the image is blank in the map's background colour, transparent
            // when the description names a transparent colour, where the real map server renders
            // the layers into it.
            ImageResult blank = BlankImage.Result(context, display.ImageWidth, display.ImageHeight, imageDescription.ImageType,
                BlankImage.ToColor(info.BackgroundColor), mapDescription.TransparentColor != null, dpi);
            image.ImageData = blank.ImageData;
            image.ImageURL = blank.ImageURL;
            image.ImageType = blank.ImageType;
            return Answer(image);
        }

        /// <summary>A number of the service's properties (site.xml), 0 if it has none.</summary>
        private int Number(string key)
        {
            string value;
            return GISServerSite.Site.ReadValues(context.Service, "Properties").TryGetValue(key, out value) ? int.Parse(value, CultureInfo.InvariantCulture) : 0;
        }

        private const double MaxLatitude = 85.0511287798;

        /// <summary>Meters per unit of a spatial reference: a degree as its length on the equator for a geographic one.</summary>
        private static double MetersPerUnit(SpatialReference sr)
        {
            return GeometryEngine.IsGeographic(sr) ? 6378137 * Math.PI / 180 : GeometryEngine.MetersPerUnit(sr);
        }

        /// <summary>The description's extent in a spatial reference, widened to the image's aspect (when a display is given).</summary>
        private static EnvelopeN MapExtent(MapDescription mapDescription, SpatialReference sr, ImageDisplay display)
        {
            EnvelopeN area = mapDescription.MapArea.Extent;
            SpatialReference from = area.SpatialReference ?? sr;
            if (GeometryEngine.IsGeographic(from) && !GeometryEngine.IsGeographic(sr))
            {
                // A projection has no value at the poles: a geographic extent is cut to the latitudes it maps.
                area = new EnvelopeN { XMin = area.XMin, XMax = area.XMax, YMin = Math.Max(area.YMin, -MaxLatitude), YMax = Math.Min(area.YMax, MaxLatitude), SpatialReference = from };
            }
            EnvelopeN extent = (EnvelopeN)GeometryEngine.Project(area, from, sr);
            if (display == null || display.ImageWidth <= 0 || display.ImageHeight <= 0)
                return extent;
            double width = extent.XMax - extent.XMin, height = extent.YMax - extent.YMin;
            double aspect = (double)display.ImageWidth / display.ImageHeight;
            double cx = (extent.XMin + extent.XMax) / 2, cy = (extent.YMin + extent.YMax) / 2;
            if (width / height < aspect)
                width = height * aspect;
            else
                height = width / aspect;
            return new EnvelopeN { XMin = cx - width / 2, XMax = cx + width / 2, YMin = cy - height / 2, YMax = cy + height / 2, SpatialReference = sr };
        }

        /// <summary>The layer's (or table's) info as its fields, display field and time fields.</summary>
        private sealed class TableInfo
        {
            public int ID;
            public string Name;
            public string DisplayField;
            public string StartTimeField;
            public string EndTimeField;
            public RelateInfo[] RelateInfos;
            public MapLayerInfo Layer;
        }

        private static TableInfo Table(MapServerInfo info, int id)
        {
            MapLayerInfo layer = (info.MapLayerInfos ?? new MapLayerInfo[0]).FirstOrDefault(l => l.LayerID == id);
            if (layer != null)
                return new TableInfo { ID = id, Name = layer.Name, DisplayField = layer.DisplayField, StartTimeField = layer.StartTimeFieldName, EndTimeField = layer.EndTimeFieldName, RelateInfos = layer.RelateInfos, Layer = layer };
            StandaloneTableInfo table = (info.StandaloneTableInfos ?? new StandaloneTableInfo[0]).FirstOrDefault(t => t.ID == id);
            if (table != null)
                return new TableInfo { ID = id, Name = table.Name, DisplayField = table.DisplayField, StartTimeField = table.StartTimeFieldName, EndTimeField = table.EndTimeFieldName, RelateInfos = table.RelateInfos };
            throw new ArgumentException("The map has no layer or table " + id + ".");
        }

        /// <summary>The rows of a layer or table; a layer without data (a group) throws.</summary>
        private RecordSet Rows(int id)
        {
            string file = "Table" + id.ToString(CultureInfo.InvariantCulture) + ".xml";
            if (!Has(file))
                throw new ArgumentException("The layer " + id + " has no rows.");
            return Read<RecordSet>(file);
        }

        private static int TableID(MapTableDescription description, out string definitionExpression, out double maxAllowableOffset)
        {
            maxAllowableOffset = 0;
            LayerDescription layer = description as LayerDescription;
            if (layer != null)
            {
                definitionExpression = layer.DefinitionExpression;
                if (layer.LayerResultOptions != null && layer.LayerResultOptions.GeometryResultOptions != null)
                    maxAllowableOffset = layer.LayerResultOptions.GeometryResultOptions.MaximumAllowableOffset;
                return layer.LayerID;
            }
            StandaloneTableDescription table = (StandaloneTableDescription)description;
            definitionExpression = table.DefinitionExpression;
            return table.ID;
        }

        private Record[] Select(string mapName, MapTableDescription description, QueryFilter filter, out TableInfo table, out RecordSet rows, out double maxAllowableOffset)
        {
            string definition;
            int id = TableID(description, out definition, out maxAllowableOffset);
            table = Table(Info(mapName), id);
            rows = Rows(id);
            return RecordSelection.Select(rows, filter, definition, table.StartTimeField, table.EndTimeField);
        }

        /// <summary>The selected rows as a RecordSet (Object) and, as MimeData, in the format the options ask (JSON, AMF, KMZ).</summary>
        public QueryResult QueryData(string mapName, MapTableDescription tableDescription, QueryFilter queryFilter, QueryResultOptions queryResultOptions)
        {
            TableInfo table;
            RecordSet rows;
            double offset;
            Record[] selected = Select(mapName, tableDescription, queryFilter, out table, out rows, out offset);
            RecordSet result = RecordSelection.Output(rows.Fields, selected, queryFilter == null ? null : queryFilter.SubFields,
                queryFilter == null ? null : queryFilter.OutputSpatialReference, offset);
            return Answer(new QueryResult { Object = result, MimeData = Mime(result, table, queryResultOptions == null ? esriQueryResultFormat.esriQueryResultAMFAsMime : queryResultOptions.Format) });
        }

        private static byte[] Mime(RecordSet result, TableInfo table, esriQueryResultFormat format)
        {
            switch (format)
            {
                case esriQueryResultFormat.esriQueryResultJSONAsMime:
                    return FeatureJson.Bytes(FeatureJson.FeatureSet(result, table.DisplayField));
                case esriQueryResultFormat.esriQueryResultKMLAsMime:
                    return FeatureKmz.Zip(table.Name, FeatureKmz.Placemarks(result, table.DisplayField));
                default:
                    return Amf3Writer.Serialize(FeatureJson.FeatureSet(result, table.DisplayField));
            }
        }

        public int[] QueryRowIDs(string mapName, MapTableDescription tableDescription, QueryFilter queryFilter)
        {
            TableInfo table;
            RecordSet rows;
            double offset;
            Record[] selected = Select(mapName, tableDescription, queryFilter, out table, out rows, out offset);
            return Answer(selected.Select(r => RecordSelection.ObjectId(rows.Fields, r)).ToArray());
        }

        public int QueryRowCount(string mapName, MapTableDescription tableDescription, QueryFilter queryFilter)
        {
            TableInfo table;
            RecordSet rows;
            double offset;
            return Answer(Select(mapName, tableDescription, queryFilter, out table, out rows, out offset).Length);
        }

        /// <summary>
        /// The rows related to each source row through a relationship's key fields (Relationships.xml),
        /// with the related table's definition expression, fields, output spatial reference and geometry
        /// as the description asks; as the object and in the result format asked (JSON, AMF).
        /// </summary>
        public QueryResult QueryRelatedRecords(string mapName, int sourceTableID, FIDSet sourceFIDSet, RelateDescription relateDescription)
        {
            MapServerInfo info = Info(mapName);
            TableInfo source = Table(info, sourceTableID);
            RelateInfo relate = (source.RelateInfos ?? new RelateInfo[0]).FirstOrDefault(r => r.RelationshipID == relateDescription.RelationshipID);
            if (relate == null)
                throw new ArgumentException("The table " + sourceTableID + " has no relationship " + relateDescription.RelationshipID + ".");
            string sourceKey, relatedKey;
            RelationshipKeys(relate.RelationshipID, sourceTableID, out sourceKey, out relatedKey);
            RecordSet sourceRows = Rows(sourceTableID), relatedRows = Rows(relate.RelatedTableID);
            int sourceKeyIndex = RecordSelection.FieldIndex(sourceRows.Fields, sourceKey), relatedKeyIndex = RecordSelection.FieldIndex(relatedRows.Fields, relatedKey);
            Record[] candidates = RecordSelection.Select(relatedRows, null, relateDescription.RelatedTableDefinitionExpression);
            List<int> fields = RecordSelection.SubFieldIndices(relatedRows.Fields, relateDescription.RelatedTableFields);
            if (!relateDescription.IncludeGeometry)
                fields.RemoveAll(i => relatedRows.Fields.FieldArray[i].Type == esriFieldType.esriFieldTypeGeometry);
            string subFields = string.Join(",", fields.Select(i => relatedRows.Fields.FieldArray[i].Name));
            double offset = relateDescription.GeometryResultOptions == null ? 0 : relateDescription.GeometryResultOptions.MaximumAllowableOffset;
            RelatedRecordSet result = new RelatedRecordSet { RelatedRecordFields = RecordSelection.Output(relatedRows.Fields, new Record[0], subFields, relateDescription.OutputSpatialReference).Fields };
            List<RelatedRecordGroup> groups = new List<RelatedRecordGroup>();
            foreach (int oid in sourceFIDSet.FIDArray ?? new int[0])
            {
                Record row = (sourceRows.Records ?? new Record[0]).FirstOrDefault(r => RecordSelection.ObjectId(sourceRows.Fields, r) == oid);
                if (row == null)
                    continue;
                Record[] related = candidates.Where(r => Equals(Convert.ToString(r.Values[relatedKeyIndex], CultureInfo.InvariantCulture), Convert.ToString(row.Values[sourceKeyIndex], CultureInfo.InvariantCulture))).ToArray();
                groups.Add(new RelatedRecordGroup { SourceRowID = oid, Records = RecordSelection.Output(relatedRows.Fields, related, subFields, relateDescription.OutputSpatialReference, offset).Records });
            }
            result.RelatedRecordGroups = groups.ToArray();
            QueryResult answer = new QueryResult { Object = result };
            if (relateDescription.ResultFormat == esriRelateResultFormat.esriRelateResultJSONAsMime)
                answer.MimeData = FeatureJson.Bytes(FeatureJson.RelatedRecords(result));
            else if (relateDescription.ResultFormat == esriRelateResultFormat.esriRelateResultAMFAsMime)
                answer.MimeData = Amf3Writer.Serialize(FeatureJson.RelatedRecords(result));
            return Answer(answer);
        }

        /// <summary>The key fields of a relationship seen from one of its tables: "o.F=d.G" in Relationships.xml.</summary>
        private void RelationshipKeys(int relationshipID, int fromTableID, out string fromKey, out string toKey)
        {
            PropertySetProperty keys = Read<PropertySet>("Relationships.xml").PropertyArray.First(p => p.Key == relationshipID.ToString(CultureInfo.InvariantCulture));
            string[] sides = ((string)keys.Value).Split('=');
            string[] origin = sides[0].Split('.'), destination = sides[1].Split('.');
            bool fromOrigin = origin[0] == fromTableID.ToString(CultureInfo.InvariantCulture);
            fromKey = fromOrigin ? origin[1] : destination[1];
            toKey = fromOrigin ? destination[1] : origin[1];
        }

        private AttachmentInfo[] Attachments(string mapName, int tableID)
        {
            Info(mapName);
            string file = "Attachments" + tableID.ToString(CultureInfo.InvariantCulture) + ".xml";
            return Has(file) ? Read<AttachmentInfo[]>(file) : new AttachmentInfo[0];
        }

        public AttachmentInfo[] QueryAttachmentInfos(string mapName, int tableID, int[] featureIDs)
        {
            return Answer(Attachments(mapName, tableID).Where(a => featureIDs.Contains(a.ParentID)).ToArray());
        }

        /// <summary>The attachments' files: embedded, or copied to the output directory and given by their URL.</summary>
        public AttachmentData[] QueryAttachmentData(string mapName, int tableID, int[] attachmentIDs, esriTransportType transportType)
        {
            List<AttachmentData> data = new List<AttachmentData>();
            foreach (AttachmentInfo info in Attachments(mapName, tableID).Where(a => attachmentIDs.Contains(a.AttachmentID)))
            {
                byte[] bytes = File.ReadAllBytes(System.IO.Path.Combine(context.DataPath, "attachments", tableID.ToString(CultureInfo.InvariantCulture), info.AttachmentID.ToString(CultureInfo.InvariantCulture), info.Name));
                AttachmentData item = new AttachmentData { AttachmentInfo = info };
                if (transportType == esriTransportType.esriTransportTypeEmbedded)
                    item.Data = bytes;
                else
                    item.URL = BlankImage.SaveToOutput(context, bytes, System.IO.Path.GetExtension(info.Name).TrimStart('.'));
                data.Add(item);
            }
            return Answer(data.ToArray());
        }

        /// <summary>Each feature's popup: an HTML table of its fields (aliases) and values.</summary>
        public string[] QueryHTMLPopups(string mapName, int tableID, int[] featureIDs)
        {
            Info(mapName);
            RecordSet rows = Rows(tableID);
            Field[] fields = rows.Fields.FieldArray;
            List<string> popups = new List<string>();
            foreach (int id in featureIDs)
            {
                Record row = (rows.Records ?? new Record[0]).FirstOrDefault(r => RecordSelection.ObjectId(rows.Fields, r) == id);
                if (row == null)
                    continue;
                // Every popup is a table of the row's non-geometry fields, whatever popup type the
                // layer has, where the real map server follows the layer's popup settings.
                StringBuilder html = new StringBuilder("<table>");
                for (int i = 0; i < fields.Length; i++)
                    if (fields[i].Type != esriFieldType.esriFieldTypeGeometry)
                        html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>", System.Security.SecurityElement.Escape(fields[i].AliasName ?? fields[i].Name),
                            System.Security.SecurityElement.Escape(Convert.ToString(row.Values[i], CultureInfo.InvariantCulture)));
                popups.Add(html.Append("</table>").ToString());
            }
            return Answer(popups.ToArray());
        }

        /// <summary>The feature layers that identify or find search: those asked (null/empty: all), visible ones only for the visible option.</summary>
        private IEnumerable<TableInfo> SearchLayers(MapServerInfo info, MapDescription mapDescription, int[] layerIDs, bool visibleOnly)
        {
            foreach (MapLayerInfo layer in info.MapLayerInfos)
            {
                if (!layer.IsFeatureLayer || (layerIDs != null && layerIDs.Length > 0 && !layerIDs.Contains(layer.LayerID)))
                    continue;
                LayerDescription description = Description(mapDescription, layer.LayerID);
                if (visibleOnly && description != null && !description.Visible)
                    continue;
                yield return Table(info, layer.LayerID);
            }
        }

        private static LayerDescription Description(MapDescription mapDescription, int layerID)
        {
            return mapDescription == null || mapDescription.LayerDescriptions == null ? null : mapDescription.LayerDescriptions.FirstOrDefault(d => d.LayerID == layerID);
        }

        private static PropertySet Properties(Fields fields, Record record)
        {
            return new PropertySet
            {
                PropertyArray = fields.FieldArray.Select((f, i) => new PropertySetProperty
                {
                    Key = string.IsNullOrEmpty(f.AliasName) ? f.Name : f.AliasName,
                    Value = f.Type == esriFieldType.esriFieldTypeGeometry ? (object)f.GeometryDef.GeometryType.ToString().Replace("esriGeometry", "") : record.Values[i],
                }).ToArray(),
            };
        }

        /// <summary>A result's shape in the map's spatial reference, generalized or left out as the layer's result options say.</summary>
        private static Geometry ResultShape(Geometry shape, SpatialReference from, SpatialReference mapSR, LayerDescription description)
        {
            LayerResultOptions options = description == null ? null : description.LayerResultOptions;
            if (shape == null || (options != null && !options.IncludeGeometry))
                return null;
            Geometry projected = GeometryEngine.Project(shape, from, mapSR);
            double offset = options == null || options.GeometryResultOptions == null ? 0 : options.GeometryResultOptions.MaximumAllowableOffset;
            return offset > 0 ? RecordSelection.Generalize(projected, offset) : projected;
        }

        private static string DisplayValue(Fields fields, Record record, string displayField)
        {
            int index = RecordSelection.FieldIndex(fields, displayField ?? "");
            return index < 0 ? "" : Convert.ToString(record.Values[index], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The features within the tolerance (pixels, as map units through the map extent and the
        /// image's width) of the search shape: all layers, the top one with results, or the visible
        /// ones; Name is the display field's value, the shape in the map description's spatial reference.
        /// </summary>
        public MapServerIdentifyResult[] Identify(MapDescription mapDescription, ImageDisplay imageDisplay, Geometry searchShape, int tolerance, esriIdentifyOption identifyOption, int[] layerIDs)
        {
            MapServerInfo info = Info(null);
            SpatialReference mapSR = mapDescription.SpatialReference ?? info.SpatialReference;
            EnvelopeN extent = MapExtent(mapDescription, mapSR, imageDisplay);
            double distance = tolerance * (extent.XMax - extent.XMin) / imageDisplay.ImageWidth;
            Geometry search = GeometryEngine.Project(searchShape, GeometryEngine.SpatialReferenceOf(searchShape) ?? mapSR, mapSR);
            Geometry zone = GeometryEngine.FromNts(GeometryEngine.ToNts(search).Buffer(distance), mapSR);
            List<MapServerIdentifyResult> results = new List<MapServerIdentifyResult>();
            foreach (TableInfo layer in SearchLayers(info, mapDescription, layerIDs, identifyOption == esriIdentifyOption.esriIdentifyVisible))
            {
                RecordSet rows = Rows(layer.ID);
                LayerDescription description = Description(mapDescription, layer.ID);
                SpatialFilter filter = new SpatialFilter { FilterGeometry = zone, SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects };
                Record[] found = RecordSelection.Select(rows, filter, description == null ? null : description.DefinitionExpression);
                SpatialReference from = RecordSelection.SpatialReferenceOf(rows.Fields);
                results.AddRange(found.Select(r => new MapServerIdentifyResult
                {
                    LayerID = layer.ID,
                    Name = DisplayValue(rows.Fields, r, layer.DisplayField),
                    Properties = Properties(rows.Fields, r),
                    Shape = ResultShape(RecordSelection.Shape(rows.Fields, r), from, mapSR, description),
                }));
                if (identifyOption == esriIdentifyOption.esriIdentifyTop && found.Length > 0)
                    break;
            }
            return Answer(results.ToArray());
        }

        /// <summary>
        /// The features whose search fields (null/empty: all text fields) hold the text (contains:
        /// anywhere, else the whole value; in any case), one result per matching field.
        /// </summary>
        public MapServerFindResult[] Find(MapDescription mapDescription, ImageDisplay imageDisplay, string searchString, bool contains, string searchFields, esriFindOption findOption, int[] layerIDs)
        {
            MapServerInfo info = Info(null);
            SpatialReference mapSR = mapDescription.SpatialReference ?? info.SpatialReference;
            string[] names = string.IsNullOrEmpty(searchFields) ? null : searchFields.Split(',').Select(s => s.Trim()).ToArray();
            List<MapServerFindResult> results = new List<MapServerFindResult>();
            foreach (TableInfo layer in SearchLayers(info, mapDescription, layerIDs, false))
            {
                RecordSet rows = Rows(layer.ID);
                LayerDescription description = Description(mapDescription, layer.ID);
                Field[] fields = rows.Fields.FieldArray;
                int[] searched = Enumerable.Range(0, fields.Length).Where(i => names == null
                    ? fields[i].Type == esriFieldType.esriFieldTypeString
                    : names.Any(n => string.Equals(n, fields[i].Name, StringComparison.OrdinalIgnoreCase)) && fields[i].Type != esriFieldType.esriFieldTypeGeometry).ToArray();
                SpatialReference from = RecordSelection.SpatialReferenceOf(rows.Fields);
                foreach (Record row in RecordSelection.Select(rows, null, description == null ? null : description.DefinitionExpression))
                {
                    foreach (int i in searched)
                    {
                        string value = Convert.ToString(row.Values[i], CultureInfo.InvariantCulture) ?? "";
                        bool match = contains ? value.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 : string.Equals(value, searchString, StringComparison.OrdinalIgnoreCase);
                        if (!match)
                            continue;
                        results.Add(new MapServerFindResult
                        {
                            LayerID = layer.ID,
                            FeatureID = RecordSelection.ObjectId(rows.Fields, row),
                            FieldName = string.IsNullOrEmpty(fields[i].AliasName) ? fields[i].Name : fields[i].AliasName,
                            Value = value,
                            Properties = Properties(rows.Fields, row),
                            Shape = ResultShape(RecordSelection.Shape(rows.Fields, row), from, mapSR, description),
                        });
                    }
                }
            }
            return Answer(results.ToArray());
        }

        public void Dispose()
        {
        }
    }

    public partial class MapServerDcomProxy
    {
        public MapServerDcomProxy(ESRI.ArcGIS.Server.IServerContext serverContext, bool flag)
        {
            Open(serverContext);
        }

        public PropertySet GetDocumentInfo()
        {
            return Answer(Read<PropertySet>("DocumentInfo.xml"));
        }
    }
}
