// Stand-in for the Web ADF data-source types.
using System;

namespace ESRI.ArcGIS.ADF.Web.DataSources
{
    [Serializable]
    public class File
    {
    }
}
