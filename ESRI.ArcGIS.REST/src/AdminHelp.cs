/*
 * Holds the file names of the admin help pages as XML-serializable settings, each defaulting to a
 * plain page name that a config file can override one element at a time.
 */
using System.Web;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace ESRI.ArcGIS.REST
{
    [XmlRoot("AdminHelp")]
    public class AdminHelp
    {
        /// <summary>
        /// Field initializers act as defaults: the serializer builds the object first, so an
        /// element missing from the file leaves the page name set here.
        /// </summary>
        private string adminHelpUrl = "admin.html";
        [XmlElement]
        public string AdminHelpUrl
        {
            get { return this.adminHelpUrl; }
            set { this.adminHelpUrl = value; }
        }

        private string clearCacheUrl = "clearcache.html";
        [XmlElement]
        public string ClearCacheUrl
        {
            get { return this.clearCacheUrl; }
            set { this.clearCacheUrl = value; }
        }

        private string generateTokenUrl = "generateadmintoken.html";
        [XmlElement]
        public string GenerateTokenUrl
        {
            get { return this.generateTokenUrl; }
            set { this.generateTokenUrl = value; }
        }
    }
}
