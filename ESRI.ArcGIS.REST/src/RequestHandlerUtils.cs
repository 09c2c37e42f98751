/*
 * Static helpers that request handlers use to turn single query parameter strings into service
 * types: spatial references, times, envelopes, booleans, enum values and object-id sets. Further
 * helpers search Fields for the geometry or object-id column. Most parsers keep one convention:
 * empty input gives null or a default, and invalid input adds a localized message naming the
 * parameter to handler.Errors and returns null or a default instead of throwing, so a handler can
 * collect every problem in one pass. The class also builds RestExceptions and reads the IIS
 * version from the registry, caching it.
 */
namespace ESRI.ArcGIS.REST
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Web.Script.Serialization;
  using System.Globalization;
  using Microsoft.Win32;

  using ESRI.ArcGIS.ADF.ArcGISServer;
  using ESRI.ArcGIS.GISClient;

  /// <summary>
  /// Utilities that work on <see cref="RequestHandler"/>s
  /// </summary>
  internal class RequestHandlerUtils
  {
    /// <summary>
    /// "*" (exact match) means all fields. Otherwise the comma list is compared case-insensitively,
    /// so "OBJECTID,shape" with "Shape" returns true. Empty entries from doubled commas are
    /// skipped.
    /// </summary>
    internal static bool HasGeometryField(string subFields, string geometryFieldName)
    {
      if (string.Compare(subFields, "*") == 0)
        return true;
      string[] fields = subFields.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
      foreach (string field in fields)
      {
        if (string.Compare(field, geometryFieldName, true) == 0)
          return true;
      }
      return false;
    }

    /// <summary>
    /// An integer is taken as a WKID and anything else as JSON. Null is returned both for missing
    /// and for invalid input; `required` only decides whether a missing value is an error.
    /// </summary>
    internal static SpatialReference GetSpatialReference(string name, string value, RequestHandler handler, bool required)
    {
      if (!string.IsNullOrEmpty(value))
      {
        // Input Spatial Reference
        try
        {
          int wkid;
          if (int.TryParse(value, out wkid))
          {
            return RestUtils.WKIDToSpatialReference(wkid);
          }
          else
          {
            return RestUtils.JsonStringToSpatialReference(value);
          }
        }
        catch
        {
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
        }
      }
      else
      {
        if (required)
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamNotSpecified"), name));
      }
      // REST endpoint returns null if the input is not specified
      return null;
    }

    /// <summary>
    /// Empty input gives null with no error. A parsed time is stamped with a UTC time reference, so
    /// callers get times in UTC.
    /// </summary>
    internal static TimeValue GetTime(string name, string value, RequestHandler handler)
    {
      if (string.IsNullOrEmpty(value))
        return null;
      TimeValue timeValue;
      if (!RestUtils.TryParseTime(value, out timeValue))
      {
        handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
        return null;
      }
      if (timeValue != null)
      {
        TimeReference reference = new TimeReference();
        reference.TimeZoneNameID = "Etc/UTC";
        timeValue.TimeReference = reference;
      }
      return timeValue;
    }

    internal static RestException GetInvalidFormatException()
    {
      // The message echoes the raw "f" value from the current HTTP request, so this needs
      // HttpContext.Current. The status is 400.
      return new RestException(string.Format(RestUtils.GetString("Rest_UnsupportedFormat"), RestUtils.GetParamIgnoreCase("f", System.Web.HttpContext.Current.Request)), null, System.Net.HttpStatusCode.BadRequest);
    }

    internal static RestException GetUnsupportedOperationException(string operation)
    {
      return new RestException(string.Format(RestUtils.GetString("Rest_UnsupportedOperation"), operation), null, System.Net.HttpStatusCode.BadRequest);
    }

    /// <summary>
    /// JSON input must hold the xmin, xmax, ymin and ymax keys and may hold a spatial reference.
    /// Plain input is read in the order xmin,ymin,xmax,ymax, so "-10,20,30,40" gives XMin -10, YMin
    /// 20, XMax 30, YMax 40. Fewer than four values or a bad number lands in the catch; extra
    /// values are ignored.
    /// </summary>
    internal static EnvelopeN GetBoundingBox(string name, string value, RequestHandler handler)
    {
      if (string.IsNullOrEmpty(value))
        return null;

      EnvelopeN bbox = new EnvelopeN();
      try
      {
        if (value.StartsWith(RestUtils.JSON_START))
        {
          JavaScriptSerializer js = new JavaScriptSerializer();
          IDictionary<string, object> env = js.DeserializeObject(value) as IDictionary<string, object>;
          bbox.XMin = Convert.ToDouble(env[RestUtils.XMIN_PARAM], CultureInfo.InvariantCulture);
          bbox.XMax = Convert.ToDouble(env[RestUtils.XMAX_PARAM], CultureInfo.InvariantCulture);
          bbox.YMin = Convert.ToDouble(env[RestUtils.YMIN_PARAM], CultureInfo.InvariantCulture);
          bbox.YMax = Convert.ToDouble(env[RestUtils.YMAX_PARAM], CultureInfo.InvariantCulture);
          if (env.ContainsKey(RestUtils.SPATIAL_REF_PARAM))
            bbox.SpatialReference = RestUtils.GetJsonSpatialReference(env[RestUtils.SPATIAL_REF_PARAM]);
        }
        else
        {
          string[] inputs = value.Split(',');
          bbox.XMin = double.Parse(inputs[0], CultureInfo.InvariantCulture);
          bbox.YMin = double.Parse(inputs[1], CultureInfo.InvariantCulture);
          bbox.XMax = double.Parse(inputs[2], CultureInfo.InvariantCulture);
          bbox.YMax = double.Parse(inputs[3], CultureInfo.InvariantCulture);
        }
        return bbox;
      }
      catch
      {
        handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
        return null;
      }
    }

    /// <summary>
    /// Returns the first geometry-typed field's name, or null; GetGeometryFieldIndex gives the
    /// matching position or -1.
    /// </summary>
    internal static string GetGeometryField(Fields fields)
    {
      if (fields == null || fields.FieldArray == null)
        return null;
      Field[] fieldArray = fields.FieldArray;
      foreach (Field field in fieldArray)
      {
        if (field.Type == esriFieldType.esriFieldTypeGeometry)
          return field.Name;
      }
      return null;
    }

    internal static int GetGeometryFieldIndex(Fields fields)
    {
      if (fields == null || fields.FieldArray == null)
        return -1;
      Field[] fieldArray = fields.FieldArray;
      for (int i = 0; i < fieldArray.Length; i++)
      {
        if (fieldArray[i].Type == esriFieldType.esriFieldTypeGeometry)
          return i;
      }
      return -1;
    }

    /// <summary>
    /// The first OID-typed field's position, or -1 when there is none or no field array.
    /// </summary>
    internal static int GetObjectIDFieldIndex(Fields fields)
    {
      if (fields == null || fields.FieldArray == null)
        return -1;
      Field[] fieldArray = fields.FieldArray;
      for (int i = 0; i < fieldArray.Length; i++)
      {
        if (fieldArray[i].Type == esriFieldType.esriFieldTypeOID)
          return i;
      }
      return -1;
    }

    internal static string GetObjectIDField(Fields fields)
    {
      if (fields == null || fields.FieldArray == null)
        return null;
      Field[] fieldArray = fields.FieldArray;
      foreach (Field field in fieldArray)
      {
        if (field.Type == esriFieldType.esriFieldTypeOID)
          return field.Name;
      }
      return null;
    }

    /// <summary>
    /// Null means "not given", unlike false. bool.Parse accepts only true or false, in any case.
    /// </summary>
    internal static bool? GetBooleanValue(string name, string value, RequestHandler handler)
    {
      bool? result = null;
      if (!string.IsNullOrEmpty(value))
      {
        try
        {
          result = bool.Parse(value);
        }
        catch
        {
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
        }
      }
      return result;
    }

    /// <summary>
    /// Empty or invalid input yields intersects. Enum.Parse here is case-sensitive, so the value
    /// must match the member name exactly.
    /// </summary>
    internal static esriSpatialRelEnum GetSpatialRelation(string name, string value, RequestHandler handler)
    {
      esriSpatialRelEnum spRel = esriSpatialRelEnum.esriSpatialRelIntersects;
      try
      {
        if (!string.IsNullOrEmpty(value))
          spRel = (esriSpatialRelEnum)Enum.Parse(typeof(esriSpatialRelEnum), value);
      }
      catch
      {
        handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
      }
      return spRel;
    }

    /// <summary>
    /// The value must be a JSON object like {"areaUnit":"&lt;member name&gt;"}; anything else is
    /// reported as invalid. A missing areaUnit key leaves the unknown unit with no error.
    /// </summary>
    internal static esriAreaUnits GetAreaUnitEnum(string name, string value, RequestHandler handler)
    {
      esriAreaUnits esriUnit = esriAreaUnits.esriUnknownAreaUnits;
      if (!string.IsNullOrEmpty(value))
      {
        try
        {
          JavaScriptSerializer js = new JavaScriptSerializer();
          IDictionary<string, object> dict = js.DeserializeObject(value) as Dictionary<string, object>;
          if (dict == null)
            throw new ArgumentException();
          if (dict.ContainsKey("areaUnit"))
            esriUnit = (esriAreaUnits)Enum.Parse(typeof(esriAreaUnits), dict["areaUnit"].ToString());

        }
        catch
        {
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
        }
      }

      return esriUnit;
    }


    internal static FIDSet GetFIDSet(string name, string value, RequestHandler handler, bool canBeNull)
    {
      FIDSet fidSet = null;
      if (!string.IsNullOrEmpty(value))
      {
        fidSet = new FIDSet();
        // Spaces are removed first, so "1, 2,3" gives [1,2,3]. TryParse writes 0 for an entry it
        // cannot read, so such entries are stored as 0.
        string[] oidStrs = value.Replace(" ", "").Split(',');
        int num = oidStrs.Length;
        int[] oidArray = new int[num];
        try
        {
          for (int i = 0; i < num; i++)
          {
            int.TryParse(oidStrs[i], out oidArray[i]);
          }
        }
        catch 
        {
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_InvalidParameterValue"), name));
        }
        fidSet.FIDArray = oidArray;
      }
      else
      {
        // Empty input returns null; it is an error only when canBeNull is false.
        if (!canBeNull)
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_NullParameter"), name));
      }
      return fidSet;
    }

    internal static esriGeometryType GetGeometryType(string name, string value, RequestHandler handler, out bool isBoundingBox)
    {
      esriGeometryType gt = esriGeometryType.esriGeometryPoint;
      // "esriGeometryEnvelope" only sets isBoundingBox and returns the point default, so callers
      // must check the flag before the returned type. Other values must name an esriGeometryType
      // member, and a null value ends up in the catch.
      if (value == "esriGeometryEnvelope")
      {
        isBoundingBox = true;
      }
      else
      {
        isBoundingBox = false;
        try
        {
          gt = (esriGeometryType)Enum.Parse(typeof(esriGeometryType), value);
        }
        catch
        {
          handler.Errors.Add(string.Format(RestUtils.GetString("Rest_ParamInvalid"), name));
        }
      }
      return gt;
    }

    internal static string[] GetFieldNames(RecordSet records)
    {
      // Assumes records.Fields and its array are present; names keep the field order.
      int numFields = records.Fields.FieldArray.Length;
      Field[] fields = records.Fields.FieldArray;
      string[] names = new string[numFields];
      for (int i = 0; i < numFields; i++)
      {
        names[i] = fields[i].Name;
      }
      return names;
    }

    /// <summary>
    /// Gets the IIS version if this is running on IIS
    /// </summary>
    public static Version GetIisVersion()
    {
      try
      {
        // The IIS setup key in HKLM holds MajorVersion and MinorVersion. A missing key or value,
        // or any exception while reading, yields 0.0.
        using (RegistryKey componentsKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
        {
          if (componentsKey != null)
          {
            int majorVersion = (int)componentsKey.GetValue("MajorVersion", -1);
            int minorVersion = (int)componentsKey.GetValue("MinorVersion", -1);

            if (majorVersion != -1 && minorVersion != -1)
              return new Version(majorVersion, minorVersion);
          }

          return new Version(0, 0);
        }
      }
      catch
      {
        return new Version(0, 0);
      }
    }


    /// <summary>
    /// Filled on the first IsIIS7 read and reused afterwards, so the registry is read at most once
    /// per cached value.
    /// </summary>
    private static Version iisVersion = null;
    /// <summary>
    /// Indicates if the app is running on IIS 7
    /// </summary>
    public static bool IsIIS7
    {
      get
      {
        if (iisVersion == null)
          iisVersion = GetIisVersion();
        // 0.0, meaning no IIS found or unreadable, gives false; major version 7 or higher gives
        // true.
        return iisVersion.Major > 6;
      }
    }

  }
}
