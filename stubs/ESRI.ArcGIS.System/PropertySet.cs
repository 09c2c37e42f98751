// Stand-in for the core COM classes PropertySet and EnumBSTR (ESRI.ArcGIS.esriSystem): a set of
// named values and an enumeration of strings, as the GIS server stand-in hands them out.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    [Serializable]
    public partial class PropertySetClass : IPropertySet
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The value of a property, null for a name the set doesn't hold.
        /// </summary>
        public object GetProperty(string name)
        {
            object value;
            return properties.TryGetValue(name, out value) ? value : null;
        }

        public void SetProperty(string name, object value)
        {
            properties[name] = value;
        }
    }

    [Serializable]
    public partial class EnumBSTRClass : IEnumBSTR
    {
        private readonly List<string> items;
        private int next;

        public EnumBSTRClass(IEnumerable<string> items)
        {
            this.items = new List<string>(items);
        }

        /// <summary>
        /// The next string, null after the last.
        /// </summary>
        public string Next()
        {
            return next < items.Count ? items[next++] : null;
        }

        public void Reset()
        {
            next = 0;
        }
    }
}
