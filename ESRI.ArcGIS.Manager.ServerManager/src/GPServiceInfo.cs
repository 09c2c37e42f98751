/*
 * Exposes a geoprocessing service's settings as strings stored under fixed keys in its Properties.
 * Two of those keys differ from the property names: JobsDir and VirtualJobsDir. Source reports the
 * toolbox, and the publish defaults add the jobs and output directories and the execution
 * settings. The JSON form puts ToolBox first, followed by the base members.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// A geoprocessing service; its settings live in Properties.
    /// </summary>
    [Serializable]
    public class GPServiceInfo : ServiceInfo, IGPServiceInfo
    {
        public GPServiceInfo()
            : base("GPServer")
        {
        }

        public string ToolBox
        {
            get { return getProperty("ToolBox"); }
            set { setProperty("ToolBox", value); }
        }

        public string MapFile
        {
            get { return getProperty("MapFile"); }
            set { setProperty("MapFile", value); }
        }

        public string MapServer
        {
            get { return getProperty("MapServer"); }
            set { setProperty("MapServer", value); }
        }

        public string DataFrame
        {
            get { return getProperty("DataFrame"); }
            set { setProperty("DataFrame", value); }
        }

        public string JobsDir
        {
            // The stored key is "JobsDirectory", not "JobsDir"; the JSON and server properties use
            // that key.
            get { return getProperty("JobsDirectory"); }
            set { setProperty("JobsDirectory", value); }
        }

        public string VirtualJobsDir
        {
            // The stored key is "JobsVirtualDirectory", which puts the words in a different order
            // from the property name.
            get { return getProperty("JobsVirtualDirectory"); }
            set { setProperty("JobsVirtualDirectory", value); }
        }

        public string OutputDir
        {
            get { return getProperty("OutputDir"); }
            set { setProperty("OutputDir", value); }
        }

        public string VirtualOutputDir
        {
            get { return getProperty("VirtualOutputDir"); }
            set { setProperty("VirtualOutputDir", value); }
        }

        public override string Source
        {
            // The toolbox path is what DirectoryManager.IsDirectoryInUse compares with a
            // directory. A toolbox inside an input directory therefore marks that directory as in
            // use.
            get { return Properties["ToolBox"]; }
        }

        public override bool HasExtensions
        {
            get { return true; }
        }

        public override void SetPublishDefault()
        {
            // The base defaults run first, so the values set below replace any the base wrote
            // under the same keys.
            base.SetPublishDefault();
            JobsDir = "::use_first";
            OutputDir = "::use_first";
            setProperty("ExecutionType", "Asynchronous");
            // Properties hold only strings, so the record limit is stored as the text "1000".
            setProperty("MaximumRecords", "1000");
        }

        public override string GetAsJSONString()
        {
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            StringBuilder json = new StringBuilder("{");
            // ToolBox is written ahead of the base members, and SerializeAsJSON's text follows
            // inside the same braces after the comma.
            json.AppendFormat("\"ToolBox\":{0},", serializer.Serialize(ToolBox));
            json.Append(SerializeAsJSON());
            json.Append("}");
            return json.ToString();
        }
    }
}
