/*
 * Holds the search indexing schedule as two formatted strings and two integers, and converts it to
 * and from the server's search indexing options. The start time and start date are kept separately
 * in fixed en-US formats and fall back to the current local time while unset. On the server side
 * they travel as one sortable date-time string. Both conversions swallow exceptions and return
 * whatever was filled in before the failure.
 */
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.Manager.Framework;

namespace ESRI.ArcGIS.Manager.ServerManager
{
    [Serializable]
    public class IndexingOptions : IIndexingOptions
    {
        /// <summary>
        /// A 12-hour clock with a designator, so 14:30 is stored as "02:30 PM".
        /// </summary>
        private const string START_TIME_FORMAT = "hh:mm tt";
        private const string START_DATE_FORMAT = "yyyy-MM-dd";
        private const string START_UTC_DATE_TIME_FORMAT = "s";
        /// <summary>
        /// The fixed culture keeps AM/PM designators and parsing the same regardless of the
        /// server's culture settings.
        /// </summary>
        private static System.IFormatProvider culture = new System.Globalization.CultureInfo("en-US");

        public IndexingOptions() { }

        private string _RepeatIntervalStartTime;
        public string RepeatIntervalStartTime
        {
            get
            {
                // While unset, each read returns the clock time at that moment, so two reads can
                // differ. Setting null brings back this behaviour.
                if (_RepeatIntervalStartTime == null)
                    return DateTime.Now.ToString(START_TIME_FORMAT, culture);
                else
                    return _RepeatIntervalStartTime;
            }
            set
            {
                _RepeatIntervalStartTime = value;
            }
        }

        private string _RepeatIntervalStartDate;
        public string RepeatIntervalStartDate
        {
            get
            {
                if (_RepeatIntervalStartDate == null)
                    return DateTime.Now.ToString(START_DATE_FORMAT, culture);
                else
                    return _RepeatIntervalStartDate;
            }
            set
            {
                _RepeatIntervalStartDate = value;
            }
        }

        /// <summary>
        /// Defaults to 60 minutes. The setter does no range checking.
        /// </summary>
        private int _IncrementalIndexIntervalInMinutes = 60;
        public int IncrementalIndexIntervalInMinutes
        {
            get
            {
                return _IncrementalIndexIntervalInMinutes;
            }
            set
            {
                _IncrementalIndexIntervalInMinutes = value;
            }
        }

        /// <summary>
        /// Defaults to 1 day. The setter does no range checking.
        /// </summary>
        private int _FullIndexRepeatIntervalInDays = 1;
        public int FullIndexRepeatIntervalInDays
        {
            get
            {
                return _FullIndexRepeatIntervalInDays;
            }
            set
            {
                _FullIndexRepeatIntervalInDays = value;
            }
        }

        /// <summary>
        /// A null input yields the defaults. A start time that is missing or unparseable leaves the
        /// time and date unset, so their getters report the current time.
        /// </summary>
        public static IIndexingOptions ConvertFromServerIndexingOptions(ESRI.ArcGIS.Search.IIndexingOptions options)
        {
            if (options == null)
                return new IndexingOptions();
            else
            {
                IndexingOptions agsopts = new IndexingOptions();
                try
                {
                    agsopts.FullIndexRepeatIntervalInDays = options.FullIndexInterval;
                    agsopts.IncrementalIndexIntervalInMinutes = options.IncrementalIndexInterval;
                    DateTime st;
                    // One parsed value feeds both halves. The time keeps only hours, minutes and
                    // AM/PM, and the date keeps only the calendar day.
                    if (!String.IsNullOrEmpty(options.StartTime) && DateTime.TryParse(options.StartTime, culture, System.Globalization.DateTimeStyles.None, out st))
                    {
                        agsopts.RepeatIntervalStartTime = st.ToString(START_TIME_FORMAT, culture);
                        agsopts.RepeatIntervalStartDate = st.Date.ToString(START_DATE_FORMAT, culture);
                    }
                }
                catch { }
                return agsopts;
            }
        }

        /// <summary>
        /// A null input returns null. StartTime is set only when both strings parse. Since unset
        /// getters return the current time, StartTime usually ends up set.
        /// </summary>
        public static ESRI.ArcGIS.Search.IIndexingOptions ConvertToServerIndexingOptions(IIndexingOptions options)
        {
            if (options == null)
                return null;
            else
            {
                ESRI.ArcGIS.Search.IIndexingOptions agsopts = new ESRI.ArcGIS.Search.IndexingOptionsClass();
                try
                {
                    agsopts.FullIndexInterval = options.FullIndexRepeatIntervalInDays;
                    agsopts.IncrementalIndexInterval = options.IncrementalIndexIntervalInMinutes;
                    DateTime startdate, starttime;
                    if (DateTime.TryParse(options.RepeatIntervalStartDate, culture, System.Globalization.DateTimeStyles.None, out startdate) &&
                        DateTime.TryParse(options.RepeatIntervalStartTime, culture, System.Globalization.DateTimeStyles.None, out starttime))
                    {
                        // Takes the day from one value and the time of day from the other. For
                        // example, a start date plus "02:30 PM" gives that day at 14:30:00, which
                        // "s" writes as a yyyy-MM-ddTHH:mm:ss string with no conversion to UTC.
                        startdate = startdate.Date + starttime.TimeOfDay;
                        agsopts.StartTime = startdate.ToString(START_UTC_DATE_TIME_FORMAT, culture);
                    }
                }
                catch { }
                return agsopts;
            }
        }
    }
}
