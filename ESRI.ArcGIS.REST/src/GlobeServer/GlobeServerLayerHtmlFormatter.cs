/*
 * Renders the HTML page for one globe layer from a GlobeLayerRequestHandler. The cached header
 * doubles as the layer check: a failed lookup adds an error, and WriteBody then writes nothing, as
 * it also does when the handler has no layer node. Parent and sublayer links come from the
 * request's raw URL with its last path segment replaced by another layer ID. The view-in links
 * point back at the service's REST URI with f set to "lyr" or "nmf". Breadcrumbs are handed to
 * BreadcrumbWriter.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Collections.Generic;

namespace ESRI.ArcGIS.REST.GlobeServer
{
    /// <summary>
    /// HTML page for one globe layer: view-in links, parent and sublayer links, then the layer's
    /// properties.
    /// </summary>
    internal class GlobeServerLayerHtmlFormatter : HtmlFormatter
    {
        private GlobeLayerRequestHandler handler;
        /// <summary>
        /// Null means not yet computed; an empty string marks a failed layer lookup.
        /// </summary>
        private string header;

        public GlobeServerLayerHtmlFormatter(GlobeLayerRequestHandler handler)
            : base(handler) 
        { 
            this.handler = handler;
        }

        protected override string Header
        {
            get
            {
                // Computed once. If the layer lookup throws, the header is empty and a
                // layer-not-found error is added, which makes WriteBody skip the body.
                if (header == null)
                {
                    try
                    {
                        header = String.Format(GetString("Rest_LayerAndIDValues"), handler.LayerName, handler.LayerID);
                    }
                    catch
                    {
                        header = "";
                        Errors.Add(String.Format(GetString("Rest_ErrorLayerNotFound"), handler.LayerID));
                    }
                }

                return header;
            }
        }

        protected override void WriteBody()
        {
            // The header is written before the body, so a failed layer lookup has already added
            // its error by this point.
            if (this.Errors.Count == 0 && handler.LayerNode != null)
            {
                WriteViewInOptions();

                // GetParentLayerLink reads the parent's fields without checking it, so it is only
                // called when a parent exists.
                if (handler.LayerNode.Parent != null)
                    WritePropertyLoc("Rest_ParentLayer", GetParentLayerLink());

                // The sublayer list is written only when the node has children, so leaf layers
                // show no empty list.
                if (handler.LayerNode.Children.Count > 0)
                    WriteListPropertyLoc("Rest_SubLayers", GetSublayerLinksList());

                GlobeLayerInfo info = handler.LayerInfo;
                WritePropertyLoc("Rest_DisplayField", info.DisplayField);
                WritePropertyLoc("Rest_Type", info.LayerType);
                WritePropertyLoc("Rest_Description", info.Description);
                if (info.Extent != null)
                    WriteExtentPropertyLoc("Rest_Extent", info.Extent as EnvelopeN);

                // Enum.GetName returns null for a value with no named member, so such a value is
                // passed on as null rather than as a number.
                WritePropertyLoc("Rest_DataType", Enum.GetName(typeof(esriGlobeDataType), info.DataType));
                // Numeric properties use ToString, so they follow the current culture's number
                // formatting.
                WritePropertyLoc("Rest_MinDistance", info.MinDistance.ToString());
                WritePropertyLoc("Rest_MaxDistance", info.MaxDistance.ToString());                
                WritePropertyLoc("Rest_SamplingMode", Enum.GetName(typeof(esriGlobeImageSamplingMode), info.SamplingMode));
                WritePropertyLoc("Rest_BaseID", info.BaseID.ToString());
                WritePropertyLoc("Rest_BaseOption", Enum.GetName(typeof(esriGlobeLayerBaseOption), info.BaseOption));
                WritePropertyLoc("Rest_ExtrusionType", Enum.GetName(typeof(esriExtrusionType), info.ExtrusionType));
                WritePropertyLoc("Rest_ExtrusionExpression", info.ExtrusionExpression);
                WritePropertyLoc("Rest_CullingMode", Enum.GetName(typeof(esri3DFaceCulling), info.CullMode));
                WritePropertyLoc("Rest_CopyrightText", info.CopyrightText);

                WriteFieldsPropertyLoc("Rest_Fields", info.Fields);
            }
        }

        private List<string> GetSublayerLinksList()
        {
            List<string> subLayerLinks = new List<string>();

            // The path is XML-escaped with SecurityElement.Escape, so characters such as & and
            // quotes become entities before they go into the href attribute.
            string fullUrl = handler.RawUrl;
            // Keeps everything up to and including the last '/', so ".../layers/3" becomes
            // ".../layers/" and a sibling ID can be appended.
            string layersPath = System.Security.SecurityElement.Escape(fullUrl.Substring(0, fullUrl.LastIndexOf('/') + 1));

            foreach (LayerNode node in handler.LayerNode.Children)
            {
                // Each link appends the child's LayerID to the shared path, so for ".../layers/3"
                // a child with ID 5 links to ".../layers/5".
                subLayerLinks.Add(string.Format("<a href=\"{0}{1}\">{2}</a>", layersPath, node.LayerID, node.Name));
            }

            return subLayerLinks;
        }

        private string GetParentLayerLink()
        {
            LayerNode parent = handler.LayerNode.Parent;

            string fullUrl = handler.RawUrl;
            // Same path trimming as the sublayer links; for ".../layers/3" with parent ID 1 the
            // link is ".../layers/1".
            string layersPath = System.Security.SecurityElement.Escape(fullUrl.Substring(0, fullUrl.LastIndexOf('/') + 1));

            string parentUrl = layersPath + parent.LayerID;
            return string.Format("<a href=\"{0}\">{1}</a>", parentUrl, parent.Name);
        }

        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteGlobeLayerBreadcrumbs(handler);
        }

        private void WriteViewInOptions()
        {
            WriteLine(String.Format("<b>{0} </b>", GetString("Rest_ViewInLabel")));

            // Reused for both links; each one overwrites it before it is written.
            string relativeUrl = null;
            if (!string.IsNullOrEmpty(handler.SoapUrl))
            {
                // The ArcGlobe link is offered only when security is off; the ArcGIS Explorer link
                // depends only on whether KML is allowed. Neither appears without a SOAP URL.
                if (false == handler.RestAppConfig.SecurityEnabled)
                {
                    // The link points at the service's REST URI with f=lyr, under ServicesPath.
                    relativeUrl = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "lyr");
                    WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", relativeUrl, GetString("Rest_ArcGlobe")));
                }

                if (handler.GlobeServiceInfo.AllowKml)
                {
                    // Same URI as the ArcGlobe link, but with f=nmf.
                    relativeUrl = String.Format("{0}/{1}?f={2}", handler.ServicesPath, handler.RawRestUriEncoded, "nmf");
                    WriteLine(String.Format("&nbsp;&nbsp;<a href=\"{0}\">{1}</a>", relativeUrl, GetString("Rest_ArcGIS_Explorer")));
                }
            }

            // The break is written even when no link was shown, in which case only the label
            // appears on the line.
            WriteBreakingLine("<br/>");
        }
    }
}
