/*
 * Serializable holder for an HTML fragment, JavaScript text and a list of id strings, exposed
 * through plain get/set properties with no checks.
 */
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class ExtensionPropertiesMessage
    {
        private string _html;
        private string _javascript;
        private List<string> _ids;

        public string html
        {
            get { return _html; }
            set { _html = value; }
        }

        public string javascript
        {
            get { return _javascript; }
            set { _javascript = value; }
        }

        public List<string> ids
        {
            get { return _ids; }
            set { _ids = value; }
        }
    }
}
