/*
 * Renders the HTML page for a related-records query. It first writes a form refilled with the raw
 * parameter strings, then writes results only when the handler can execute. WriteResults runs the
 * query itself through the handler's ExecuteQuery. It then lists each related-record group under
 * its object id with a record count, and draws each record as a feature linked to the related
 * table. emptyBodyIfErrors is turned off so the form still appears when parameters had errors.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

namespace ESRI.ArcGIS.REST.FeatureServer
{
    internal class QueryRelatedRecordsHtmlFormatter : FeatureLayerHtmlFormatter
    {
        private QueryRelatedRecordsRequestHandler handler;

        public QueryRelatedRecordsHtmlFormatter(QueryRelatedRecordsRequestHandler handler)
            : base(handler)
        {
            this.handler = handler;
            emptyBodyIfErrors = false;
        }

        protected override string Title
        {
            get
            {
                // Title and Header build the same text from the origin table's name and the
                // service name.
                string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
                return string.Format(GetString("Rest_QueryRelatedRecordsTitle"),
                    tableName, handler.FeatureServiceName);
            }
        }

        protected override string Header
        {
            get
            {
                string tableName = handler.FeatureServiceInfo.GetDataObjectTable(handler.TableID).Name;
                return string.Format(GetString("Rest_QueryRelatedRecordsTitle"), tableName, handler.FeatureServiceName);
            }
        }

        protected override void WriteBody()
        {
            WriteForm();

            // CanExecute needs no errors, parsed objectIds and a resolved related table, so a
            // request without those parameters shows only the form.
            if (handler.CanExecute())
            {
                WriteResults();
            }
        }

        private void WriteForm()
        {
            WriteLine("<form>");
            WriteLine("<table class='formTable'>");
            // Each input is refilled with the raw string that was sent, so the form redisplays
            // what was submitted rather than the parsed values.
            WriteTextInput("Rest_ObjectIds", "objectIds", handler.inObjectIdsStr, "50");
            WriteTextInput("Rest_RelationshipId", "relationshipId", handler.inRelationshipIdStr, "");
            WriteTextInput("Rest_DefinitionExpression", "definitionExpression", handler.inDefinitionExpressionStr, "50");
            WriteYesNoRadio("Rest_ReturnGeometry", "returnGeometry", handler.returnGeometry);
            WriteTextInput("Rest_OutputSpatialReference", "outSR", handler.inOutSRStr, "75");
            WriteTextInput("Rest_OutFields", "outFields", handler.inReturnFieldsStr, "50");            
            WriteFormatComboBox(handler.Format, false);            
            
            WriteLine(string.Format(
                "<tr><td colspan='2' align='left'><input type='submit' value='{0}' /></td></tr>",
                GetString("Rest_QueryRelatedRecords")
            ));
            WriteLine("</table>");
            WriteLine("</form>");
        }

        private void WriteResults()
        {
            // For the html format ExecuteQuery takes its native branch, which is the branch that
            // fills relatedGroups read below.
            handler.ExecuteQuery();
            if (handler.Errors.Count > 0 || handler.relatedGroups == null)
            {
                return;
            }
            
            // CanExecute already required relatedTable, but this guard is repeated before its
            // members are used.
            if (handler.relatedTable == null)
            {
                return;
            }

            DataObjectTable relatedTable = handler.relatedTable;
            string relatedTableUrl = GetRelatedTableUrl(relatedTable.ID);
            // The OID property name comes from the service's entry for the related table id; it
            // and the table URL are passed to every record drawn.
            string relatedTableOIdField = handler.FeatureServiceInfo.GetDataObjectTable(relatedTable.ID).OIDPropName;

            DataObjectGroup[] groups = handler.relatedGroups.DataObjectGroupArray;
            // A null group array is treated as zero groups, so the count line prints 0 and no
            // groups follow.
            groups = (groups == null) ? new DataObjectGroup[0] : groups;             
            Write("<i>");
            WriteLabelLoc("Rest_RelatedRecordGroups");  
            Write(groups.GetLength(0).ToString());
            Write("</i>");
            WriteBreakingLine();
            WriteBreakingLine();
            foreach (DataObjectGroup dog in groups)
            {
                WriteLabelLoc("Rest_RelatedRecordsForObjectID"); 
                Write(dog.GroupID.ToString());
                WriteBreakingLine();
                DataObject[] dataObjects = dog.DataObjectArray;
                // A group whose record array is null or empty prints a no-records message instead
                // of a count and records.
                int length = ((dataObjects == null) ? 0 : dataObjects.GetLength(0));
                if (length <= 0)
                {
                    Write("<i>");
                    Write(GetString("Rest_NoRecordsFound"));
                    Write("</i>");
                    WriteBreakingLine();
                    WriteBreakingLine();
                }
                else
                {
                    Write("<i>");
                    WriteLabelLoc("Rest_NumberOfRecords");
                    Write(length.ToString());
                    Write("</i>");

                    WriteBreakingLine();
                    WriteBreakingLine();
                         
                    for (int i = 0; i < length; i++)
                    {
                        WriteGraphicFeature(dataObjects[i], true, true, relatedTableUrl, relatedTableOIdField);
                    }
                }
            }
        }  
    }
}
