/*
 * Formats geocoder address-candidate results as JSON. Init checks the input first. A non-empty
 * single-line address value skips the per-field checks. Otherwise, each required address field
 * without a value adds an error, and a summary is set. WriteJsonResponse writes nothing when
 * errors exist; otherwise it runs the query and writes its bytes, re-indented when pretty output
 * is asked for.
 */
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GeocodeServer
{
  class FindAddressCandidatesJsonFormatter : JsonFormatter
  {
    private FindAddressCandidatesRequestHandler handler;

    public FindAddressCandidatesJsonFormatter(FindAddressCandidatesRequestHandler handler)
        : base(handler)
    {
      this.handler = handler;
    }

    public override void Init()
    {
      base.Init();
      if (handler.Info == null) return; // the service is not available: its error is written
      Field singleLineAddressField = handler.Info.SingleLineAddressField;
      string address = null;
      if (singleLineAddressField != null)
      {
        address = handler.GetAddressFieldValue(singleLineAddressField.Name);
      }
      // This branch also runs when the service has no single-line field.
      if (string.IsNullOrEmpty(address))
      {
        bool error = false;
        foreach (Field f in handler.Info.AddressFields.FieldArray)
        {
          if (f.Required && string.IsNullOrEmpty(handler.AddressFieldValues[f.Name]))
          {
            // The error names the field by its alias when one is set, and by its field name
            // otherwise.
            Handler.Errors.Add(string.Format(GetString("Rest_RequiredFieldReq"), string.IsNullOrEmpty(f.AliasName) ? f.Name : f.AliasName));
            error = true;
          }
        }
        if (error)
        {
          Handler.Errors.ErrorSummary = GetString("Rest_MissingFieldsMsg");
        }
      }
    }

    protected override void WriteJsonResponse()
    {
      // Any validation error stops the query, so no candidates are written.
      if (Handler.Errors.Count > 0) { return; }
      QueryResult qResult = handler.QueryResult("json");
      Context.Response.ContentType = "text/plain; charset=utf-8";

      if (handler.Pretty)
      {
        // The pretty path decodes the UTF-8 bytes, re-indents the text and encodes it again. The
        // other path copies the bytes unchanged.
        string jsonText = JsonWriter.PrettifyJson(0, handler.Indent, System.Text.Encoding.UTF8.GetString(qResult.MimeData));
        byte[] jsonBytes = System.Text.Encoding.UTF8.GetBytes(jsonText);
        Context.Response.OutputStream.Write(jsonBytes, 0, jsonBytes.Length);
      }
      else
      {
        Context.Response.OutputStream.Write(qResult.MimeData, 0, qResult.MimeData.Length);
      }
    }
  }
}
