// Stand-in for the core COM types (ESRI.ArcGIS.esriSystem).
using System;

namespace ESRI.ArcGIS.esriSystem
{
    [Serializable]
    public class JSONReader
    {
        public JSONTokenType CurrentTokenType
        {
            get { throw new NotImplementedException(); }
        }

        public int FindProperties(IStringArray names)
        {
            throw new NotImplementedException();
        }

        public bool IsEndOfObject()
        {
            throw new NotImplementedException();
        }

        public bool IsStartOfObject()
        {
            throw new NotImplementedException();
        }

        public void Read()
        {
            throw new NotImplementedException();
        }

        public void ReadFromString(string json)
        {
            throw new NotImplementedException();
        }

        public string ReadPropertyName()
        {
            throw new NotImplementedException();
        }

        public bool ReadValueAsBoolean()
        {
            throw new NotImplementedException();
        }

        public string ReadValueAsString()
        {
            throw new NotImplementedException();
        }
    }

    public enum JSONTokenType
    {
        esriJSONTokenArrayStart,
        esriJSONTokenArrayEnd,
        esriJSONTokenObjectStart,
        esriJSONTokenObjectEnd,
        JSONStartArray,
        JSONEndArray,
        JSONStartObject,
        JSONEndObject,
    }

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
        public uint Size
        {
            get { throw new NotImplementedException(); }
        }

        public void LoadFromFile(string fileName)
        {
            throw new NotImplementedException();
        }

        public void RemoteRead(out byte buffer, uint count, out uint bytesRead)
        {
            throw new NotImplementedException();
        }
    }

    public interface IName
    {
    }
}
