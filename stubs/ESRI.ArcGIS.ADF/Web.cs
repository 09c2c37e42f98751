// Stand-in for the SDK's web data-source types.
using System;

namespace ESRI.ArcGIS.ADF.Web.DataSources
{
    [Serializable]
    public class File
    {
    }
}
