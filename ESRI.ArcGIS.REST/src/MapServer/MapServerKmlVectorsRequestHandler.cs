/*
 * Handles requests for a map service's vector KML. The constructor adds an error when the
 * service's extensions do not include KmlServer. Optional minLodPixels and maxLodPixels query
 * values are read, and the service is handed to a vector KML formatter under a "_vectors" file
 * name.
 */
using System;
using System.Web;
using ESRI.ArcGIS.REST;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.ADF;

namespace ESRI.ArcGIS.REST.MapServer
{
    internal class MapServerKmlVectorsRequestHandler : MapServerRequestHandler
    {
        private int? minLodPixels;
        private int? maxLodPixels;

        public MapServerKmlVectorsRequestHandler(HttpContext context, string folder, string mapServiceName)
            : base(context, folder, mapServiceName)
        {
            if (!this.MapServiceInfo.Extensions.Contains("KmlServer"))
            {
                Errors.Add(GetString("Rest_KmlVectorsNotSupported"));
            }
        }

        public int MinLodPixels
        {
            // The defaults are 128 for the minimum and -1 for the maximum, used when the parameter
            // was absent or could not be parsed.
            get { return minLodPixels==null? 128 : (int)minLodPixels; }
        }
        public int MaxLodPixels
        {
            get { return maxLodPixels==null? -1 : (int)maxLodPixels; }
        }

        #region Protected Methods
        /// <summary>
        /// Names are matched ignoring case. A value that does not parse as an int is ignored, so
        /// "minLodPixels=abc" leaves MinLodPixels at 128.
        /// </summary>
        protected override void ProcessQueryParameter(string name, string value)
        {
            int n;
            if (string.Compare(name, "minLodPixels", true /*ignorecase*/) == 0)
            {
                if( int.TryParse(value,out n))
                {
                    minLodPixels = n;
                }
            }
            else if (string.Compare(name, "maxLodPixels", true /*ignorecase*/) == 0)
            {
                if (int.TryParse(value, out n))
                {
                    maxLodPixels = n;
                }
            }
            else
            {
                base.ProcessQueryParameter(name, value);
            }
        }

        protected override ResponseFormatter GetFormatter()
        {
            //use _vectors as extension in the KML file name 
            //if default ".kml" is used, the KML vectors get applied to the entire globe
            //because the region is not defined
            string kmlfilename = MapServiceName.Replace(' ', '_').Replace('/', '_') + "_vectors";
            // For example, the service "Folder/My Map" gives the name "Folder_My_Map_vectors".
            return new MapServerKmlVectorsFormatter(this, kmlfilename);            
        }

        #endregion
    }


}
