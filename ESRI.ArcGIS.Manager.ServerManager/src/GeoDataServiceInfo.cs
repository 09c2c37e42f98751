/*
 * Holds the settings of a GeoDataServer service and stores each one as a string in the base
 * class's property collection through getProperty, setProperty or _properties. Publishing defaults
 * are applied on top of the base defaults. Settings are read back from a deserialized JSON
 * dictionary. GetAsJSONString writes this type's settings as JSON and then appends the base
 * class's serialized members.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class GeoDataServiceInfo : ServiceInfo, IGeoDataServiceInfo
    {
        /// <summary>
        /// Passes the fixed type name GeoDataServer to the base.
        /// </summary>
        public GeoDataServiceInfo() :
            base("GeoDataServer") 
        { }

        #region GeoDataServiceInfo Members

        public string FilePath
        {
            get { return getProperty("FilePath"); }
            set { setProperty("FilePath", value); }
        }

        public string MapFile
        {
            get { return getProperty("MapFile"); }
            set { setProperty("MapFile", value); }
        }

        public string DataFrame
        {
            get { return getProperty("DataFrame"); }
            set { setProperty("DataFrame", value); }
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

        /// <summary>
        /// Kept as a string in _properties. A missing entry reads as 0, and a stored value that is
        /// not an integer makes int.Parse throw.
        /// </summary>
        public int MaxRecordCount
        {
            get
            {
                if (_properties["MaxRecordCount"] == null) 
                    return 0;
                return int.Parse(_properties["MaxRecordCount"]);
            }
            set
            {
                _properties["MaxRecordCount"] = value.ToString();
            }
        }

        public override bool HasExtensions
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Base defaults are applied first, so the values set below override any that the base
        /// assigns to the same settings.
        /// </summary>
        public override void SetPublishDefault()
        {
            base.SetPublishDefault();

            MaxRecordCount = 1000;

            OutputDir = "::use_first";

            //background processing never occurs on this server type
            ServiceKeepAliveInterval = -1;

        }

        /// <summary>
        /// Uses the dictionary indexer, so each of the five keys must be present or a
        /// KeyNotFoundException is thrown. MaxRecordCount is not read here, and Convert.ToString
        /// turns a null value into an empty string.
        /// </summary>
        public override void GetFromJSONStringDictionary(System.Collections.Generic.Dictionary<string, object> dict, IExtensionManager extManager)
        {
            base.GetFromJSONStringDictionary(dict, extManager);

            FilePath = Convert.ToString(dict["FilePath"]);
            MapFile = Convert.ToString(dict["MapFile"]);
            DataFrame = Convert.ToString(dict["DataFrame"]);
            OutputDir = Convert.ToString(dict["OutputDir"]);
            VirtualOutputDir = Convert.ToString(dict["VirtualOutputDir"]);
        }

        public override string GetAsJSONString()
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer =
                new System.Web.Script.Serialization.JavaScriptSerializer();

            StringBuilder JSONString = new StringBuilder();

            //Serialize The non-Extension Configuration Part of the Service Info

            JSONString.Append("{");
            // Each value goes through JavaScriptSerializer, so strings come out quoted and escaped
            // and a null property becomes null.
            string JSON = serializer.Serialize(FilePath);
            JSONString.AppendFormat("\"FilePath\":{0},", JSON);

            JSON = serializer.Serialize(MapFile);
            JSONString.AppendFormat("\"MapFile\":{0},", JSON);

            JSON = serializer.Serialize(DataFrame);
            JSONString.AppendFormat("\"DataFrame\":{0},", JSON);

            JSON = serializer.Serialize(OutputDir);
            JSONString.AppendFormat("\"OutputDir\":{0},", JSON);

            JSON = serializer.Serialize(VirtualOutputDir);
            // The trailing comma places the text from SerializeAsJSON as further members of this
            // same object, before the closing brace.
            JSONString.AppendFormat("\"VirtualOutputDir\":{0},", JSON);

            JSONString.Append(SerializeAsJSON());

            JSONString.Append("}");

            return JSONString.ToString();
        }
        #endregion

    }
}
