/*
 * Converts a search server's indexing status into a serializable object of display values. It
 * holds a localized running or idle state, the count of indexed items, the next scheduled indexing
 * time and the localized kind of that next indexing. ConvertFromServerIndexingStatus fills the
 * private fields, and the public properties only read and write them. Any field the conversion
 * does not reach keeps its empty or zero default.
 */
using System;
using ESRI.ArcGIS.Search;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class IndexingStatus : IIndexingStatus
    {
        /// <summary>
        /// Two-digit month, day and year with 12-hour time and an AM/PM designator, always written
        /// with en-US formatting.
        /// </summary>
        private const string NEXT_INDEXING_DATETIME_FORMAT = "MM/dd/yy hh:mm tt";
        public static IIndexingStatus ConvertFromServerIndexingStatus(ESRI.ArcGIS.Search.IIndexingStatus status)
        {
            // A null status yields an object with empty strings and zero items rather than null.
            if (status == null)
                return new IndexingStatus();
            else
            {
                IndexingStatus indexingStatus = new IndexingStatus();

                // Any exception below is swallowed and the partly filled object is returned. For
                // example, if reading a start time fails, Status and ItemsIndexed are already set
                // while the schedule fields stay empty.
                try
                {
                    if (status.IsRunning)
                        indexingStatus.Status = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.SearchServiceParameters_IndexingStatus_Running;
                    else
                        indexingStatus.Status = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.SearchServiceParameters_IndexingStatus_Idle;

                    indexingStatus.ItemsIndexed = status.ItemsIndexed;

                    string dateTimeInLocalFormat = string.Empty;
                    DateTime result = DateTime.MinValue;
                    IFormatProvider provider = new System.Globalization.CultureInfo("en-US");

                    // Only full and incremental indexing are handled; any other type leaves
                    // NextScheduledIndexing and NextIndexingType empty.
                    switch (status.NextIndexingType)
                    {
                        case esriIndexingType.esriIndexingTypeFull:
                            // TryParse reads the server string with the current culture. An empty
                            // or unparseable value leaves dateTimeInLocalFormat empty, so the NA
                            // resource is shown instead.
                            if (!string.IsNullOrEmpty(status.NextFullIndexingStartTime) && DateTime.TryParse(status.NextFullIndexingStartTime, out result))
                                dateTimeInLocalFormat = result.ToString(NEXT_INDEXING_DATETIME_FORMAT, provider);

                            indexingStatus.NextScheduledIndexing = string.IsNullOrEmpty(dateTimeInLocalFormat) ? ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.SearchServiceParameters_IndexingStatus_NA : dateTimeInLocalFormat;
                            // Writes the backing field directly, which has the same effect as
                            // setting the NextIndexingType property.
                            indexingStatus._NextIndexingType = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.SearchServiceParameters_IndexingStatus_Full;
                            break;

                        case esriIndexingType.esriIndexingTypeIncremental:
                            if (!string.IsNullOrEmpty(status.NextIncrementalIndexingStartTime) && DateTime.TryParse(status.NextIncrementalIndexingStartTime, out result))
                                dateTimeInLocalFormat = result.ToString(NEXT_INDEXING_DATETIME_FORMAT, provider);

                            indexingStatus.NextScheduledIndexing = string.IsNullOrEmpty(dateTimeInLocalFormat) ? ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.SearchServiceParameters_IndexingStatus_NA : dateTimeInLocalFormat;
                            indexingStatus._NextIndexingType = ESRI.ArcGIS.Manager.ServerManager.Resources.ManagerResources.SearchServiceParameters_IndexingStatus_Incremental;
                            break;
                    }

                }
                catch
                {
                }
                return indexingStatus;
            }
        }

        #region Private Data

        private string _NextScheduledIndexing = string.Empty;
        private int _ItemsIndexed = 0;
        private string _Status = string.Empty;
        private string _NextIndexingType = string.Empty;

        #endregion

        #region IIndexingStatus Members

        public string NextScheduledIndexing
        {
            get
            {
                return _NextScheduledIndexing;
            }
            set
            {
                _NextScheduledIndexing = value;
            }
        }

        public int ItemsIndexed
        {
            get
            {
                return _ItemsIndexed;
            }
            set
            {
                _ItemsIndexed = value;
            }
        }

        public string Status
        {
            get
            {
                return _Status;
            }
            set
            {
                _Status = value;
            }
        }

        public string NextIndexingType
        {
            get
            {
                return _NextIndexingType;
            }
            set
            {
                _NextIndexingType = value;
            }
        }

        #endregion

    }
}
