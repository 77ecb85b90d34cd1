using System;

namespace BrutalLegendModManager.Utilities
{
    /// <summary>
    /// Argument checks that hand the value back, so they can be used inside assignments.
    /// </summary>
    public static class Ensure
    {
        public static T ArgNotNull<T>(this T value, string argName) where T : class
        {
            return value ?? throw new ArgumentNullException(argName);
        }

        public static string ArgNotBlank(this string value, string argName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"The argument '{argName}' is blank.", argName);
            }
            return value;
        }
    }
}
