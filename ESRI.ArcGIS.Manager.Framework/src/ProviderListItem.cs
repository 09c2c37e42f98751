using System;

namespace ESRI.ArcGIS.Manager.Framework
{
    /// <summary>
    /// A membership or role provider that a web application's configuration names.
    /// </summary>
    [Serializable]
    public class ProviderListItem
    {
        public ProviderListItem(string providerName)
        {
            ProviderName = providerName;
        }

        public string ProviderName { get; private set; }
    }
}
