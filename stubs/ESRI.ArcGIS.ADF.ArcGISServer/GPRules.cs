// Stand-in for the GIS server's geoprocessing engine: one run of a task, its outputs computed from
// its inputs by the rule that the service's data names for the task.
//   buffer: each point of Input_Points projected to the processing SR (else 102100), buffered there
//   by Distance in meters, Name copied and Label from the input; Total_Area their summed area there
//   in square meters; the polygons projected to the output SR (else the input's); Report (when the
//   task has it) a CSV line per polygon in the job's folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ESRI.ArcGIS.ADF.ArcGISServer
{
    internal class GPRun
    {
        private readonly string rule;
        private readonly GPToolInfo tool;
        private readonly Dictionary<string, GPValue> inputs;

        internal GPRun(string rule, GPToolInfo tool, Dictionary<string, GPValue> inputs, SpatialReference outSR, SpatialReference processSR)
        {
            this.rule = rule;
            this.tool = tool;
            this.inputs = inputs;
            OutSR = outSR;
            ProcessSR = processSR;
            Messages = new List<JobMessage>();
        }

        internal SpatialReference OutSR { get; private set; }

        internal SpatialReference ProcessSR { get; private set; }

        /// <summary>
        /// The inputs in task order.
        /// </summary>
        internal GPValue[] Inputs
        {
            get { return Parameters(esriGPParameterDirection.esriGPParameterDirectionInput).Select(p => inputs[p.Name]).ToArray(); }
        }

        internal List<JobMessage> Messages { get; private set; }

        /// <summary>
        /// The outputs in task order, once the run is done.
        /// </summary>
        internal GPValue[] Results { get; private set; }

        private IEnumerable<GPParameterInfo> Parameters(esriGPParameterDirection direction)
        {
            return tool.ParameterInfo.Where(p => p.Direction == direction);
        }

        /// <summary>
        /// Refuses inputs the rule can't run on.
        /// </summary>
        internal void Check()
        {
            switch (rule)
            {
                case "buffer":
                    if (!(inputs["Input_Points"] is GPFeatureRecordSetLayer))
                        throw new ArgumentException("Input_Points is not a feature set.");
                    GPLinearUnit distance = inputs["Distance"] as GPLinearUnit;
                    if (distance == null)
                        throw new ArgumentException("Distance is not a linear unit.");
                    MetersPer(distance.Units);
                    GeometryEngine.MetersPerUnit(ProcessingSR);
                    break;
                // Only the buffer rule runs in this stub, and any other rule throws
                // NotSupportedException; the GIS server's geoprocessing service instead runs
                // whatever tools the service publishes.
                default:
                    throw new NotSupportedException("The rule " + rule + " is unknown.");
            }
        }

        /// <summary>
        /// Computes the outputs; a job's files go to its folder, reached at its URL.
        /// </summary>
        internal void Run(string jobDirectory, string jobUrl)
        {
            Dictionary<string, GPValue> outputs = Buffer(jobDirectory, jobUrl);
            Results = Parameters(esriGPParameterDirection.esriGPParameterDirectionOutput).Select(p => outputs.ContainsKey(p.Name) ? outputs[p.Name] : null).ToArray();
        }

        /// <summary>
        /// Meters per linear unit; the other units have no factor.
        /// </summary>
        private static readonly Dictionary<esriUnits, double> meters = new Dictionary<esriUnits, double>
        {
            { esriUnits.esriMillimeters, 0.001 }, { esriUnits.esriCentimeters, 0.01 }, { esriUnits.esriDecimeters, 0.1 },
            { esriUnits.esriMeters, 1 }, { esriUnits.esriKilometers, 1000 }, { esriUnits.esriInches, 0.0254 },
            { esriUnits.esriFeet, 0.3048 }, { esriUnits.esriYards, 0.9144 }, { esriUnits.esriMiles, 1609.344 },
            { esriUnits.esriNauticalMiles, 1852 },
        };

        private static double MetersPer(esriUnits units)
        {
            double factor;
            if (!meters.TryGetValue(units, out factor))
                throw new ArgumentException("The unit " + units + " is not a linear unit.");
            return factor;
        }

        /// <summary>
        /// The processing spatial reference: the environment's, else Web Mercator.
        /// </summary>
        private SpatialReference ProcessingSR
        {
            get { return ProcessSR ?? GeometryEngine.FromWkid(102100); }
        }

        private Dictionary<string, GPValue> Buffer(string jobDirectory, string jobUrl)
        {
            GPFeatureRecordSetLayer points = (GPFeatureRecordSetLayer)inputs["Input_Points"];
            GPLinearUnit distance = (GPLinearUnit)inputs["Distance"];
            GPString label = inputs["Label"] as GPString;
            SpatialReference processSR = ProcessingSR;
            double metersPerUnit = GeometryEngine.MetersPerUnit(processSR);
            double radius = distance.Value * MetersPer(distance.Units) / metersPerUnit;

            Field[] inFields = points.RecordSet.Fields.FieldArray;
            int shape = Array.FindIndex(inFields, f => f.Type == esriFieldType.esriFieldTypeGeometry);
            int name = Array.FindIndex(inFields, f => f.Name == "Name");
            SpatialReference inSR = inFields[shape].GeometryDef.SpatialReference;
            SpatialReference outSR = OutSR ?? inSR;

            GPFeatureRecordSetLayer template = (GPFeatureRecordSetLayer)tool.ParameterInfo.First(p => p.Name == "Output_Polygons").Value;
            Field[] outFields = template.RecordSet.Fields.FieldArray;
            Field outShape = outFields.First(f => f.Type == esriFieldType.esriFieldTypeGeometry);
            outShape.GeometryDef.SpatialReference = outSR;

            List<Record> records = new List<Record>();
            double totalArea = 0;
            StringBuilder report = new StringBuilder();
            foreach (Record point in points.RecordSet.Records ?? new Record[0])
            {
                Geometry projected = GeometryEngine.Project((Geometry)point.Values[shape], inSR, processSR);
                NetTopologySuite.Geometries.Geometry buffer = GeometryEngine.ToNts(projected).Buffer(radius);
                double area = buffer.Area * metersPerUnit * metersPerUnit;
                totalArea += area;
                object pointName = name < 0 ? null : point.Values[name];
                object[] values = new object[outFields.Length];
                for (int i = 0; i < outFields.Length; i++)
                {
                    switch (outFields[i].Type == esriFieldType.esriFieldTypeGeometry ? "Shape" : outFields[i].Name)
                    {
                        case "OBJECTID": values[i] = records.Count + 1; break;
                        case "Shape": values[i] = GeometryEngine.Project(GeometryEngine.FromNts(buffer, processSR), processSR, outSR); break;
                        case "Name": values[i] = pointName; break;
                        case "Label": values[i] = label == null ? null : label.Value; break;
                    }
                }
                records.Add(new Record { Values = values });
                report.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", pointName, label == null ? "" : label.Value, area));
            }

            Dictionary<string, GPValue> outputs = new Dictionary<string, GPValue>();
            outputs["Output_Polygons"] = new GPFeatureRecordSetLayer
            {
                RecordSet = new RecordSet { Fields = template.RecordSet.Fields, Records = records.ToArray() },
                OIDFieldName = template.OIDFieldName,
                ShapeFieldName = template.ShapeFieldName,
            };
            outputs["Total_Area"] = new GPDouble { Value = totalArea };
            if (jobDirectory != null && tool.ParameterInfo.Any(p => p.Name == "Report"))
            {
                File.WriteAllText(System.IO.Path.Combine(jobDirectory, "report.csv"), report.ToString());
                outputs["Report"] = new GPDataFile { Data = new GDSData { TransportType = esriGDSTransportType.esriGDSTransportHTTP, URL = jobUrl + "/report.csv" } };
            }
            Messages.Add(new JobMessage
            {
                MessageType = esriJobMessageType.esriJobMessageTypeInformative,
                MessageDesc = string.Format(CultureInfo.InvariantCulture, "Buffered {0} points by {1} {2}.", records.Count, distance.Value, distance.Units.ToString().Substring(4)),
            });
            return outputs;
        }
    }
}
