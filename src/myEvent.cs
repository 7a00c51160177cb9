/*
 * Holds one calendar occurrence for JSON output. The serializer writes its public fields and
 * properties, including the date parts derived from time.
 */
using System;

namespace ZaldaTo
{
    public class myEvent : IComparable<myEvent>
    {
        public string title;
        private string _summary;
        public string summary
        {
            get { if (_summary == null) return "";
                  else return _summary; }
            set { _summary = value; }
        }

        public DateTime time;

        public int Year => time.Year;
        public int Month => time.Month;
        public int Date => time.Day;
        /// <summary>
        /// Day is the weekday number, with 0 for Sunday through 6 for Saturday, while Date is the
        /// day of the month.
        /// </summary>
        public int Day => (int)time.DayOfWeek;
        public int Hour => time.Hour;
        public int Minute => time.Minute;

        public int CompareTo(myEvent other)
        {
            return time.CompareTo(other.time);
        }
    }
}
