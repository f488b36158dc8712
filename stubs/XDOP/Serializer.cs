// Stands in for the device library (XDOP), which is not in this repository: the device link's line format.
//
// Each line is ASCII text ending in "\n": a word, then its arguments, separated by single spaces;
// a text argument is the rest of the line. Numbers use the invariant culture.
// Requests (library to device), each answered by one line "OK [value]" or "ERR <text>":
//   INFO -> OK <deviceType>;<serial>;<firmware>, MASK <mask>, CONTROL <message>, FAILSAFE,
//   SPEED <speed> <acceleration>, ELEVATION <elevation>.
// Events (device to library), at any time, where the event mask has '1' at their position:
//   EVENT CONTROL <byte> (0), EVENT SPEED <value> (1), EVENT ELEVATION <value> (2).
using System;
using System.Globalization;

namespace XDOP.Core.Serializer
{
    /// <summary>
    /// Writes and reads the lines of the device link.
    /// </summary>
    public static class LineSerializer
    {
        /// <summary>
        /// Joins a word and its arguments into a line, numbers in the invariant culture.
        /// </summary>
        public static string Write(string word, params object[] args)
        {
            string line = word;
            foreach (object arg in args)
            {
                line += " " + Convert.ToString(arg, CultureInfo.InvariantCulture);
            }
            return line;
        }

        /// <summary>
        /// Splits a line into at most <paramref name="parts"/> pieces; the last one holds the rest of the line.
        /// </summary>
        public static string[] Read(string line, int parts)
        {
            return line.Split(new[] { ' ' }, parts);
        }

        /// <summary>
        /// Reads a number written in the invariant culture.
        /// </summary>
        public static double ReadNumber(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
