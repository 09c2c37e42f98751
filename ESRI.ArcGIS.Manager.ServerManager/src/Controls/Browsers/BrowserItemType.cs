/*
 * Names each kind of node a server browser can show, from root, domain and hosts down to shares,
 * folders and individual data or document file types. Each member has an explicit number, so
 * reordering members leaves stored or compared values unchanged.
 */
namespace ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers
{
    public enum BrowserItemType
    {
        Root = 0,
        Domain = 1,
        ShareHost = 2,
        IIsHost = 3,
        IIsWebsite = 4,
        IIsVirtualDir = 5,
        Share = 6,
        Folder = 7,
        MXD = 8,
        MSD = 9,
        PMF = 10,
        LOC = 11,
        GDB = 12,
        MDB = 13,
        SDE = 14,
        TBX = 15,
        ThreeDD = 16,
        File = 17,
        Raster = 18,
        ImageServerFile = 19,
        ISCDEF = 20,
        LYR = 21,
        XML = 22,
        AGS = 23
    }
}
