using System;
using System.Collections.Generic;
using DDay.iCal;

namespace ZaldaTo
{
    class ParserIcal
    {
        public myEvent[] Parse(Settings settings)
        {
            Console.WriteLine("Downloading...");

            // Network or parse failures throw here and are not caught in this class.
            var ical = iCalendar.LoadFromUri(new Uri(settings.Url));              //download

            Console.WriteLine("Download complete!");
            // Only the first calendar in the feed is read; an empty feed makes this index throw.
            Console.WriteLine(ical[0].Events.Count + " entries found");            //show count

            //show timespan
            Console.WriteLine("Getting events for the next {0} days...",
                settings.TimeSpan);

            // Recurring events are expanded into separate occurrences within the window, so one
            // event can yield several entries.
            var occurrences =
                ical[0].GetOccurrences(DateTime.Today,
                DateTime.Today.AddDays(settings.TimeSpan));                         //creates an list of occurrences from today to today + timespan

            List<myEvent> parsedEvents = new List<myEvent>();                       //create list of occurrences

            foreach (var o in occurrences)
            {
                myEvent parsedItem = new myEvent();

                // Occurrences of other sources, such as tasks and journals, are skipped.
                var evt = o.Source as Event;
                if (evt == null)
                    continue;

                // Start time is converted to local time, which the later comparison with
                // DateTime.Today relies on.
                parsedItem.time = o.Period.StartTime.Local;                         //parses properties
                parsedItem.title = evt.Summary;
                parsedItem.summary = evt.Description;

                parsedEvents.Add(parsedItem);                                       //adds to the list
            }

            Console.WriteLine("Done!");

            return parsedEvents.ToArray();                                          //return it
        }
    }
}
