using System;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    #region Formatter
    /// <summary>
    /// This class is used to create output on an html form which will query the REST API for the 
    /// downloadImage query which will return a file containing a raster
    /// </summary>
    internal class DownloadImageHtmlFormatter : HtmlFormatter
    {
        private DownloadImageRequestHandler handler;

        public DownloadImageHtmlFormatter(DownloadImageRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // The page body is kept even when there are errors, so the form can still be shown for
            // another try.
            this.emptyBodyIfErrors = false;
        }

        /// <summary>
        /// This function writes an HTML breadcrumb at the top of the page so
        /// you can easily navigate back.
        /// </summary>
        protected override void WriteBreadcrumbs()
        {
            BreadcrumbWriter.WriteImageServerBreadcrumbs(handler);
        }

        /// <summary>
        /// This function gets the header for the html output
        /// </summary>
        protected override string Header
        {
            get
            {
                return string.Format(GetString("Rest_DownloadImageImageName"), handler.ServiceName);
            }
        }

        /// <summary>
        /// This function writes the input form for the operation and handles the output of the downloadImage operation,
        /// if available.
        /// </summary>
        protected override void WriteBody()
        {
            WriteForm();

            // Results are listed only after a successful run. The form itself is always written.
            if (Errors.Count == 0 && handler.DownloadResults != null)
            {
                WriteDownloadResults(handler.DownloadResults);
            }
        }

        /// <summary>
        /// This function writes the download input form to query the downloadImage operation
        /// </summary>
        private void WriteForm()
        {
            WriteLine("<form>");
            WriteLine("<table class='formTable' style=\"border:1px solid #000000;\">");

            HtmlUtils.WriteTextInput(this, "Rest_RasterIds", "rasterIds", handler.inRasterIDsString, "50");
            HtmlUtils.WriteTextArea(this, "Rest_ClipGeometry", "geometry", handler.inClipGeometryString, "5", "50");

            // The value and display name arrays are parallel and must keep the same order.
            string[] geomValues = new string[] { "esriGeometryEnvelope", "esriGeometryPolygon" };
            string[] geomNames = new string[] { "Envelope", "Polygon" };
            HtmlUtils.WriteCombo(this, "Rest_GeometryType", "geometryType",
                                 geomValues, geomNames, handler.inGeometryTypeString);

            HtmlUtils.WriteTextInput(this, "Rest_RasterFormat", "format", handler.inRasterFormatString, "25");

            HtmlUtils.WriteFormatCombo(this, handler.Format);

            WriteLine(String.Format("<tr><td colspan='2' align='left'><input type='submit' value='{0}' /></td></tr>",
                GetString("Rest_DownloadRasters")));
            WriteLine("</table>");
            WriteLine("</form>");
        }

        /// <summary>
        /// This function writes the results of the downloadImage operation
        /// </summary>
        /// <param name="results"></param>
        private void WriteDownloadResults(ImageServerDownloadResult[] results)
        {
            WriteBreakingLine(String.Format("<i># of files to download: {0}</i>", results.Length));

            string fileLink, fileSize;

            // Links are built relative to the parent of the current URL. For example,
            // ".../ImageServer/download" gives ".../ImageServer".
            string rootDirectory = handler.RawUrl.Substring(0, handler.RawUrl.Split('?')[0].LastIndexOf('/'));
            foreach (ImageServerDownloadResult result in results)
            {
                // Compose the file link
                fileLink = string.Format("{0}/file?id={1}", rootDirectory, result.URI);

                // Compose the raster IDs
                string[] rasterLinks = new string[result.RasterIDs.Length];

                // Adjust the file size if it was a failed request
                if (result.FileSize < 0)
                {
                    fileSize = GetString("Rest_NotAvailable");
                }
                else
                    fileSize = Convert.ToInt64(result.FileSize).ToString();


                for (int i = 0; i < rasterLinks.Length; i++)
                {
                    rasterLinks[i] = string.Format("{0}/{1}", rootDirectory, result.RasterIDs[i]);
                }

                WriteLine("<ul>");
                // Start listing the clipping result attributes
                string[] segments = result.URI.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                WriteLine(String.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(fileLink), segments[segments.Length - 1]));
                WriteBreakingLine(String.Format("(<i>Size</i>: {0} bytes)", fileSize));
                WriteLine("<i>Raster IDs:</i>");
                for (int i = 0; i < rasterLinks.Length; i++)
                {
                    WriteLine(String.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(rasterLinks[i]), result.RasterIDs[i]));
                }
                WriteLine("</ul>");
            }
        }
    }
    #endregion Formatter
}
