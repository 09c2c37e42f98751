// Stand-in for the SDK's Identity: a user name, password and domain.
using System;

namespace ESRI.ArcGIS.ADF
{
    [Serializable]
    public class Identity
    {
    }

    [Serializable]
    public class Impersonation
    {
    }
}
