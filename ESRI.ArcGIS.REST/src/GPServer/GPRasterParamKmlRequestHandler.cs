/*
 * Picks the KMZ formatter for a geoprocessing raster parameter request and builds the download
 * file name from the parameter's name, passing every job and parameter argument to the base
 * handler unchanged.
 */
using System;
using System.Web;

using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.Server;

using ESRI.ArcGIS.REST.MapServer;

namespace ESRI.ArcGIS.REST.GPServer
{
    class GPRasterParamKmlRequestHandler : GPParameterRequestHandler
    {
        public GPRasterParamKmlRequestHandler(HttpContext context, string folder, string GPServiceName, string taskName, string jobID, string paramRequestType, string paramName)
            :base(context, folder, GPServiceName, taskName, jobID, paramRequestType, paramName)
        {
        }

        protected override ResponseFormatter GetFormatter()
        {
            string filename = null;
            if (ParameterInfo != null)
            {
                // Spaces and slashes become underscores, so "Out Raster/1" gives "Out_Raster_1",
                // and an empty name falls back to "param"; when ParameterInfo is null the
                // formatter gets a null filename.
                filename = string.IsNullOrEmpty(ParameterInfo.Name) ? "param" : ParameterInfo.Name.Replace(' ', '_').Replace('/', '_');
            }
            return new GPRasterParamKmzFormatter(this, filename);
        }
    }
}
