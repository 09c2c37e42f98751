namespace ESRI.ArcGIS.REST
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

    /// <summary>
    /// Higher values mean more detail: OFF is highest at 200 and FATAL lowest at 0, so a threshold
    /// test can compare the numbers directly.
    /// </summary>
    public enum LogPriority
    {
        OFF = 200,
        DEBUG = 100,
        INFO = 75,
        WARN = 50,
        ERROR = 25,
        FATAL = 0
    }

    internal enum RequestType
    {
        unknown,
        services,
        admin,
        tile,
        info
    }

    /// <summary>
    /// Chooses between STATIC, DYNAMIC and NONE response caching.
    /// </summary>
    internal enum ResponseCacheMode
    {
        STATIC,
        DYNAMIC,
        NONE
    }
}
