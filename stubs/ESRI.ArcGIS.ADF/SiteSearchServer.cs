// Stand-in for the GIS server's search server object (ISearchServer), the ServerObject of a started
// search service's server context as the Manager reads and changes it: the registered data sources
// (path, type, recursive, replace items, repeat interval, start time) and the indexing options,
// kept in the service's data file <DataPath>.xml; the indexing status computed from them: the items
// found in the registered sources (the GIS documents, layer files, rasters, shapefiles and
// geodatabases under a directory, a geodatabase itself) and the next full and incremental indexing
// from the options' start time and intervals. It indexes nothing on its own, so it is never running.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Search;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.ADF.Connection.AGS
{
    internal class SiteSearchServer : ISearchServer, IServerObject
    {
        private static readonly string[] IndexableExtensions =
            { ".mxd", ".msd", ".pmf", ".3dd", ".lyr", ".tbx", ".loc", ".shp", ".tif", ".tiff", ".img", ".sid", ".jp2", ".gdb", ".mdb", ".sde" };

        private readonly string file;
        private readonly string siteDirectory;

        internal SiteSearchServer(string dataPath, string siteDirectory)
        {
            file = dataPath + ".xml";
            this.siteDirectory = siteDirectory;
        }

        private XElement Load()
        {
            return File.Exists(file) ? XElement.Load(file) : new XElement("SearchServer");
        }

        private void Save(XElement data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            data.Save(file);
        }

        private XElement Source(XElement data, string path)
        {
            return data.Elements("DataSource").FirstOrDefault(s => string.Equals((string)s.Attribute("path"), path, StringComparison.OrdinalIgnoreCase));
        }

        public IStringArray GetDataSourceList()
        {
            IStringArray list = new StrArrayClass();
            foreach (XElement source in Load().Elements("DataSource"))
                list.Add((string)source.Attribute("path"));
            return list;
        }

        public void RegisterDataSource(IDataSourceConfiguration configuration)
        {
            string full = FullPath(configuration.Path);
            if (!Directory.Exists(full) && !File.Exists(full))
                throw new ArgumentException("The data source " + configuration.Path + " does not exist.");
            XElement data = Load();
            XElement old = Source(data, configuration.Path);
            if (old != null)
                old.Remove();
            data.Add(new XElement("DataSource", new XAttribute("path", configuration.Path), new XAttribute("type", configuration.Type.ToString()),
                new XAttribute("recursive", configuration.Recursive), new XAttribute("replaceItems", configuration.ReplaceItems),
                new XAttribute("repeatInterval", configuration.RepeatInterval), new XAttribute("startTime", configuration.StartTime ?? string.Empty)));
            Save(data);
        }

        public void UnregisterDataSource(string path)
        {
            XElement data = Load();
            XElement source = Source(data, path);
            if (source == null)
                throw new ArgumentException("The data source " + path + " is not registered.");
            source.Remove();
            Save(data);
        }

        public IIndexingOptions GetIndexingOptions()
        {
            return Options(Load());
        }

        private static IIndexingOptions Options(XElement data)
        {
            XElement options = data.Element("IndexingOptions");
            if (options == null)
                return null;
            return new IndexingOptionsClass
            {
                FullIndexInterval = (int)options.Attribute("fullIndexInterval"),
                IncrementalIndexInterval = (int)options.Attribute("incrementalIndexInterval"),
                StartTime = (string)options.Attribute("startTime")
            };
        }

        public void SetIndexingOptions(IIndexingOptions options)
        {
            XElement data = Load();
            data.Elements("IndexingOptions").Remove();
            data.Add(new XElement("IndexingOptions", new XAttribute("fullIndexInterval", options.FullIndexInterval),
                new XAttribute("incrementalIndexInterval", options.IncrementalIndexInterval), new XAttribute("startTime", options.StartTime ?? string.Empty)));
            Save(data);
        }

        public IIndexingStatus GetIndexingStatus()
        {
            XElement data = Load();
            HashSet<string> items = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement source in data.Elements("DataSource"))
            {
                string path = FullPath((string)source.Attribute("path"));
                if ((string)source.Attribute("type") == esriDataSourceType.esriDataSourceTypeDirectory.ToString())
                    AddItems(path, (bool)source.Attribute("recursive"), items);
                else if (Directory.Exists(path) || File.Exists(path))
                    items.Add(path);
            }
            Status status = new Status { ItemsIndexed = items.Count, NextFullIndexingStartTime = string.Empty, NextIncrementalIndexingStartTime = string.Empty };
            IIndexingOptions options = Options(data);
            DateTime start;
            if (options != null && DateTime.TryParseExact(options.StartTime, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                DateTime? full = Next(start, TimeSpan.FromDays(options.FullIndexInterval));
                DateTime? incremental = Next(start, TimeSpan.FromMinutes(options.IncrementalIndexInterval));
                status.NextFullIndexingStartTime = full.HasValue ? full.Value.ToString("s", CultureInfo.InvariantCulture) : string.Empty;
                status.NextIncrementalIndexingStartTime = incremental.HasValue ? incremental.Value.ToString("s", CultureInfo.InvariantCulture) : string.Empty;
                if (incremental.HasValue && (!full.HasValue || incremental.Value < full.Value))
                    status.NextIndexingType = esriIndexingType.esriIndexingTypeIncremental;
            }
            return status;
        }

        /// <summary>
        /// The first run of a schedule that starts at start and repeats every interval, now or
        /// later; none without an interval.
        /// </summary>
        private static DateTime? Next(DateTime start, TimeSpan interval)
        {
            DateTime now = DateTime.Now;
            if (interval <= TimeSpan.Zero)
                return null;
            if (start >= now)
                return start;
            return start + TimeSpan.FromTicks(interval.Ticks * (long)Math.Ceiling((now - start).Ticks / (double)interval.Ticks));
        }

        /// <summary>
        /// The indexable items in a directory: files of the GIS kinds and geodatabases (a file
        /// geodatabase is a folder), in its subfolders too when recursive.
        /// </summary>
        private static void AddItems(string directory, bool recursive, HashSet<string> items)
        {
            if (!Directory.Exists(directory))
                return;
            foreach (string entry in Directory.GetFileSystemEntries(directory))
            {
                if (IndexableExtensions.Contains(Path.GetExtension(entry), StringComparer.OrdinalIgnoreCase))
                    items.Add(entry);
                else if (recursive && Directory.Exists(entry))
                    AddItems(entry, true, items);
            }
        }

        /// <summary>
        /// A relative path is in the site folder, as the server directories' are.
        /// </summary>
        private string FullPath(string path)
        {
            return Path.Combine(siteDirectory, path ?? string.Empty);
        }

        private class Status : IIndexingStatus
        {
            public bool IsRunning { get { return false; } }

            public int ItemsIndexed { get; set; }

            public esriIndexingType NextIndexingType { get; set; }

            public string NextFullIndexingStartTime { get; set; }

            public string NextIncrementalIndexingStartTime { get; set; }
        }
    }
}
