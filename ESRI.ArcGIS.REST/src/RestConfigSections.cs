/*
 * Declares the XML-serializable pieces of the REST configuration: help-page file names for the
 * geometry, image, globe, geodata, mobile and server-info services, plus the CSS, logging and
 * services-directory settings. Each backing field's initializer is the default. XmlSerializer
 * builds each object with its parameterless constructor and only sets properties whose element or
 * attribute is present, so a setting left out of the configuration keeps its default. XmlRoot
 * gives the element name used when a class is serialized on its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ESRI.ArcGIS.REST
{
	/// <summary>
	/// One help page per geometry operation; for example, a Buffer element in the configuration
	/// replaces "buffer.html".
	/// </summary>
	[XmlRoot("GeometryService")]
	public class GeometryServiceHelp
	{
		string geometryServer = "geometryserver.html";
		string project = "project.html";
		string simplify = "simplify.html";
		string buffer = "buffer.html";
		string areasAndLengths = "areasandlengths.html";
		string lengths = "lengths.html";
		string labelPoints = "labelpoints.html";
		string relation = "relation.html";
		string lengths2 = "lengths2.html";
		string densify = "densify.html";
		string distance = "distance.html";
		string union = "union.html";
		string intersect = "intersect.html";
		string difference = "difference.html";
		string cut = "cut.html";
		string trimExtend = "trimExtend.html";
		string offset = "offset.html";
		string generalize = "generalize.html";
		string autoComplete = "autoComplete.html";
		string reshape = "reshape.html";
		string convexHull = "convexHull.html";

		#region Properties

		/// <summary>
		/// An XmlElement without a name uses the property name, so renaming a property changes the
		/// element the configuration must use.
		/// </summary>
		[XmlElement] public string GeometryServer { get { return geometryServer; } set { geometryServer = value; } }
		[XmlElement] public string Project { get { return project; } set { project = value; } }
		[XmlElement] public string Simplify { get { return simplify; } set { simplify = value; } }
		[XmlElement] public string Buffer { get { return buffer; } set { buffer = value; } }
		[XmlElement] public string AreasAndLengths { get { return areasAndLengths; } set { areasAndLengths = value; } }
		[XmlElement] public string Lengths { get { return lengths; } set { lengths = value; } }
		[XmlElement] public string LabelPoints { get { return labelPoints; } set { labelPoints = value; } }
		[XmlElement] public string Relation { get { return relation; } set { relation = value; } }
		[XmlElement] public string Lengths2 { get { return lengths2; } set { lengths2 = value; } }
		[XmlElement] public string Densify { get { return densify; } set { densify = value; } }
		[XmlElement] public string Distance { get { return distance; } set { distance = value; } }
		[XmlElement] public string Union { get { return union; } set { union = value; } }
		[XmlElement] public string Intersect { get { return intersect; } set { intersect = value; } }
		[XmlElement] public string Difference { get { return difference; } set { difference = value; } }
		[XmlElement] public string Cut { get { return cut; } set { cut = value; } }
		[XmlElement] public string TrimExtend { get { return trimExtend; } set { trimExtend = value; } }
		[XmlElement] public string Offset { get { return offset; } set { offset = value; } }
		[XmlElement] public string Generalize { get { return generalize; } set { generalize = value; } }
		[XmlElement] public string AutoComplete { get { return autoComplete; } set { autoComplete = value; } }
		[XmlElement] public string Reshape { get { return reshape; } set { reshape = value; } }
		[XmlElement] public string ConvexHull { get { return convexHull; } set { convexHull = value; } }

		#endregion
	}

	/// <summary>
	/// Help pages for the image service and its raster resources, each overridable by an element of
	/// the same name.
	/// </summary>
	[XmlRoot("ImageService")]
	public class ImageServiceHelp
	{
		string imageServer = "imageserver.html";
		string exportImage = "exportimage.html";
		string identifyImage = "idenfityimage.html";
		string rasterInfo = "israsterinfo.html";
		string downloadImage = "isdownload.html";
		string queryImage = "isquery.html";

		string rasterCatalogItem = "israsterCatalogItem.html";
		string rasterImage = "israsterimage.html";
		string rasterThumbnail = "israsterthumbnail.html";
		string rasterFile = "israsterfile.html";

		#region Properties

		/// <summary>
		/// These explicit names match the property names, so they read the same elements as the
		/// unnamed form that RasterInfo uses at the end.
		/// </summary>
		[XmlElement("ImageServer")]
		public string ImageServer { get { return imageServer; } set { imageServer = value; } }

		[XmlElement("ExportImage")]
		public string ExportImage { get { return exportImage; } set { exportImage = value; } }

		[XmlElement("IdentifyImage")]
		public string IdentifyImage { get { return identifyImage; } set { identifyImage = value; } }

		[XmlElement("DownloadImage")]
		public string DownloadImage { get { return downloadImage; } set { downloadImage = value; } }

		[XmlElement("QueryImage")]
		public string QueryImage { get { return queryImage; } set { queryImage = value; } }

		[XmlElement("RasterCatalogItem")]
		public string RasterCatalogItem { get { return rasterCatalogItem; } set { rasterCatalogItem = value; } }

		[XmlElement("RasterImage")]
		public string RasterImage { get { return rasterImage; } set { rasterImage = value; } }

		[XmlElement("RasterThumbnail")]
		public string RasterThumbnail { get { return rasterThumbnail; } set { rasterThumbnail = value; } }

		[XmlElement("RasterFile")]
		public string RasterFile { get { return rasterFile; } set { rasterFile = value; } }

		[XmlElement] public string RasterInfo { get { return rasterInfo; } set { rasterInfo = value; } }
		#endregion
	}

	[XmlRoot("GlobeService")]
	public class GlobeServiceHelp
	{
		string globeServer = "globeserver.html";
		string globeLayer = "globelayer.html";

		#region Properties

		[XmlElement] public string GlobeServer { get { return globeServer; } set { globeServer = value; } }
		[XmlElement] public string GlobeLayer { get { return globeLayer; } set { globeLayer = value; } }

		#endregion
	}

	[XmlRoot("GeoDataService")]
	public class GeoDataServiceHelp
	{
		string geoDataServer = "geodataserver.html";
		string geoDataVersion = "geodataversion.html";
		string geoDataReplica = "geodatareplica.html";

		#region Properties

		[XmlElement] public string GeoDataServer { get { return geoDataServer; } set { geoDataServer = value; } }
		[XmlElement] public string GeoDataVersion { get { return geoDataVersion; } set { geoDataVersion = value; } }
		[XmlElement] public string GeoDataReplica { get { return geoDataReplica; } set { geoDataReplica = value; } }

		#endregion
	}

	/// <summary>
	/// Both settings are attributes of the CSS element, not child elements; include is parsed as an
	/// XML boolean ("true", "false", "1" or "0") and defaults to true.
	/// </summary>
	[XmlRoot("CSS")]
	public class RestCSS
	{
		private bool include = true;
		private string filename = "ESRI.ArcGIS.REST.css";

		[XmlAttribute("include")] public bool Include { get { return include; } set { include = value; } }
		[XmlAttribute("filename")] public string Filename{get{return filename;}set{filename=value;}}
	}

	/// <summary>
	/// LogLevel is read by enum member name, so the element holds a name such as WARN, which is
	/// also the default.
	/// </summary>
	[XmlRoot("Logging")]
	public class RestLogging
	{
		LogPriority priority = LogPriority.WARN;
		/// <summary>
		/// The "~/" path is kept exactly as written; nothing in this class resolves it.
		/// </summary>
		string filename = "~/restlog.txt";

		[XmlElement] public string Filename { get { return filename; } set { filename = value; } }
		[XmlElement] public LogPriority LogLevel { get { return priority; } set { priority = value; } }
	}

	/// <summary>
	/// enabled is an attribute of the ServicesDirectory element and stays true when it is missing.
	/// </summary>
	[XmlRoot("ServicesDirectory")]
	public class ServicesDirectory
	{
		private bool enabled = true;

		[XmlAttribute("enabled")] public bool Enabled { get { return enabled; } set { enabled = value; } }
	}

	/// <summary>
	/// The MapLayer element holds "mobilelayer.html" unless the configuration sets another page.
	/// </summary>
	[XmlRoot("MobileService")]
	public class MobileServiceHelp
	{
		string mobileServer = "mobileserver.html";
		string mapLayer = "mobilelayer.html";

		#region Properties

		[XmlElement] public string MobileServer { get { return mobileServer; } set { mobileServer = value; } }
		[XmlElement] public string MapLayer { get { return mapLayer; } set { mapLayer = value; } }

		#endregion
	}

    /// <summary>
    /// A single setting: the server info help page, "serverInfo.html" unless configured.
    /// </summary>
    [XmlRoot("ServerInfo")]
    public class ServerInfoHelp
    {
        string serverInfo = "serverInfo.html";

        [XmlElement]
        public string ServerInfo
        {
            get { return serverInfo; }
            set { serverInfo = value; }
        }       
    }
}
