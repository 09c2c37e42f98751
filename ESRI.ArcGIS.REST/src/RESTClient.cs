/*
 * Two helpers that index the fields of a RecordSet. RecordSetInfo scans the fields once and saves
 * every name, the indices of the non-geometry fields, and the index and name of the geometry,
 * object-ID and raster fields. RecordsResult turns the geometry, ID and display field names a
 * query asks for into indices. It also builds the ordered, duplicate-free list of fields to
 * return.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using Microsoft.Win32;
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST
{
    #region class RecordSetInfo

    internal class RecordSetInfo
    {
        internal Fields fields;
        internal List<int> attributeFieldIndices;
        /// <summary>
        /// These are plain ints, so they stay 0 when no field of that type exists. When several
        /// fields share a type, the last one wins.
        /// </summary>
        internal int geometryFieldIndex;
        internal int rasterFieldIndex;
        internal int objectIDFieldIndex;
        internal string geometryFieldName;
        internal esriGeometryType geometryFieldType;
        internal string rasterFieldName;
        internal string objectIDFieldName;

        internal string[] fieldNames;

        internal RecordSetInfo(RecordSet recordSet)
        {
            fields = recordSet.Fields;
            Field[] fieldArray = fields.FieldArray;
            fieldNames = new string[fieldArray.Length];
            attributeFieldIndices = new List<int>(fieldArray.Length);
            for (int i = 0; i < fieldArray.Length; i++)
            {
                fieldNames[i] = fieldArray[i].Name;
                // Geometry fields are left out of attributeFieldIndices, but OID and raster fields
                // are included.
                if (fieldArray[i].Type == esriFieldType.esriFieldTypeGeometry)
                {
                    GeometryDef geomDef = fieldArray[i].GeometryDef;
                    geometryFieldType = geomDef.GeometryType;
                    geometryFieldIndex = i;
                    geometryFieldName = fieldArray[i].Name;
                }
                else
                {
                        attributeFieldIndices.Add(i);
                        if (fieldArray[i].Type == esriFieldType.esriFieldTypeOID)
                        {
                            objectIDFieldIndex = i;
                            objectIDFieldName = fieldArray[i].Name;
                        }
                        else if (fieldArray[i].Type == esriFieldType.esriFieldTypeRaster)
                        {
                            rasterFieldIndex = i;
                            rasterFieldName = fieldArray[i].Name;
                        }
                }
            }
        }
    }

    #endregion

    #region class RecordsResult

    internal class RecordsResult
    {
        internal RecordSet recordSet;
        /// <summary>
        /// A value of -1 means the field was not named or was not found; the code treats -1 from
        /// RestUtils.GetFieldIndex as not found.
        /// </summary>
        internal int idFieldIndex = -1;
        internal int geometryFieldIndex = -1;
        internal int displayFieldIndex = -1;
        internal List<int> returnFieldIndices = new List<int>();

        internal RecordsResult(RecordSet rs, string geometryField, string idField, string displayField, List<string> returnFields, bool returnGeometry)
        {
            
            // A null record set leaves recordSet null, every index at -1 and the return list
            // empty.
            if (rs == null) { return; }

            recordSet = rs;

            if (!string.IsNullOrEmpty(geometryField))
            {
                geometryFieldIndex = RestUtils.GetFieldIndex(rs.Fields, geometryField);
            }
            if (!string.IsNullOrEmpty(idField))
            {
                idFieldIndex = RestUtils.GetFieldIndex(rs.Fields, idField);
            }
            // When found, the display field goes first in returnFieldIndices. The requested fields
            // follow in their given order, with unknown names and duplicates skipped. For example,
            // display field NAME at index 2 and return fields NAME and POP at 2 and 5 give [2, 5].
            if (!string.IsNullOrEmpty(displayField))
            {
                displayFieldIndex = RestUtils.GetFieldIndex(rs.Fields, displayField);
                if (displayFieldIndex != -1)
                {
                    returnFieldIndices.Add(displayFieldIndex);
                }
            }
            int returnFieldIndex;
            foreach (string s in returnFields)
            {
                returnFieldIndex = RestUtils.GetFieldIndex(rs.Fields, s);
                if (returnFieldIndex != -1 && !returnFieldIndices.Contains(returnFieldIndex))
                {
                    returnFieldIndices.Add(returnFieldIndex);
                }
            }
            {
                    int fieldIndex;

                    // When geometry is requested, Shape_Length and Shape_Area are appended if
                    // present and not already listed, even if returnFields does not name them.
                    if (returnGeometry)
                    {
                        fieldIndex = RestUtils.GetFieldIndex(rs.Fields, "Shape_Length");
                        if (fieldIndex >= 0)
                        {
                            if (!returnFieldIndices.Contains(fieldIndex))
                            {
                                returnFieldIndices.Add(fieldIndex);
                            }
                        }
                        fieldIndex = RestUtils.GetFieldIndex(rs.Fields, "Shape_Area");
                        if (fieldIndex >= 0)
                        {
                            if (!returnFieldIndices.Contains(fieldIndex))
                            {
                                returnFieldIndices.Add(fieldIndex);
                            }
                        }
                    }
            }
        }

        /// <summary>
        /// An overload that takes the geometry, ID, display and return fields and the
        /// ReturnGeometry flag from a map-layer query handler.
        /// </summary>
        internal RecordsResult(RecordSet rs, MapServer.QueryMapLayerRequestHandler handler) : 
            this(rs, handler.GeometryField, handler.IdField, handler.DisplayField, handler.ReturnFields, handler.ReturnGeometry){}
    }

    #endregion
}
