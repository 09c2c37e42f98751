// Stand-in for the GIS server's geoprocessing result formats: with GPResultOptions.Format "JSON" or
// "AMF", Execute answers one embedded data file of {"results":[...],"messages":[...]}, each result
// {"paramName","dataType","value"} and each message {"type","description"} (as the REST app writes
// them); GetJobResult with "AMF" answers each result object as an AMF data file. Other formats
// ("KML" or none) answer the values themselves.
using System;
using System.Linq;
using System.Text;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal static class GPResultFormats
    {
        internal static GPResult Format(GPParameterInfo[] outputs, GPResult result, GPResultOptions options)
        {
            string format = options == null ? null : options.Format;
            if (format != "JSON" && format != "AMF")
                return result;
            JsonObject whole = new JsonObject
            {
                { "results", outputs.Select((p, i) => ResultObject(p, result.Values[i])).ToArray() },
                { "messages", (result.Messages ?? new JobMessage[0]).Select(m => new JsonObject { { "type", m.MessageType.ToString() }, { "description", m.MessageDesc } }).ToArray() },
            };
            return new GPResult { Values = new GPValue[] { DataFile(format, whole) }, Messages = result.Messages };
        }

        internal static GPResult FormatEach(GPParameterInfo[] infos, GPResult result, GPResultOptions options)
        {
            if (options != null && options.Format == "AMF")
                result.Values = infos.Select((p, i) => DataFile("AMF", ResultObject(p, result.Values[i]))).ToArray();
            return result;
        }

        private static JsonObject ResultObject(GPParameterInfo info, GPValue value)
        {
            return new JsonObject { { "paramName", info.Name }, { "dataType", info.DataType }, { "value", Value(value) } };
        }

        /// <summary>
        /// A value as the REST app writes it in JSON.
        /// </summary>
        private static object Value(GPValue value)
        {
            if (value is GPString) return ((GPString)value).Value;
            if (value is GPDouble) return ((GPDouble)value).Value;
            if (value is GPLong) return ((GPLong)value).Value;
            if (value is GPBoolean) return ((GPBoolean)value).Value;
            if (value is GPLinearUnit)
                return new JsonObject { { "distance", ((GPLinearUnit)value).Value }, { "units", ((GPLinearUnit)value).Units.ToString() } };
            if (value is GPDataFile)
                return new JsonObject { { "url", ((GPDataFile)value).Data == null ? null : ((GPDataFile)value).Data.URL } };
            if (value is GPFeatureRecordSetLayer)
            {
                JsonObject set = FeatureJson.FeatureSet(((GPFeatureRecordSetLayer)value).RecordSet, null);
                set.Add("exceededTransferLimit", ((GPFeatureRecordSetLayer)value).ExceededTransferLimit);
                return set;
            }
            return null;
        }

        private static GPDataFile DataFile(string format, JsonObject content)
        {
            byte[] data = format == "JSON" ? Encoding.UTF8.GetBytes(FeatureJson.Write(content)) : Amf3Writer.Serialize(content);
            return new GPDataFile { DataType = format, Data = new GDSData { TransportType = esriGDSTransportType.esriGDSTransportEmbedded, EmbeddedData = data } };
        }
    }
}
