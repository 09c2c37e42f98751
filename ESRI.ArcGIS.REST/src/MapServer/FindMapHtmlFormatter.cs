/*
 * Renders the HTML page for a map service find operation. WriteBody draws a form prefilled from
 * the handler's current parameters, then lists the matches when no errors were recorded and the
 * request actually submitted a search. The required-field check runs at the end of WriteForm, so a
 * half-filled form is shown again together with its missing-parameter errors.
 */
using System;
using System.Web;

namespace ESRI.ArcGIS.REST.MapServer
{
	internal class FindMapHtmlFormatter : HtmlFormatter
	{
		#region Members

		private FindMapRequestHandler handler;

		#endregion

		#region Constructor

		public FindMapHtmlFormatter(FindMapRequestHandler handler) : base(handler)
		{
			this.handler = handler;
			this.emptyBodyIfErrors = false;
		}

		#endregion

		#region Overrides

		protected override void WriteBreadcrumbs()
		{
			BreadcrumbWriter.WriteMapServerBreadcrumbs(handler);
		}

		protected override string Header
		{
			get { return string.Format(GetString("Rest_FindMapName"), handler.MapServiceName); }
		}

		protected override void WriteBody()
		{
			// A service without the data capability gets an empty body, not even the form.
			if (!handler.MapServiceInfo.SupportsDataCapability)
				return;

			WriteForm();

			if (base.Errors.Count == 0)
			{
				// && binds tighter than ||, so this reads as POST, or GET with at least one query
				// parameter. A bare GET of the page shows only the form.
				if (this.handler.Context.Request.HttpMethod == "POST" || this.handler.Context.Request.HttpMethod == "GET" && this.handler.Context.Request.QueryString.Count > 0)
				{
					ADF.ArcGISServer.MapServerFindResult[] results = handler.FindResults;

					WriteFindResults(results);
				}
			}
		}


		#endregion

		#region Private Methods

		/// <summary>
		/// Null or empty results print a single italic no-results line. Otherwise a count line
		/// comes first. Each match then shows its value, feature ID, field name, the layer name
		/// looked up from its layer ID, and any extra properties as key-value lines. Last comes its
		/// geometry when the handler returns geometry, or a line break if not. Text from the
		/// service is HTML encoded before it is written.
		/// </summary>
		private void WriteFindResults(ADF.ArcGISServer.MapServerFindResult[] results)
		{
			if (base.Errors.Count == 0)
			{
				if (results == null || results.Length == 0)
				{
					Write("<i>");
					Write(GetString("Rest_NoResultsFound"));
					WriteLine("</i>");
					return;
				}

				Write("<i>");
				Write(string.Format(GetString("Rest_ResultsValue"), results.Length));
				WriteBreakingLine("</i><br/>");
				foreach (ADF.ArcGISServer.MapServerFindResult result in results)
				{
					// Convert.ToString turns a null value into an empty string before encoding.
					WriteBreakingLine(string.Format("<i>{0}</i>", HttpUtility.HtmlEncode(Convert.ToString(result.Value))));                    
					Write("&nbsp&nbsp&nbsp&nbsp;");
					WriteBreakingLine(string.Format(GetString("Rest_GenericValue"), GetString("Rest_FeatureID"), result.FeatureID));
					Write("&nbsp&nbsp&nbsp&nbsp;");
					WriteBreakingLine(string.Format(GetString("Rest_GenericValue"), GetString("Rest_FieldName"), HttpUtility.HtmlEncode(result.FieldName)));
					Write("&nbsp&nbsp&nbsp&nbsp;");
					WriteBreakingLine(string.Format(GetString("Rest_GenericValue"), GetString("Rest_Layer"), HttpUtility.HtmlEncode(RestUtils.GetLayerNameFromID(handler.MapLayerInfos, result.LayerID))));
					if (result.Properties != null && result.Properties.PropertyArray != null)
					{
						foreach (ADF.ArcGISServer.PropertySetProperty property in result.Properties.PropertyArray)
						{
							Write("&nbsp&nbsp&nbsp&nbsp;");
							WriteBreakingLine(string.Format(GetString("Rest_GenericValue"), HttpUtility.HtmlEncode(property.Key), HttpUtility.HtmlEncode(Convert.ToString(property.Value))));
						}
					}
					if (handler.ReturnGeometry)
						WriteGeometry(result.Shape);
					else
						WriteBreakingLine();
				}
			}
		}

		private void WriteForm()
		{
			// The form targets the same REST resource, so submitting it reruns the find with the
			// entered values.
			WriteLine(string.Format("<form action=\"{0}\">", HttpUtility.HtmlAttributeEncode(this.handler.ServicesPath + "/" + this.handler.RawRestUri)));
			WriteLine("<table style=\"border:1px solid #000000;\">");
			WriteLine("<tr>");
			Write("<td>");
			WriteLabelLoc("Rest_SearchText");
			WriteLine("</td>");
			// Inputs are prefilled from the handler and HTML encoded, so the previous request's
			// values reappear and any markup in them is not interpreted. sr and layerdefs go
			// through RestUtils.EscapeFormat instead.
			WriteLine(string.Format("<td><input type=\"text\" name=\"searchText\" value=\"{0}\" size=\"50\" /></td>", HttpUtility.HtmlEncode(handler.SearchText)));
			WriteLine("</tr>");
			WriteLine("<tr>");
			Write("<td>");
			WriteLabelLoc("Rest_Contains");
			WriteLine("</td>");
			WriteLine("<td>");
			// Exactly one radio button of each pair is checked, taken from the handler's current
			// boolean.
			Write(string.Format("<input type=\"radio\" name=\"contains\" value=\"true\"{0}/>", handler.Contains ? " checked='true'" : ""));
			Write(GetString("Rest_Yes"));
			WriteLine("&nbsp;");
			Write(string.Format("<input type=\"radio\" name=\"contains\" value=\"false\"{0}/>", !handler.Contains ? " checked='true'" : ""));
			Write(GetString("Rest_No"));
			WriteLine("</td>");
			WriteLine("</tr>");
			WriteLine("<tr>");
			Write("<td>");
			WriteLabelLoc("Rest_SearchFields");
			WriteLine("</td>");
			WriteLine(string.Format("<td><input type=\"text\" name=\"searchFields\" value=\"{0}\" size=\"50\" /></td>", HttpUtility.HtmlEncode(handler.SearchFields)));
			WriteLine("</tr>");
			WriteLine("<tr>");
			WriteLine(string.Format("<td>{0}</td>", GetString("Rest_SpatialRefLabel")));
			WriteLine(string.Format("<td><input type=\"text\" name=\"sr\" value=\"{0}\" /></td>", RestUtils.EscapeFormat(handler.SpatialReferenceString)));
			WriteLine("</tr>");
			WriteLine("</tr>");
			WriteLine("<tr valign=\"top\">");
			WriteLine(string.Format("<td>{0}</td>", GetString("Rest_LayersLabel")));
			WriteLine(string.Format("<td><input type=\"text\" name=\"layers\" value=\"{0}\"/></td>", HttpUtility.HtmlEncode(handler.LayersStr)));
			WriteLine("</tr>");
			WriteLine("<tr valign=\"top\">");
			WriteLine("<td>");
			WriteLabelLoc("Rest_LayerDefs");
			WriteLine("</td>");
			WriteLine(string.Format("<td><input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"75\"/></td>", "layerdefs", RestUtils.EscapeFormat(handler.InLayerDefs)));
			WriteLine("</tr>");
			WriteLine("<tr>");
			Write("<td>");
			Write(GetString("Rest_ReturnGeometryLabel"));
			WriteLine("</td>");
			WriteLine("<td>");
			Write(string.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"true\"{0}/>", handler.ReturnGeometry ? " checked='true'" : ""));
			Write(GetString("Rest_Yes"));
			WriteLine("&nbsp;");
			Write(string.Format("<input type=\"radio\" name=\"returnGeometry\" value=\"false\"{0}/>", !handler.ReturnGeometry ? " checked='true'" : ""));
			Write(GetString("Rest_No"));
			WriteLine("</td>");
			WriteLine("</tr>");
			HtmlUtils.WriteTextInput(this, "Rest_MaxAllowableOffset", "maxAllowableOffset", handler.InMaxAllowableOffsetString, "30");
			WriteLine("<tr>");
			WriteLine(string.Format("<td>{0}</td>",GetString("Rest_FormatLabel")));
			WriteLine(string.Format("<td><select name=\"f\"><option>{0}</option> <option value=\"pjson\">{1}</option> </select></td>", GetString("Rest_HTML"),GetString("Rest_JSON")));
			WriteLine("</tr>");
			WriteLine("<tr>");
			WriteLine("<td colspan=\"2\" align=\"left\">");
			WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" />", GetString("Rest_FindGET")));
			// Both buttons submit the same form. The second first switches the form's method to
			// POST in its click handler, which WriteBody's POST check then accepts.
			WriteLine(string.Format("<input type=\"submit\" value=\"{0}\" onclick=\"this.form.method='post';\"/>", GetString("Rest_FindPOST")));
			WriteLine("</td>");
			WriteLine("</tr>");
			WriteLine("</table>");
			WriteLine("</form>");
			CheckRequiredFields();
		}

		/// <summary>
		/// Runs only when no errors exist yet. A request with neither layers nor searchText is not
		/// an error. Giving just one of them reports the other as missing and sets the find
		/// summary; for example, layers=0 with no searchText adds one searchText error.
		/// </summary>
		private void CheckRequiredFields()
		{
			if (handler.Errors.Count > 0)
				return;

			bool hasError = false;
			if (string.IsNullOrEmpty(handler.LayersStr) && string.IsNullOrEmpty(handler.SearchText))
				return;

			if (string.IsNullOrEmpty(handler.LayersStr))
			{
				Handler.Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "layers"));
				hasError = true;
			}

			if (string.IsNullOrEmpty(handler.SearchText))
			{
				Handler.Errors.Add(string.Format(GetString("Rest_ParamNotSpecified"), "searchText"));
				hasError = true;
			}

			if (hasError)
			{
				Handler.Errors.ErrorSummary = GetString("Rest_CanNotPerformFind");
			}
		}
		#endregion
	}
}
