/*
 * Reads calendar.settings from the working directory line by line when constructed and fills four
 * properties from prefixed lines. Lines starting with # and lines with no known prefix are
 * skipped. A later line with the same prefix overwrites an earlier one. UpdateFrequency is used as
 * seconds and TimeSpan as days.
 */
using System;
using System.IO;

namespace ZaldaTo
{
    public class Settings
    {
        private int    _updateFrequency;
        public  int  UpdateFrequency    { get => _updateFrequency;  set => _updateFrequency = value; }

        private string _url;
        public  string  Url             { get => _url;              set => _url =              value; }

        private int    _timeSpan;
        public  int  TimeSpan           { get => _timeSpan;         set => _timeSpan =         value; }

        private string _targetFile;
        public  string  TargetFile      { get => _targetFile;       set => _targetFile =       value; }

        public Settings()
        {
            try
            {
                Console.WriteLine("Loading settings...");
                string input;
                using StreamReader file = new StreamReader("calendar.settings");        //closed on a bad number too

                while ((input = file.ReadLine()) != null)
                {
                    // Prefixes are matched case-sensitively at the very start of the line, and the
                    // rest of the line is kept as is, so a space after the colon stays in Url or
                    // TargetFile. int.Parse does accept surrounding whitespace.
                    if (input.StartsWith("#"))
                        continue;
                    else if (input.StartsWith("url:"))
                        Url = input.Substring(4, input.Length - 4);
                    else if (input.StartsWith("update-frequency:"))
                        UpdateFrequency = int.Parse(input.Substring(17, input.Length - 17));
                    else if(input.StartsWith("time-span:"))
                        TimeSpan = int.Parse(input.Substring(10, input.Length - 10));
                    else if(input.StartsWith("target-file:"))
                        TargetFile = input.Substring(12, input.Length - 12);
                }
            }
            catch (Exception e)
            {
                // Properties read before the failure keep their values, and the rest stay null or
                // 0. A missing file leaves all of them unset.
                Console.WriteLine("The settings file could not be read:");
                Console.WriteLine(e.Message);
            }
        }
    }
}
