/*
 * Sends responses in the AMF content type, optionally gzip-compressed, but reports failures as a
 * JSON error object. Subclasses supply only WriteAmfResponse. WriteResponse picks between it and
 * WriteErrors from the handler's error list, and turns exceptions from either into JSON through
 * WriteException. Both error writers clear the response and write through GetJsonWriter, using the
 * handler's Pretty and Indent settings.
 */
using System;
using System.Net;
using System.Text;
using System.IO.Compression;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST
{
  internal abstract class AmfFormatter : HtmlFormatter
  {
    public AmfFormatter(RequestHandler handler) : base(handler) 
    {
      // Subclasses start with the AMF type; the error path in WriteResponse replaces it with plain
      // text.
      handler.Context.Response.ContentType = "application/x-amf";
    }

    protected override void WriteBody()
    {
      // Responses come from WriteResponse instead, and this override throws if called.
      throw new InvalidOperationException();
    }

    protected override void WriteBreadcrumbs() { }

    protected override void WriteResponse() 
    {
      if (IsGZipSupported()) 
      {
        Context.Response.AppendHeader("Content-Encoding", "gzip");
        // The filter is wrapped before any output, so every byte written afterwards passes through
        // the gzip stream.
        Context.Response.Filter = new GZipStream(Context.Response.Filter, CompressionMode.Compress);
      }
        
      try 
      {
        if (Handler.Errors.Count > 0) 
        {
          Handler.Context.Response.ContentType = "text/plain; charset=utf-8";
          WriteErrors();
        } 
        else 
        {
          WriteAmfResponse();
        }
      }
      catch (MatchingETagException ex)
      {
        // Passed up unchanged so it is not turned into an error body like the other exceptions.
        throw ex;
      }
      catch (RestException e) 
      {
        WriteException(e, e.Code);
      }
      catch (Exception e) 
      {
        // Any other failure is logged with its stack trace and reported as a 500 with a generic
        // localized message.
        Logger.Append(e.Message + "\r\n" + e.StackTrace, LogPriority.ERROR);
        WriteException(new RestException(
          GetString("Rest_UnexpectedError"), 
          e, HttpStatusCode.InternalServerError), HttpStatusCode.InternalServerError);
      }
    }

    protected abstract void WriteAmfResponse();

    /// <summary>
    /// True only when compression is enabled in the REST configuration and Accept-Encoding contains
    /// "gzip" as a substring. For example, "gzip, deflate" qualifies, while a missing header or
    /// "deflate" alone does not.
    /// </summary>
    public bool IsGZipSupported() 
    {
      if(RestUtils.GetRestAppConfig(Context).RestConfig.Compression.Enabled) 
      {
        string acceptEncoding = HttpContext.Current.Request.Headers["Accept-Encoding"];
        if (!string.IsNullOrEmpty(acceptEncoding) &&
            acceptEncoding.Contains("gzip")) 
        {
          return true;
        }
      }

      return false;
    }

    protected void WriteErrors() 
    {
      Context.Response.Clear();

      // A token flag gives 498 and an unauthorized flag gives 499, both dropping the detail
      // messages. An ErrorCode of 400 or more is used as is; anything lower keeps 400 and gets a
      // generic summary. Example: ErrorCode 404 with no summary and messages ["a","b"] yields code
      // 404, message "a", details ["b"].
      int httpCode = 400;
      RestError error = Handler.Errors;

      if (Context.Items.Contains("invalidToken")) 
      {
        error.ErrorSummary = RestUtils.GetString("Rest_InvalidToken");
        httpCode = 498;
        error.Messages.Clear();
      }
      else if (Context.Items.Contains("unauthorized")) 
      {
        error.ErrorSummary = RestUtils.GetString("Rest_UnauthorizedAccess");
        httpCode = 499;
        error.Messages.Clear();
      }
      else if (error.ErrorCode >= 400) 
      {
        httpCode = error.ErrorCode;
        if (string.IsNullOrEmpty(error.ErrorSummary)) 
        {
          if (error.Messages.Count > 0) 
          {
            error.ErrorSummary = error.Messages[0];
            error.Messages.RemoveAt(0);
          }
          else 
          {
            error.ErrorSummary = string.Format(GetString("Rest_OperationFailed"),
              Handler.OperationName);
          }
        }
      } 
      else 
      {
        error.ErrorSummary = string.Format(GetString("Rest_OperationFailed"),
          Handler.OperationName);
      }

      // Writes {"error":{"code":…,"message":…,"details":[…]}}, the same shape WriteException
      // produces.
      using (JsonWriter writer = GetJsonWriter()) 
      {
        writer.StartObjectIndented();
        writer.StartPropertyIndented("error");
        writer.StartObjectIndented();
        writer.WritePropertyIndented("code", httpCode);
        writer.AppendPropertyIndented("message", error.ErrorSummary);
        writer.AppendArrayProperty("details", error.Messages, true);
        writer.EndObjectIndented();
        writer.EndObjectIndented();
      }
    }

    protected void WriteException(Exception e, HttpStatusCode code) 
    {
      Context.Response.Clear();
      using (JsonWriter writer = GetJsonWriter()) 
      {
        writer.StartObjectIndented();
        writer.StartPropertyIndented("error");
        writer.StartObjectIndented();
        writer.WritePropertyIndented("code", (int) code);
        writer.AppendPropertyIndented("message", e.Message);
        writer.AppendArrayProperty("details", Handler.Errors.Messages, true);
        writer.EndObjectIndented();
        writer.EndObjectIndented();
      }
    }

    protected JsonWriter GetJsonWriter() 
    {
      return new JsonWriter(Handler.Context.Response.Output, Handler.Pretty, Handler.Indent);
    }
  }
}
