/*
 * Re-indents compact JSON in a single pass over its characters. It tracks whether it is inside a
 * string, so commas, brackets and colons inside string values are copied unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace ZaldaTo
{
    class JSON_PrettyPrinter
    {
        public static string Process(string inputText)
        {
            // After a backslash the next character is skipped, so an escaped quote does not toggle
            // inQuotes.
            bool escaped = false;
            bool inQuotes = false;
            int col = 0;
            int indentLevel = 0;
            Stack<int> indentLevelStack = new Stack<int>();
            int tabSize = 8;
            StringBuilder outputTextBuilder = new StringBuilder();
            foreach (char c in inputText)
            {
                outputTextBuilder.Append(c);
                col++;
                if (escaped)
                {
                    escaped = false;
                }
                else if (c == '\\')
                {
                    escaped = true;
                }
                else if (c == '"')
                {
                    inQuotes = !inQuotes;
                }
                else if (!inQuotes)
                {
                    if (c == ',')
                    {
                        outputTextBuilder.Append("\r\n");
                        col = 0;
                        for (int i = 0; i < indentLevel; i++)
                        {
                            outputTextBuilder.Append(' ');
                            col++;
                        }
                    }
                    else if (c == '[' || c == '{')
                    {
                        indentLevelStack.Push(indentLevel);
                        // Items in a bracket line up one column after it, and the outer level is
                        // pushed so the closing bracket restores it. For example, '{' at the start
                        // gives col 1, so each item after a comma starts one space in.
                        indentLevel = col;
                    }
                    else if (c == ']' || c == '}')
                    {
                        indentLevel = indentLevelStack.Pop();
                    }
                    else if (c == ':')
                    {
                        // Pads to the next multiple of tabSize so values line up. A colon ending
                        // at column 11 gets 5 spaces to reach 16, and one ending at 8 gets none.
                        while (col % tabSize != 0)
                        {
                            outputTextBuilder.Append(' ');
                            col++;
                        }
                    }
                }
            }

            return outputTextBuilder.ToString();
        }
    }
}
