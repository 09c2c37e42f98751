/*
 * Renders an HTML page for one raster catalog item of an image service: a thumbnail link, the
 * item's attribute values and geometry, a link to the JSON form of the same resource, and links to
 * its image, thumbnail and info child resources. The request handler supplies every value shown
 * (fields, record, raster ID, extent, band count, URLs), and the formatter only reads them.
 * WriteBody writes the item only while Errors is empty, and the four sections then follow in a
 * fixed order.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Globalization;
using System.Web;

namespace ESRI.ArcGIS.REST.ImageServer
{
    /// <summary>
    /// RasterCatalogItemHtmlFormatter class is responsible for responding to 
    /// RasterCatalogItem Request and writing relevant output to the response stream 
    /// in HTML format.
    /// Supported response formats - HTML, 
    /// </summary>
    internal class RasterCatalogItemHtmlFormatter : HtmlFormatter
    {

        private RasterCatalogItemRequestHandler handler;
        
        public RasterCatalogItemHtmlFormatter(RasterCatalogItemRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // WriteBody checks Errors itself before writing the item, so nothing here depends on
            // the base class emptying the body.
            this.emptyBodyIfErrors = false;
        }

        /// <summary>
        /// Write the breadcrumbs - the stuff that goes at the top of the page.
        /// </summary>
       protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteRasterCatalogItemBreadcrumbs(handler);
        }


        /// <summary>
        /// Page Header - this can be overriden by derrived classes and stands at the top
        ///                 of the page under the breadcrumbs
        ///  
        /// </summary>
        protected override string Header
        {
            get { return string.Format(GetString("Rest_RasterCatalogItemAndID"), handler.rasterID); }
        }


        /// <summary>
        /// Write the body - this is where derrived classes need to write their HTML
        /// </summary>
        protected override void WriteBody()
        {
            if (Errors.Count == 0)
            {
                 WriteRasterCatalogItem(handler.RasterCatalogItem);
            }
        }
     
        #region Private Methods

        /// <summary>
        /// Write the raster catalog item
        /// </summary>
        private void WriteRasterCatalogItem(RasterCatalogItem results)
        {
           
            
            // The call order below sets the top-to-bottom order of the sections on the page.
            WriteThumbNail();         
            WriteProperties();         
            WriteSupportedInterfaces();
            WriteChildrenResources();
        }

        private void WriteThumbNail()
        {
            // The URL is encoded once and reused as both the link target and the image source, so
            // the thumbnail links to the full image at the same address.
            string imageUrl = HttpUtility.HtmlAttributeEncode(handler.RawUrl + "/thumbnail");
            string thumbnail = string.Format("<a href=\"{0}\" title=\"Thumbnail\"><img src=\"{1}\" alt=\"Thumbnail\" /></a><br/><br/>",
                                                    imageUrl, imageUrl);

            WriteLine(thumbnail);
        }



        private void WriteProperties()
        {

            ESRI.ArcGIS.ADF.ArcGISServer.Field[] fields = handler.RasterCatalogItem.fields.FieldArray;

            ESRI.ArcGIS.ADF.ArcGISServer.Record featureRecord = handler.RasterCatalogItem.record;


            // The object ID is written first, as a link back to this item's own URL; this is why
            // OID fields are skipped in the loop below.
            WriteBreakingLine(string.Format("&nbsp &nbsp &nbsp {0}: <a href=\"{1}\">{2}</a>",
                                            handler.ImageServiceRestInfo.ObjectIDFieldName,
                                            HttpUtility.HtmlAttributeEncode(handler.RawUrl),
                                            handler.rasterID
                                            ));
                        
            for (int i = 0; i < fields.Length; i++)
            {
                ESRI.ArcGIS.ADF.ArcGISServer.Field f = fields[i];

                // Geometry is left out of the attribute list because it is written separately by
                // WriteGeometry after the loop.
                if (f.Type == esriFieldType.esriFieldTypeGeometry || f.Type == esriFieldType.esriFieldTypeOID)
                {
                    continue;
                }


                // Values are read by the same index i as fields, so the record's Values array must
                // line up with the field array; a null value prints as the literal text null.
                if (featureRecord.Values[i] == null)
                {
                    WriteBreakingLine(string.Format(" &nbsp &nbsp &nbsp {0}: {1}", f.Name, "null"));
                }
                else
                {
                    WriteBreakingLine(string.Format(" &nbsp &nbsp &nbsp {0}: {1}", f.Name, HttpUtility.HtmlEncode(featureRecord.Values[i].ToString())));
                }
            }

            // The geometry value is located by its field index, not by name.
            int geomIndex = RequestHandlerUtils.GetGeometryFieldIndex(handler.RasterCatalogItem.fields);
            Object geomObj = featureRecord.Values[geomIndex];
            WriteGeometry(geomObj);


        }




        private void WriteSupportedInterfaces()
        {

            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_SupportedInterfacesLabel")));
            // This points at the same resource with f=json and pretty=true, giving the indented
            // JSON form of this page.
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}?f=json&pretty=true\">{2}</a>", handler.ServicesPath, handler.RawRestUriEncoded, GetString("Rest_REST")));
            WriteBreakingLine("<br/>");

            
           
    
        }

        /// <summary>
        /// Write the child resources
        /// </summary>
        private void WriteChildrenResources()
        {
            EnvelopeN extent = handler.RasterExtent;


            String resourseUri = "image";

            // InvariantCulture keeps the decimal point and comma separators fixed whatever the
            // server locale; an extent of 0,0 to 100,50 gives image?bbox=0,0,100,50.
            string image = string.Format(CultureInfo.InvariantCulture, "{0}?bbox={1},{2},{3},{4}",
                resourseUri,
                extent.XMin, extent.YMin, extent.XMax, extent.YMax);

            // With four or more bands only bands 0, 1 and 2 are requested, so a 4-band raster
            // yields image?bbox=0,0,100,50&bandIds=0,1,2.
            if (handler.ImageServiceInfo.BandCount >= 4)
            {
                image = image + "&bandIds=0,1,2";
            }

            if (handler.PixelTypeTiff == true)
            {
                image = image + "&format=tiff";
            }

            // Both the base URL and the built image path are attribute-encoded before going into
            // href, because the image path contains & separators.
            string rawUrl = HttpUtility.HtmlAttributeEncode(handler.RawUrl);

            WriteLine(string.Format("<b>{0} </b>", GetString("Rest_ChildResourcesLabel")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}\">{2}</a>", rawUrl, HttpUtility.HtmlAttributeEncode(image), GetString("Rest_RasterImage")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}\">{2}</a>", rawUrl, "thumbnail", GetString("Rest_RasterThumbnail")));
            WriteLine(string.Format("&nbsp;&nbsp;<a target=\"_blank\" href=\"{0}/{1}\">{2}</a>", rawUrl, "info", GetString("Rest_RasterInfo")));
                   
            WriteBreakingLine("<br/>");
        }

        #endregion
    }
}
