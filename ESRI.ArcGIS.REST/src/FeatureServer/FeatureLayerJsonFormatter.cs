/*
 * Writes the JSON description of a feature layer or table: identity, relationships, geometry and
 * drawing info for feature layers, time info, fields, subtypes, templates and capabilities. Each
 * helper opens its property with StartAppendPropertyIndented, and array elements use first versus
 * append variants so separators fall only between items. Nothing is written when the handler
 * already has errors, and missing service info raises a 400 RestException. The output carries
 * CurrentVersionString as a prefix.
 */
using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.GlobeCore;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  #region FeatureLayerJsonFormatter
  internal class FeatureLayerJsonFormatter : JsonFormatter
  {
    FeatureLayerRequestHandler handler;

    public FeatureLayerJsonFormatter(FeatureLayerRequestHandler handler) : base(handler)
    {
      // Every response from this formatter is prefixed with CurrentVersionString through
      // PrependString.
      JsonWriter.PrependString = CurrentVersionString;
      this.handler = handler;
    }

    protected override void WriteJsonResponse()
    {
      // Returns before opening the writer, so no partial object is produced.
      if (handler.Errors.Count > 0)
        return;

      if (handler.FeatureServiceInfo == null)
      {
        string msg = string.Format(GetString("Rest_FeatureLayerNotFound"), handler.TableID);
        throw new RestException(msg, null, System.Net.HttpStatusCode.BadRequest);
      }

      DataObjectTable table = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID);
      // Null for a plain table. That decides the type string and skips the geometry type, scales,
      // extent and drawing info.
      GraphicFeatureLayer gfLayer = table as GraphicFeatureLayer;

      using (JsonWriter json = GetJsonWriter())
      {
        // open feature layer
        json.StartObject();

        // table ID
        json.WritePropertyIndented("id", table.ID);

        // table name
        json.AppendPropertyIndented("name", table.Name);

        // table type
        if (gfLayer == null)
          json.AppendPropertyIndented("type", "Table");
        else
          json.AppendPropertyIndented("type", "Feature Layer");

        // display field
        json.AppendPropertyIndented("displayField", table.DisplayPropName);

        // description
        json.AppendPropertyIndented("description", table.Description);

        // copyright text
        json.AppendPropertyIndented("copyrightText", table.CopyrightText);

        // relations
        WriteRelations(table.Relations, json);

        if (gfLayer != null)
        {
          // geometry type
          string geomTypeStr = Enum.GetName(typeof(esriGeometryType), gfLayer.GeometryType);
          // Enum.GetName yields the enum member name itself, such as esriGeometryPolygon.
          json.AppendPropertyIndented("geometryType", geomTypeStr);

          // min scale
          json.AppendPropertyIndented("minScale", gfLayer.MinScale);

          // max scale
          json.AppendPropertyIndented("maxScale", gfLayer.MaxScale);

          // extent
          json.AppendExtentProperty("extent", (EnvelopeN)gfLayer.SpatialExtent);

          // renderer (from internal method for backwards compatibility)
          json.WriteLayerDrawingDescription("drawingInfo", gfLayer.LayerDrawingDescription, true);
        }

        // time info
        WriteTimeInfo(table, json);

        // HTML popup type
        json.AppendPropertyIndented("hasAttachments", handler.HasAttachments);
        json.AppendPropertyIndented("htmlPopupType", handler.HTMLPopupType.ToString());

        // objectIdField
        json.AppendPropertyIndented("objectIdField", table.OIDPropName);

        // globalIdField
        json.AppendPropertyIndented("globalIdField", table.GlobalIDPropName);

        // typeIdField
        json.AppendPropertyIndented("typeIdField", table.TypeIDPropName);

        // fields
        WriteFields(table.PropertyInfos, json);

        // types
        WriteTypes(table.Types, json);

        // templates
        WriteTemplates(table.Templates, json);

        // capabilities
        json.AppendPropertyIndented("capabilities", handler.FeatureServiceInfo.CapabilitiesString);

        // close feature layer
        json.EndObjectIndented();
      }
    }

    private void WriteRenderer(JsonWriter json, FeatureRenderer renderer)
    {
      if (renderer == null)
        json.WriteNullProperty("renderer");
    }

    private void WriteTimeInfo(DataObjectTable table, JsonWriter json)
    {
      // Both the specified flag and the value must be true; otherwise no timeInfo property is
      // written at all.
      if (!table.SupportsTimeSpecified || !table.SupportsTime)
        return;

      // extract values
      TimeExtent timeExtent = table.FullTimeExtent;

      // write to json
      json.AddSeparatorIndented();
      // The separator goes first because timeInfo always follows earlier properties of the layer
      // object.
      json.StartProperty("timeInfo");
      json.StartObject();
      json.WritePropertyIndented("startTimeField", table.StartTimeFieldName);
      // Explicit separators are needed because WritePropertyIndented, unlike the Append variants,
      // emits no comma.
      json.AddSeparator();
      json.WritePropertyIndented("endTimeField", table.EndTimeFieldName);
      json.AddSeparator();
      json.WritePropertyIndented("trackIdField", table.TrackIDFieldName);
      json.AppendTimeArrayProperty("timeExtent", timeExtent);
      json.AppendTimeReferenceProperty("timeReference", table.TimeReference);
      json.AppendPropertyIndented("timeInterval", table.TimeInterval);
      // Without specified units, the key is still written, with a null value.
      if (table.TimeIntervalUnitsSpecified)
        json.AppendPropertyIndented("timeIntervalUnits", table.TimeIntervalUnits.ToString());
      else
        json.AppendNullProperty("timeIntervalUnits");
      json.EndObjectIndented();
    }

    private void WriteRelations(RelateInfo[] relInfos, JsonWriter json)
    {
      json.StartAppendPropertyIndented("relationships");
      // The first element is opened without a leading separator and later ones with one, so three
      // relations give {..},{..},{..}. An empty array is written as [].
      bool isFirst = true;
      json.StartArray();
      foreach (RelateInfo relInfo in relInfos)
      {
        if (isFirst)
          json.StartObjectIndented();
        else
          json.StartAppendObjectIndented();
        isFirst = false;

        json.WritePropertyIndented("id", relInfo.RelationshipID);
        json.AppendPropertyIndented("name", relInfo.Name);
        json.AppendPropertyIndented("relatedTableId", relInfo.RelatedTableID);

        json.EndObjectIndented();
      }
      json.EndArrayIndented();
    }

    private void WriteFields(PropertyInfo[] propInfos, JsonWriter json)
    {
      json.StartAppendPropertyIndented("fields");
      bool isFirst = true;
      json.StartArray();
      foreach (PropertyInfo propInfo in propInfos)
      {
        if (isFirst)
          json.StartObjectIndented();
        else
          json.StartAppendObjectIndented();
        isFirst = false;

        json.WritePropertyIndented("name", propInfo.Name);
        json.AppendPropertyIndented("type", propInfo.Type.ToString());
        json.AppendPropertyIndented("alias", propInfo.AliasName);
        json.AppendPropertyIndented("editable", propInfo.Editable);
        // A length is written only for these five field types.
        if (propInfo.Type == esriFieldType.esriFieldTypeString ||
            propInfo.Type == esriFieldType.esriFieldTypeDate ||
            propInfo.Type == esriFieldType.esriFieldTypeXML ||
            propInfo.Type == esriFieldType.esriFieldTypeGlobalID ||
            propInfo.Type == esriFieldType.esriFieldTypeGUID)
          json.AppendPropertyIndented("length", propInfo.Length);

        // A missing domain is still written, as domain: null, after an explicit separator.
        if (propInfo.Domain == null)
        {
          json.AddSeparatorIndented();
          json.WriteNullProperty("domain");
        }
        else
        {
          json.StartAppendPropertyIndented("domain");
          json.WriteDomain(propInfo.Domain);
        }

        json.EndObjectIndented();
      }
      json.EndArrayIndented();
    }

    private void WriteTypes(DataObjectType[] types, JsonWriter json)
    {
      json.StartAppendPropertyIndented("types");
      bool isFirst = true;
      json.StartArray();
      foreach (DataObjectType type in types)
      {
        if (isFirst)
          json.StartObjectIndented();
        else
          json.StartAppendObjectIndented();
        isFirst = false;

        json.WritePropertyIndented("id", type.TypeID);
        json.AppendPropertyIndented("name", type.Name);

        WriteDomains(type.PropDomains, json);

        WriteTemplates(type.Templates, json);

        json.EndObjectIndented();
      }
      json.EndArrayIndented();
    }

    /// <summary>
    /// Domains are written as a JSON object keyed by each property key. Only entries whose value is
    /// a DomainInfo are written, and isFirst changes only on written entries, so skipped entries
    /// leave no stray commas.
    /// </summary>
    private void WriteDomains(PropertySet domains, JsonWriter json)
    {
      json.StartAppendPropertyIndented("domains");
      bool isFirst = true;
      json.StartObjectIndented();
      foreach (PropertySetProperty psProp in domains.PropertyArray)
      {
        DomainInfo domInfo = psProp.Value as DomainInfo;
        if (domInfo != null)
        {
          if (isFirst)
            json.StartPropertyIndented(psProp.Key);
          else
            json.StartAppendPropertyIndented(psProp.Key);
          isFirst = false;

          // Only when Inherited is both specified and true is the short {"type":"inherited"}
          // written instead of the full domain.
          if (domInfo.InheritedSpecified && domInfo.Inherited)
          {
            json.StartObject();
            json.WriteProperty("type", "inherited");
            json.EndObject();
          }
          else    // Write full domain
            json.WriteDomain(domInfo.Domain);
        }
      }
      json.EndObjectIndented();
    }

    /// <summary>
    /// Shared by the layer-level templates and those nested in each type.
    /// </summary>
    private static void WriteTemplates(TemplateInfo[] templates, JsonWriter json)
    {
      json.StartAppendPropertyIndented("templates");
      bool isFirst = true;
      json.StartArray();
      foreach (TemplateInfo template in templates)
      {
        if (isFirst)
          json.StartObjectIndented();
        else
          json.StartAppendObjectIndented();
        isFirst = false;

        json.WritePropertyIndented("name", template.Name);
        json.AppendPropertyIndented("description", template.Description);
        // The default tool is written as its enum member name.
        json.AppendPropertyIndented("drawingTool", Enum.GetName(typeof(esriFeatureEditTool), template.DefaultTool));
        WritePrototype(json, template);

        json.EndObjectIndented();
      }
      json.EndArrayIndented();
    }

    private static void WritePrototype(JsonWriter json, TemplateInfo template)
    {
      DataObject dataObj = template.Prototype;
      // A template without a prototype gets prototype: null.
      if (dataObj == null)
      {
        json.AppendNullPropertyIndented("prototype");
        return;
      }
      json.StartAppendPropertyIndented("prototype");
      json.StartObject();
      // Only the prototype's attributes are written.
      json.WritePropertySetProperty("attributes", dataObj.Properties);
      json.EndObjectIndented();
    }
  }
  #endregion
}
