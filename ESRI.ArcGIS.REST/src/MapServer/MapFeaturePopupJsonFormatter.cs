/*
 * Returns a map feature's popup as JSON holding the popup type and its content. Init runs the
 * handler's request after base setup. WriteJsonResponse then throws a bad-request exception if the
 * handler has errors or no popup string; otherwise it writes one object with htmlPopupType
 * followed by content.
 */
using System.Net;

using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapFeaturePopupJsonFormatter : JsonFormatter
    {
        MapFeaturePopupRequestHandler handler;
        public MapFeaturePopupJsonFormatter(MapFeaturePopupRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            handler.ExecuteRequest();
        }

        protected override void WriteJsonResponse()
        {
            // A null PopupString counts as a failure, so no partial object is written for a
            // missing feature.
            if ((this.handler.Errors.Count > 0) ||
                (handler.PopupString == null))
            {
                throw new RestException(GetString("Rest_CanNotFindFeature"), null, HttpStatusCode.BadRequest);
            }

            using (JsonWriter w = GetJsonWriter())
            {
                w.StartObject();

                w.WritePropertyIndented("htmlPopupType", handler.HTMLPopupType);

                w.AppendPropertyIndented("content", handler.PopupString);

                w.EndObjectIndented();
            }
        }
    }
}
