/*
 * Two feature-service request handlers, each addressing one item: a feature's HTML popup and a
 * single attachment's data. Both open a proxy with GetProxy in a using block and rethrow
 * MatchingETagException unchanged. Any other failure becomes a logged message in Errors, which
 * makes CanExecute return false. The popup handler fetches in its constructor and its
 * ExecuteRequest does nothing, so formatters read PopupString directly. The attachment handler
 * fetches in ExecuteRequest and fills attData.
 */
using System;
using ESRI.ArcGIS.ADF.ArcGISServer;
using System.Net;
using System.Text;
using System.Web;
using System.Security;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  internal class FeaturePopupRequestHandler : FeatureRequestHandler
  {
    public FeaturePopupRequestHandler(System.Web.HttpContext context, string folder, string featureServiceName, int tableID, int featureID)
      : base(context, folder, featureServiceName, tableID, featureID)
    {
      // A layer with no popup type records the error and skips the query, so popups stays null and
      // PopupString returns null.
      if (HTMLPopupType == esriServerHTMLPopupType.esriServerHTMLPopupTypeNone)
      {
        string msg = string.Format(GetString("Rest_ErrorHtmlPopupNotFound"));
        Logger.Error(msg);
        Errors.Add(msg);
        return;
      }

      try
      {
        using (FeatureServerProxy agsProxy = GetProxy())
        {
          // Only the one requested feature ID is queried, so at most the first returned popup is
          // used.
          int[] htmlPopupIDs = new int[] { featureID };
          popups = agsProxy.QueryHTMLPopups(TableID, htmlPopupIDs);
        }
      }
      catch (MatchingETagException eETag)
      {
        // Rethrown ahead of the general catch so that an ETag match is not reported as a missing
        // popup.
        throw eETag;
      }
      catch (Exception exc)
      {
        string msg = string.Format(GetString("Rest_ErrorHtmlPopupNotFound"));
        Logger.Error(msg, exc);
        Errors.Add(msg);
      }
    }

    /// <summary>
    /// For "html", a popup of HTML text gets the raw formatter. An empty format falls back to HTML,
    /// and any other value gets HTML carrying a 400 error.
    /// </summary>
    protected override ResponseFormatter GetFormatter()
    {
      switch (outFormat)
      {
        case "html":
          if (HTMLPopupType == esriServerHTMLPopupType.esriServerHTMLPopupTypeAsHTMLText)
            return new FeaturePopupRawHtmlFormatter(this);
          else
            return new FeaturePopupHtmlFormatter(this);
        case "json":
          return new FeaturePopupJsonFormatter(this);
        case "":
          return new FeaturePopupHtmlFormatter(this);
        default:
          return new FeaturePopupHtmlFormatter(this) 
          { 
            RestException = new RestException(string.Format(GetString("Rest_UnsupportedFormat"), Format), null, HttpStatusCode.BadRequest)
          };
      }
    }

    protected override void ProcessQueryParameter(string name, string value)
    {
      if (string.Compare(name, "f", true) == 0)
      {
        // pjson is stored as json with Pretty set, so f=pjson and f=json pick the same formatter.
        // The rewritten value is also what the base class receives.
        if (string.Compare(value, "pjson", true) == 0)
        {
          value = "json";
          Pretty = true;
        }

        // Lower-cased so format matching in GetFormatter ignores case; for example, f=HTML selects
        // the html branch.
        outFormat = value.ToLower();
      }
      base.ProcessQueryParameter(name, value);
    }

    public override string HelpPage
    {
      get
      {
        return this.RestConfig.Help.FeatureService.Feature;
      }
    }

    public override bool CanExecute()
    {
      // Any error from construction, such as a missing popup type or a failed query, blocks
      // execution.
      return Errors.Count > 0 ? false : true;
    }

    protected internal override void ExecuteRequest()
    {
      // no need to execute
    }

    public string PopupString
    {
      get
      {
        // Null when the query did not run, failed, or returned an empty array.
        if (popups != null && popups.Length > 0)
          return popups[0];

        return null;
      }
    }

    string[] popups;
    /// <summary>
    /// Empty until an f parameter is seen, which GetFormatter treats as HTML.
    /// </summary>
    string outFormat = "";

  }

  internal class AttachmentRequestHandler: AttachmentsRequestHandler
  {
    internal AttachmentData[] attData;
    internal int attachmentID;

    internal AttachmentRequestHandler(HttpContext context, string folder, string serviceName, int layerID, int featureID, int attachmentID)
      : base(context, folder, serviceName, layerID, featureID)
    {
      this.attachmentID = attachmentID;

      // MIME-only services are rejected with status 415 at construction, which keeps CanExecute
      // from allowing the request.
      if (featureServiceInfo.MimeOnly)
      {
        this.Errors.Add(RestUtils.GetString("Rest_MIMEOnlyNotSupported"));
        this.Errors.ErrorCode = 415;
      }

    }

    protected override ResponseFormatter GetFormatter()
    {
      return new AttachmentFormatter(this);
    }

    public override string HelpPage
    {
      get
      {
        return this.RestConfig.Help.FeatureService.Attachment;
      }
    }

    public override bool CanExecute()
    {
      return this.Errors.Count > 0 ? false : true;
    }

    protected internal override void ExecuteRequest()
    {
      etagToMatch = null;
      try
      {
        using (FeatureServerProxy agsProxy = GetProxy())
        {
          // The attachment's own ID is passed as the single ID in the query, and the data is
          // requested in URL transport form.
          int[] oids = new int[] { attachmentID };
          attData = agsProxy.QueryAttachmentData(tableID, oids, esriTransportType.esriTransportTypeUrl);
          lastETag = null;
        }
      }
      catch (MatchingETagException eETag)
      {
        // Rethrown ahead of the general catch so that an ETag match is not logged as a retrieval
        // failure.
        throw eETag;
      }
      catch (Exception exc)
      {
        // The message names the feature ID, not the attachment ID.
        string msg = string.Format(GetString("Rest_UnableToRetrieveFeature"), featureID);
        Logger.Error(msg, exc);
        Errors.Add(msg);
      }
    }

    public override ResponseCacheMode ResponseCacheMode
    {
      get
      {
        // Always dynamic, whatever the base class would choose.
        return ResponseCacheMode.DYNAMIC;
      }
    }
  }
}
