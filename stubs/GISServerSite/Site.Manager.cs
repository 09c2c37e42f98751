// The GIS server stand-in's site store, the parts the Manager administers: the server's settings
// and what it reports about itself, its service types, host machines, server directories and log,
// in site.xml beside the rest:
//   <Properties><LogPath>...</LogPath><LogLevel>2</LogLevel>...</Properties>
//   <SystemInfo>...</SystemInfo>          (values the server reports about itself)
//   <ServerObjectType name="MapServer" displayName="..." description="..." clsid="..." isolation="0">
//     <Info>...</Info><ExtensionType name="KmlServer" displayName="..."><Info>...</Info></ExtensionType>
//   </ServerObjectType>
//   <Machine name="host" capacity="4" description="..." />
//   <ServerDirectory path="output" type="esriSDTOutput" url="..." description="..." cleaningMode="esriSDCNone" maxFileAge="0" />
//   <LogRecord time="2024-01-01T00:00:00" level="2" code="0" target="..." machine="..." thread="" process="" elapsed="0" methodName="" user="">text</LogRecord>
// A server directory's relative path lies in the site folder.
// A service also keeps its pool and timeout settings as attributes (minInstances, maxInstances,
// waitTimeout, usageTimeout, idleTimeout, isolation, startupType, instancesPerContainer,
// keepAliveInterval) and its recycling in <RecycleProperties>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GISServerSite
{
    public partial class Site
    {
        /// <summary>
        /// The log keeps this many records, dropping the oldest.
        /// </summary>
        private const int MaxLogRecords = 1000;

        /// <summary>
        /// When the server started: the site's startTime, else when this process started.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                DateTime? time = (DateTime?)root.Attribute("startTime");
                return time ?? System.Diagnostics.Process.GetCurrentProcess().StartTime;
            }
        }

        /// <summary>
        /// The server's settings by name.
        /// </summary>
        public IDictionary<string, string> ServerSettings
        {
            get { return ReadValues(root, "Properties"); }
        }

        public void SetServerSetting(string name, string value)
        {
            WriteValue(root, "Properties", name, value);
        }

        /// <summary>
        /// What the server reports about itself, by name.
        /// </summary>
        public IDictionary<string, string> SystemInfo
        {
            get { return ReadValues(root, "SystemInfo"); }
        }

        public IEnumerable<XElement> ServerObjectTypes
        {
            get { return root.Elements("ServerObjectType"); }
        }

        public IEnumerable<XElement> Machines
        {
            get { return root.Elements("Machine"); }
        }

        public XElement Machine(string name)
        {
            return Machines.FirstOrDefault(m => SameName((string)m.Attribute("name"), name));
        }

        public IEnumerable<XElement> ServerDirectories
        {
            get { return root.Elements("ServerDirectory"); }
        }

        /// <summary>
        /// A server directory by its path, in any case and with or without a trailing separator.
        /// </summary>
        public XElement ServerDirectory(string path)
        {
            return ServerDirectories.FirstOrDefault(d => SameName(ResolvePath((string)d.Attribute("path")).TrimEnd('\\', '/'), ResolvePath(path).TrimEnd('\\', '/')));
        }

        /// <summary>
        /// A server directory's path as the server sees it: a relative one lies in the site folder.
        /// </summary>
        public static string ResolvePath(string path)
        {
            path = path ?? string.Empty;
            return path.Length == 0 || Path.IsPathRooted(path) ? path : Path.Combine(Directory, path);
        }

        /// <summary>
        /// Adds an element of the Manager's kinds after the others of its name (or at the end).
        /// </summary>
        public void AddElement(XElement element)
        {
            XElement last = root.Elements(element.Name).LastOrDefault();
            if (last != null)
                last.AddAfterSelf(element);
            else
                root.Add(element);
        }

        public IEnumerable<XElement> LogRecords
        {
            get { return root.Elements("LogRecord"); }
        }

        /// <summary>
        /// Adds a record to the log, now, from the site's machine (its server name).
        /// </summary>
        public void Log(int level, int code, string target, string message)
        {
            AddElement(new XElement("LogRecord",
                new XAttribute("time", DateTime.Now.ToString("s", CultureInfo.InvariantCulture)),
                new XAttribute("level", level), new XAttribute("code", code), new XAttribute("target", target ?? string.Empty),
                new XAttribute("machine", ServerName), message));
            foreach (XElement old in LogRecords.Reverse().Skip(MaxLogRecords).ToList())
                old.Remove();
        }
    }
}
