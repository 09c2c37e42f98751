// Stand-in for the GIS server's SOAP web-service types (ESRI.ArcGIS.ADF.ArcGISServer): those of the network analysis service; the proxies answer through the network engines (Network.cs).
using System;
using System.Xml.Serialization;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    /// <summary>
    /// Serializable request, result and description types of the network analysis service, with
    /// enums for their settings. Only NAServerProxy and NAServerDcomProxy hold behaviour. Create
    /// ignores its options argument and always opens a "MapServer" context for the named server and
    /// service, wrapping it in a NAServerDcomProxy, whose constructor builds the Network engine
    /// from that context. Every query method of NAServerProxy forwards to that Network, and Solve
    /// also passes the engine's output through the inherited Answer. Network is set only by the
    /// NAServerDcomProxy constructor.
    /// </summary>
    [Serializable]
    public class NAAttributeParameterValue
    {
        public string AttributeName { get; set; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    [Serializable]
    public class NACompactStreetDirections
    {
        public int RouteID { get; set; }
        public string RouteName { get; set; }
        public NACompactStreetDirectionSummary Summary { get; set; }
        public NACompactStreetDirection[] Directions { get; set; }
    }

    [Serializable]
    public class NAServerClosestFacilityParams : NAServerSolverParams
    {
        public NAServerLocations Facilities { get; set; }
        public NAServerLocations Incidents { get; set; }
        public bool ReturnDirections { get; set; }
        public bool ReturnCompactDirections { get; set; }
        public bool ReturnCFRoutes { get; set; }
        public bool ReturnFacilities { get; set; }
        public bool ReturnIncidents { get; set; }
        public string DirectionsLanguage { get; set; }
        public string DirectionsStyleName { get; set; }
        public string DirectionsTimeAttributeName { get; set; }
        public esriNetworkAttributeUnits DirectionsLengthUnits { get; set; }
        public object DefaultCutoff { get; set; }
        public int DefaultTargetFacilityCount { get; set; }
        public esriNATravelDirection TravelDirection { get; set; }
        public string HierarchyAttributeName { get; set; }
        public int HierarchyLevelCount { get; set; }
        public int[] HierarchyMaxValues { get; set; }
        public int[] HierarchyNumTransitions { get; set; }
    }

    [Serializable]
    public abstract class NAServerLocations
    {
        public bool DoNotLocateOnRestrictedElements { get; set; }
        public bool DoNotLocateOnRestrictedElementsSpecified { get; set; }
    }

    [Serializable]
    public class NAServerNetworkDescription
    {
        public string Name { get; set; }
        public NAServerNetworkAttribute[] NetworkAttributes { get; set; }
        public NAServerNetworkSource[] NetworkSources { get; set; }
        public NAServerNetworkDirections NetworkDirections { get; set; }
    }

    [Serializable]
    public class NAServerNetworkDirections
    {
        public string[] AvailableStyleNames { get; set; }
    }

    [Serializable]
    public class NAServerPropertySets : NAServerLocations
    {
        public PropertySet[] PropertySets { get; set; }
    }

    [Serializable]
    public class NAServerProxy : ETagSupport, IDisposable
    {
        [NonSerialized]
        internal Network Network;

        public static NAServerProxy Create(string server, string service, Identity identity, string userInfo, object options)
        {
            return new NAServerDcomProxy(ESRI.ArcGIS.ADF.Connection.AGS.SiteServerContext.Open(server, service, "MapServer", identity, userInfo), true);
        }

        public string[] GetNALayerNames(esriNAServerLayerType layerType)
        {
            return Network.LayerNames(layerType);
        }

        public NAServerNetworkDescription GetNetworkDescription(string layerName)
        {
            return Network.Description(layerName);
        }

        public NAServerSolverParams GetSolverParameters2(string layerName, object options, bool flag)
        {
            return Network.SolverParameters(layerName);
        }

        public NAServerSolverResults Solve(NAServerSolverParams solverParams)
        {
            return Answer(Network.Solve(solverParams));
        }

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class NAServerRouteParams : NAServerSolverParams
    {
        public NAServerLocations Stops { get; set; }
        public bool ReturnDirections { get; set; }
        public bool ReturnCompactDirections { get; set; }
        public bool ReturnRoutes { get; set; }
        public bool ReturnStops { get; set; }
        public string DirectionsLanguage { get; set; }
        public string DirectionsStyleName { get; set; }
        public string DirectionsTimeAttributeName { get; set; }
        public esriNetworkAttributeUnits DirectionsLengthUnits { get; set; }
        public bool FindBestSequence { get; set; }
        public bool PreserveFirstStop { get; set; }
        public bool PreserveLastStop { get; set; }
        public bool UseTimeWindows { get; set; }
        public bool UseStartTime { get; set; }
        public DateTime StartTime { get; set; }
        public string HierarchyAttributeName { get; set; }
        public int HierarchyLevelCount { get; set; }
        public int[] HierarchyMaxValues { get; set; }
        public int[] HierarchyNumTransitions { get; set; }
    }

    [Serializable]
    public class NAServerServiceAreaParams : NAServerSolverParams
    {
        public NAServerLocations Facilities { get; set; }
        public bool ReturnFacilities { get; set; }
        public bool ReturnSALines { get; set; }
        public bool ReturnSAPolygons { get; set; }
        public double[] DefaultBreaks { get; set; }
        public string[] ExcludeSourcesFromPolygons { get; set; }
        public bool MergeSimilarPolygonRanges { get; set; }
        public esriNAOutputPolygonType OutputPolygons { get; set; }
        public bool OverlapLines { get; set; }
        public bool OverlapPolygons { get; set; }
        public bool SplitLinesAtBreaks { get; set; }
        public bool SplitPolygonsAtBreaks { get; set; }
        public bool IncludeSourceInformationOnLines { get; set; }
        public esriNATravelDirection TravelDirection { get; set; }
        public bool TrimOuterPolygon { get; set; }
        public double TrimPolygonDistance { get; set; }
        public esriUnits TrimPolygonDistanceUnits { get; set; }
    }

    [Serializable]
    [XmlInclude(typeof(NAServerRouteParams)), XmlInclude(typeof(NAServerClosestFacilityParams)), XmlInclude(typeof(NAServerServiceAreaParams))]
    public abstract class NAServerSolverParams
    {
        public MapDescription MapDescription { get; set; }
        public ImageDescription ImageDescription { get; set; }
        public NAClassCandidateFieldMap[] NAClassCandidateFieldMaps { get; set; }
        public string ImpedanceAttributeName { get; set; }
        public string[] RestrictionAttributeNames { get; set; }
        public string[] AccumulateAttributeNames { get; set; }
        public NAAttributeParameterValue[] AttributeParameterValues { get; set; }
        public bool UseHierarchy { get; set; }
        public double SnapTolerance { get; set; }
        public double MaxSnapTolerance { get; set; }
        public esriUnits SnapToleranceUnits { get; set; }
        public bool IgnoreInvalidLocations { get; set; }
        public esriNetworkForwardStarBacktrack RestrictUTurns { get; set; }
        public SpatialReference OutputSpatialReference { get; set; }
        public double? OutputGeometryPrecision { get; set; }
        public esriUnits OutputGeometryPrecisionUnits { get; set; }
        public bool OutputGeometryPrecisionUnitsSpecified { get; set; }
        public esriNAOutputLineType OutputLines { get; set; }
        public NAServerLocations Barriers { get; set; }
        public NAServerLocations PolylineBarriers { get; set; }
        public NAServerLocations PolygonBarriers { get; set; }
        public bool ReturnBarriers { get; set; }
        public bool ReturnPolylineBarriers { get; set; }
        public bool ReturnPolylineBarriersSpecified { get; set; }
        public bool ReturnPolygonBarriers { get; set; }
        public bool ReturnPolygonBarriersSpecified { get; set; }
    }

    [Serializable]
    public abstract class NAServerSolverResults
    {
        public GPMessages SolveMessages { get; set; }
        public RecordSet Barriers { get; set; }
        public RecordSet PolylineBarriers { get; set; }
        public RecordSet PolygonBarriers { get; set; }
    }

    // Names declared first are the ones Enum.GetName gives for the shared values.
    public enum esriNAServerLayerType
    {
        esriNAServerRouteLayer,
        esriNAServerClosestFacilityLayer,
        esriNAServerServiceAreaLayer,
        esriNASLTRoute = esriNAServerRouteLayer,
        esriNASLTClosestFacility = esriNAServerClosestFacilityLayer,
        esriNASLTServiceArea = esriNAServerServiceAreaLayer,
    }

    [Serializable]
    public class NAServerServiceAreaResults : NAServerSolverResults
    {
        public RecordSet SAPolygons { get; set; }
        public RecordSet SALines { get; set; }
        public RecordSet Facilities { get; set; }
    }

    [Serializable]
    public class NAWebServicePortType
    {
    }

    [Serializable]
    public class NACandidateFieldMap
    {
        public string FieldName { get; set; }
        public object DefaultValue { get; set; }
        public string[] CandidateFieldNames { get; set; }
    }

    [Serializable]
    public class NAClassCandidateFieldMap
    {
        public string NAClassName { get; set; }
        public NACandidateFieldMap[] CandidateFieldMaps { get; set; }
    }

    [Serializable]
    public class NACompactStreetDirection
    {
        public string Text { get; set; }
        public double Length { get; set; }
        public double Time { get; set; }
        public DateTime ETA { get; set; }
        public string ManeuverType { get; set; }
        public string CompressedGeometry { get; set; }
    }

    [Serializable]
    public class NACompactStreetDirectionSummary
    {
        public double TotalLength { get; set; }
        public double TotalTime { get; set; }
        public double TotalDriveTime { get; set; }
        public Envelope Envelope { get; set; }
    }

    [Serializable]
    public class NAServerClosestFacilityResults : NAServerSolverResults
    {
        public NACompactStreetDirections[] CompactDirections { get; set; }
        public RecordSet CFRoutes { get; set; }
        public RecordSet Incidents { get; set; }
        public RecordSet Facilities { get; set; }
    }

    [Serializable]
    public class NAServerDataLayer : NAServerLocations
    {
        public string DataLayerName { get; set; }
        public QueryFilter QueryFilter { get; set; }
    }

    [Serializable]
    public class NAServerDcomProxy : NAServerProxy
    {
        public NAServerDcomProxy(ESRI.ArcGIS.Server.IServerContext serverContext, bool flag)
        {
            Network = new Network(serverContext);
        }
    }

    [Serializable]
    public class NAServerNetworkAttribute
    {
        public string Name { get; set; }
        public esriNetworkAttributeUsageType UsageType { get; set; }
        public esriNetworkAttributeUnits Units { get; set; }
        public esriNetworkAttributeDataType DataType { get; set; }
        public string[] ParameterNames { get; set; }
    }

    [Serializable]
    public class NAServerNetworkSource
    {
        public string Name { get; set; }
        public esriNetworkElementType ElementType { get; set; }
        public esriNetworkSourceType SourceType { get; set; }
        public int ID { get; set; }
    }

    [Serializable]
    public class NAServerRouteResults : NAServerSolverResults
    {
        public NACompactStreetDirections[] CompactDirections { get; set; }
        public RecordSet Routes { get; set; }
        public RecordSet Stops { get; set; }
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
        esriNAOutputPolygonSimplified,
        esriNAOutputPolygonDetailed,
    }

    public enum esriNATravelDirection
    {
        esriNATravelDirectionFromFacility,
        esriNATravelDirectionToFacility,
    }

    public enum esriNetworkAttributeDataType
    {
        esriNADTDouble,
    }

    public enum esriNetworkAttributeUnits
    {
        esriNAUUnknown,
        esriNAUKilometers,
        esriNAUMeters,
        esriNAUMiles,
        esriNAUNauticalMiles,
    }

    public enum esriNetworkAttributeUsageType
    {
        esriNAUTCost,
    }

    public enum esriNetworkElementType
    {
        esriNETEdge,
    }

    public enum esriNetworkForwardStarBacktrack
    {
        esriNFSBAllowBacktrack,
        esriNFSBAtDeadEndsOnly,
        esriNFSBNoBacktrack,
        esriNFSBAtDeadEndsAndIntersections,
    }

    public enum esriNetworkSourceType
    {
        esriNSTEdgeFeature,
    }
}
