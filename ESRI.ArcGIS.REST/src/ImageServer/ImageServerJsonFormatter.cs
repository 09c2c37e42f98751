/*
 * Writes the image service's description as a single JSON object. Names, extent, time extent,
 * pixel sizes, band count, pixel type, statistics arrays, object ID field and fields are all read
 * from the request handler. The constructor assigns CurrentVersionString to
 * JsonWriter.PrependString before any writer is obtained.
 */
namespace ESRI.ArcGIS.REST.ImageServer
{
    using System;
    using ESRI.ArcGIS.ADF.ArcGISServer;
    using System.Collections.Generic;


    class ImageServerJsonFormatter : JsonFormatter
    {
        private ImageServerRequestHandler handler;

        public ImageServerJsonFormatter(ImageServerRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            JsonWriter.PrependString = CurrentVersionString;
        }

        protected override void WriteJsonResponse()
        {
            using (JsonWriter json = GetJsonWriter())
            {
                json.StartObject();
                // The first property uses WritePropertyIndented and every later one an Append
                // method. This matches how the other formatters separate first and following
                // members.
                json.WritePropertyIndented("serviceDescription", handler.ServiceDescription);
                json.AppendPropertyIndented("name", handler.Name);
                json.AppendPropertyIndented("description", handler.Description);
                json.AppendExtentProperty("extent", handler.Extent);
                json.AppendTimeExtentProperty("timeInfo", handler.ImageServiceInfo.TimeExtent);
                json.AppendPropertyIndented("pixelSizeX", handler.PixelSizeX);
                json.AppendPropertyIndented("pixelSizeY", handler.PixelSizeY);
                json.AppendPropertyIndented("bandCount", handler.BandCount);
                // Enum values are written by member name, so the pixel type appears as its
                // rstPixelType name rather than a number.
                json.AppendPropertyIndented("pixelType", Enum.GetName(typeof(rstPixelType), handler.PixelType));
                json.AppendPropertyIndented("minPixelSize", handler.MinPixelSize);
                json.AppendPropertyIndented("maxPixelSize", handler.MaxPixelSize);
                json.AppendPropertyIndented("copyrightText", handler.CopyrightText);
                json.AppendPropertyIndented("serviceDataType", Enum.GetName(typeof(esriImageServiceDataType), handler.ServiceDataType));
                // Each statistics array is copied into a List<double> for AppendArrayProperty, or
                // passed as null when MinValues is null.
                json.AppendArrayProperty<double>("minValues", handler.MinValues == null ? null : new List<double>(handler.MinValues), false);
                json.AppendArrayProperty<double>("maxValues", handler.MinValues == null ? null : new List<double>(handler.MaxValues), false);
                json.AppendArrayProperty<double>("meanValues", handler.MinValues == null ? null : new List<double>(handler.MeanValues), false);
                json.AppendArrayProperty<double>("stdvValues", handler.MinValues == null ? null : new List<double>(handler.StandardVariationValues), false);
                // objectIdField and fields come from ImageServiceRestInfo rather than from the
                // handler's own properties.
                json.AppendPropertyIndented("objectIdField", handler.ImageServiceRestInfo.ObjectIDFieldName);
                json.AppendFieldsProperty("fields", handler.ImageServiceRestInfo.Fields);
                json.EndObjectIndented();
            }
        }
    }
}
