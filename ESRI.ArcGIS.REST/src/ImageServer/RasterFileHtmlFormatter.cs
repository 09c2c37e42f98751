/*
 * Sends a raster file to the client as a download instead of rendering HTML. When there are no
 * errors and the handler has a file URL, it fetches that URL over HTTP. It puts the Content-Type
 * (defaulting to application/octet-stream), an attachment Content-Disposition named after the
 * URL's last segment, and a one-day cache header into the rest_headers context item. It then
 * copies the fetched body to the response output stream in 1024-byte chunks. The body and
 * breadcrumb overrides are empty, so no HTML is produced.
 */
using System;
using System.Web;
using System.Net;
using System.IO;
using System.Collections;

namespace ESRI.ArcGIS.REST.ImageServer
{
    internal class RasterFileHtmlFormatter : HtmlFormatter
    {
        private RasterFileRequestHandler handler;

        public RasterFileHtmlFormatter(RasterFileRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;            
            emptyBodyIfErrors = false;
        }

        protected override void WriteResponse()
        {
            Stream myStream = null;
            if (Errors.Count == 0 && handler.FileURL != null)
            {
                // A MatchingETagException is rethrown to the caller; any other failure is logged
                // by its stack trace and recorded in Errors as a download failure.
                try
                {
                    HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(handler.FileURL);
                    HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                    myStream = response.GetResponseStream();
                    string contentType = response.ContentType == null ? "application/octet-stream" : response.ContentType;

                    string fileName = handler.FileURL.Substring(handler.FileURL.LastIndexOf('/') + 1);
                    string contentDisposition = "attachment; filename=\"" + fileName + "\"; ";
                    Hashtable hd = new Hashtable();
                    hd.Add("Content-Type", contentType);
                    hd.Add("Content-Disposition", contentDisposition);
                    // 86400 seconds is one day.
                    hd.Add("Cache-Control", "max-age=86400");
                    handler.Context.Items["rest_headers"] = hd;

                    byte[] bytes = new byte[1024];
                    int count = 0;
                    while ((count = myStream.Read(bytes, 0, 1024)) > 0)
                    {
                        handler.Context.Response.OutputStream.Write(bytes, 0, count);
                    }
                    handler.Context.Response.OutputStream.Flush();
                    handler.Context.Response.OutputStream.Close(); 
                }
                catch (ESRI.ArcGIS.ADF.ArcGISServer.MatchingETagException mex)
                {
                    throw mex;
                }
                catch (Exception e)
                {
                    Logger.Append(e.StackTrace, LogPriority.ERROR);
                    Errors.Add("Failed to download the file");
                }
                finally
                {
                    // The source stream is closed whether copying succeeded or failed.
                    if (myStream != null)
                        myStream.Close();
                }
            }

        }

        protected override void WriteBody()
        {
        }

        protected override void WriteBreadcrumbs()
        {
        }
    }
}
