/*
 * Splits text into lines on any common line break, and reads a file's length with a fallback value
 * returned when the read throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BrutalLegendModManager.Utilities
{
    public static class StringHelpers
    {
        /// <summary>
        /// "\r\n" is listed first so a Windows break splits once; "a\r\nb" gives ["a","b"], not an
        /// empty line between \r and \n, while "a\n" gives ["a",""].
        /// </summary>
        private static readonly string[] lineBreaks = new[] { "\r\n", "\n", "\r" };

        public static List<string> SplitToLines(string text)
        {
            return Ensure.ArgNotNull(text, nameof(text)).Split(lineBreaks, StringSplitOptions.None).ToList();
        }
    }

    public static class FileInfoHelpers
    {
        public static long GetLengthOrFallback(this FileInfo file, long fallback)
        {
            try
            {
                return Ensure.ArgNotNull(file, nameof(file)).Length;
            }
            catch (Exception)
            {
                return fallback;
            }
        }
    }
}
