/*
 * Renders the HTML page for one geoprocessing parameter of a job: a header naming the parameter,
 * its data type, and then its value in a form chosen by its runtime GPValue type. Feature and
 * raster layers are drawn as an exported map when the handler names a result map server and the
 * return type is not "data". Other record sets are listed record by record, and any other value is
 * written as a single property. Any failure while writing the body, except a matching-ETag
 * exception, becomes an HTTP 500 RestException that names the parameter and the job.
 */
namespace ESRI.ArcGIS.REST.GPServer
{
    using System;
    using ESRI.ArcGIS.ADF.ArcGISServer;

    internal class GPParameterHtmlFormatter : HtmlFormatter
    {
        /// <summary>
        /// Kept with its concrete type so the parameter name, job id, result map server name and
        /// return type can be read; the base class receives the same object.
        /// </summary>
        private GPParameterRequestHandler handler;

        public GPParameterHtmlFormatter(GPParameterRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        #region HtmlFormatter members
        protected override string Header
        {
            get
            {
                // The localized header format receives the parameter name as its {0}.
                return String.Format(GetString("Rest_GPParameter"), handler.ParamName);
            }
        }

        protected override void WriteBody()
        {
            try
            {
                // The data type line is written first; if reading or writing the value then fails,
                // the catches below end the body with an exception instead.
                WritePropertyLoc("Rest_DataType", handler.ParameterInfo.DataType);
                WriteGPParameter(handler.Parameter);
            }
            catch (MatchingETagException serverException)
            {
                // Rethrown before the general catch can turn it into a 500 error.
                throw serverException;
            }
            catch
            {
                // Any other exception, of any type, is replaced by a 500 whose message has the
                // parameter name as {0} and the job id as {1}; the caught exception itself is
                // dropped.
                String errorMessage = String.Format(GetString("Rest_GPParamNotAvailable"), handler.ParamName, handler.JobID);
                throw new RestException(errorMessage, null, System.Net.HttpStatusCode.InternalServerError);
            }
        }

        /// <summary>
        /// The checks run in order and the first match wins; a type not listed, and a null
        /// parameter (for which every "is" test is false), reaches the generic value property.
        /// </summary>
        private void WriteGPParameter(GPValue parameter)
        {
            if (parameter is GPFeatureRecordSetLayer)
            {
                WriteFeatureRecordSetLayerResultParameter(parameter as GPFeatureRecordSetLayer);
            }
            else if (parameter is GPRasterDataLayer)
            {
                WriteRasterDataLayer(parameter as GPRasterDataLayer);
            }
            else if (parameter is GPRecordSet)
            {
                WriteRecordSet(parameter as GPRecordSet);
            }
            else
            {
                WriteGPValueProperty(GetString("Rest_Value"), parameter);
            }
        }

        /// <summary>
        /// Writes either a transfer-limit notice, or the record count followed by the records; when
        /// the record set or its record array is null, only a count of zero is written.
        /// </summary>
        private void WriteRecordSet(GPRecordSet gpRecordSet)
        {
            RecordSet recordSet = gpRecordSet.RecordSet;
            // The format is built in two steps: the localized label is inserted now, and the count
            // is filled in below wherever that label has a {0}.
            String recordTotalMessage = String.Format("&nbsp;<i>{0}</i><br/>", GetString("Rest_NumRecords"));
            if (recordSet != null && recordSet.Records != null)
            {
                // When the server flagged the transfer limit as exceeded, only the notice is
                // written and no records are listed.
                if (gpRecordSet.ExceededTransferLimit)
                {
                    WriteBreakingLine(GetString("Rest_ExceedededTransferLimit"));
                }
                else
                {
                    WriteBreakingLine(String.Format(recordTotalMessage, recordSet.Records.Length));
                    // The field count is the length of the field array; the last argument, which
                    // the feature-layer path fills with its object-id field index, is -1 here.
                    WriteRecords(recordSet, -1, recordSet.Fields.FieldArray.Length, -1);
                }
            }
            else
            {
                WriteBreakingLine(String.Format(recordTotalMessage, 0));
            }
        }

        /// <summary>
        /// Draws the raster output as an exported map when a result map server is available, and
        /// otherwise writes it as a plain value.
        /// </summary>
        private void WriteRasterDataLayer(GPRasterDataLayer gPRasterDataLayer)
        {
            try
            {
                // The map path needs a result map server name and a returnType other than "data"
                // in any letter case; for example, "Image" or "" leads to the map, while "DATA"
                // leads to the plain value.
                if (!String.IsNullOrEmpty(handler.ResultMapServerName) && handler.ReturnType.ToLower() != "data")
                {
                    // Create a map request which will be used to export the generated output.
                    MapServer.ExportMapRequestHandler mapHandler = new MapServer.ExportMapRequestHandler(handler);
                    MapServer.ExportMapHtmlFormatter mapServerFormatter = new MapServer.ExportMapHtmlFormatter(mapHandler);

                    // When returnType is empty or image
                    mapServerFormatter.WriteMap();
                    // Returning here skips the plain-value fallback below.
                    return;
                }
            }
            catch (InvalidOperationException) { }

            // If there is no map server name or the handler could not be created, write the GPRasterDataLayer directly
            WriteGPValueProperty(GetString("Rest_Value"), gPRasterDataLayer);
        }

        /// <summary>
        /// Uses the same map-or-fallback choice as the raster case; the fallback writes the
        /// geometry type, the spatial reference, and then the records.
        /// </summary>
        private void WriteFeatureRecordSetLayerResultParameter(GPFeatureRecordSetLayer layer)
        {
            try
            {
                if (!String.IsNullOrEmpty(handler.ResultMapServerName) && handler.ReturnType.ToLower() != "data")
                {
                    // Create a map request which will be used to export the generated output.
                    MapServer.ExportMapRequestHandler mapHandler = new MapServer.ExportMapRequestHandler(handler);
                    MapServer.ExportMapHtmlFormatter mapServerFormatter = new MapServer.ExportMapHtmlFormatter(mapHandler);

                    // When returnType is empty or image
                    mapServerFormatter.WriteMap();
                    // Returning here skips the geometry and record output below.
                    return;
                }
            }
            catch (InvalidOperationException) { }

            // Otherwise get the geometry type and spatial reference, through the geometry fields.
            esriGeometryType geometryType;
            SpatialReference spatialReference;
            int objectIdFieldIndex;

            // The return value only says whether the geometry info was found; objectIdFieldIndex
            // is an out argument, so it is assigned in either case and is passed to WriteRecords
            // below regardless.
            bool getParamInfo = GPUtils.GetGeomFromFields(layer.RecordSet, out geometryType, out spatialReference, out objectIdFieldIndex);

            // Write Geometry Type and Spatial Reference since it is present.
            if (getParamInfo)
            {
                // Gives the enum member's name as text; this is null for a value the enum does not
                // define.
                String geomType = Enum.GetName((typeof(esriGeometryType)), geometryType);
                WritePropertyLoc("Rest_GeometryType", geomType);
                WritePropertyLoc("Rest_SpatialReference", SpatialReferenceToString(spatialReference));
            }
            // Unlike WriteRecordSet, nothing at all about the records is written when the record
            // set or its records are null.
            if (layer.RecordSet != null && layer.RecordSet.Records != null)
            {
                if (layer.ExceededTransferLimit)
                {
                    WriteBreakingLine(GetString("Rest_ExceedededTransferLimit"));
                }
                else
                {
                    // The same two-step count format as in WriteRecordSet.
                    String recordTotalMessage = String.Format("&nbsp;<i>{0}</i><br/>", GetString("Rest_NumRecords"));
                    WriteBreakingLine(String.Format(recordTotalMessage, layer.RecordSet.Records.Length));
                    WriteRecords(layer.RecordSet, -1, layer.RecordSet.Fields.FieldArray.Length, objectIdFieldIndex);
                }
            }
        }
        #endregion

        #region overridden methods of formatter
        protected override void WriteBreadcrumbs()
        {
            // The breadcrumb trail is built from the same handler that supplies the parameter.
            BreadcrumbWriter.WriteGPParameterBreadcrumbs(handler);
        }
        #endregion
    }
}
