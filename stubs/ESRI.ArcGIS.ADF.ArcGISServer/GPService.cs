// Stand-in for the GIS server's geoprocessing service object (behind GPServerProxy): a service's
// data is services/<folder>/<name>.GPServer.xml beside site.xml:
//   <GPService executionType="esriExecutionTypeSynchronous" resultMapServer="">
//     <Task rule="buffer"><GPToolInfo>...</GPToolInfo></Task>
//   </GPService>
// A task runs the rule its data names (GPRules). A job lives in the site's jobs directory
// (esriSDTJobs), jobs/<id>/job.xml: its service, task, status, inputs, spatial references,
// messages and results; a thread of this process runs it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF.Connection.AGS;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal class GPService
    {
        /// <summary>
        /// Job files are read and written under this lock: the job's thread writes while requests read.
        /// </summary>
        private static readonly object JobLock = new object();

        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

        private readonly SiteServerContext context;
        private readonly XElement data;

        internal GPService(SiteServerContext context)
        {
            this.context = context;
            data = XElement.Load(context.DataPath + ".xml");
        }

        internal esriExecutionType ExecutionType
        {
            get { return (esriExecutionType)Enum.Parse(typeof(esriExecutionType), (string)data.Attribute("executionType")); }
        }

        internal string ResultMapServerName
        {
            get { return (string)data.Attribute("resultMapServer") ?? ""; }
        }

        internal GPToolInfo[] TaskInfos
        {
            get { return data.Elements("Task").Select(t => FromXml<GPToolInfo>(t.Element("GPToolInfo"))).ToArray(); }
        }

        /// <summary>
        /// A task by its name.
        /// </summary>
        private XElement Task(string toolName)
        {
            foreach (XElement task in data.Elements("Task"))
            {
                GPToolInfo info = FromXml<GPToolInfo>(task.Element("GPToolInfo"));
                if (info.Name == toolName)
                    return task;
            }
            throw new ArgumentException("The task " + toolName + " is not in the service " + context.Name + ".");
        }

        /// <summary>
        /// A run of the task on checked inputs.
        /// </summary>
        private GPRun Prepare(string toolName, GPValue[] values, GPResultOptions options, PropertySet environment, out GPToolInfo tool)
        {
            XElement task = Task(toolName);
            tool = FromXml<GPToolInfo>(task.Element("GPToolInfo"));
            GPRun run = new GPRun((string)task.Attribute("rule"), tool, Inputs(tool, values), OutSR(options), ProcessSR(environment));
            run.Check();
            return run;
        }

        internal GPResult Execute(string toolName, GPValue[] values, GPResultOptions options, PropertySet environment)
        {
            GPToolInfo tool;
            GPRun run = Prepare(toolName, values, options, environment, out tool);
            run.Run(null, null);
            GPResult result = new GPResult { Values = run.Results, Messages = run.Messages.ToArray() };
            return GPResultFormats.Format(tool.ParameterInfo.Where(p => p.Direction == esriGPParameterDirection.esriGPParameterDirectionOutput).ToArray(), result, options);
        }

        internal string SubmitJob(string toolName, GPValue[] values, GPResultOptions options, PropertySet environment)
        {
            GPToolInfo tool;
            GPRun run = Prepare(toolName, values, options, environment, out tool);

            string id = "j" + Guid.NewGuid().ToString("N");
            XElement directory = JobsDirectory();
            string jobDirectory = System.IO.Path.Combine(GISServerSite.Site.ResolvePath((string)directory.Attribute("path")), id);
            string jobUrl = (string)directory.Attribute("url") + "/" + id;
            Directory.CreateDirectory(jobDirectory);
            XElement job = new XElement("Job",
                new XAttribute("service", context.Name), new XAttribute("task", tool.Name),
                new XAttribute("status", esriJobStatus.esriJobSubmitted.ToString()),
                new XElement("Inputs", ToXml(run.Inputs)),
                new XElement("OutSR", run.OutSR == null ? null : ToXml(run.OutSR)),
                new XElement("ProcessSR", run.ProcessSR == null ? null : ToXml(run.ProcessSR)),
                new XElement("Messages", ToXml(new JobMessage[0])));
            string file = System.IO.Path.Combine(jobDirectory, "job.xml");
            lock (JobLock)
                job.Save(file);

            new Thread(() => RunJob(file, run, jobDirectory, jobUrl)) { IsBackground = true }.Start();
            return id;
        }

        private static void RunJob(string file, GPRun run, string jobDirectory, string jobUrl)
        {
            UpdateJob(file, job => job.SetAttributeValue("status", esriJobStatus.esriJobExecuting.ToString()));
            esriJobStatus status = esriJobStatus.esriJobSucceeded;
            try
            {
                run.Run(jobDirectory, jobUrl);
            }
            catch (Exception e)
            {
                // The checked inputs let the rule run; should it fail all the same, the job fails and says why.
                run.Messages.Add(new JobMessage { MessageType = esriJobMessageType.esriJobMessageTypeInformative, MessageDesc = e.Message });
                // In this stub, a failed run's exception text is recorded only as an informative
                // message, whereas the GIS server reports a failing tool with messages of the
                // error type.
                status = esriJobStatus.esriJobFailed;
            }
            UpdateJob(file, job =>
            {
                job.Element("Messages").ReplaceNodes(ToXml(run.Messages.ToArray()));
                if (status == esriJobStatus.esriJobSucceeded)
                    job.Add(new XElement("Results", ToXml(run.Results)));
                job.SetAttributeValue("status", status.ToString());
            });
        }

        private static void UpdateJob(string file, Action<XElement> change)
        {
            lock (JobLock)
            {
                XElement job = XElement.Load(file);
                change(job);
                job.Save(file);
            }
        }

        /// <summary>
        /// The job of this service; an unknown id throws.
        /// </summary>
        private XElement Job(string jobID)
        {
            XElement directory = JobsDirectory();
            string file = System.IO.Path.Combine(GISServerSite.Site.ResolvePath((string)directory.Attribute("path")), jobID ?? "", "job.xml");
            XElement job = null;
            lock (JobLock)
                if (!string.IsNullOrEmpty(jobID) && jobID.IndexOfAny(new[] { '/', '\\', '.' }) < 0 && File.Exists(file))
                    job = XElement.Load(file);
            if (job == null || (string)job.Attribute("service") != context.Name)
                throw new ArgumentException("The job " + jobID + " does not exist.");
            return job;
        }

        internal esriJobStatus GetJobStatus(string jobID)
        {
            return (esriJobStatus)Enum.Parse(typeof(esriJobStatus), (string)Job(jobID).Attribute("status"));
        }

        internal JobMessage[] GetJobMessages(string jobID)
        {
            return FromXml<JobMessage[]>(Job(jobID).Element("Messages").Elements().First());
        }

        internal GPValue[] GetJobInputValues(string jobID, string[] parameterNames)
        {
            XElement job = Job(jobID);
            GPToolInfo tool = FromXml<GPToolInfo>(Task((string)job.Attribute("task")).Element("GPToolInfo"));
            return Pick(tool, esriGPParameterDirection.esriGPParameterDirectionInput, FromXml<GPValue[]>(job.Element("Inputs").Elements().First()), parameterNames);
        }

        internal GPResult GetJobResult(string jobID, string[] parameterNames, GPResultOptions options)
        {
            XElement job = Job(jobID);
            if (job.Element("Results") == null)
                throw new InvalidOperationException("The job " + jobID + " has not succeeded.");
            GPToolInfo tool = FromXml<GPToolInfo>(Task((string)job.Attribute("task")).Element("GPToolInfo"));
            GPValue[] values = Pick(tool, esriGPParameterDirection.esriGPParameterDirectionOutput, FromXml<GPValue[]>(job.Element("Results").Elements().First()), parameterNames);
            GPParameterInfo[] infos = parameterNames.Select(n => tool.ParameterInfo.First(p => p.Name == n)).ToArray();
            return GPResultFormats.FormatEach(infos, new GPResult { Values = values, Messages = GetJobMessages(jobID) }, options);
        }

        /// <summary>
        /// The values of the named parameters, out of the values of all the task's parameters of a direction.
        /// </summary>
        private static GPValue[] Pick(GPToolInfo tool, esriGPParameterDirection direction, GPValue[] values, string[] names)
        {
            GPParameterInfo[] infos = tool.ParameterInfo.Where(p => p.Direction == direction).ToArray();
            return names.Select(name =>
            {
                int index = Array.FindIndex(infos, p => p.Name == name);
                if (index < 0)
                    throw new ArgumentException("The task " + tool.Name + " has no parameter " + name + ".");
                return values[index];
            }).ToArray();
        }

        /// <summary>
        /// The inputs by name, given in task order; a null one takes its parameter's default.
        /// </summary>
        private static Dictionary<string, GPValue> Inputs(GPToolInfo tool, GPValue[] values)
        {
            Dictionary<string, GPValue> inputs = new Dictionary<string, GPValue>();
            int i = 0;
            foreach (GPParameterInfo info in tool.ParameterInfo.Where(p => p.Direction == esriGPParameterDirection.esriGPParameterDirectionInput))
            {
                GPValue value = values != null && i < values.Length ? values[i] : null;
                inputs[info.Name] = value ?? info.Value;
                if (inputs[info.Name] == null && info.ParamType == esriGPParameterType.esriGPParameterTypeRequired)
                    throw new ArgumentException("The parameter " + info.Name + " is required.");
                i++;
            }
            return inputs;
        }

        private static SpatialReference OutSR(GPResultOptions options)
        {
            return options == null ? null : options.SpatialReference;
        }

        private static SpatialReference ProcessSR(PropertySet environment)
        {
            if (environment == null || environment.PropertyArray == null)
                return null;
            PropertySetProperty property = environment.PropertyArray.FirstOrDefault(p => p.Key == "SpatialReference");
            return property == null ? null : property.Value as SpatialReference;
        }

        private static XElement JobsDirectory()
        {
            XElement directory = GISServerSite.Site.Load().ServerDirectories.FirstOrDefault(d => (string)d.Attribute("type") == "esriSDTJobs");
            if (directory == null)
                throw new InvalidOperationException("The server has no jobs directory.");
            return directory;
        }

        /// <summary>
        /// The serializer of a value class, knowing the geometries and spatial references that
        /// records and geometry definitions hold as objects.
        /// </summary>
        private static XmlSerializer Serializer(Type type)
        {
            lock (serializers)
            {
                XmlSerializer serializer;
                if (!serializers.TryGetValue(type, out serializer))
                    serializers[type] = serializer = new XmlSerializer(type, new[] { typeof(PointN), typeof(PolygonN), typeof(PolylineN), typeof(MultipointN),
                        typeof(GeographicCoordinateSystem), typeof(ProjectedCoordinateSystem), typeof(UnknownCoordinateSystem) });
                return serializer;
            }
        }

        private static XElement ToXml<T>(T value)
        {
            XDocument document = new XDocument();
            using (System.Xml.XmlWriter writer = document.CreateWriter())
                Serializer(typeof(T)).Serialize(writer, value);
            return document.Root;
        }

        private static T FromXml<T>(XElement element)
        {
            using (System.Xml.XmlReader reader = element.CreateReader())
                return (T)Serializer(typeof(T)).Deserialize(reader);
        }
    }
}
