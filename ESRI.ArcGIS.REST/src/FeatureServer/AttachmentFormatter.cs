/*
 * Streams one feature attachment to the HTTP client. Init executes the handler's request, and
 * WriteResponse then reads the handler's errors and attachment data. Error code 415 becomes 404
 * and goes to the HTML or JSON attachments formatter. Other errors, or anything but exactly one
 * attachment, give a bare 404. Otherwise the attachment is fetched from its URL and copied out
 * with Content-Disposition, Etag and Content-Type headers.
 */
using System.Net;
using System.IO;
using System.Collections;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF.Web;
using ESRI.ArcGIS.REST;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  internal class AttachmentFormatter : ResponseFormatter
  {
    internal AttachmentRequestHandler handler;

    public AttachmentFormatter(AttachmentRequestHandler handler)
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
      System.Web.HttpResponse response = handler.Context.Response;
      
      if (handler.Errors.ErrorCode == 415)
      {
        // The code is rewritten before the HTML or JSON formatter runs, so that formatter reports
        // 404 rather than 415.
        handler.Errors.ErrorCode = 404;

        if (handler.Format == "html")
        {
          AttachmentsHtmlFormatter htmlFormatter = new AttachmentsHtmlFormatter(handler);
          htmlFormatter.WriteFormattedResponse();
        }
        else
        {
          AttachmentsJsonFormatter jsonFormatter = new AttachmentsJsonFormatter(handler);
          jsonFormatter.WriteFormattedResponse();
        }
      }

      else if (handler.Errors.Count > 0 || handler.attData == null || handler.attData.Length != 1)
      {
        // Reached on any recorded error or when zero or several attachments matched; only the
        // status is set, and no body is written.
        response.Status = "404 (not found)";
        response.StatusCode = 404;
      }
      else
      {
        response.StatusCode = 200;

        string attachmentUrl = handler.attData[0].URL;

        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(attachmentUrl);
        using HttpWebResponse attachmentResponse = (HttpWebResponse)request.GetResponse();
        long lDataLength = attachmentResponse.ContentLength;

        string attName = handler.attData[0].AttachmentInfo.Name;
        string etagContent = handler.Context.Request.Headers["if-none-match"];

        //check etag
        string etag = (attName + lDataLength.ToString()).GetHashCode().ToString();

        // The ETag is the hash of the name followed by the length, e.g. "photo.jpg" with 2048
        // bytes hashes "photo.jpg2048". A matching If-None-Match throws MatchingETagException
        // before any header or body is written.
        if (etagContent == etag)
        {
          throw new MatchingETagException();
        }

        //get the attachment response stream
        using Stream responseStream = attachmentResponse.GetResponseStream();

        //send the headers
        Hashtable headers = new Hashtable();
        string content = "inline; filename=\"" + QuoteFileName(attName) + "\"; ";
        headers.Add("Content-Disposition", content);
        headers.Add("Etag", etag);
        headers.Add("Content-Type", handler.attData[0].AttachmentInfo.ContentType);
        // The headers go into Context.Items under "rest_headers"; only the content type is also
        // set directly on the response.
        handler.Context.Items["rest_headers"] = headers;
        Context.Response.ContentType = handler.attData[0].AttachmentInfo.ContentType;

        //send the attachment
        int bufSize = 8192;
        byte[] buffer = new byte[bufSize];

        int count = 0;
        while ((count = responseStream.Read(buffer, 0, bufSize)) > 0)
        {
          response.OutputStream.Write(buffer, 0, count);
        }

        // flush output at the end
        response.OutputStream.Flush();
        response.OutputStream.Close();
      }
    }    //WriteResponse

    /// <summary>
    /// Drops control characters and puts a backslash before each double quote or backslash, e.g.
    /// a"b\c becomes a\"b\\c, so the name stays inside the quoted filename. Null or empty input is
    /// returned as is.
    /// </summary>
    private static string QuoteFileName(string name)
    {
      if (string.IsNullOrEmpty(name))
        return name;

      System.Text.StringBuilder sb = new System.Text.StringBuilder(name.Length);
      foreach (char c in name)
      {
        if (char.IsControl(c))
          continue;
        if (c == '"' || c == '\\')
          sb.Append('\\');
        sb.Append(c);
      }
      return sb.ToString();
    }
  }
}
