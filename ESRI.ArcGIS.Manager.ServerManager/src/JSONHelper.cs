using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Conversions between the JSON the pages exchange (parsed by JavaScriptSerializer into
    /// dictionaries) and the Manager's objects.
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// The named JSON object of a dictionary as a collection of its values as text; empty when
        /// the key is missing or not an object.
        /// </summary>
        public static NameValueCollection GetNameCollectionFromDictionaryObject(Dictionary<string, object> dict, string key)
        {
            object value;
            if (dict == null || !dict.TryGetValue(key, out value))
                return new NameValueCollection();
            return GetNameCollectionFromDictionaryObject(value as Dictionary<string, object>);
        }

        /// <summary>
        /// A JSON object's members as a collection of text values (null stays null).
        /// </summary>
        public static NameValueCollection GetNameCollectionFromDictionaryObject(Dictionary<string, object> dict)
        {
            NameValueCollection nvc = new NameValueCollection();
            if (dict != null)
            {
                foreach (KeyValuePair<string, object> entry in dict)
                    nvc[entry.Key] = entry.Value == null ? null : Convert.ToString(entry.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return nvc;
        }

        /// <summary>
        /// The named value as an integer; 0 when it is missing, empty or not a number.
        /// </summary>
        public static int GetIntegerValueFromDictionary(Dictionary<string, object> dict, string key)
        {
            object value;
            int result;
            if (dict == null || !dict.TryGetValue(key, out value) || value == null)
                return 0;
            return int.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), out result) ? result : 0;
        }

        /// <summary>
        /// A collection as a JSON object of strings ({"a":"1"}).
        /// </summary>
        public static string NameValueCollectionToJSONString(NameValueCollection nvc)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            StringBuilder json = new StringBuilder("{");
            if (nvc != null)
            {
                json.Append(string.Join(",", nvc.AllKeys.Where(k => k != null)
                    .Select(k => serializer.Serialize(k) + ":" + serializer.Serialize(nvc[k])).ToArray()));
            }
            json.Append("}");
            return json.ToString();
        }

        /// <summary>
        /// A tiling scheme from its JSON object (as TilingSchemeInfo serializes); null for null.
        /// </summary>
        public static ITilingSchemeInfo GetTilingSchemeFromDictionary(Dictionary<string, object> dict)
        {
            if (dict == null)
                return null;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            TilingSchemeInfo scheme = new TilingSchemeInfo();
            object value;
            if (dict.TryGetValue("ScaleLevels", out value) && value is object[])
                scheme.ScaleLevels = ((object[])value).Select(v => Convert.ToDouble(v, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            if (dict.TryGetValue("TileImageInfo", out value) && value != null)
                scheme.TileImageInfo = serializer.ConvertToType<TileImageInfo>(value);
            if (dict.TryGetValue("TileCacheInfo", out value) && value != null)
                scheme.TileCacheInfo = serializer.ConvertToType<TileCacheInfo>(value);
            if (dict.TryGetValue("CacheStorageInfo", out value) && value != null)
                scheme.CacheStorageInfo = serializer.ConvertToType<CacheStorageInfo>(value);
            if (dict.TryGetValue("CacheLayerInfo", out value) && value is object[])
                scheme.CacheLayerInfo = ((object[])value).Select(v => serializer.ConvertToType<CachedLayerInfo>(v)).ToList();
            scheme.IsFixedScaleMap = dict.TryGetValue("IsFixedScaleMap", out value) && Convert.ToBoolean(value);
            scheme.HasSingleFusedMapCache = dict.TryGetValue("HasSingleFusedMapCache", out value) && Convert.ToBoolean(value);
            scheme.SupportsMultiLayerCache = dict.TryGetValue("SupportsMultiLayerCache", out value) && Convert.ToBoolean(value);
            return scheme;
        }
    }
}
