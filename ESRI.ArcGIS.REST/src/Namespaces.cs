// Namespaces of the REST library that its files import but that hold no types of their own.
namespace ESRI.ArcGIS.REST.Common
{
}

namespace ESRI.ArcGIS.REST.Logging
{
}

namespace ESRI.ArcGIS.REST.Servicelet
{
}

namespace ESRI.ArcGIS.REST.Utilities
{
}
