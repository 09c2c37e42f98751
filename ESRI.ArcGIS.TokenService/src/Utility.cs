namespace ESRI.ArcGIS.TokenService
{
    public class Utility
    {
    }
}
