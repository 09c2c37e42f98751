/*
 * Pairs a raster catalog record with the field list that describes its values, both held in
 * internal fields set by the constructor.
 */
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.ArcGISServer;

using ESRI.ArcGIS.REST.ImageServer;

namespace ESRI.ArcGIS.REST.ImageServer
{
    class RasterCatalogItem
    {
        internal Record record;
        internal Fields fields;

        internal RasterCatalogItem(Record record, Fields fields)
        {
            this.fields = fields;
            this.record = record;
        }
    }
}
