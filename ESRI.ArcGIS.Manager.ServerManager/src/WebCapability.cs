using System;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// One web capability of an extension (such as Query), whether it is on, and whether the user
    /// may change that.
    /// </summary>
    [Serializable]
    public class WebCapability
    {
        public WebCapability()
        {
        }

        public WebCapability(string name, bool enabled, bool allowChange)
        {
            Name = name;
            Enabled = enabled;
            AllowChange = allowChange;
            DisplayName = name;
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool Enabled { get; set; }

        public bool AllowChange { get; set; }
    }
}
