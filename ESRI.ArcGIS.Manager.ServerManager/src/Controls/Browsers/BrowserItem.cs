using System;

namespace ESRI.ArcGIS.Manager.ServerManager.Controls.Browsers
{
    /// <summary>
    /// One entry of a browser: what it shows, what it stands for (a path), and its kind.
    /// </summary>
    [Serializable]
    public class BrowserItem
    {
        public BrowserItem(string displayText, string itemValue, BrowserItemType itemType)
        {
            DisplayText = displayText;
            ItemValue = itemValue;
            ItemType = itemType;
        }

        public string DisplayText { get; private set; }

        public string ItemValue { get; private set; }

        public BrowserItemType ItemType { get; private set; }

        /// <summary>
        /// Folders, shares and roots open; everything else is picked.
        /// </summary>
        public bool IsContainer
        {
            get
            {
                return ItemType == BrowserItemType.Root || ItemType == BrowserItemType.Share
                    || ItemType == BrowserItemType.ShareHost || ItemType == BrowserItemType.Folder;
            }
        }
    }
}
