/*
 * Wraps the fields and records of a geoprocessing record set, or of a feature record set layer,
 * into one object, and for feature sets also finds the geometry field and its geometry type. The
 * untyped CreateGPRecords picks the typed overload from the value's runtime type and returns null
 * for any other kind of value. The arrays stored here are the record set's own arrays, not copies,
 * and every property can be reassigned after creation.
 */
using ESRI.ArcGIS.ADF.ArcGISServer;

namespace ESRI.ArcGIS.REST.GPServer
{
    internal class GPRecords
    {
        /// <summary>
        /// Index into Fields of the geometry column. The record set overload never sets it, so it
        /// stays 0 there; the feature overload treats a negative value as meaning no geometry
        /// field.
        /// </summary>
        private int geometryFieldIndex;
        public int GeometryFieldIndex
        {
            get { return geometryFieldIndex; }
            set { geometryFieldIndex = value; }
        }

        private Field[] fields;
        public Field[] Fields
        {
            get { return fields; }
            set { fields = value; }
        }

        private Record[] records;
        public Record[] Records
        {
            get { return records; }
            set { records = value; }
        }

        /// <summary>
        /// Keeps the enum's default value unless a geometry field was found.
        /// </summary>
        private esriGeometryType geometryType;
        public esriGeometryType GeometryType
        {
            get { return geometryType; }
            set { geometryType = value; }
        }


        public static GPRecords CreateGPRecords(GPValue gpval)
        {
            // Dispatches on runtime type, so a null value or any other GPValue kind yields null.
            if (gpval is GPFeatureRecordSetLayer)
                return GPRecords.CreateGPRecords((GPFeatureRecordSetLayer)gpval);
            else if (gpval is GPRecordSet)
                return GPRecords.CreateGPRecords((GPRecordSet)gpval);
            else
                return null;
        }

        public static GPRecords CreateGPRecords(GPFeatureRecordSetLayer gpval)
        {
            if (gpval == null)
                return null;

            GPRecords result = new GPRecords();
            RecordSet recordset = gpval.RecordSet;


            // Shares the record set's arrays rather than copying them.
            result.fields = recordset.Fields.FieldArray;
            result.records = recordset.Records;

            // An explicit shape field name takes priority; without one, the field is looked up by
            // the geometry field type instead.
            if (gpval.ShapeFieldName != null)
                result.geometryFieldIndex = RestUtils.GetFieldIndex(recordset.Fields, gpval.ShapeFieldName);
            else
                result.geometryFieldIndex = RestUtils.GetFieldIndex(recordset.Fields, esriFieldType.esriFieldTypeGeometry);

            // Guards the array lookup when no geometry field matched, leaving GeometryType at its
            // default.
            if(result.geometryFieldIndex >= 0)
                result.geometryType = result.fields[result.geometryFieldIndex].GeometryDef.GeometryType;

            return result;
        }

        /// <summary>
        /// Plain record sets carry no geometry lookup, so GeometryFieldIndex and GeometryType keep
        /// their defaults of 0 and the enum's zero value.
        /// </summary>
        public static GPRecords CreateGPRecords(GPRecordSet gpval)
        {
            if (gpval == null)
                return null;

            GPRecords result = new GPRecords();
            RecordSet recordset = gpval.RecordSet;

            result.fields = recordset.Fields.FieldArray;
            result.records = recordset.Records;

            return result;
        }

    }
}
