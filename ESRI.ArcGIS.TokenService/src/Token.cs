namespace ESRI.ArcGIS.TokenService
{
    public class Token
    {
    }
}
