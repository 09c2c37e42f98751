/*
 * Gathers image service metadata over a single server connection, all of it in the constructor,
 * and exposes it through read-only properties. The constructor reads configuration info and admin
 * configuration, opens a server context wrapped in a proxy, then fills fields in a fixed order of
 * guarded and unguarded steps. After construction nothing is fetched again. Field names fall back
 * to a search of the loaded fields, and the geographic extent is derived from the service info on
 * first read.
 */
using System;

using System.Collections.Generic;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Connection.AGS;
using ESRI.ArcGIS.Server; 

namespace ESRI.ArcGIS.REST.ImageServer
{
    /// <summary>
    /// Collects image service metadata over one connection; most lookups swallow their own errors
    /// and leave the field at its default.
    /// </summary>
    internal class ImageServiceRestInfo
    {
        private ImageServiceInfo info;
        /// <summary>
        /// Created up front so Extensions is never null; it stays empty if the extension lookup
        /// fails.
        /// </summary>
        List<string> extensions = new List<string>();
        private string description;
        private EnvelopeN geogExtent;

        private double version;
        private bool allowKml = true;
        private Fields fields;
        private string geometryField = string.Empty;
        private string objectIDField = string.Empty;
        private string capabilities;
        private string outputDir = String.Empty;

        public ImageServiceRestInfo(string host, string serviceName, ESRI.ArcGIS.ADF.Identity identity, string userInfo)
        {

            AGSServerConnection conn = new AGSServerConnection(host, identity, userInfo, true);
            // The as-cast yields null if the interface is not supported, in which case reading
            // capabilities throws inside the guarded block and capabilities and output directory
            // stay at their defaults.
            IServerObjectConfigurationInfo2 info2 = conn.ServerObjectManager.GetConfigurationInfo(serviceName, "ImageServer") as IServerObjectConfigurationInfo2;

            IServerObjectAdmin admin = conn.ServerObjectAdmin;
            IServerObjectConfiguration config = admin.GetConfiguration(serviceName, "ImageServer");

            //init  extensions and serviceinfo, but don't overide
            IServerContext ctx = conn.ServerObjectManager.CreateServerContext(serviceName, "ImageServer");
            ImageServerDcomProxy proxy = null;
            // The using block disposes the proxy at its end, so every proxy call, including the
            // version read, must stay inside it.
            using (proxy = new ImageServerDcomProxy(ctx, true))
            {
                try
                {
                    // Failure here stops the rest of this block; the service info and fields come
                    // first, so a missing property leaves only capabilities or output directory unset.
                    this.info = proxy.GetServiceInfo();
                    this.fields= proxy.GetFields();
                    capabilities = info2.Info.GetProperty("WebCapabilities").ToString();
                    // An as-cast gives null when the property is not a string, replacing the
                    // String.Empty default.
                    outputDir = config.Properties.GetProperty("OutputDir") as string;

                }
                catch
                { }

                try
                {
                    // Names are appended one by one, so a failure partway through leaves the ones
                    // already added.
                    System.Collections.Specialized.StringCollection exts = conn.GetExtensionsForServerObject(serviceName, "ImageServer");
                    foreach (string s in exts)
                    {
                        this.extensions.Add(s);
                    }

                }
                catch { }
                try
                {
                    // A failure here leaves description null.
                    this.description = conn.ServerObjectManager.GetConfigurationInfo(serviceName, "ImageServer").Description;

                }
                catch { }


                // These two calls are not guarded, so their failures reach the caller.
                allowKml = RestUtils.IsAnonymousTokenAccessAllowed(conn);
                // Invariant culture makes a version string such as "10.1" parse to 10.1 whatever
                // the server locale's decimal separator.
                this.version = Convert.ToDouble(proxy.GetVersion(), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
     

        public ImageServiceInfo ImageServiceInfo
        {
            get { return info; }
        }

        public string Description
        {
            get { return description; }
        }

        public string Capabilities
        {
            get { return capabilities; }
        }
        public string OutputDirectory
        {
            get { return outputDir; }
        }

        public Fields Fields
        {
            get { return fields; }
        }

        public string GeometryFieldName
        {
            get
            {
                // The fallback result is not stored, so the fields are searched again on every
                // read; if fields never loaded, the empty string is returned.
                if (String.IsNullOrEmpty(geometryField) && this.Fields != null)
                {
                    return RequestHandlerUtils.GetGeometryField( Fields);
                }
                return geometryField;
            }
        }

        public string ObjectIDFieldName
        {
            get
            {
                // Same fallback as the geometry field name, also recomputed on each read.
                if (String.IsNullOrEmpty(objectIDField) && this.Fields != null)
                {
                    return RequestHandlerUtils.GetObjectIDField(Fields);
                }
                return objectIDField;
            }
        }
        public List<string> Extensions
        {
            get { return extensions; }
        }

        public double Version
        {
            get { return version; }
        }

        public EnvelopeN GeogExtent
        {
            get
            {
                if (geogExtent == null)
                {
                    // The geographic extent is computed on first use and cached; it needs the
                    // service info to have loaded.
                    geogExtent = RestUtils.ToGeographicExtent(info.Extent as EnvelopeN);
                }
                return geogExtent;
            }
        }

        public bool AllowKml
        {
            get { return allowKml; }
        }


    }
}
