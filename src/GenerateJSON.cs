/*
 * Serializes the events to JSON, re-indents the text and writes it to the target file from the
 * settings as UTF-8, replacing whatever the file held before.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace ZaldaTo
{
    public class GenerateJSON
    {
        public void Generate(myEvent[] events, Settings settings)
        {
            Console.WriteLine("Generating JSON...");

            var serializer = new JavaScriptSerializer();
            string messyOutput = serializer.Serialize(events);

            string prettyOutput = JSON_PrettyPrinter.Process(messyOutput);                      //made it pretty

            File.WriteAllText(settings.TargetFile, prettyOutput, Encoding.UTF8);

            Console.WriteLine("Done!");
        }
    }
}
