/*
 * Renders the HTML page for one mobile service layer: a title and header built from the layer
 * name, then the layer's properties and a link to the JSON form of the same resource. Title and
 * Header are built once and cached. If reading the layer name throws, they fall back to a
 * localized layer-not-found message that includes the layer ID. The body is skipped while Errors
 * has entries.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.MobileServer
{
    internal class MobileLayerHtmlFormatter : HtmlFormatter
    {
        private MobileLayerRequestHandler handler;

        #region constructor

        public MobileLayerHtmlFormatter(MobileLayerRequestHandler handler) : base(handler)
        {
            this.handler = handler;
        }

        #endregion

        #region properties

        /// <summary>
        /// Stays null until Title is first read, and then holds the text that was built.
        /// </summary>
        private string title;
        protected override string Title
        {
            get
            {
                if (title == null)
                {
                    // Any exception from the handler's name lookups selects the not-found text.
                    try{     title = string.Format("{0} - {1}", handler.LayerName, handler.ServiceName); }
                    catch{  title = string.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID); }
                }
                return title;
            }
        }

        private string header;
        protected override string Header
        {
            get
            {
                if (header == null)
                {
                    try { header = string.Format(GetString("Rest_LayerAndIDValues"), handler.LayerName, handler.LayerID); }
                    catch { header = string.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID); }
                }
                return header;
            }

        }

        #endregion

        #region methods

        protected override void WriteBody()
        {
            if (Errors.Count > 0)
            {
                return;
            }
            WriteProperties();
            WriteSupportedInterfaces();
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteMobileLayerBreadcrumbs(handler);
        }

        #region helper methods

        /// <summary>
        /// The geometry type, dataset, class, scale and extent rows appear only for feature layers,
        /// while fields are written for every layer.
        /// </summary>
        private void WriteProperties()
        {
            MobileLayerInfo mobileLayerInfo = handler.LayerInfo;
            WritePropertyLoc("Rest_DataType", mobileLayerInfo.DataType);
            WritePropertyLoc("Rest_DisplayField", mobileLayerInfo.DisplayField);
            WritePropertyLoc("Rest_LayerType", mobileLayerInfo.LayerType);
            if (mobileLayerInfo.IsFeatureLayer)
            {
                // Enum.GetName turns the numeric geometry type into its member name, for example
                // esriGeometryPolygon.
                WritePropertyLoc("Rest_GeometryType", Enum.GetName(typeof(esriGeometryType), mobileLayerInfo.GeometryType));
            }
            WritePropertyLoc("Rest_Description", mobileLayerInfo.Description);

            if (mobileLayerInfo.IsFeatureLayer)
            {
                WritePropertyLoc("Rest_FeatureDatasetName", mobileLayerInfo.FeatureDatasetName);
                WritePropertyLoc("Rest_FeatureClassName", mobileLayerInfo.FeatureClassName);
                WritePropertyLoc("Rest_MinScale", mobileLayerInfo.MinScale.ToString());
                WritePropertyLoc("Rest_MaxScale", mobileLayerInfo.MaxScale.ToString());
                // The cast through object is checked at run time and throws InvalidCastException
                // unless Extent is actually an EnvelopeN.
                WriteExtentPropertyLoc("Rest_Extent", (EnvelopeN)(object)mobileLayerInfo.Extent);
            }
            WriteFieldsPropertyLoc("Rest_Fields", mobileLayerInfo.Fields);
        }

        private void WriteSupportedInterfaces()
        {
            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // Links to the current resource with f=json&pretty=true, built from ServicesPath and
            // the handler's encoded raw REST path, and opens it in a new window.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>",
                                    handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteBreakingLine("<br/>");
        }

        #endregion

        #endregion
    }
}
