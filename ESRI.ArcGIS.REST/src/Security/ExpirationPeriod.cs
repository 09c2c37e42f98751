namespace ESRI.ArcGIS.REST.Security
{
    /// <summary>
    /// This enum describes the available cache expiration policies.  
    /// </summary>
    internal enum ExpirationPeriod
    {
        /// <summary>
        /// The default expiration - 60 minutes.
        /// </summary>
        Default = 60,

        /// <summary>
        /// The content expires after 60 minutes.
        /// </summary>
        OneHour = 60,

        /// <summary>
        /// The content expires after 1 day (1440 minutes).
        /// </summary>
        OneDay = 1440,

        /// <summary>
        /// The content expires after 1 week (10080 minutes).  
        /// </summary>
        OneWeek = 10080,

        /// <summary>
        /// The content expires after 1 month (43200 minutes).  A month has 30 days.
        /// </summary>
        OneMonth = 43200,

        /// <summary>
        /// The content expires after 1 year (525600 minutes).  A year has 365 days.
        /// </summary>
        OneYear = 525600
    }
}
