// Stand-in for the GIS server's AMF answers (QueryResult.MimeData as AMF): a small AMF3 writer of its
// own that writes a tree of JsonObject (as anonymous dynamic objects), arrays (dense arrays), strings,
// numbers, booleans, dates and null. Strings and objects are written inline (no references), which
// an AMF3 reader accepts. Shared by the service objects of every family.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    public static class Amf3Writer
    {
        private const byte Null = 0x01, False = 0x02, True = 0x03, Integer = 0x04, Double = 0x05, String = 0x06, Date = 0x08, Array = 0x09, Object = 0x0A, ByteArray = 0x0C;

        /// <summary>A value tree (as FeatureJson builds it) as AMF3 bytes.</summary>
        public static byte[] Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Write(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>Writes one value, with its type marker, to a stream.</summary>
        public static void Write(Stream stream, object value)
        {
            if (value == null)
            {
                stream.WriteByte(Null);
            }
            else if (value is bool)
            {
                stream.WriteByte((bool)value ? True : False);
            }
            else if (value is string)
            {
                stream.WriteByte(String);
                WriteUtf8(stream, (string)value);
            }
            else if (value is DateTime)
            {
                stream.WriteByte(Date);
                WriteU29(stream, 1);
                WriteDouble(stream, FeatureJson.EpochMilliseconds((DateTime)value));
            }
            else if (value is byte[])
            {
                byte[] bytes = (byte[])value;
                stream.WriteByte(ByteArray);
                WriteU29(stream, (bytes.Length << 1) | 1);
                stream.Write(bytes, 0, bytes.Length);
            }
            else if (value is int || value is short || value is byte)
            {
                int number = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                if (number >= -(1 << 28) && number < (1 << 28))
                {
                    stream.WriteByte(Integer);
                    WriteU29(stream, number & 0x1FFFFFFF);
                }
                else
                {
                    stream.WriteByte(Double);
                    WriteDouble(stream, number);
                }
            }
            else if (value is JsonObject)
            {
                // An anonymous dynamic object with its traits inline: 0x0B = inline object, inline
                // traits, dynamic, no sealed members; then the class name "" and name/value pairs up
                // to the empty name.
                stream.WriteByte(Object);
                WriteU29(stream, 0x0B);
                WriteUtf8(stream, "");
                foreach (KeyValuePair<string, object> property in (JsonObject)value)
                {
                    WriteUtf8(stream, property.Key);
                    Write(stream, property.Value);
                }
                WriteUtf8(stream, "");
            }
            else if (value is IConvertible && !(value is char))
            {
                stream.WriteByte(Double);
                WriteDouble(stream, Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else if (value is IEnumerable)
            {
                List<object> items = new List<object>();
                foreach (object item in (IEnumerable)value)
                    items.Add(item);
                stream.WriteByte(Array);
                WriteU29(stream, (items.Count << 1) | 1);
                WriteUtf8(stream, "");
                foreach (object item in items)
                    Write(stream, item);
            }
            else
            {
                Write(stream, value.ToString());
            }
        }

        private static void WriteUtf8(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            WriteU29(stream, (bytes.Length << 1) | 1);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void WriteDouble(Stream stream, double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
                System.Array.Reverse(bytes);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>AMF3's variable-length 29-bit unsigned integer.</summary>
        private static void WriteU29(Stream stream, int value)
        {
            value &= 0x1FFFFFFF;
            if (value < 0x80)
            {
                stream.WriteByte((byte)value);
            }
            else if (value < 0x4000)
            {
                stream.WriteByte((byte)(((value >> 7) & 0x7F) | 0x80));
                stream.WriteByte((byte)(value & 0x7F));
            }
            else if (value < 0x200000)
            {
                stream.WriteByte((byte)(((value >> 14) & 0x7F) | 0x80));
                stream.WriteByte((byte)(((value >> 7) & 0x7F) | 0x80));
                stream.WriteByte((byte)(value & 0x7F));
            }
            else
            {
                stream.WriteByte((byte)(((value >> 22) & 0x7F) | 0x80));
                stream.WriteByte((byte)(((value >> 15) & 0x7F) | 0x80));
                stream.WriteByte((byte)(((value >> 8) & 0x7F) | 0x80));
                stream.WriteByte((byte)(value & 0xFF));
            }
        }
    }
}
