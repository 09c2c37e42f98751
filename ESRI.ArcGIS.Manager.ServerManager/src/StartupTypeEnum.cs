/*
 * Three startup modes: automatic, manual, or stopped.
 */
namespace ESRI.ArcGIS.Manager.ServerManager
{
	public enum StartupTypeEnum
	{
		Automatic = 0,
        Manual = 1,
        Stopped = 2
	}
}
