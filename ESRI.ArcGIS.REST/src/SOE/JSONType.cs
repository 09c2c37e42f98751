/*
 * Names the two top-level JSON shapes: an array or an object.
 */
using System;

namespace ESRI.ArcGIS.REST.SOE
{
    public enum JSONType
    {
        Array,
        Object
    }
}
