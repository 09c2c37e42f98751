// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the network analysis service.
using System;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    [Serializable]
    public class NAAttributeParameterValue
    {
    }

    [Serializable]
    public class NACompactStreetDirections
    {
    }

    [Serializable]
    public class NAServerClosestFacilityParams
    {
    }

    [Serializable]
    public class NAServerLocations
    {
    }

    [Serializable]
    public class NAServerNetworkDescription
    {
    }

    [Serializable]
    public class NAServerPropertySets
    {
    }

    [Serializable]
    public class NAServerProxy
    {
    }

    [Serializable]
    public class NAServerRouteParams
    {
    }

    [Serializable]
    public class NAServerServiceAreaParams
    {
    }

    [Serializable]
    public class NAServerSolverParams
    {
    }

    [Serializable]
    public class NAServerSolverResults
    {
    }

    public enum esriNAServerLayerType
    {
        esriNASLTClosestFacility,
        esriNASLTRoute,
        esriNASLTServiceArea,
        esriNAServerClosestFacilityLayer,
        esriNAServerRouteLayer,
        esriNAServerServiceAreaLayer,
    }

    [Serializable]
    public class NAServerServiceAreaResults
    {
    }

    [Serializable]
    public class NAWebServicePortType
    {
    }

    [Serializable]
    public class NACandidateFieldMap
    {
    }

    [Serializable]
    public class NAClassCandidateFieldMap
    {
    }

    [Serializable]
    public class NACompactStreetDirection
    {
    }

    [Serializable]
    public class NACompactStreetDirectionSummary
    {
    }

    [Serializable]
    public class NAServerClosestFacilityResults
    {
    }

    [Serializable]
    public class NAServerDataLayer
    {
    }

    [Serializable]
    public class NAServerDcomProxy
    {
    }

    [Serializable]
    public class NAServerNetworkAttribute
    {
    }

    [Serializable]
    public class NAServerNetworkSource
    {
    }

    [Serializable]
    public class NAServerRouteResults
    {
    }

    public enum esriNAOutputLineType
    {
        esriNAOutputLineNone,
        esriNAOutputLineStraight,
        esriNAOutputLineTrueShape,
        esriNAOutputLineTrueShapeWithMeasure,
    }

    public enum esriNAOutputPolygonType
    {
        esriNAOutputPolygonNone,
    }

    public enum esriNATravelDirection
    {
    }

    public enum esriNetworkAttributeDataType
    {
    }

    public enum esriNetworkAttributeUnits
    {
    }

    public enum esriNetworkAttributeUsageType
    {
    }

    public enum esriNetworkElementType
    {
    }

    public enum esriNetworkForwardStarBacktrack
    {
    }

    public enum esriNetworkSourceType
    {
    }
}
