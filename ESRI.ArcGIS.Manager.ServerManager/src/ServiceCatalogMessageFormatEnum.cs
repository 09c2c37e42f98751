/*
 * Bit flags for message formats that can be combined with bitwise or.
 */
using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Flags]
    public enum ServiceCatalogMessageFormatEnum
    {
        None = 0,
        Soap = 0x1,
        Bin = 0x2,
        /// <summary>
        /// Combines both bits: 0x1 | 0x2 gives 3.
        /// </summary>
        SoapOrBin = Soap | Bin
    }
}
