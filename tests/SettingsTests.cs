/*
 * Loads settings from a calendar.settings file in a temp folder and checks the values read, as
 * well as the defaults when the file is missing. The settings object reads from the working
 * folder, so each load switches to the temp folder first.
 */
using System;
using System.IO;
using Xunit;

namespace ZaldaTo
{
    public class SettingsTests
    {
        static Settings LoadIn(string folder)
        {
            // The working folder is restored in finally, so a failed load leaves later tests where
            // they began.
            string before = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(folder);
            try
            {
                return new Settings();
            }
            finally
            {
                Directory.SetCurrentDirectory(before);
            }
        }

        [Fact]
        public void SettingsReadTheFourKeysAndARepeatedKeysLastValue()
        {
            string folder = ProgramTests.TempFolder();
            // The comment line and the unknown name key are passed over, and url appears twice, so
            // only its second value should survive.
            File.WriteAllText(Path.Combine(folder, "calendar.settings"),
                "# the feed\nurl:http://first\nname:unknown\nupdate-frequency:60\ntime-span:7\ntarget-file:out.json\nurl:http://second\n");

            Settings settings = LoadIn(folder);

            Assert.Equal("http://second", settings.Url);
            Assert.Equal(60, settings.UpdateFrequency);
            Assert.Equal(7, settings.TimeSpan);
            Assert.Equal("out.json", settings.TargetFile);
        }

        [Fact]
        public void AMissingSettingsFileIsReportedAndLeavesTheDefaults()
        {
            var output = new StringWriter();
            TextWriter before = Console.Out;
            // Console output is captured to check the message and restored even if loading throws.
            Console.SetOut(output);
            Settings settings;
            try
            {
                settings = LoadIn(ProgramTests.TempFolder());
            }
            finally
            {
                Console.SetOut(before);
            }

            Assert.Contains("The settings file could not be read:", output.ToString());
            Assert.Null(settings.Url);
            Assert.Null(settings.TargetFile);
            Assert.Equal(0, settings.UpdateFrequency);
            Assert.Equal(0, settings.TimeSpan);
        }
    }
}
