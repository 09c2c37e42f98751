/*
 * Reads map document details by file path and map service details by service name. Capabilities
 * come back as allowed and disallowed lists together with the data frame the answer applies to.
 */
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    public interface IMapDocumentInfoProvider
    {
        /// <summary>
        /// GetMapCapabilities and GetMsdMapCapabilities share one signature but are separate calls,
        /// so the caller chooses by document type.
        /// </summary>
        List<string> GetMapCapabilities(string path,out string dataFrame, out List<string> disallowedCapabilities);

        List<string> GetMsdMapCapabilities(string path,out string dataFrame, out List<string> disallowedCapabilities);
        string[] GetMapDataFrames(string path);
        ILayerInfo[] GetMapServiceLayers(string serviceName);
        ILayerInfo[] GetKmlLayers(string serviceName);
        /// <summary>
        /// Returns the centre as x and y plus a range, all through out parameters.
        /// </summary>
        void GetCentroidValues(string serviceName, out double x, out double y, out double range);
        string GetMapActiveDataFrame(string path);
        void GetAntiAliasingValuesForMsd(string path, out string antiAliasingType, out string textAntiAliasingType);

    }

}
