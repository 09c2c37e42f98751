namespace ESRI.ArcGIS.TokenService
{
    public class AesEncryptor
    {
    }
}
