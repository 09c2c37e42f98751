namespace ESRI.ArcGIS.REST
{
    /// <summary>
    /// Tells a projected from a geographic coordinate system by the range its well-known ID lies in.
    /// </summary>
    internal static class ProjectionEngineCodeRanges
    {
        public static bool IsProjected(int wkid)
        {
            return (wkid >= 2000 && wkid < 4000)
                || (wkid >= 20000 && wkid < 33000)
                || (wkid >= 53000 && wkid < 55000)
                || (wkid >= 65000 && wkid < 66000)
                || (wkid >= 102000 && wkid < 104000);
        }

        public static bool IsGeographic(int wkid)
        {
            return (wkid >= 4000 && wkid < 5000)
                || (wkid >= 37000 && wkid < 38000)
                || (wkid >= 104000 && wkid < 105000);
        }
    }
}
