// Stand-in for the GIS server's map service object over a map document: a map service added
// through the Manager names its document in its FilePath property (and its data frame in DataFrame)
// and has no data folder yet. When a proxy first opens it, the folder that MapServerProxy and
// FeatureServerProxy read (MapService.cs, FeatureService.cs) is laid out from the document (a map
// document of the stand-in, stubs/ESRI.ArcGIS.ADF/SiteMapDocument.cs): MapName.xml (the data frame,
// else the document's active map), Table<id>.xml (the rows of the seed data that each of the frame's
// layers names in its data attribute, a path in the site folder), MapServerInfo.xml (the frame's
// layers with their ids in document order, fields and extents; the map's extent and spatial reference
// from the rows), FeatureLayers.xml (the feature view of those layers), ConfigurationInfo.xml (the
// service's properties) and empty DocumentInfo, DrawingDescriptions, SubtypeInfos, Relationships
// and FeatureTables. A geodata service over a map document (its MapFile) gets the files of the
// geodatabase that the document names in its geodatabase attribute (a geodata service's data folder
// in the site folder, see GeoDataServerProxy).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using ESRI.ArcGIS.ADF.Connection.AGS;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal static class MapDocumentData
    {
        /// <summary>
        /// Lays out a geodata service's data from the geodatabase its map document names, unless it has its
        /// data or names no map document.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void LayOutGeodatabase(SiteServerContext context)
        {
            string path;
            if (!GISServerSite.Site.ReadValues(context.Service, "Properties").TryGetValue("MapFile", out path) || string.IsNullOrEmpty(path) || Directory.Exists(context.DataPath))
                return;
            string geodatabase = GISServerSite.Site.ResolvePath((string)XElement.Load(GISServerSite.Site.ResolvePath(path)).Attribute("geodatabase"));
            Directory.CreateDirectory(context.DataPath);
            foreach (string file in Directory.GetFiles(geodatabase))
                File.Copy(file, System.IO.Path.Combine(context.DataPath, System.IO.Path.GetFileName(file)));
        }

        /// <summary>
        /// Lays out a map service's data from its document, unless it has its data or names no document
        /// (or isn't a map service).
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal static void LayOut(SiteServerContext context)
        {
            IDictionary<string, string> properties = GISServerSite.Site.ReadValues(context.Service, "Properties");
            string path;
            if (context.TypeName != "MapServer" || !properties.TryGetValue("FilePath", out path) || string.IsNullOrEmpty(path) || File.Exists(System.IO.Path.Combine(context.DataPath, "MapServerInfo.xml")))
                return;
            LayOut(context, properties, path);
        }

        /// <summary>
        /// The layout itself, apart from the check that every other opening stops at (the geometry
        /// packages it needs are loaded only when a service is laid out).
        /// </summary>
        private static void LayOut(SiteServerContext context, IDictionary<string, string> properties, string path)
        {
            string frame;
            XElement document = XElement.Load(GISServerSite.Site.ResolvePath(path));
            if (!properties.TryGetValue("DataFrame", out frame) || string.IsNullOrEmpty(frame))
                frame = (string)document.Attribute("activeMap");
            XElement map = document.Elements("Map").First(m => (string)m.Attribute("name") == frame);
            List<MapLayerInfo> layers = new List<MapLayerInfo>();
            List<NtsGeometry> shapes = new List<NtsGeometry>();
            SpatialReference sr = null;
            Layers(context, map, -1, layers, shapes, ref sr);
            EnvelopeN extent = GeometryEngine.ToEnvelopeN(GeometryEngine.Factory.BuildGeometry(shapes), sr);

            SiteData.Write(context, "MapName.xml", frame);
            SiteData.Write(context, "DocumentInfo.xml", new PropertySet { PropertyArray = new PropertySetProperty[0] });
            SiteData.Write(context, "ConfigurationInfo.xml", new PropertySet { PropertyArray = properties.Select(p => new PropertySetProperty { Key = p.Key, Value = p.Value }).ToArray() });
            SiteData.Write(context, "DrawingDescriptions.xml", new LayerDrawingDescription[0]);
            SiteData.Write(context, "SubtypeInfos.xml", new MapTableSubtypeInfo[0]);
            SiteData.Write(context, "Relationships.xml", new PropertySet { PropertyArray = new PropertySetProperty[0] });
            SiteData.Write(context, "FeatureTables.xml", new DataObjectTable[0]);
            SiteData.Write(context, "FeatureLayers.xml", layers.Where(l => l.IsFeatureLayer).Select(l => new GraphicFeatureLayer
            {
                ID = l.LayerID, Name = l.Name, DisplayPropName = l.DisplayField, Description = l.Description, CopyrightText = "",
                OIDPropName = l.Fields.FieldArray.First(f => f.Type == esriFieldType.esriFieldTypeOID).Name,
                PropertyInfos = l.Fields.FieldArray.Select(f => new PropertyInfo { Name = f.Name, AliasName = f.AliasName, Type = f.Type, Length = f.Length, Editable = f.Editable, Domain = f.Domain }).ToArray(),
                Relations = new RelateInfo[0], Types = new DataObjectType[0], Templates = new TemplateInfo[0], HasAttachmentsSpecified = true, SupportsTimeSpecified = true,
                GeometryType = l.Fields.FieldArray.First(f => f.GeometryDef != null).GeometryDef.GeometryType,
                GeometryFieldName = l.Fields.FieldArray.First(f => f.GeometryDef != null).Name,
                SpatialExtent = l.Extent, SpatialReference = sr
            }).ToArray());
            SiteData.Write(context, "MapServerInfo.xml", new MapServerInfo
            {
                Description = (string)context.Service.Attribute("description"), CopyrightText = "",
                DefaultMapDescription = new MapDescription
                {
                    MapArea = new MapArea { Extent = extent }, SpatialReference = sr,
                    LayerDescriptions = layers.Select(l => new LayerDescription
                    {
                        LayerID = l.LayerID, SourceID = "", Visible = true, DefinitionExpression = "",
                        LayerResultOptions = new LayerResultOptions { IncludeGeometry = true, GeometryResultOptions = new GeometryResultOptions() }
                    }).ToArray()
                },
                MapLayerInfos = layers.ToArray(), Extent = extent, FullExtent = extent, SpatialReference = sr,
                Units = GeometryEngine.IsGeographic(sr) ? esriUnits.esriDecimalDegrees : esriUnits.esriMeters,
                BackgroundColor = new RgbColor { Red = 255, Green = 255, Blue = 255, AlphaValue = 255 }
            });
        }

        /// <summary>
        /// The layers inside an element, depth first, with ids in document order: a layer that names its
        /// data gets its rows (in the first such layer's spatial reference, sr), a group layer its sublayers;
        /// each layer's extent is that of its shapes, which go into the parent's.
        /// </summary>
        private static int[] Layers(SiteServerContext context, XElement parent, int parentID, List<MapLayerInfo> layers, List<NtsGeometry> parentShapes, ref SpatialReference sr)
        {
            List<int> ids = new List<int>();
            foreach (XElement element in parent.Elements())
            {
                MapLayerInfo layer = new MapLayerInfo { LayerID = layers.Count, Name = (string)element.Attribute("name"), Description = "", CopyrightText = "", DisplayField = "",
                    ParentLayerID = parentID, LayerType = "Layer", HasAttachmentsSpecified = true, HasSubtypeSpecified = true, HTMLPopupTypeSpecified = true, SupportsTimeSpecified = true };
                List<NtsGeometry> shapes = new List<NtsGeometry>();
                layers.Add(layer);
                ids.Add(layer.LayerID);
                string data = (string)element.Attribute("data");
                if (element.Name == "GroupLayer")
                {
                    layer.LayerType = "Group Layer";
                    layer.SubLayerIDs = Layers(context, element, layer.LayerID, layers, shapes, ref sr);
                }
                else if (data != null)
                {
                    string file = "Table" + layer.LayerID + ".xml";
                    Directory.CreateDirectory(context.DataPath);
                    File.Copy(GISServerSite.Site.ResolvePath(data), System.IO.Path.Combine(context.DataPath, file), true);
                    RecordSet rows = SiteData.Read<RecordSet>(context, file);
                    SpatialReference from = RecordSelection.SpatialReferenceOf(rows.Fields);
                    SpatialReference to = sr = sr ?? from;
                    layer.LayerType = "Feature Layer";
                    layer.IsFeatureLayer = true;
                    layer.Fields = rows.Fields;
                    layer.FieldAliases = rows.Fields.FieldArray.Select(f => f.AliasName).ToArray();
                    layer.DisplayField = rows.Fields.FieldArray.Where(f => f.Type == esriFieldType.esriFieldTypeString).Select(f => f.Name).FirstOrDefault() ?? "";
                    shapes.AddRange(rows.Records.Select(r => GeometryEngine.Project(GeometryEngine.ToNts(RecordSelection.Shape(rows.Fields, r)), from, to)));
                }
                layer.Extent = GeometryEngine.ToEnvelopeN(GeometryEngine.Factory.BuildGeometry(shapes), sr);
                parentShapes.AddRange(shapes);
            }
            return ids.ToArray();
        }
    }
}
