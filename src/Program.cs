/*
 * Runs a console loop that refreshes the JSON file from the calendar, both on a timer and on
 * demand. Settings are loaded once at start and shared by every run. Each run parses the
 * occurrences, sorts them by time, drops those before today and writes the result. Run is
 * synchronized, so timer and console runs never overlap, and a failing run only prints its
 * message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ZaldaTo
{
    class Program
    {
        static System.Threading.Timer Timer;                                                        //kept referenced so it is not collected

        static void Main(string[] args)
        {
            Console.WriteLine("Write \"exit\" to quit and \"help\" for help");
            Console.WriteLine("\n----------\n");

            Settings settings = new Settings();

            // Due time zero runs the first update immediately; an update frequency of 0 means it
            // runs only once.
            Timer = new System.Threading.Timer(e => Run(settings), null,
                TimeSpan.Zero, TimeSpan.FromSeconds(settings.UpdateFrequency));                     //run with timer

            // Commands are matched exactly, so any other input, including a different case or
            // extra spaces, is ignored.
            while(true)
            {
                string input = Console.ReadLine();
                switch (input)
                {
                    case "exit":
                        Environment.Exit(0);
                        break;
                    case "help":
                        Console.WriteLine("help: help message");
                        Console.WriteLine("exit: quit application");
                        Console.WriteLine("update: run a update sequense");
                        Console.WriteLine("restart: restarts the application");
                        Console.WriteLine("\n----------\n");
                        break;
                    case "update":
                        // Runs on the console thread, after any timer-triggered run that is under way.
                        Run(settings);
                        break;
                    case "restart":
                        // Starts a new instance of the same executable before exiting this one,
                        // and the new process reads the settings file again.
                        Process.Start(Application.ExecutablePath);
                        Environment.Exit(0);
                        break;
                }
            }
        }

        /// <summary>
        /// Locks on the Program type, so a second caller blocks until the current run returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]                                                //one update at a time
        public static void Run(Settings settings)
        {
            Console.WriteLine("New update started");

            try
            {
                ParserIcal parser = new ParserIcal();                                               //creates a parser
                myEvent[] events = parser.Parse(settings);                                          //punch in the settings

                // Sorting comes before filtering, and the filter keeps the order, so the output is
                // in ascending time.
                events = SortEvents(events);
                events = GetRelevante(events);

                GenerateJSON gen = new GenerateJSON();                                              //creates a generator
                gen.Generate(events, settings);                                                     //punch in the settings

                Console.WriteLine("All done!");
            }
            catch (Exception e)                                                                     //the next update tries again
            {
                // If the failure happens before Generate writes, the previous target file is left
                // unchanged.
                Console.WriteLine("The update failed:");
                Console.WriteLine(e.Message);
            }
            Console.WriteLine("\n---------- \n");
        }

        public static myEvent[] SortEvents(myEvent[] events)
        {
            Console.WriteLine("Sorting events...");

            List<myEvent> list = events.ToList();

            // Orders by start time through myEvent.CompareTo. List.Sort is not stable, so events
            // with equal times may come out in either order.
            list.Sort((a, b) => a.CompareTo(b));

            Console.WriteLine("Done!");

            return list.ToArray();
        }

        public static myEvent[] GetRelevante(myEvent[] events)
        {
            Console.WriteLine("Insuring that no entries are old...");

            List<myEvent> list = new List<myEvent>();

            // Keeps events starting at or after midnight today, so an earlier event today is still
            // kept. For example, at 15:00 a 09:00 event today passes.
            foreach (myEvent e in events)
                if (e.time >= DateTime.Today)
                    list.Add(e);

            Console.WriteLine("Done!");

            return list.ToArray();
        }
    }
}
