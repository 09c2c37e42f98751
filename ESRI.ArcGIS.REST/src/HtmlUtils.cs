/*
 * Static helpers that write HTML form rows through a ResponseFormatter. Each method writes one tr
 * holding a label cell and an input cell, which is a text box, a text area, a yes/no radio pair or
 * a select list. Labels are resource keys resolved with RestUtils.GetString. Select lists mark the
 * chosen option with the string from WriteSelected, which ignores case, while WriteCombo makes its
 * own case-sensitive comparison. No table element is written here, so callers must supply it
 * around the rows.
 */
using System;
using System.Text;
using System.Web;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST
{
    #region HtmlUtils

    internal class HtmlUtils
    {
        #region static methods

        /// <summary>
        /// The value is attribute-encoded before it is inserted, while name and size go in as
        /// given. A null or empty size leaves out the size attribute; for example, size "20" adds
        /// size="20" to the input tag.
        /// </summary>
        internal static void WriteTextInput(ResponseFormatter formatter, string label, string name, string value, string size)
        {
            string valueStr;
            value = HttpUtility.HtmlAttributeEncode(value);
            if (string.IsNullOrEmpty(size))
            {
                valueStr = string.Format("<input type=\"text\" name=\"{0}\" value=\"{1}\" />", name, value);
            }
            else
            {
                valueStr = string.Format("<input type=\"text\" name=\"{0}\" value=\"{1}\" size=\"{2}\" />", name, value, size);
            }
            formatter.WriteLine("<tr>");
            formatter.WriteLine("<td>");
            formatter.WriteLine(RestUtils.GetString(label));
            formatter.WriteLine("</td>");
            formatter.WriteLine("<td>");
            formatter.WriteLine(valueStr);
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// The value is HTML-encoded because it becomes the text area's content. Name, rows and
        /// cols are inserted unchanged, and the label is only written, with no line break after it.
        /// </summary>
        internal static void WriteTextArea(ResponseFormatter formatter, string label, string name, string value, string rows, string cols)
        {
            formatter.WriteLine("<tr valign=\"top\">");
            formatter.WriteLine("<td>");
            formatter.Write(RestUtils.GetString(label));
            formatter.WriteLine("</td>");
            formatter.WriteLine(string.Format("<td><textarea name=\"{0}\" rows=\"{1}\" cols=\"{2}\">{3}</textarea></td>", name, rows, cols, HttpUtility.HtmlEncode(value)));
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// bool.Parse accepts only "true" or "false" (in any case, with surrounding whitespace). It
        /// throws FormatException on any other text and ArgumentNullException on null, so callers
        /// must pass a valid boolean string.
        /// </summary>
        internal static void WriteYesNoRadio(ResponseFormatter formatter, string label, string name, string value)
        {
            bool isTrue = bool.Parse(value);
            WriteYesNoRadio(formatter, label, name, isTrue);
        }

        /// <summary>
        /// Writes two radio inputs that share one name, with values "true" and "false". The checked
        /// attribute goes on the one that matches value, so exactly one is preselected.
        /// </summary>
        internal static void WriteYesNoRadio(ResponseFormatter formatter, string label, string name, bool value)
        {
            formatter.WriteLine("<tr>");
            formatter.Write("<td>");
            formatter.Write(RestUtils.GetString(label));
            formatter.WriteLine("</td>");
            formatter.WriteLine("<td>");
            formatter.Write(string.Format("<input type=\"radio\" name=\"{0}\" value=\"true\"{1}/>", name, (value) ? " checked='true'" : ""));
            formatter.Write(RestUtils.GetString("Rest_True"));
            formatter.WriteLine("&nbsp;");
            formatter.Write(string.Format("<input type=\"radio\" name=\"{0}\" value=\"false\"{1}/>", name, (!value) ? " checked='true'" : ""));
            formatter.Write(RestUtils.GetString("Rest_False"));
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// The option values are fixed esriGeometry* names. The one equal to chosenItem, ignoring
        /// case, gets the selected attribute. If none matches, the browser shows the first option,
        /// Envelope.
        /// </summary>
        internal static void WriteGeometryTypeCombo(ResponseFormatter formatter, string chosenItem)
        {
            formatter.WriteLine("<tr>");
            formatter.WriteLine(string.Format("<td>{0}</td>", RestUtils.GetString("Rest_GeometryType")));
            formatter.WriteLine("<td>");
            formatter.WriteLine("<select name='geometryType'>");
            formatter.WriteLine("<option value='esriGeometryEnvelope'" + WriteSelected(formatter, "esriGeometryEnvelope", chosenItem) + '>' + RestUtils.GetString("Rest_Envelope") + "</option>");
            formatter.WriteLine("<option value='esriGeometryPoint' " + WriteSelected(formatter, "esriGeometryPoint", chosenItem) + '>' + RestUtils.GetString("Rest_Point") + "</option>");
            formatter.WriteLine("<option value='esriGeometryPolyline' " + WriteSelected(formatter, "esriGeometryPolyline", chosenItem) + '>' + RestUtils.GetString("Rest_Polyline") + "</option>");
            formatter.WriteLine("<option value='esriGeometryPolygon' " + WriteSelected(formatter, "esriGeometryPolygon", chosenItem) + '>' + RestUtils.GetString("Rest_Polygon") + "</option>");
            formatter.WriteLine("<option value='esriGeometryMultipoint' " + WriteSelected(formatter, "esriGeometryMultipoint", chosenItem) + '>' + RestUtils.GetString("Rest_Multipoint") + "</option>");
            formatter.WriteLine("</select>");
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// A fixed list of image format values, with each option's text equal to its value; name
        /// becomes the select's field name.
        /// </summary>
        internal static void WriteImageFormatCombo(ResponseFormatter formatter, string label, string name, string chosenItem)
        {
            formatter.WriteLine("<tr>");
            formatter.WriteLine(string.Format("<td>{0}</td>", RestUtils.GetString(label)));
            formatter.WriteLine("<td>");
            formatter.WriteLine(string.Format("<select name='{0}'>", name));
            formatter.WriteLine("<option value='png'" + WriteSelected(formatter, "png", chosenItem) + ">png</option>");
            formatter.WriteLine("<option value='png8' " + WriteSelected(formatter, "png8", chosenItem) + ">png8</option>");
            formatter.WriteLine("<option value='png24' " + WriteSelected(formatter, "png24", chosenItem) + ">png24</option>");
            formatter.WriteLine("<option value='jpg' " + WriteSelected(formatter, "jpg", chosenItem) + ">jpg</option>");
            formatter.WriteLine("<option value='bmp' " + WriteSelected(formatter, "bmp", chosenItem) + ">bmp</option>");
            formatter.WriteLine("<option value='gif' " + WriteSelected(formatter, "gif", chosenItem) + ">gif</option>");
            formatter.WriteLine("</select>");
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// Writes one option for each pair of values[i] and texts[i]. When the two arrays differ in
        /// length, no options are written and the select stays empty. Unlike the other combos, the
        /// caller supplies both the option values and the display texts.
        /// </summary>
        internal static void WriteCombo(ResponseFormatter formatter, string label, string name, string[] values, string[] texts, string chosenItem)
        {
            formatter.WriteLine("<tr>");
            formatter.WriteLine(string.Format("<td>{0}</td>", RestUtils.GetString(label)));
            formatter.WriteLine("<td>");
            formatter.WriteLine(string.Format("<select name='{0}'>", name));
            if (values.Length >= 0 && values.Length == texts.Length)
            {
                string optionFormat = "<option value='{0}' {1}>{2}</option>";
                string selected;
                bool isSelected;
                for (int i = 0; i < values.Length; i++)
                {
                    // This comparison is culture-aware and case-sensitive, unlike WriteSelected.
                    // For example, chosenItem "PNG" does not select the value "png".
                    isSelected = string.Compare(chosenItem, values[i], StringComparison.CurrentCulture) == 0;
                    if (isSelected)
                    {
                        selected = "selected=\"true\"";
                    }
                    else
                    {
                        selected = string.Empty;
                    }
                    formatter.WriteLine(string.Format(optionFormat, values[i], selected, texts[i]));
                }
            }
            formatter.WriteLine("</select>");
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// The option values are literal strings, but the selection test uses the
        /// esriSpatialRelEnum member names from ToString. Each literal must therefore equal its
        /// enum member's name, or that option can never show as selected.
        /// </summary>
        internal static void WriteSpatialRelCombo(ResponseFormatter formatter, string chosenItem)
        {
            formatter.WriteLine("<tr>");
            formatter.WriteLine(string.Format("<td>{0}</td>", RestUtils.GetString("Rest_SpatialRelationship")));
            formatter.WriteLine("<td>");
            formatter.WriteLine("<select name='spatialRel'>");
            formatter.WriteLine("<option value='esriSpatialRelIntersects' " + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelIntersects.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_Intersects") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelContains'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelContains.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_Contains") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelCrosses'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelCrosses.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_Crosses") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelEnvelopeIntersects'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelEnvelopeIntersects.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_EnvelopeIntersects") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelIndexIntersects'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelIndexIntersects.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_IndexIntersects") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelOverlaps'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelOverlaps.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_Overlaps") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelTouches'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelTouches.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_Touches") + "</option> ");
            formatter.WriteLine("<option value='esriSpatialRelWithin'" + WriteSelected(formatter, esriSpatialRelEnum.esriSpatialRelWithin.ToString(), chosenItem) + " >" + RestUtils.GetString("Rest_Within") + "</option> ");
            formatter.WriteLine("</select>");
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// The select is named f. Its JSON option submits the value pjson and is selected when
        /// chosenItem is json, ignoring case.
        /// </summary>
        internal static void WriteFormatCombo(ResponseFormatter formatter, string chosenItem)
        {
            formatter.WriteLine("<tr>");
            formatter.WriteLine("<td>");
            formatter.Write(RestUtils.GetString("Rest_Format"));
            formatter.WriteLine("</td>");
            formatter.WriteLine("<td>");
            formatter.WriteLine(string.Format("<select name=\"{0}\">", "f"));
            formatter.WriteLine("<option value='html'" + WriteSelected(formatter, "html", chosenItem) + '>' + RestUtils.GetString("Rest_HTML") + "</option>");
            formatter.WriteLine("<option value='pjson'" + WriteSelected(formatter, "json", chosenItem) + '>' + RestUtils.GetString("Rest_JSON") + "</option>");
            formatter.WriteLine("</select>");
            formatter.WriteLine("</td>");
            formatter.WriteLine("</tr>");
        }

        /// <summary>
        /// Returns the selected-attribute text when the two strings are equal ignoring case
        /// (string.Compare with ignoreCase true), and an empty string otherwise. Two nulls compare
        /// as equal.
        /// </summary>
        internal static string WriteSelected(ResponseFormatter formatter, string selectItem, string chosenItem)
        {
            if (string.Compare(selectItem, chosenItem, true) == 0)
            {
                return "selected = \"true\"";
            }
            return string.Empty;
        }

        #endregion
    }

    #endregion
}
