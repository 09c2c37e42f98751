// Stand-in for the core COM types (ESRI.ArcGIS.esriSystem).
using System;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// A pull reader of JSON text: the current token is an object or array start or end, a property
    /// name or a value; Read steps to the next token.
    /// </summary>
    [Serializable]
    public class JSONReader
    {
        /// <summary>The token type of a property name or a value: the enum names only the brackets.</summary>
        private const JSONTokenType Value = (JSONTokenType)(-1);

        private readonly System.Collections.Generic.List<Token> tokens = new System.Collections.Generic.List<Token>();
        private int position;

        [Serializable]
        private struct Token
        {
            public JSONTokenType Type;
            public bool IsName;
            public string Text;
        }

        public JSONTokenType CurrentTokenType
        {
            get { return Current.Type; }
        }

        private Token Current
        {
            get
            {
                if (position >= tokens.Count)
                    throw new InvalidOperationException("The JSON reader is past the end of its text.");
                return tokens[position];
            }
        }

        /// <summary>
        /// At a property name: reads names (skipping the values of those not listed) up to one that
        /// is listed, steps to its value and gives its index; -1 at the end of the object.
        /// </summary>
        public int FindProperties(IStringArray names)
        {
            while (position < tokens.Count && Current.IsName)
            {
                string name = ReadPropertyName();
                for (int i = 0; i < names.Count; i++)
                    if (names.get_Element(i) == name)
                        return i;
                SkipValue();
            }
            return -1;
        }

        private void SkipValue()
        {
            int depth = 0;
            do
            {
                JSONTokenType type = Current.Type;
                if (type == JSONTokenType.JSONStartObject || type == JSONTokenType.JSONStartArray)
                    depth++;
                else if (type == JSONTokenType.JSONEndObject || type == JSONTokenType.JSONEndArray)
                    depth--;
                position++;
            }
            while (depth > 0);
        }

        public bool IsEndOfObject()
        {
            return position < tokens.Count && Current.Type == JSONTokenType.JSONEndObject;
        }

        public bool IsStartOfObject()
        {
            return position < tokens.Count && Current.Type == JSONTokenType.JSONStartObject;
        }

        public void Read()
        {
            position++;
        }

        /// <summary>Takes the text and stands on its first token.</summary>
        public void ReadFromString(string json)
        {
            tokens.Clear();
            position = 0;
            int i = 0;
            while (i < json.Length)
            {
                char c = json[i];
                // Commas and colons are dropped rather than checked, and any unquoted run becomes
                // a value, so this stub reads malformed text such as {"a" 1 2} without complaint,
                // where a JSON parser rejects it.
                if (char.IsWhiteSpace(c) || c == ',' || c == ':')
                {
                    i++;
                }
                else if ("{}[]".IndexOf(c) >= 0)
                {
                    JSONTokenType type = c == '{' ? JSONTokenType.JSONStartObject : c == '}' ? JSONTokenType.JSONEndObject : c == '[' ? JSONTokenType.JSONStartArray : JSONTokenType.JSONEndArray;
                    tokens.Add(new Token { Type = type });
                    i++;
                }
                else
                {
                    string text;
                    bool quoted = c == '"';
                    if (quoted)
                    {
                        System.Text.StringBuilder builder = new System.Text.StringBuilder();
                        for (i++; json[i] != '"'; i++)
                        {
                            if (json[i] == '\\')
                            {
                                char e = json[++i];
                                if (e == 'u')
                                {
                                    builder.Append((char)Convert.ToInt32(json.Substring(i + 1, 4), 16));
                                    i += 4;
                                }
                                else
                                {
                                    // An escape outside JSON's set, such as \x, gives its letter
                                    // in this stub instead of failing as JSON requires.
                                    builder.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e == 'b' ? '\b' : e == 'f' ? '\f' : e);
                                }
                            }
                            else
                            {
                                builder.Append(json[i]);
                            }
                        }
                        i++;
                        text = builder.ToString();
                    }
                    else
                    {
                        int start = i;
                        while (i < json.Length && ",:{}[]".IndexOf(json[i]) < 0 && !char.IsWhiteSpace(json[i]))
                            i++;
                        text = json.Substring(start, i - start);
                        if (text == "null")
                            text = null;
                    }
                    int next = i;
                    while (next < json.Length && char.IsWhiteSpace(json[next]))
                        next++;
                    tokens.Add(new Token { Type = Value, IsName = quoted && next < json.Length && json[next] == ':', Text = text });
                }
            }
        }

        /// <summary>At a property name: gives it and steps to its value.</summary>
        public string ReadPropertyName()
        {
            if (!Current.IsName)
                throw new InvalidOperationException("The JSON reader is not at a property name.");
            return tokens[position++].Text;
        }

        public bool ReadValueAsBoolean()
        {
            return bool.Parse(ReadValueAsString());
        }

        /// <summary>At a value: gives its text (null for null) and steps past it.</summary>
        public string ReadValueAsString()
        {
            if (Current.Type != Value || Current.IsName)
                throw new InvalidOperationException("The JSON reader is not at a value.");
            return tokens[position++].Text;
        }
    }

    public enum JSONTokenType
    {
        esriJSONTokenArrayStart,
        esriJSONTokenArrayEnd,
        esriJSONTokenObjectStart,
        esriJSONTokenObjectEnd,
        JSONStartArray = esriJSONTokenArrayStart,
        JSONEndArray = esriJSONTokenArrayEnd,
        JSONStartObject = esriJSONTokenObjectStart,
        JSONEndObject = esriJSONTokenObjectEnd,
    }

    /// <summary>
    /// The members here are in alphabetical order, so their numbers differ from ArcObjects, where
    /// esriUnknownUnits is 0 and esriInches is 1; store or compare these values by name, not by
    /// number.
    /// </summary>
    public enum esriUnits
    {
        esriCentimeters,
        esriDecimalDegrees,
        esriDecimeters,
        esriFeet,
        esriInches,
        esriKilometers,
        esriMeters,
        esriMiles,
        esriMillimeters,
        esriNauticalMiles,
        esriPoints,
        esriUnknownUnits,
        esriYards,
    }

    public enum esriWebResponseDataType
    {
        esriWebResponseDataBytes,
        esriWebResponseDataFile,
    }

    public partial interface IEnumBSTR
    {
        string Next();

        void Reset();
    }

    public partial interface IPropertySet
    {
        object GetProperty(string name);

        void SetProperty(string name, object value);
    }

    public enum esriArcGISVersion
    {
        esriArcGISVersion10,
        esriArcGISVersion83,
        esriArcGISVersion90,
        esriArcGISVersion92,
        esriArcGISVersion93,
    }

    public partial interface IStringArray
    {
        void Add(string element);
    }

    [Serializable]
    public partial class StrArrayClass : IStringArray
    {
        public void Add(string element)
        {
            elements.Add(element);
        }
    }

    [Serializable]
    public class JSONReaderClass : JSONReader
    {
    }

    public interface IMemoryBlobStream
    {
        uint Size { get; }

        void LoadFromFile(string fileName);

        void RemoteRead(out byte buffer, uint count, out uint bytesRead);
    }

    [Serializable]
    public class MemoryBlobStream : IMemoryBlobStream
    {
        private byte[] data = new byte[0];

        public uint Size
        {
            get { return (uint)data.Length; }
        }

        public void LoadFromFile(string fileName)
        {
            data = System.IO.File.ReadAllBytes(fileName);
        }

        /// <summary>
        /// Reads count bytes into the memory that starts at buffer: the caller passes the first
        /// element of its array (out bytes[0]), and the whole array is filled through it.
        /// </summary>
        public unsafe void RemoteRead(out byte buffer, uint count, out uint bytesRead)
        {
            // Each call copies from the start of the data, so in this stub a second read returns
            // the same bytes again, unlike a stream read, which moves past what it has read.
            bytesRead = Math.Min(count, (uint)data.Length);
            buffer = bytesRead > 0 ? data[0] : (byte)0;
            fixed (byte* target = &buffer)
                System.Runtime.InteropServices.Marshal.Copy(data, 0, (IntPtr)target, (int)bytesRead);
        }
    }

    public interface IName
    {
    }
}
