// Stand-in for the core COM types (ESRI.ArcGIS.esriSystem).
using System;

namespace ESRI.ArcGIS.esriSystem
{
    [Serializable]
    public class JSONReader
    {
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

    public interface IEnumBSTR
    {
    }

    public interface IPropertySet
    {
    }

    public enum esriArcGISVersion
    {
        esriArcGISVersion10,
        esriArcGISVersion83,
        esriArcGISVersion90,
        esriArcGISVersion92,
        esriArcGISVersion93,
    }

    public interface IStringArray
    {
    }

    [Serializable]
    public class StrArrayClass
    {
    }

    [Serializable]
    public class JSONReaderClass
    {
    }

    public interface IMemoryBlobStream
    {
    }

    [Serializable]
    public class MemoryBlobStream
    {
    }

    public interface IName
    {
    }
}
