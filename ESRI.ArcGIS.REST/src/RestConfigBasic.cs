/*
 * Defines the sections RestConfig nests: the GIS server connection, script and stylesheet URLs, an
 * encoded identity string, cache-clearing rules and a compression switch. Field initializers act
 * as defaults for elements a file omits. RestCache alone has logic: its setters validate input and
 * set an expiration time. CheckExpiration compares that time with the clock to decide when to
 * clear the handler's cache and when the next deadline falls.
 */
using System;
using System.Configuration;
using System.Web;
using System.Xml.Serialization;

namespace ESRI.ArcGIS.REST
{
    [XmlRoot("GISServer")]
    public class GISServer
    {
        private string serverName;
        [XmlElement]
        public string ServerName
        {
            get { return this.serverName; }
            set { this.serverName = value; }
        }

        private string soapUrl;
        [XmlElement]
        public string SoapUrl
        {
            get { return this.soapUrl; }
            set { this.soapUrl = value; }
        }
        
        private string soapSslUrl;
        [XmlElement]
        public string SoapSslUrl
        {
            get { return this.soapSslUrl; }
            set { this.soapSslUrl = value; }
        }

        private RestIdentity identity;
        [XmlElement]
        public RestIdentity Identity
        {
            get { return this.identity; }
            set { this.identity = value; }
        }
    }

    [XmlRoot("JsApi")]
    public class JsApi
    {
        /// <summary>
        /// XmlSerializer ignores internal fields. arcGISDotCOM still round-trips through the public
        /// ArcGISDotCOM property, but arcGISOnline has no property, so it is never read from or
        /// written to the file. Its initializer is the host string UpdateJsAPIVersion searches for.
        /// </summary>
        internal string arcGISDotCOM = "http://www.arcgis.com/home/webmap/viewer.html";
        internal string arcGISOnline = "http://serverapi.arcgisonline.com";
        /// <summary>
        /// Script versions sit in the ?v= query, which is the part UpdateJsAPIVersion replaces,
        /// whereas ArcGISCSS carries its version as a path segment.
        /// </summary>
        private string arcGIS = "http://serverapi.arcgisonline.com/jsapi/arcgis?v=2.0";
        [XmlElement]
        public string ArcGIS 
        {
            get { return this.arcGIS; } 
            set { this.arcGIS = value; }
        }
        
        [XmlElement]
        public string ArcGISDotCOM
        {
            get { return this.arcGISDotCOM; }
            set { this.arcGISDotCOM = value; }
        }

        private string arcGISSDK = "http://resources.vendor.example/arcgisserver/apis/javascript/arcgis";
        [XmlElement]
        public string ArcGISSDK
        {
            get { return this.arcGISSDK; }
            set { this.arcGISSDK = value; }
        }

        private string arcGISCSS = "http://serverapi.arcgisonline.com/jsapi/arcgis/2.0/js/dojo/dijit/themes/tundra/tundra.css";
        [XmlElement]
        public string ArcGISCSS
        {
            get { return this.arcGISCSS; }
            set { this.arcGISCSS = value; }
        }

        private string ve = "http://dev.virtualearth.net/mapcontrol/mapcontrol.ashx?v=6.1";
        [XmlElement]
        public string VE
        {
            get { return this.ve; }
            set { this.ve = value; }
        }
        
        private string veExtender = "http://serverapi.arcgisonline.com/jsapi/ve?v=1.2";
        [XmlElement]
        public string VEExtender
        {
            get { return this.veExtender; }
            set { this.veExtender = value; }
        }

        private string veTerms = "http://www.microsoft.com/maps/product/terms.html";
        [XmlElement]
        public string VETerms
        {
            get { return this.veTerms; }
            set { this.veTerms = value; }
        }

        private string veSDK = "http://resources.vendor.example/arcgisserver/apis/javascript/ve";
        [XmlElement]
        public string ArcGISVESDK
        {
            get { return this.veSDK; }
            set { this.veSDK = value; }
        }

        private string gmaps = "http://maps.google.com/maps?file=api&amp;v=2;";
        [XmlElement]
        public string GMaps
        {
            get { return this.gmaps; }
            set { this.gmaps = value; }
        }

        private string gmapsExtender = "http://serverapi.arcgisonline.com/jsapi/gmaps?v=1.2";
        [XmlElement]
        public string GMapsExtender
        {
            get { return this.gmapsExtender; }
            set { this.gmapsExtender = value; }
        }

        private string gmapsTerms = "http://code.google.com/apis/maps/terms.html";
        [XmlElement]
        public string GMapsTerms
        {
            get { return this.gmapsTerms; }
            set { this.gmapsTerms = value; }
        }
        
        private string gmapsSDK = "http://resources.vendor.example/arcgisserver/apis/javascript/gmaps";
        [XmlElement]
        public string ArcGISGMapsSDK
        {
            get { return this.gmapsSDK; }
            set { this.gmapsSDK = value; }
        }

        private string gmapsKey;
        [XmlElement]
        public string GMapsKey
        {
            get { return this.gmapsKey; }
            set { this.gmapsKey = value; }
        }
    }

    [XmlRoot("Identity")]
    public class RestIdentity
    {
        private string encodedString;
        [XmlElement]
        public string EncodedString
        {
            get { return this.encodedString; }
            set { this.encodedString = value; }
        }
    }

    [XmlRoot("Cache")]
    public class RestCache
    {
        /// <summary>
        /// The serializer reads attributes before child elements. On load, Mode is therefore set
        /// using the default period, and a Period element, if present, then recomputes the
        /// expiration.
        /// </summary>
        private string mode = "manual";
        [XmlAttribute("mode")]
        public string Mode
        {
            get { return this.mode; }
            // Matching ignores case but stores lowercase, so "Periodic" becomes "periodic", which
            // CheckExpiration's exact comparisons need. Periodic and scheduled also reset the
            // expiration; any other string throws and leaves the mode unchanged.
            set
            {
                if (string.Compare("manual", value, true) == 0)
                {
                    this.mode = "manual";
                    return;
                }
                else if (string.Compare("periodic", value, true) == 0)
                {
                    this.mode = "periodic";
                    expiration = DateTime.Now.AddMinutes(this.period);
                    return;
                }
                else if (string.Compare("scheduled", value, true) == 0)
                {
                    this.mode = "scheduled";
                    expiration = GetNextScheduledTime();
                    return;
                }
                
                throw new Exception("Invalid Mode value");
            }
        }

        private int period = Constants.DefaultCachePeriod;
        [XmlElement]
        public int Period 
        {
            get { return this.period; }
            // Zero or a negative value throws and keeps the old period. A valid value restarts the
            // countdown from now in any mode; for example, 30 set at 10:00 expires at 10:30.
            set 
            {
                if (value > 0)
                {
                    this.period = value;
                    expiration = DateTime.Now.AddMinutes(value);
                    return;
                }
                throw new Exception("Invalid Period value");
            }
        }

        private string time = "00:00";
        [XmlElement]
        public string Time
        {
            get { return this.time; }
            // The pattern takes hours 0 to 23 and minutes 0 to 59, with or without a leading zero.
            // So "7:5" passes, while "24:00" or "12:60" make Validate throw before the field
            // changes.
            set
            {
                //Check for valid time format (HH:mm)
                RegexStringValidator v = new RegexStringValidator(@"^(20|21|22|23|[01]\d|\d)([:])([0-5]\d|\d)$");
                v.Validate(value);
                this.time = value; 
            }
        }

        private DateTime expiration;

        /// <summary>
        /// Manual mode never clears. In the other modes, once the clock is strictly past the
        /// expiration, it clears the cache and moves the deadline. Periodic counts Period minutes
        /// from the check, so period 15 checked at 10:07 gives 10:22; scheduled moves to the next
        /// daily Time.
        /// </summary>
        internal void CheckExpiration(RequestHandler handler)
        {
            if (this.Mode == "manual")
                return;
            
            DateTime now = DateTime.Now;
            if (now.CompareTo(expiration) > 0)
            {
                handler.ClearCache();
                if (this.Mode == "periodic")
                {
                    expiration = DateTime.Now.AddMinutes(this.Period);
                    return;
                }
                else if (this.Mode == "scheduled")
                {
                    expiration = GetNextScheduledTime();
                    return;
                }
            }
        }

        /// <summary>
        /// Builds today's date at Time with seconds zeroed, moved a day forward if that moment has
        /// already passed. For "02:30", a call at 14:00 gives 02:30 tomorrow, one at 01:00 gives
        /// 02:30 today, and one at 02:30:15 gives 02:30 tomorrow.
        /// </summary>
        private DateTime GetNextScheduledTime()
        {
            //Time is checked by the Time setter so format should be proper here.
            string[] tempTime = this.Time.Split(':');
            int hour = int.Parse(tempTime[0]);
            int minute = int.Parse(tempTime[1]);
            DateTime today = DateTime.Now;
            DateTime nextTime = new DateTime(today.Year, today.Month,today.Day,hour,minute,0);
            if (nextTime.CompareTo(today) < 0)
                nextTime=nextTime.AddDays(1);

            return nextTime;
        }

    }

    [XmlRoot("Compression")]
    public class Compression
    {
        /// <summary>
        /// Only matters when a Compression element exists, since RestConfig starts with none.
        /// Without the attribute the value stays true, so turning compression off takes
        /// enabled="false".
        /// </summary>
        private bool enabled = true;
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }
    }
}
