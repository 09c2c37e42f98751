/*
 * Writes the outcome of an apply-edits request as JSON. Init calls the base initializer and then
 * runs the handler's request, so the handler's Errors and tableEditResult are filled in before the
 * response is written. If any error was recorded, the whole response becomes a bad-request
 * RestException. Otherwise one object is written with three result arrays, and each array uses the
 * helper shared with AddFeaturesJsonFormatter.
 */
using System.Net;
using System.Runtime.Serialization.Json;
using System.Web;
using System.Xml.Serialization;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.FeatureServer
{
  /// <summary>
  /// Represents a JSON formatter for applying edits to a layer/table in a feature service
  /// </summary>
  internal class ApplyEditsJsonFormatter : JsonFormatter
  {
    #region fields

    private ApplyEditsRequestHandler handler;

    #endregion

    #region constructor

    public ApplyEditsJsonFormatter(ApplyEditsRequestHandler handler)
      : base(handler)
    {
      this.handler = handler;
    }

    #endregion

    public override void Init()
    {
      base.Init();
      // The edits run here, inside Init, so WriteJsonResponse can read the results without
      // starting any work itself.
      handler.ExecuteRequest();
    }
    #region overrides

    protected override void WriteJsonResponse()
    {
      // Even one error discards every result, including successful adds or updates, and the
      // response is a 400 with a generic message.
      if (handler.Errors.Count > 0)
      {
        throw new RestException(GetString("Rest_CanNotApplyEdits"), null, HttpStatusCode.BadRequest);
      }

      using (JsonWriter jsonWriter = GetJsonWriter())
      {
        jsonWriter.StartObject();
        // The keys are always written in this order, addResults, updateResults and deleteResults,
        // with an indented separator between each pair.
        AddFeaturesJsonFormatter.WriteEditResults(jsonWriter, handler.tableEditResult.AddResults, "addResults");
        jsonWriter.AddSeparatorIndented();
        AddFeaturesJsonFormatter.WriteEditResults(jsonWriter, handler.tableEditResult.UpdateResults, "updateResults");
        jsonWriter.AddSeparatorIndented();
        AddFeaturesJsonFormatter.WriteEditResults(jsonWriter, handler.tableEditResult.DeleteResults, "deleteResults");
        jsonWriter.EndObject();
      }
    }

    #endregion

  }
}
