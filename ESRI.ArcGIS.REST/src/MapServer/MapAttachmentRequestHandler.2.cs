using System;
using System.Collections;
using System.Net;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
using ESRI.ArcGIS.REST.Logging;

namespace ESRI.ArcGIS.REST.MapServer
{
    #region RequestHandler

#if MAP_V10_HANDLER // the handler built is MapAttachmentRequestHandler.cs; this copy needs a base that nothing holds
    /// <summary>
    /// Handler for a single map-layer attachment. It resolves the attachment by object ID, by
    /// global ID or by attachment ID, then hands the matching AttachmentData to a formatter.
    /// </summary>
    internal class MapAttachmentRequestHandler : MapV10RequestHandler
    {
        const string
            outFieldsParam = "outFields",
            defaultOutFields = "*";

        internal int layerID;
        internal string attachmentId;
        /// <summary>
        /// -1 means no object ID was given. ExecuteRequest queries by object ID only when this is
        /// zero or more.
        /// </summary>
        internal int objectId = -1;
        internal string globalId = null;
        internal AttachmentData[] attData;
        internal AttachmentFilter filter;

        public MapAttachmentRequestHandler(HttpContext context, string folder, string mapServiceName, int layerID, string attachmentId, string attParam)
            : base(context, folder, mapServiceName)
        {
            this.layerID = layerID;
            this.attachmentId = attachmentId;
            // The pair parameter is optional. When it is null, or carries neither prefix, the
            // lookup falls back to attachmentId.
            if (attParam != null)
            {
                if (attParam.StartsWith(RestConfig.GlobalIdPair))
                {
                    this.globalId = attParam.Substring(RestConfig.GlobalIdPair.Length);
                    // Braces around a global ID are stripped, so "{abc}" and "abc" select the same
                    // value.
                    this.globalId = this.globalId.Trim('{', '}');
                }
                else if (attParam != null && attParam.StartsWith(RestConfig.OidPair, StringComparison.InvariantCulture))
                {
                    // Convert.ToInt32 throws on non-numeric text. The exception comes out of the
                    // constructor, not through Errors.
                    this.objectId = Convert.ToInt32(attParam.Substring(RestConfig.OidPair.Length));
                }
            }
        }

        public override string HelpPage
        {
            get
            {
                return RestConfig.Help.MapService.Attachment;
            }
        }

        /// <summary>
        /// An unknown format still yields an HTML formatter, carrying a 400 exception that names
        /// the bad format.
        /// </summary>
        protected override ResponseFormatter GetFormatter()
        {
            switch (this.Format)
            {
                case "html":
                    return new MapAttachmentsHtmlFormatter(this);
                case "json":
                    return new MapAttachmentsJsonFormatter(this);
                case "octet":
                    return new MapAttachmentFormatter(this);
            }
            var formatter = new MapAttachmentsHtmlFormatter(this);
            formatter.RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), this.Format), null, HttpStatusCode.BadRequest);
            return formatter;
        }

        public override bool CanExecute()
        {
            return true;
        }

        public override ResponseCacheMode ResponseCacheMode
        {
            get
            {
                return ResponseCacheMode.DYNAMIC;
            }
        }

        protected internal override void ExecuteRequest()
        {
            try
            {
                using (MapServerProxy proxy = GetProxy())
                {
                    // Object ID wins over global ID, and global ID wins over attachment ID.
                    if (this.objectId >= 0)
                    {
                        attData = proxy.QueryAttachments(proxy.ActiveViewDefinition, this.layerID, new int[] { this.objectId }, null);
                        // A null result is normalised to an empty array, so formatters never see
                        // null from this branch.
                        if (this.attData == null || this.attData.Length == 0)
                            this.attData = new AttachmentData[0];
                    }
                    else if (this.globalId != null)
                    {
                        // A global ID request always produces an empty result here, and the octet
                        // formatter turns that into a 404.
                        attData = new AttachmentData[0];
                    }
                    else
                    {
                        // All attachments of the layer are fetched and scanned by ID. If nothing
                        // matches, attData is empty, and the octet formatter returns 404.
                        attData = proxy.QueryAttachments(proxy.ActiveViewDefinition, this.layerID, null, null);
                        //we have to iterate through them to find the one we need
                        foreach (AttachmentData data in this.attData)
                        {
                            if (data.AttachmentInfo.ID != this.attachmentId)
                            {
                                continue;
                            }
                            this.attData = new AttachmentData[1];
                            this.attData[0] = data;
                        }
                        if (this.attData.Length != 1 || this.attData[0].AttachmentInfo.ID != this.attachmentId)
                            this.attData = new AttachmentData[0];
                    }
                }
            }
            catch (RestException re)
            {
                Errors.Add(re.Message);
            }
            catch (MatchingETagException eme)
            {
                // ETag matches are rethrown so the caller can answer "not modified" instead of
                // logging an error.
                throw eme;
            }
            catch (Exception e)
            {
                Logger.Error("Exception in MapAttachmentRequestHandler.ExecutRequest", this.Context, e);
                Errors.Add(e.Message);
            }
        }
    }
#endif
    #endregion

    #region Formatter

    /// <summary>
    /// Streams the raw bytes of one attachment, fetched over HTTP from the URL the server reports
    /// for it.
    /// </summary>
    internal class MapAttachmentFormatter : ResponseFormatter
    {
        internal MapAttachmentRequestHandler handler;

        public MapAttachmentFormatter(MapAttachmentRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
        }

        public override void Init()
        {
            base.Init();
            if (handler.CanExecute())
            {
                handler.ExecuteRequest();
            }
        }

        protected override void WriteResponse()
        {
            HttpResponse response = this.Context.Response;
            // An error code of 415 is answered as 404, rendered in HTML or JSON depending on the
            // requested format.
            if (handler.Errors.ErrorCode == 415)
            {
                //invalid format
                handler.Errors.ErrorCode = 404;
                if (handler.Format == "html")
                {
                    MapAttachmentsHtmlFormatter formatter = new MapAttachmentsHtmlFormatter(handler);
                    formatter.WriteFormattedResponse();
                    return;
                }
                else
                {
                    MapAttachmentsJsonFormatter formatter = new MapAttachmentsJsonFormatter(handler);
                    formatter.WriteFormattedResponse();
                    return;
                }
            }
            // Anything other than exactly one resolved attachment, or any recorded error, ends as
            // a bare 404 with no body.
            if (handler.Errors.Count > 0 || handler.attData == null || handler.attData.Length != 1)
            {
                response.Status = "404 (not found)";
                response.StatusCode = 404;
                return;
            }
            response.StatusCode = 200;

            //download the attachment and output the bytes
            string attachmentUrl = handler.attData[0].URL; ;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(attachmentUrl);
            using WebResponse resp = req.GetResponse();
            HttpWebResponse httpResp = (HttpWebResponse)resp;
            using System.IO.Stream s = httpResp.GetResponseStream();

            //set file name and content length to the header
            string fileName = handler.attData[0].AttachmentInfo.Name;
            if (string.IsNullOrEmpty(fileName))
            {
                // With no stored name, the last URL segment is used. For example,
                // ".../att/photo.jpg" gives "photo.jpg".
                fileName = attachmentUrl.Substring(attachmentUrl.LastIndexOf('/') + 1);
            }
            long contentLength = httpResp.ContentLength;
            string etag = this.Context.Request.Headers["if-none-match"];
            // The ETag is a hash of file name plus length. It changes only when either one
            // changes, not when the content does. string.GetHashCode is not guaranteed stable
            // across processes or runtimes.
            string key = (fileName + contentLength.ToString()).GetHashCode().ToString();
            // The remote download has already started by this point. The throw abandons the
            // response without reading the stream.
            if (etag == key)
            {
                throw new MatchingETagException();
            }
            Hashtable ht = new Hashtable();
            string disposition = "inline; filename=\"" + fileName + "\"; ";
            ht.Add("Content-Disposition", disposition);
            ht.Add("Etag", key);
            ht.Add("Content-Type", handler.attData[0].AttachmentInfo.ContentType);
            // Headers are passed through Context.Items under "rest_headers" for code outside this
            // class to apply.
            handler.Context.Items["rest_headers"] = ht;

            //output
            const Int32 bufferSize = 8192;
            Context.Response.ContentType = handler.attData[0].AttachmentInfo.ContentType;
            byte[] buffer = new byte[bufferSize];
            Int32 byteCount = 0;
            // Copies in 8 KB chunks until Read returns 0, so the attachment is never held in
            // memory as a whole.
            while ((byteCount = s.Read(buffer, 0, bufferSize)) > 0)
            {
                response.OutputStream.Write(buffer, 0, byteCount);
            }
            response.OutputStream.Flush();
            response.OutputStream.Close();
        }
    }
    #endregion
}
