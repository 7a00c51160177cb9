using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]                   //Settings reads the working folder

namespace ZaldaTo
{
    public class ProgramTests
    {
        internal static string TempFolder()
        {
            // A GUID name gives each call its own empty folder, so the feed, settings and output
            // files of different tests never meet.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        /// <summary>
        /// Writes a feed of floating-time events at 08:00, days after today, and returns its file:// URI.
        /// </summary>
        static string WriteFeed(string folder, params string[] events)
        {
            string feed = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\n";
            // Arguments come in triples of summary, day offset from today and extra property
            // lines; "Weekly", "1", "RRULE:FREQ=WEEKLY\r\n" gives an event at 08:00 tomorrow that
            // repeats weekly. Extra lines need their own trailing CRLF because END:VEVENT follows
            // them directly.
            for (int i = 0; i < events.Length; i += 3)
                feed += "BEGIN:VEVENT\r\nSUMMARY:" + events[i] + "\r\nDTSTART:"
                    + DateTime.Today.AddDays(int.Parse(events[i + 1])).AddHours(8).ToString("yyyyMMdd'T'HHmmss")
                    + "\r\n" + events[i + 2] + "END:VEVENT\r\n";
            string path = Path.Combine(folder, "feed.ics");
            File.WriteAllText(path, feed + "END:VCALENDAR\r\n");
            return new Uri(path).AbsoluteUri;
        }

        static List<Dictionary<string, object>> ReadJson(string path)
        {
            // Whole numbers come back boxed as int, which the Equal checks against 13 and 0 rely
            // on.
            return new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(path));
        }

        [Fact]
        public void RunWritesTheComingEntriesInTimeOrder()
        {
            string folder = TempFolder();
            // With a 30-day span, Old (yesterday), Far (day 40) and the weekly repeat on day 36
            // fall outside. The rest sort as Weekly day 1, First day 2, Second day 3, then Weekly
            // on days 8, 15, 22 and 29, giving the seven expected titles.
            var settings = new Settings
            {
                Url = WriteFeed(folder, "Old", "-1", "", "Second", "3", "", "First", "2", "",
                    "Weekly", "1", "RRULE:FREQ=WEEKLY\r\n", "Far", "40", ""),
                TimeSpan = 30,
                TargetFile = Path.Combine(folder, "out.json"),
            };

            Program.Run(settings);

            Assert.Equal(new[] { "Weekly", "First", "Second", "Weekly", "Weekly", "Weekly", "Weekly" },
                ReadJson(settings.TargetFile).Select(e => e["title"]));
            // The pretty-printed layout puts a string value, a comma, a CRLF and a two-space
            // indent before the time key.
            Assert.Contains("\",\r\n  \"time\":", File.ReadAllText(settings.TargetFile));

            settings.Url = new Uri(Path.Combine(folder, "missing.ics")).AbsoluteUri;
            Program.Run(settings);                                                      //a failed update throws nothing and keeps the file
            Assert.Equal(7, ReadJson(settings.TargetFile).Count);
        }

        [Fact]
        public void TheProgramUpdatesTakesCommandsRestartsAndExits()
        {
            string folder = TempFolder();
            // An update frequency of 0 and a relative target file, resolved against the working
            // folder set below.
            File.WriteAllText(Path.Combine(folder, "calendar.settings"), "url:" + WriteFeed(folder, "Next", "1", "")
                + "\nupdate-frequency:0\ntime-span:30\ntarget-file:out.json\n");
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(Program).Assembly.CodeBase).LocalPath + "\"")  //not the shadow copy
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };

            using (var process = Process.Start(start))
            {
                var lines = new BlockingCollection<string>();
                // Output is drained on its own thread into a blocking queue, so readUntil can wait
                // with a timeout instead of blocking on ReadLine for good.
                var reader = new Thread(() =>
                {
                    string line;
                    while ((line = process.StandardOutput.ReadLine()) != null)
                        lines.Add(line);
                    lines.CompleteAdding();
                }) { IsBackground = true };
                reader.Start();
                // Takes lines until one starts with the text, waiting up to 30 seconds for each
                // line; a timeout or a closed stream fails the test.
                Action<string> readUntil = text =>
                {
                    string line;
                    do
                        if (!lines.TryTake(out line, 30000))
                        {
                            if (!process.HasExited)
                                process.Kill();                                         //leaves no copy waiting
                            Assert.Fail("no \"" + text + "\" in time");
                        }
                    while (!line.StartsWith(text));
                };

                readUntil("All done!");                                                 //the timer's first run
                process.StandardInput.WriteLine("help");
                // Both commands go in before any wait, so the help text must appear first and the
                // update's own "All done!" after it.
                process.StandardInput.WriteLine("update");
                readUntil("restart: restarts the application");
                readUntil("All done!");
                process.StandardInput.WriteLine("restart");
                readUntil("Write \"exit\" to quit");                                    //the fresh copy's banner
                process.StandardInput.WriteLine("exit");

                // The reader ends only when standard output closes, so joining it checks that
                // nothing is still writing after exit.
                Assert.True(reader.Join(30000), "the fresh copy did not exit");
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
                Assert.Equal("Next", ReadJson(Path.Combine(folder, "out.json")).Single()["title"]);
            }
        }

        [Fact]
        public void SortEventsOrdersByTimeAndGetRelevanteKeepsOnlyWhatStartsFromMidnight()
        {
            // Midnight today is kept and yesterday dropped, so the cut includes midnight itself,
            // and the result comes out in time order although the input is not.
            var events = new[]
            {
                new myEvent { title = "tomorrow", time = DateTime.Today.AddDays(1) },
                new myEvent { title = "midnight", time = DateTime.Today },
                new myEvent { title = "later today", time = DateTime.Today.AddMinutes(1) },
                new myEvent { title = "yesterday", time = DateTime.Today.AddDays(-1) },
            };

            Assert.Equal(new[] { "midnight", "later today", "tomorrow" },
                Program.GetRelevante(Program.SortEvents(events)).Select(e => e.title));
        }

        [Fact]
        public void GeneratedJsonHasAnEmptySummaryForNoDescriptionAndTheWeekdayAsDay()
        {
            var settings = new Settings { TargetFile = Path.Combine(TempFolder(), "out.json") };

            new GenerateJSON().Generate(new[] { new myEvent { title = "t", time = new DateTime(2026, 12, 13, 9, 30, 0) } }, settings);

            var entry = ReadJson(settings.TargetFile).Single();
            Assert.Equal("", entry["summary"]);
            Assert.Equal(13, entry["Date"]);
            // Date is the day of the month and Day the weekday number as DayOfWeek counts it, with
            // Sunday as 0.
            Assert.Equal(0, entry["Day"]);                                              //a Sunday
        }

        [Fact]
        public void PrettyPrinterBreaksAfterCommasOutsideStringsAndAlignsValues()
        {
            // The comma after the escaped quote is inside a string and stays on its line. Each
            // other comma breaks the line, and the next item is indented to the column just past
            // its open bracket or brace.
            Assert.Equal("{\"a\":   \"x\\\",y\",\r\n \"b\":   [1,\r\n         [2,\r\n          3]]}",
                JSON_PrettyPrinter.Process("{\"a\":\"x\\\",y\",\"b\":[1,[2,3]]}"));
        }
    }
}
