/*
 * Sends a feature's popup content as the raw response body rather than as a formatted page. Init
 * runs the handler's request after base setup, so PopupString and Errors are filled when
 * WriteResponse runs. On errors it sends a bare 404 with no body; otherwise it sends status 200
 * and the popup text unchanged. Title and Header both return null.
 */
using System.Web;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ADF = ESRI.ArcGIS.ADF;

using ESRI.ArcGIS.REST.Servicelet;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class FeaturePopupRawHtmlFormatter : FeatureLayerHtmlFormatter
    {
        FeaturePopupRequestHandler handler;
        public FeaturePopupRawHtmlFormatter(FeaturePopupRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteFeatureHtmlPopupBreadcrumbs(handler);
        }

        public override void Init()
        {
            base.Init();
            handler.ExecuteRequest();
        }

        protected override string Title
        {
            get
            {
                return null;
            }
        }
        protected override string Header
        {
            get
            {
                return null;
            }
        }

        protected override void WriteResponse()
        {
            HttpResponse resp = this.handler.Context.Response;

            if (this.handler.Errors.Count > 0)
            {
                // Both the status line text and the numeric code are set, and the method returns
                // before writing any body.
                resp.Status = "404 (not found)";
                resp.StatusCode = 404;
                return;
            }

            resp.StatusCode = 200;
            resp.Write(handler.PopupString);
        }
    }
}
