/*
 * Sends a feature's popup HTML as the whole response. Init runs the handler's request, Title and
 * Header return null, and WriteResponse writes handler.PopupString as is, or a bare 404 when the
 * handler recorded any error.
 */
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapFeaturePopupRawHtmlFormatter : MapLayerHtmlFormatter
    {
        private MapFeaturePopupRequestHandler handler;

        public MapFeaturePopupRawHtmlFormatter(MapFeaturePopupRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMapHtmlPopupBreadcrumbs(handler);
        }

        public override void Init()
        {
            base.Init();
            // ExecuteRequest runs here without a CanExecute check, so PopupString and Errors are
            // set before WriteResponse reads them.
            handler.ExecuteRequest();
        }
        protected override string Title
        {
            get { return null; }
        }
        protected override string Header
        {
            get { return null; }
        }

        protected override void WriteResponse()
        {
            HttpResponse response = handler.Context.Response;
            //if there's an error, send html file not found
            if (handler.Errors.Count > 0)
            {
                response.Status = "404 (not found)";
                response.StatusCode = 404;
                return;
            }
            response.StatusCode = 200;
            response.Write(handler.PopupString);
        }
    }
}
