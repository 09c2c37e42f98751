using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A KML network link to a map service's KML: its name and description, the address it loads,
    /// how it refreshes, and where the view starts. The KML wizard edits it as JSON.
    /// </summary>
    [Serializable]
    public class KMLLink
    {
        public KMLLink()
        {
            Name = string.Empty;
            Description = string.Empty;
            HRef = string.Empty;
            ExternalHostName = GetHostName();
            RefreshMode = "onChange";
            RefreshInterval = "4";
            ViewRefreshMode = "never";
            ViewRefreshTime = "4";
            Longitude = "0";
            Latitude = "0";
            Range = "0";
        }

        /// <summary>
        /// A link from the wizard's JSON; members it leaves out keep their defaults.
        /// </summary>
        public KMLLink(string json)
            : this()
        {
            Dictionary<string, object> values = new JavaScriptSerializer().DeserializeObject(json) as Dictionary<string, object>;
            if (values == null)
                return;
            foreach (System.Reflection.PropertyInfo property in typeof(KMLLink).GetProperties())
            {
                object value;
                if (property.CanWrite && values.TryGetValue(property.Name, out value) && value != null)
                    property.SetValue(this, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), null);
            }
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public string HRef { get; set; }

        /// <summary>
        /// The host name that outside clients reach the services under.
        /// </summary>
        public string ExternalHostName { get; set; }

        /// <summary>
        /// onChange, onInterval or onExpire; RefreshInterval is in seconds.
        /// </summary>
        public string RefreshMode { get; set; }

        public string RefreshInterval { get; set; }

        /// <summary>
        /// never, onRequest, onStop or onRegion; ViewRefreshTime is in seconds.
        /// </summary>
        public string ViewRefreshMode { get; set; }

        public string ViewRefreshTime { get; set; }

        public string Longitude { get; set; }

        public string Latitude { get; set; }

        public string Range { get; set; }

        public string ToJSON()
        {
            return new JavaScriptSerializer().Serialize(this);
        }

        /// <summary>
        /// The host of the current request, else this machine's name.
        /// </summary>
        public static string GetHostName()
        {
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                try
                {
                    return context.Request.Url.Host;
                }
                catch (HttpException)
                {
                }
            }
            return Dns.GetHostName();
        }

        /// <summary>
        /// A KML document holding the network link.
        /// </summary>
        public string CreateKmlDocument()
        {
            StringBuilder kml = new StringBuilder();
            kml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            kml.Append("<kml xmlns=\"http://www.opengis.net/kml/2.2\">\n");
            kml.Append("<NetworkLink>\n");
            kml.AppendFormat("<name>{0}</name>\n", SecurityElement.Escape(Name));
            kml.AppendFormat("<description>{0}</description>\n", SecurityElement.Escape(Description));
            kml.Append("<LookAt>\n");
            kml.AppendFormat("<longitude>{0}</longitude>\n", SecurityElement.Escape(Longitude));
            kml.AppendFormat("<latitude>{0}</latitude>\n", SecurityElement.Escape(Latitude));
            kml.AppendFormat("<range>{0}</range>\n", SecurityElement.Escape(Range));
            kml.Append("</LookAt>\n");
            kml.Append("<Link>\n");
            kml.AppendFormat("<href>{0}</href>\n", SecurityElement.Escape(HRef));
            kml.AppendFormat("<refreshMode>{0}</refreshMode>\n", SecurityElement.Escape(RefreshMode));
            kml.AppendFormat("<refreshInterval>{0}</refreshInterval>\n", SecurityElement.Escape(RefreshInterval));
            kml.AppendFormat("<viewRefreshMode>{0}</viewRefreshMode>\n", SecurityElement.Escape(ViewRefreshMode));
            kml.AppendFormat("<viewRefreshTime>{0}</viewRefreshTime>\n", SecurityElement.Escape(ViewRefreshTime));
            kml.Append("</Link>\n");
            kml.Append("</NetworkLink>\n");
            kml.Append("</kml>\n");
            return kml.ToString();
        }
    }
}
