/*
 * Maps each REST help topic to the file name of the page that describes it. The topics are grouped
 * by service type under one ApiHelp section, which also carries a base URL attribute and a catalog
 * page. ApiHelp starts with a default instance of every group, so a file naming only some groups
 * or some pages still yields a full set of names. Each group is a flat set of strings serialized
 * as child elements named after their properties.
 */
using System.Web;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// XmlRoot names apply only when a type is the document root. Inside RestConfig, this section
    /// is read from the element named by the XmlElement on RestConfig.Help, which is also ApiHelp.
    /// </summary>
    [XmlRoot("ApiHelp")]
    public class ApiHelp
    {
        /// <summary>
        /// Stored as an attribute of the ApiHelp element rather than a child element; the page
        /// names below are bare file names with no host or directory.
        /// </summary>
        private string baseUrl = "";
        [XmlAttribute("baseUrl")]
        public string BaseUrl
        {
            get { return this.baseUrl; }
            set { this.baseUrl = value; }
        }

        /// <summary>
        /// Catalog is the only page held directly on ApiHelp instead of in a service group.
        /// </summary>
        private string catalog = "catalog.html";
        [XmlElement]
        public string Catalog
        {
            get { return this.catalog; }
            set { this.catalog = value; }
        }

        /// <summary>
        /// When the file has a group element, the serializer builds a new group object and assigns
        /// it, replacing this instance. Pages missing inside that element still get the new
        /// object's field defaults, and groups missing entirely keep these initial instances.
        /// </summary>
        private AdminHelp adminHelp=new AdminHelp();
        [XmlElement]
        public AdminHelp AdminHelp
        {
            get { return this.adminHelp; }
            set { this.adminHelp = value; }
        }

        /// <summary>
        /// Element names come from property names, not from the group classes' XmlRoot. So
        /// MapServiceHelp is read from an element named MapService, and GPServiceHelp from one
        /// named GPService.
        /// </summary>
        private MapServiceHelp mapService=new MapServiceHelp();
        [XmlElement]
        public MapServiceHelp MapService
        {
            get { return this.mapService; }
            set { this.mapService = value; }
        }

        private FeatureServiceHelp featureService = new FeatureServiceHelp();
        [XmlElement]
        public FeatureServiceHelp FeatureService
        {
            get { return this.featureService; }
            set { this.featureService = value; }
        }

        private GeocodeServiceHelp geocodeService = new GeocodeServiceHelp();
        [XmlElement]
        public GeocodeServiceHelp GeocodeService
        {
            get { return this.geocodeService; }
            set { this.geocodeService = value; }
        }

        /// <summary>
        /// Groups are independent objects, so overriding one, such as GeometryService, leaves every
        /// other group at its defaults.
        /// </summary>
        private GeometryServiceHelp geometryService = new GeometryServiceHelp();
        [XmlElement]
        public GeometryServiceHelp GeometryService
        {
            get { return this.geometryService; }
            set { this.geometryService = value; }
        }

        private GPServiceHelp gpService = new GPServiceHelp();
        [XmlElement]
        public GPServiceHelp GPService
        {
            get { return this.gpService; }
            set { this.gpService = value; }
        }

        private NAServiceHelp naService = new NAServiceHelp();
        [XmlElement]
        public NAServiceHelp NAService
        {
            get { return this.naService; }
            set { this.naService = value; }
        }

        private ImageServiceHelp imageService = new ImageServiceHelp();
        [XmlElement]
        public ImageServiceHelp ImageService
        {
            get { return this.imageService; }
            set { this.imageService = value; }
        }

        private GlobeServiceHelp globeService = new GlobeServiceHelp();
        [XmlElement]
        public GlobeServiceHelp GlobeService
        {
            get { return this.globeService; }
            set { this.globeService = value; }
        }

        private GeoDataServiceHelp geoDataService = new GeoDataServiceHelp();
        [XmlElement]
        public GeoDataServiceHelp GeoDataService
        {
            get { return this.geoDataService; }
            set { this.geoDataService = value; }
        }

        private MobileServiceHelp mobileService = new MobileServiceHelp();
        [XmlElement]
        public MobileServiceHelp MobileService
        {
            get { return this.mobileService; }
            set { this.mobileService = value; }
        }

        private ServerInfoHelp serverInfo = new ServerInfoHelp();
        [XmlElement]
        public ServerInfoHelp ServerInfo
        {
            get { return this.serverInfo; }
            set { this.serverInfo = value; }
        }
    }

    /// <summary>
    /// Feature service pages carry an fs prefix that keeps them apart from map service pages on the
    /// same topic. For example, Feature is fsfeature.html here but feature.html in MapServiceHelp,
    /// and Attachments is fsattachmentinfos.html here but attachments.html there.
    /// </summary>
    [XmlRoot("FeatureService")]
    public class FeatureServiceHelp
    {
        private string featureServer = "featureserver.html";
        [XmlElement]
        public string FeatureServer 
        {
            get { return this.featureServer; } 
            set { this.featureServer = value; } 
        }
        
        private string featureLayer = "fslayer.html";
        [XmlElement]
        public string FeatureLayer 
        {
            get { return this.featureLayer; } 
            set { this.featureLayer = value; } 
        }

        private string queryFeatures = "fsquery.html";
        [XmlElement]
        public string QueryFeatures 
        {
            get { return this.queryFeatures; } 
            set { this.queryFeatures = value; } 
        }
        
        /// <summary>
        /// The map service counterpart is the separate QueryRelatedRecordsMapLayer property, which
        /// points at queryrelatedrecords.html.
        /// </summary>
        private string queryRelatedRecords = "fsqueryrelated.html";
        [XmlElement]
        public string QueryRelatedRecords 
        {
            get { return this.queryRelatedRecords; } 
            set { this.queryRelatedRecords = value; } 
        }

        /// <summary>
        /// AddFeatures, UpdateFeatures and DeleteFeatures each have their own page, and ApplyEdits
        /// has a fourth, so single-operation and combined-edit topics can point at different files.
        /// </summary>
        private string addFeatures = "fsadd.html";
        [XmlElement]
        public string AddFeatures 
        {
            get { return this.addFeatures; } 
            set { this.addFeatures = value; } 
        }
        
        private string updateFeatures = "fsupdate.html";
        [XmlElement]
        public string UpdateFeatures 
        {
            get { return this.updateFeatures; } 
            set { this.updateFeatures = value; } 
        }

        private string deleteFeatures = "fsdelete.html";
        [XmlElement]
        public string DeleteFeatures 
        {
            get { return this.deleteFeatures; } 
            set { this.deleteFeatures = value; } 
        }
        
        private string applyEdits = "fsedits.html";
        [XmlElement]
        public string ApplyEdits 
        {
            get { return this.applyEdits; } 
            set { this.applyEdits = value; } 
        }

        private string feature = "fsfeature.html";
        [XmlElement]
        public string Feature 
        {
            get { return this.feature; } 
            set { this.feature = value; } 
        }
        
        private string attachments = "fsattachmentinfos.html";
        [XmlElement]
        public string Attachments 
        {
            get { return this.attachments; } 
            set { this.attachments = value; } 
        }
        
        /// <summary>
        /// Attachment page names are mixed case, such as fsaddAttachment.html, and the strings are
        /// returned exactly as stored.
        /// </summary>
        private string attachment = "fsattachment.html";
        [XmlElement]
        public string Attachment
        {
            get { return this.attachment; }
            set { this.attachment = value; }
        }

        private string addAttachment = "fsaddAttachment.html";
        [XmlElement]
        public string AddAttachment
        {
            get { return this.addAttachment; }
            set { this.addAttachment = value; }
        }

        private string updateAttachment = "fsupdateAttachment.html";
        [XmlElement]
        public string UpdateAttachment
        {
            get { return this.updateAttachment; }
            set { this.updateAttachment = value; }
        }

        private string deleteAttachment = "fsdeleteAttachments.html";
        [XmlElement]
        public string DeleteAttachment
        {
            get { return this.deleteAttachment; }
            set { this.deleteAttachment = value; }
        }
    }
    
    /// <summary>
    /// Map service pages are unprefixed. MapLayer maps to layer.html and Layers to layers.html as
    /// two separate topics, and QueryMapLayer maps to query.html.
    /// </summary>
    [XmlRoot("MapService")]
    public class MapServiceHelp
    {
        private string mapServer = "mapserver.html";
        [XmlElement]
        public string MapServer
        {
            get { return this.mapServer; }
            set { this.mapServer = value; }
        }

        private string exportMap = "export.html";
        [XmlElement]
        public string ExportMap
        {
            get { return this.exportMap; }
            set { this.exportMap = value; }
        }

        private string mapLayer = "layer.html";
        [XmlElement]
        public string MapLayer
        {
            get { return this.mapLayer; }
            set { this.mapLayer = value; }
        }

        private string layers = "layers.html";
        [XmlElement]
        public string Layers
        {
            get { return this.layers; }
            set { this.layers = value; }
        }
        
        private string queryMapLayer = "query.html";
        [XmlElement]
        public string QueryMapLayer
        {
            get { return this.queryMapLayer; }
            set { this.queryMapLayer = value; }
        }

        private string queryRelatedRecordsMapLayer = "queryrelatedrecords.html";
        [XmlElement]
        public string QueryRelatedRecordsMapLayer
        {
            get { return this.queryRelatedRecordsMapLayer; }
            set { this.queryRelatedRecordsMapLayer = value; }
        }

        /// <summary>
        /// Identify and Find are separate topics with their own pages, identify.html and find.html.
        /// </summary>
        private string identify = "identify.html";
        [XmlElement]
        public string Identify
        {
            get { return this.identify; }
            set { this.identify = value; }
        }

        private string find = "find.html";
        [XmlElement]
        public string Find
        {
            get { return this.find; }
            set { this.find = value; }
        }

        private string generateKml = "generatekml.html";
        [XmlElement]
        public string GenerateKml
        {
            get { return this.generateKml; }
            set { this.generateKml = value; }
        }

        /// <summary>
        /// Feature, Attachments and Attachment mirror the three feature service pages of the same
        /// names, without the fs prefix.
        /// </summary>
        private string feature = "feature.html";
        [XmlElement]
        public string Feature
        {
            get { return this.feature; }
            set { this.feature = value; }
        }

        private string attachments = "attachments.html";
        [XmlElement]
        public string Attachments
        {
            get { return this.attachments; }
            set { this.attachments = value; }
        }

        private string attachment = "attachment.html";
        [XmlElement]
        public string Attachment
        {
            get { return this.attachment; }
            set { this.attachment = value; }
        }
    }

    /// <summary>
    /// File names differ from property names: FindAddressCandidates maps to candidates.html and
    /// ReverseGeocode to reverse.html. A config therefore overrides a page through an element named
    /// after the property, not after the file.
    /// </summary>
    [XmlRoot("GeocodeService")]
    public class GeocodeServiceHelp
    {
        private string geocodeServer = "geocodeserver.html";
        [XmlElement]
        public string GeocodeServer
        {
            get { return this.geocodeServer; }
            set { this.geocodeServer = value; }
        }

        private string findAddressCandidates = "candidates.html";
        [XmlElement]
        public string FindAddressCandidates
        {
            get { return this.findAddressCandidates; }
            set { this.findAddressCandidates = value; }
        }

        private string reverseGeocode = "reverse.html";
        [XmlElement]
        public string ReverseGeocode
        {
            get { return this.reverseGeocode; }
            set { this.reverseGeocode = value; }
        }
    }

    /// <summary>
    /// All GP pages share a gp prefix. Submit and Execute are separate topics with separate pages,
    /// as are Job, Input and Result.
    /// </summary>
    [XmlRoot("GPService")]
    public class GPServiceHelp
    {
        private string gpServer = "gpserver.html";
         [XmlElement]
        public string GPServer 
        {
            get { return this.gpServer; }
            set { this.gpServer = value; }
        }

        private string task = "gptask.html";
        [XmlElement]
        public string Task
        {
            get { return this.task; }
            set { this.task = value; }
        }

        private string submit = "gpsubmit.html";
        [XmlElement]
        public string Submit
        {
            get { return this.submit; }
            set { this.submit = value; }
        }

        private string execute = "gpexecute.html";
        [XmlElement]
        public string Execute
        {
            get { return this.execute; }
            set { this.execute = value; }
        }

        private string job = "gpjob.html";
        [XmlElement]
        public string Job
        {
            get { return this.job; }
            set { this.job = value; }
        }

        private string input = "gpinput.html";
        [XmlElement]
        public string Input
        {
            get { return this.input; }
            set { this.input = value; }
        }

        private string result = "gpresult.html";
        [XmlElement]
        public string Result
        {
            get { return this.result; }
            set { this.result = value; }
        }
    }

    /// <summary>
    /// NASolve is the general solve page. NASolveClosestFacility and NASolveServiceArea get
    /// cfsolve.html and sasolve.html, which drop the na prefix the other NA pages use.
    /// </summary>
    [XmlRoot("NAService")]
    public class NAServiceHelp
    {
        private string naServer = "naserver.html";
        [XmlElement]
        public string NAServer
        {
            get { return this.naServer; }
            set { this.naServer = value; }
        }

        private string naLayer = "nalayer.html";
        [XmlElement]
        public string NALayer
        {
            get { return this.naLayer; }
            set { this.naLayer = value; }
        }

        private string naSolve = "nasolve.html";
        [XmlElement]
        public string NASolve
        {
            get { return this.naSolve; }
            set { this.naSolve = value; }
        }

        private string naSolveClosestFacility = "cfsolve.html";
        [XmlElement]
        public string NASolveClosestFacility
        {
            get { return this.naSolveClosestFacility; }
            set { this.naSolveClosestFacility = value; }
        }

        private string naSolveServiceArea = "sasolve.html";
        [XmlElement]
        public string NASolveServiceArea
        {
            get { return this.naSolveServiceArea; }
            set { this.naSolveServiceArea = value; }
        }
    }
}
