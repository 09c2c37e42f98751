/*
 * Builds the HTML query page for one table of a feature service: a form echoing the request's
 * parameters, then results when the handler says the query can run. WriteBody writes the form
 * first. If CanExecute is true, WriteResults runs the query on the handler and renders one of
 * three shapes by result type: a count, a list of object id links, or each feature through the
 * inherited feature writer. Title and Header both look up the table name by TableID and fill the
 * same localized format.
 */
using System;
using System.Web;

using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ADF = ESRI.ArcGIS.ADF;

using ESRI.ArcGIS.REST.Servicelet;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class QueryFeaturesHtmlFormatter : FeatureLayerHtmlFormatter
    {
        private QueryFeaturesRequestHandler handler;

        public QueryFeaturesHtmlFormatter(QueryFeaturesRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            emptyBodyIfErrors = false; // want user to be able to change their input
        }

        protected override string Title
        {
            get
            {
                // The format string receives the table name as its first argument and the feature
                // service name as its second.
                string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
                return string.Format(
                    GetString("Rest_QueryFeaturesTitle"), tableName, handler.FeatureServiceName);
            }
        }
        protected override string Header
        {
            get
            {
                // header is same as title
                string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
                return string.Format(
                    GetString("Rest_QueryFeaturesTitle"), tableName, handler.FeatureServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteForm();

            // The form is written in every case, and results follow it only when CanExecute is
            // true.
            if (handler.CanExecute())
            {
                WriteResults();
            }
        }
        #region write form
        private void WriteForm()
        {
            // The form has no method or action, so the browser submits it as GET to the current
            // URL; the second submit button switches the method to post in its onclick before
            // submitting.
            WriteLine("<form>");

            WriteLine("<table class='formTable'>");

            // objectids, where, time
            WriteTextInput("Rest_ObjectIds", "objectIds", handler.inObjectIdsStr, "50");
            // Each input is pre-filled from the handler's request value, so after a submit the
            // form shows what was sent and can be edited.
            WriteTextInput("Rest_Where", "where", handler.inWhereStr, "50");
            WriteTextInput("Rest_Time", "time", handler.inTime, "50");

            // geometry, geometryType, inSR
            WriteTextArea("Rest_InputGeometry", "geometry", handler.inGeometryStr, "5", "40");
            WriteGeometryTypeCombo(handler.inGeometryTypeStr);
            WriteTextInput("Rest_InputSpatialReference", "inSR", handler.inSRStr, "75");

            // spatialRel and relationParam
            WriteSpatialRelCombo(handler.inSpatialRelStr);
            WriteTextInput("Rest_RelationLabel", "relationParam", handler.inRelationParamStr, "30");

            // outFields, returnGeometry, outSR
            WriteTextInput("Rest_OutFields", "outFields", handler.inOutFieldsStr, "50");
            WriteYesNoRadio("Rest_ReturnGeometry", "returnGeometry", handler.returnGeometry);
            WriteTextInput("Rest_OutputSpatialReference", "outSR", handler.inOutSRStr, "75");

            // returnCountOnly, returnIdsOnly, format, GET/POST
            WriteYesNoRadio("Rest_ReturnCountOnly", "returnCountOnly", handler.returnCountOnly);
            WriteYesNoRadio("Rest_ReturnIDsOnly", "returnIdsOnly", handler.returnIdsOnly);
            WriteFormatComboBox(handler.Format, false);
            WriteLine("<tr><td colspan='2' align='left'>");
            WriteLine(string.Format("<input type='submit' value='{0}' />", GetString("Rest_QueryFeaturesGET")));
            WriteLine(string.Format("<input type='submit' onclick='this.form.method = \"post\";' value='{0}' />", 
                GetString("Rest_QueryFeaturesPOST")));
            WriteLine("</td></tr>");

            WriteLine("</table>");

            WriteLine("</form>");
        }
        #endregion
        private void WriteResults()
        {
            // execute query
            handler.ExecuteQuery();

            // On errors, a null result or a result type of none, nothing more is written, but the
            // form above stays on the page.
            if ((handler.Errors.Count > 0) || (handler.result == null) || (handler.result.resultType == FeatureLayerRequestHandler.queryResultType.none))
            {
                return;
            }

            // base url of the rest service (up to the last '/')
            int p = handler.RawUrl.LastIndexOf('/');
            // Example: a raw url ending in ".../FeatureServer/0/query?where=1%3D1" gives
            // ".../FeatureServer/0", and each id link then appends "/" and the id.
            string restUrl = handler.RawUrl.Substring(0, p);

            // The object id field name labels the id list and is passed along for each written
            // feature.
            string oidFieldName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).OIDPropName;

            if (handler.result.resultType == FeatureLayerRequestHandler.queryResultType.count)
            {
                // return count
                if (handler.result.resultCount <= 0)
                {
                    // A count of zero or less shows an italic no-results note instead of a number.
                    Write("<i>");
                    Write(GetString("Rest_NoResultsFound"));
                    WriteLine("</i>");
                }
                else if (handler.result.resultCount > 0)
                {
                    // For example, a count of 12 prints the count label followed by an italic 12.
                    WriteBreakingLine(string.Format("{0} <i>{1}</i><br>", GetString("Rest_CountLabel"), handler.result.resultCount));
                }
            }
            else if (handler.result.resultType == FeatureLayerRequestHandler.queryResultType.objectIDs)
            {
                // return ids
                int[] resultIDs = handler.result.resultIDs;
                // The array length serves as both the displayed total and the loop bound.
                int resultCount = resultIDs.GetLength(0);
                WriteLabelLoc("Rest_ObjectIDField");
                Write(oidFieldName);
                WriteBreakingLine();
                WriteBreakingLine();
                Write("<i>");
                WriteLabelLoc("Rest_ObjectIds");
                Write(resultCount.ToString());
                Write("</i>");
                WriteBreakingLine();
                WriteBreakingLine();
                WriteLabelLoc("Rest_ObjectIds");

                // An empty id list prints an italic "none" text after the label instead of links.
                if (resultCount == 0)
                {
                    Write("<i>");
                    Write(GetString("Rest_None"));
                    Write("</i>");
                }
                else
                {
                    WriteBreakingLine();
                    for (int i = 0; i < resultCount; i++)
                    {
                        // A comma goes before every id except the first. For example, ids 3, 7 and
                        // 9 give three links joined by ", ", and id 7 links to restUrl/7, with
                        // restUrl attribute-encoded.
                        if (i > 0)
                        {
                            Write(", ");
                        }

                        // output link of id
                        Write(string.Format("<a href=\"{0}/{1}\">{2}</a>", HttpUtility.HtmlAttributeEncode(restUrl), resultIDs[i], resultIDs[i]));
                    }
                }
            }
            else
            {
                // return records
                DataObject[] features = handler.result.resultFeatures;
                int resultCount = features.Length;
                // An empty feature array shows a no-records label instead of the record count.
                if (resultCount == 0)
                {
                    WriteLabelLoc("Rest_NoRecordsFound");
                }
                else
                {
                    WriteBreakingLine();
                    WriteLine(string.Format("<i>{0}: {1}</i>", GetString("Rest_NumberOfRecords"), resultCount));
                    WriteBreakingLine();
                    WriteBreakingLine();

                    foreach (DataObject feature in features)
                    {
                        // The base url and object id field name computed above are passed with
                        // each record.
                        this.WriteGraphicFeature(feature, true, true, restUrl, oidFieldName);
                    }
                }
            }
        }
    }
}
