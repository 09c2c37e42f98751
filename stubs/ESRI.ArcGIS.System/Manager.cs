// Stand-in for the core COM classes PropertySet and StrArray (ESRI.ArcGIS.esriSystem): reading all
// of a set's names and values at once, and reading a string array, as the Manager's server
// manager library does.
using System.Collections.Generic;
using System.Linq;

namespace ESRI.ArcGIS.esriSystem
{
    public partial interface IPropertySet
    {
        /// <summary>
        /// The names (a string[]) and the values (an object[]) in the same order.
        /// </summary>
        void GetAllProperties(out object names, out object values);
    }

    public partial class PropertySetClass
    {
        public void GetAllProperties(out object names, out object values)
        {
            names = properties.Keys.ToArray();
            values = properties.Keys.Select(k => properties[k]).ToArray();
        }
    }

    public partial interface IStringArray
    {
        int Count { get; }

        string get_Element(int index);
    }

    public partial class StrArrayClass
    {
        private readonly List<string> elements = new List<string>();

        public int Count
        {
            get { return elements.Count; }
        }

        public string get_Element(int index)
        {
            return elements[index];
        }
    }
}
