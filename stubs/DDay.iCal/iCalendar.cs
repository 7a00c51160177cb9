// Stands in for the DDay.iCal library, which no registry here serves: it downloads an iCalendar
// feed, reads its VEVENTs and expands them into occurrences (RRULE with FREQ DAILY, WEEKLY, MONTHLY
// or YEARLY, INTERVAL, COUNT and UNTIL), with only the members that ZaldaTo calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DDay.iCal
{
    public class iCalendar
    {
        public List<Event> Events = new List<Event>();

        /// <summary>
        /// Downloads the feed (http:// or file://) and returns one calendar per VCALENDAR block.
        /// </summary>
        public static List<iCalendar> LoadFromUri(Uri uri)
        {
            string text;
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                text = client.DownloadString(uri);

            var calendars = new List<iCalendar>();
            var open = new Stack<string>();                                         //components now open
            // A line break followed by a space or tab folds a long line.
            foreach (string line in Regex.Replace(text, @"\r?\n[ \t]", "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');                                      //parameters go before it
                string[] head = line.Substring(0, colon).Split(';');
                string name = head[0].ToUpperInvariant();
                string value = line.Substring(colon + 1);

                if (name == "BEGIN")
                {
                    open.Push(value.ToUpperInvariant());
                    if (open.Peek() == "VCALENDAR")
                        calendars.Add(new iCalendar());
                    else if (open.Peek() == "VEVENT")
                        calendars.Last().Events.Add(new Event());
                }
                else if (name == "END")
                    open.Pop();
                else if (open.Peek() == "VEVENT")                                  //an alarm's lines stay with the alarm
                    calendars.Last().Events.Last().Set(name, head, value);
            }
            return calendars;
        }

        /// <summary>
        /// Every event's occurrences that start, in local time, from 'from' up to 'to'.
        /// </summary>
        public List<Occurrence> GetOccurrences(DateTime from, DateTime to)
        {
            var occurrences = new List<Occurrence>();
            foreach (Event e in Events)
                foreach (DateTime start in e.Starts(to))
                    if (start >= from)
                        occurrences.Add(new Occurrence { Source = e, Period = new Period { StartTime = new iCalDateTime { Local = start } } });
            return occurrences;
        }
    }

    public class Event
    {
        public string Summary;
        public string Description;

        private string _start;
        private TimeZoneInfo _zone;                                                 //null: floating time or a date
        private string _rule;

        internal void Set(string name, string[] head, string value)
        {
            if (name == "SUMMARY")
                Summary = Unescape(value);
            else if (name == "DESCRIPTION")
                Description = Unescape(value);
            else if (name == "RRULE")
                _rule = value;
            else if (name == "DTSTART")
            {
                _start = value;
                string tzid = head.FirstOrDefault(p => p.StartsWith("TZID=", StringComparison.OrdinalIgnoreCase));
                _zone = value.EndsWith("Z") ? TimeZoneInfo.Utc
                      : tzid != null ? TimeZoneInfo.FindSystemTimeZoneById(tzid.Substring(5).Trim('"'))
                      : null;
            }
        }

        /// <summary>
        /// The local start times before 'to', the first one and those that the rule repeats.
        /// </summary>
        internal IEnumerable<DateTime> Starts(DateTime to)
        {
            DateTime start = Parse(_start);
            var rule = (_rule ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=')).ToDictionary(p => p[0].ToUpperInvariant(), p => p[1]);
            string freq = rule.ContainsKey("FREQ") ? rule["FREQ"].ToUpperInvariant() : "";
            int interval = rule.ContainsKey("INTERVAL") ? int.Parse(rule["INTERVAL"]) : 1;
            int count = rule.ContainsKey("COUNT") ? int.Parse(rule["COUNT"]) : int.MaxValue;
            DateTime until = DateTime.MaxValue;
            if (rule.ContainsKey("UNTIL"))
                until = ToLocal(Parse(rule["UNTIL"]), rule["UNTIL"].EndsWith("Z") ? TimeZoneInfo.Utc : _zone);

            for (int n = 0, found = 0; found < count; n += interval)
            {
                DateTime next = freq == "DAILY" ? start.AddDays(n)
                              : freq == "WEEKLY" ? start.AddDays(7 * n)
                              : freq == "MONTHLY" ? start.AddMonths(n)
                              : freq == "YEARLY" ? start.AddYears(n)
                              : start;
                if (n > 0 && next == start)                                         //no rule: the first start alone
                    yield break;
                if ((freq == "MONTHLY" || freq == "YEARLY") && next.Day != start.Day) //a month without that day is skipped
                    continue;
                DateTime local = ToLocal(next, _zone);
                if (local >= to || local > until)
                    yield break;
                found++;
                yield return local;
            }
        }

        private static DateTime Parse(string value)
        {
            return DateTime.ParseExact(value.TrimEnd('Z'), value.Length > 8 ? "yyyyMMdd'T'HHmmss" : "yyyyMMdd",
                CultureInfo.InvariantCulture);
        }

        private static DateTime ToLocal(DateTime time, TimeZoneInfo zone)
        {
            return zone == null ? time : TimeZoneInfo.ConvertTime(time, zone, TimeZoneInfo.Local);
        }

        /// <summary>
        /// Undoes the text escapes: \n and \N for a line break, \, \; and \\ for the character.
        /// </summary>
        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value.ToUpperInvariant() == "N" ? "\n" : m.Groups[1].Value);
        }
    }

    public class Occurrence
    {
        public Event Source;
        public Period Period;
    }

    public class Period
    {
        public iCalDateTime StartTime;
    }

    public class iCalDateTime
    {
        public DateTime Local;
    }
}
