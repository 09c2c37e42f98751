/*
 * Renders the HTML page for finding address candidates: a form prefilled from what the request
 * handler parsed, followed by the candidate list once a search has been submitted. WriteBody
 * writes the whole form first and then decides whether to search. It stops on errors or on a first
 * GET with no query string, records errors for blank required fields, or else calls
 * WriteFindAddressResults. That method reads handler.Results, which makes the geocode call on
 * first access and fills handler.ReturnFieldIndices. WriteAddressCandidates then reads those
 * indices, so it must run after Results has been read.
 */
namespace ESRI.ArcGIS.REST.GeocodeServer
{
#region Using Directives
using System;
using System.Collections.Generic;
using System.Web;
using System.Xml.XPath;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Geometry;
#endregion

    internal class FindAddressCandidatesHtmlFormatter : GeocodeServerHtmlFormatter
    {
        /// <summary>
        /// Typed as the find-address handler so the formatter can reach its address values, results
        /// and return-field indices; the base class receives the same object.
        /// </summary>
        private FindAddressCandidatesRequestHandler handler = null;

        public FindAddressCandidatesHtmlFormatter(FindAddressCandidatesRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            // Assigned after base(handler) runs, so this value replaces whatever the base
            // constructor set; WriteBody deals with errors itself by still writing the form and
            // returning before any results.
            this.emptyBodyIfErrors = false;
        }

        #region Protected Members

        protected override string Title
        {
            get
            {
                // The localized format string receives the service name as {0}.
                return String.Format(GetString("Rest_FindAddCandTitle"), handler.GeocodeServiceName);
            }
        }

        protected override string Header
        {
            get
            {
                return String.Format(GetString("Rest_FindAddCandHeader"), handler.GeocodeServiceName);
            }
        }

        protected override void WriteBody()
        {
            // No form at all when service info is missing or geocoding is unsupported; in the
            // unsupported case the handler's constructor has already added an error.
            if (handler.Info == null || !handler.Info.SupportsGeocodeCapability)
            {
                return;
            }

            // Collects required address fields left blank, so they can be reported only after the
            // form is written and only for a real submission.
            List<Field> requiredEmptyFields = new List<Field>();
            WriteLine("<form>");
            WriteLine("<table style=\"border:1px solid #000000;\">");
            WriteLine(String.Format("<tr><td colspan=\"2\"><b>{0} </b></td></tr>", GetString("Rest_FindAddCandLabel")));

            // The single-line field is optional, and its value is read before the loop because a
            // non-empty single-line address exempts the separate fields from the required check.
            Field singleLineField = handler.Info.SingleLineAddressField;
            string singleLineValue = null;
            if (singleLineField != null)
            {
                singleLineValue = handler.GetAddressFieldValue(singleLineField.Name);
            }

            Field[] addrFields = handler.Info.AddressFields.FieldArray;

            if (addrFields != null)
            {
                foreach (Field addrFld in addrFields)
                {
                    string value = handler.GetAddressFieldValue(addrFld.Name);
                    WriteLine("<tr>");
                    // Each input is named after its field so a resubmitted form sends parameter
                    // names the handler maps back to address fields; the echoed value is
                    // HTML-encoded, and GetAddressFieldValue gives "" for an absent field.
                    WriteLine(String.Format("<td>{0}:</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", addrFld.AliasName, addrFld.Name, HttpUtility.HtmlEncode(value)));
                    WriteLine("</tr>");
                    // Example: with the single-line value empty, a required field whose value is
                    // "" is listed; if the single-line value is "1 Main St", no field is listed
                    // even when all separate fields are empty.
                    if(String.IsNullOrEmpty(singleLineValue) && addrFld.Required && String.IsNullOrEmpty(value))
                        requiredEmptyFields.Add(addrFld);
                }
            }
            if (singleLineField != null)
            {
                WriteLine("<tr>");
                // The single-line input follows the separate fields and is written only when the
                // service defines such a field.
                WriteLine(String.Format("<td>{0}:</td><td><input type=\"text\" name=\"{1}\" value=\"{2}\" /></td>", singleLineField.AliasName, singleLineField.Name, HttpUtility.HtmlEncode(singleLineValue)));
                WriteLine("</tr>");
            }
            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_ReturnFieldsCommaSeparated"));
            WriteLine(" </td>");
            // Echoes the outFields text exactly as the user typed it; a null value ends up as an
            // empty box.
            WriteLine(String.Format("<td><input type=\"text\" name=\"outFields\" size=\"50\" value=\"{0}\" /></td>", HttpUtility.HtmlEncode(handler.InReturnFields)));
            WriteLine("</tr>");
            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_SpatialReference"));
            WriteLine(" </td>");
            // Shows the raw outSR text rather than the parsed reference, so whatever was submitted
            // stays visible.
            WriteLine(String.Format("<td><input type=\"text\" name=\"outSR\" size=\"50\" value=\"{0}\" /></td>", HttpUtility.HtmlEncode(handler.outSRString)));
            WriteLine("</tr>");
            WriteLine("<tr>");
            Write("<td>");
            Write(GetString("Rest_FormatLabel"));
            WriteLine(" </td>");
            WriteLine("<td>");
            WriteLine("<select name=\"f\">");
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "html", handler.Format == "html" ? " selected='true'" : "", GetString("Rest_HTML")));
            // The KMZ option appears only when the service allows KML output.
            if (handler.Info.AllowKml)
            {
                WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "kmz", handler.Format == "kmz" ? " selected='true'" : "", GetString("Rest_KMZ")));
            }
            WriteLine(String.Format("<option value=\"{0}\"{1}>{2}</option>", "pjson", handler.Format == "json" ? " selected='true'" : "", GetString("Rest_JSON")));
            WriteLine("</select>");
            WriteLine("</td>");
            WriteLine("</tr>");

            WriteLine(String.Format("<tr><td colspan=\"2\"><input type=\"submit\" value=\"{0}\" /></td></tr>", GetString("Rest_Find")));
            WriteLine("</table>");
            WriteLine("</form>");

            // Reached after the form is written: stop on existing errors, or on a first GET
            // without parameters, so a fresh visit shows a blank form with no search and no
            // required-field errors.
            if ((Errors.Count != 0) || (handler.Context.Request.HttpMethod == "GET" && handler.Context.Request.QueryString.Count == 0))
            {
                return;
            }

            // Adds one error per blank required field, labelled by alias or by name when the alias
            // is empty, then a summary message; no geocode request is made in this case.
            if (requiredEmptyFields.Count > 0)
            {
                foreach (Field fld in requiredEmptyFields)
                    Errors.Add(String.Format(GetString("Rest_RequiredFieldReq"), String.IsNullOrEmpty(fld.AliasName) ? fld.Name : fld.AliasName));
                Errors.Add(GetString("Rest_MissingFieldsMsg"));
                return;
            }
            
            WriteFindAddressResults();
        }
        #endregion

        /// <summary>
        /// The heading lists the non-empty address values joined by ", "; for example, values "1
        /// Main St", "" and "Springfield" give "1 Main St, Springfield". The first flag keeps a
        /// separator out of the front.
        /// </summary>
        private void WriteFindAddressResults()
        {
            Write(String.Format("<h3 style=\"display:inline;\">{0} ", GetString("Rest_AddressCandidatesLabel")));
            bool first=true;
            for (int i = 0; i < handler.AddressFieldValues.Count; i++)
            {
                string value = handler.AddressFieldValues[i];
                if (!String.IsNullOrEmpty(value))
                {
                    if (!first)
                        Write(", ");
                    Write(HttpUtility.HtmlEncode(value));
                    first = false;
                }
            }
            Write("</h3>");

            // The first read of Results performs the geocode call; when it yields null, only the
            // heading is written.
            if (handler.Results != null)
            {
                Record[] records = handler.Results.Records;
                if (records == null || records.Length == 0)
                {
                    WriteBreakingLine();
                    WriteLine(String.Format("<i>{0}</i>", GetString("Rest_NoAddCandFound")));
                    return;
                }

                // The record count fills {0} of the localized message, so 3 records give that
                // message with 3.
                String numFeatures = string.Format(GetString("Rest_NumAddCandFound"), records.Length);
                WriteBreakingLine(String.Format("&nbsp;(<i>{0}</i>)<br/>", numFeatures));
                WriteAddressCandidates(handler.Results);
            }
        }

        /// <summary>
        /// Writes one table row per candidate: the location point if present, then the score, the
        /// matched address, and any extra requested columns.
        /// </summary>
        private void WriteAddressCandidates(RecordSet recordSet)
        {
            Record[] records = recordSet.Records;
            Field[] fields = recordSet.Fields.FieldArray;

            int locationIdx = -1, scoreIdx = -1, addrIdx = -1;
            // RestUtils supplies the positions of the location, score and address columns; when it
            // returns false, nothing is written, not even the table.
            if (RestUtils.GetAddressCandidateFieldIndices(recordSet, out locationIdx, out scoreIdx, out addrIdx))
            {
                WriteLine("<table>");
                foreach (Record record in records)
                {
                    // Values is treated as an object array indexed like the record set's fields; a
                    // location value that is not a PointN is simply left out.
                    PointN pt = ((object[])record.Values)[locationIdx] as PointN;
                    WriteLine("<tr valign=\"top\"><td>");
                    if (pt != null)
                        WritePoint(pt);

                    // Score is written under a localized label, while the matched address uses the
                    // literal key "Match_addr".
                    WritePropertyNoBrLoc("Rest_Score", ((object[])record.Values)[scoreIdx]);
                    WritePropertyNoBr("Match_addr", ((object[])record.Values)[addrIdx]);
                    if (handler.ReturnFieldIndices.Count > 0)
                    {
                        foreach (int idx in handler.ReturnFieldIndices)
                        {
                            // Score and address were already written; with outFields=* their
                            // indices are also in ReturnFieldIndices, so without this test they
                            // would appear twice.
                            if (idx != scoreIdx && idx != addrIdx)
                            {
                                // The indices come from the same record set's Fields, so each one
                                // is also a valid position in Values.
                                Field field = fields[idx];
                                WritePropertyNoBr(field.Name, ((object[])record.Values)[idx]);
                            }
                        }
                    }
                    WriteLine("</td></tr>");
                    WriteLine("<tr><td><hr/></td></tr>");
                }
                WriteLine("</table>");
            }
        }
    }
}
