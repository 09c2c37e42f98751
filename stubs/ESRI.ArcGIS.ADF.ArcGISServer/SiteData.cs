// Stand-in for the GIS server's service objects: reads and writes a service's data, kept in the
// site folder as the SDK's value classes in their XML form (see SiteServerContext.DataPath).
using System;
using System.IO;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal static class SiteData
    {
        /// <summary>
        /// The stand-in's context of a proxy made on a server context.
        /// </summary>
        internal static SiteServerContext Context(ESRI.ArcGIS.Server.IServerContext context)
        {
            SiteServerContext site = context as SiteServerContext;
            if (site == null || site.Service == null)
                throw new ArgumentException("The server context holds no service.");
            return site;
        }

        /// <summary>
        /// A value read from a file of the service's data; the file must be there.
        /// </summary>
        internal static T Read<T>(SiteServerContext context, string file)
        {
            using (FileStream stream = File.OpenRead(System.IO.Path.Combine(context.DataPath, file)))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// Writes a value back to a file of the service's data.
        /// </summary>
        internal static void Write<T>(SiteServerContext context, string file, T value)
        {
            string path = System.IO.Path.Combine(context.DataPath, file);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
                new XmlSerializer(typeof(T)).Serialize(stream, value);
        }
    }
}
