using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// The orders the services list sorts by (column Name, Type, Status or Instances), ascending;
    /// services that tie are ordered by name.
    /// </summary>
    public static class ServicesComparer
    {
        public static int ServiceInfoNameSorter(IServiceInfo x, IServiceInfo y)
        {
            return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public static int ServiceInfoTypeSorter(IServiceInfo x, IServiceInfo y)
        {
            int order = string.Compare(x.TypeName, y.TypeName, StringComparison.OrdinalIgnoreCase);
            return order != 0 ? order : ServiceInfoNameSorter(x, y);
        }

        /// <summary>
        /// By the status's name (Paused, Started, Stopped, ...).
        /// </summary>
        public static int ServiceInfoStatusSorter(IServiceInfo x, IServiceInfo y)
        {
            int order = string.Compare(x.Status.ToString(), y.Status.ToString(), StringComparison.OrdinalIgnoreCase);
            return order != 0 ? order : ServiceInfoNameSorter(x, y);
        }

        /// <summary>
        /// By the number of running instances.
        /// </summary>
        public static int ServiceInfoInstancesSorter(IServiceInfo x, IServiceInfo y)
        {
            int order = x.InstanceCount.CompareTo(y.InstanceCount);
            return order != 0 ? order : ServiceInfoNameSorter(x, y);
        }
    }
}
