/*
 * A map service's settings, kept as strings in the base property set under the names the server
 * uses and exposed here as typed properties. Integer getters give 0 when a value is missing or
 * unparsable, and boolean getters give a per-property fallback. SetPublishDefault fills in publish
 * values after the base defaults. The tiling scheme is kept in its own field rather than the
 * property set, so it is carried only by its explicit entry in the JSON written and read here.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A map service; its settings live in Properties under the names the server uses.
    /// </summary>
    [Serializable]
    public class MapServiceInfo : ServiceInfo, IMapServiceInfo
    {
        /// <summary>
        /// Held outside Properties, so it reaches JSON only through the TilingScheme entry in
        /// GetAsJSONString and GetFromJSONStringDictionary.
        /// </summary>
        private ITilingSchemeInfo _tilingScheme;

        public MapServiceInfo()
            : base("MapServer")
        {
        }

        public string FilePath
        {
            get { return getProperty("FilePath"); }
            set { setProperty("FilePath", value); }
        }

        /// <summary>
        /// The document's file name, taken from FilePath.
        /// </summary>
        public string FileName
        {
            // Backslashes become forward slashes before the split, so "C:\maps\a.mxd" gives
            // "a.mxd".
            get { return System.IO.Path.GetFileName(FilePath.Replace('\\', '/')); }
            // Keeps the current directory and swaps the name, so setting "b.mxd" on
            // "C:\maps\a.mxd" gives "C:\maps\b.mxd". When GetDirectoryName returns null, the new
            // name is used alone.
            set { FilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FilePath) ?? string.Empty, value); }
        }

        public string OutputDir
        {
            get { return getProperty("OutputDir"); }
            set { setProperty("OutputDir", value); }
        }

        public string VirtualOutputDir
        {
            get { return getProperty("VirtualOutputDir"); }
            set { setProperty("VirtualOutputDir", value); }
        }

        public string DataFrame
        {
            get { return getProperty("DataFrame"); }
            set { setProperty("DataFrame", value); }
        }

        public string SupportedImageReturnTypes
        {
            get { return getProperty("SupportedImageReturnTypes"); }
            set { setProperty("SupportedImageReturnTypes", value); }
        }

        public int MaxRecordCount
        {
            get { return GetInt("MaxRecordCount"); }
            // Integers are stored as their string form and parsed back by GetInt.
            set { setProperty("MaxRecordCount", value.ToString()); }
        }

        public int MaxBufferCount
        {
            get { return GetInt("MaxBufferCount"); }
            set { setProperty("MaxBufferCount", value.ToString()); }
        }

        public int MaxImageWidth
        {
            get { return GetInt("MaxImageWidth"); }
            set { setProperty("MaxImageWidth", value.ToString()); }
        }

        public int MaxImageHeight
        {
            get { return GetInt("MaxImageHeight"); }
            set { setProperty("MaxImageHeight", value.ToString()); }
        }

        public bool IsCached
        {
            get { return GetBool("IsCached", false); }
            // Booleans are stored as "true" or "false", which bool.TryParse reads back in either
            // case.
            set { setProperty("IsCached", value.ToString().ToLower()); }
        }

        public bool CacheOnDemand
        {
            get { return GetBool("CacheOnDemand", false); }
            set { setProperty("CacheOnDemand", value.ToString().ToLower()); }
        }

        public bool ClientCachingAllowed
        {
            get { return GetBool("ClientCachingAllowed", true); }
            set { setProperty("ClientCachingAllowed", value.ToString().ToLower()); }
        }

        public bool UseLocalCacheDir
        {
            get { return GetBool("UseLocalCacheDir", false); }
            set { setProperty("UseLocalCacheDir", value.ToString().ToLower()); }
        }

        public bool IgnoreCache
        {
            get { return GetBool("IgnoreCache", false); }
            set { setProperty("IgnoreCache", value.ToString().ToLower()); }
        }

        /// <summary>
        /// The tiling scheme to cache with; null unless the wizard set one.
        /// </summary>
        public ITilingSchemeInfo TilingScheme
        {
            get { return _tilingScheme; }
            set { _tilingScheme = value; }
        }

        public override bool HasExtensions
        {
            get { return true; }
        }

        private int GetInt(string name)
        {
            int value;
            // A missing or unparsable value such as "abc" reads as 0.
            return int.TryParse(getProperty(name), out value) ? value : 0;
        }

        private bool GetBool(string name, bool missing)
        {
            bool value;
            // The fallback differs per property. ClientCachingAllowed falls back to true, and the
            // others fall back to false.
            return bool.TryParse(getProperty(name), out value) ? value : missing;
        }

        public override void SetPublishDefault()
        {
            // The base defaults are set first, so the map values below are applied after them.
            base.SetPublishDefault();
            OutputDir = "::use_first";
            SupportedImageReturnTypes = "URL";
            MaxRecordCount = 500;
            MaxBufferCount = 100;
            MaxImageWidth = 2048;
            MaxImageHeight = 2048;
            IsCached = false;
            CacheOnDemand = false;
            ClientCachingAllowed = true;
            // The publish default is true, even though a missing value reads as false.
            UseLocalCacheDir = true;
            IgnoreCache = false;
        }

        public override void GetFromJSONStringDictionary(Dictionary<string, object> dict, IExtensionManager extManager)
        {
            base.GetFromJSONStringDictionary(dict, extManager);
            object scheme;
            // A payload without a TilingScheme key clears any scheme already held.
            TilingScheme = dict.TryGetValue("TilingScheme", out scheme) ? JSONHelper.GetTilingSchemeFromDictionary(scheme as Dictionary<string, object>) : null;
        }

        public override string GetAsJSONString()
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            StringBuilder json = new StringBuilder("{");
            json.AppendFormat("\"FilePath\":{0},", serializer.Serialize(FilePath));
            json.AppendFormat("\"DataFrame\":{0},", serializer.Serialize(DataFrame));
            // A null scheme is written as the JSON literal null.
            json.AppendFormat("\"TilingScheme\":{0},", serializer.Serialize(TilingScheme));
            // Each entry above ends with a comma, so the base serializer's text continues the same
            // object before the closing brace.
            json.Append(SerializeAsJSON());
            json.Append("}");
            return json.ToString();
        }
    }
}
