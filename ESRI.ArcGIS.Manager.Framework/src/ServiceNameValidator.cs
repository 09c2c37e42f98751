using System.Text.RegularExpressions;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// The names a new service or folder may have: 1 to 120 letters, digits or underscores (a
    /// service's full name is "folder/name", so neither may hold a separator).
    /// </summary>
    public static class ServiceNameValidator
    {
        private static readonly Regex ValidName = new Regex(@"^[A-Za-z0-9_]{1,120}$");

        public static bool isValidServiceName(string name)
        {
            return name != null && ValidName.IsMatch(name);
        }

        public static bool isValidFolderName(string name)
        {
            return name != null && ValidName.IsMatch(name);
        }
    }
}
