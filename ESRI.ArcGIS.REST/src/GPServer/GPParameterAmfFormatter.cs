/*
 * Serves a geoprocessing parameter in AMF format. Only a file parameter whose data is embedded and
 * typed "AMF" is written, as its raw bytes with the AMF content type. A parameter that is not a
 * file raises a 500 saying the requested format is not available as amf.
 */
using System;
using System.Net;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.GPServer;

namespace ESRI.ArcGIS.REST.GPServer
{
    class GPParameterAmfFormatter : AmfFormatter
    {
        GPParameterRequestHandler handler;

        public GPParameterAmfFormatter(GPParameterRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            // no breadcrumbs for AMF
        }

        protected override void WriteAmfResponse()
        {
            if (handler.Parameter is GPDataFile)
            {
                GPDataFile file = handler.Parameter as GPDataFile;

                // A file parameter that is not embedded AMF data falls through without writing
                // anything or throwing.
                if (file.Data.TransportType == esriGDSTransportType.esriGDSTransportEmbedded && file.DataType == "AMF")
                {
                    Context.Response.ContentType = "application/x-amf";
                    Context.Response.OutputStream.Write(file.Data.EmbeddedData, 0, file.Data.EmbeddedData.Length);
                    return;
                }
            }
            else
            {
                string message = String.Format(GetString("Rest_FormatNotAvailable"), handler.Format, "amf");
                throw new RestException(message, null, HttpStatusCode.InternalServerError);
            }
        }
    }
}
