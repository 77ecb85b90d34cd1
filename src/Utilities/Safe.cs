/*
 * Wraps operations that may throw so that callers get a usable result instead. Message formatting
 * falls back to a plain listing of the template and its arguments, and the action runner hands
 * back any exception rather than letting it propagate. A shared strict UTF-8 encoding is also kept
 * here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BrutalLegendModManager.Utilities
{
    public static class Safe
    {
        public static string Format(string format, params object[] args)
        {
            // A null provider makes string.Format use the current culture.
            return Format(null, format, args);
        }

        public static string FormatInv(string format, params object[] args)
        {
            return Format(CultureInfo.InvariantCulture, format, args);
        }

        public static string Format(IFormatProvider provider, string format, params object[] args)
        {
            Func<string, string> QuotedOrNull = (value) => (value == null) ? "(null)" : "\"" + value + "\"";

            try
            {
                return string.Format(provider, format, args);
            }
            catch
            {
                try
                {
                    // This path runs when the template and arguments don't match. For example, "Hi
                    // {1}" with args ["a"] yields [Formatted message: "Hi {1}", Argument #1: "a"],
                    // where null values print as (null) and arguments are numbered from 1.
                    var tokens = new List<string>(1 + (args?.Length ?? 0))
                    {
                        string.Format("Formatted message: {0}", QuotedOrNull(format)),
                    };

                    if (args != null)
                    {
                        for (int i = 0; i < args.Length; ++i)
                        {
                            tokens.Add(string.Format("Argument #{0}: {1}", (i + 1).ToString(CultureInfo.InvariantCulture), QuotedOrNull(args[i]?.ToString())));
                        }
                    }

                    return "[" + string.Join(", ", tokens) + "]";
                }
                catch
                {
                    // If even the listing fails, for example when an argument's ToString throws,
                    // the raw template is returned.
                    return format;
                }
            }
        }

        public static Exception TryAction(Action action)
        {
            Ensure.ArgNotNull(action, nameof(action));

            try
            {
                action();
                // Null signals success, and any thrown exception is returned instead of rethrown.
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        // A UTF-8 encoding that throws an exception instead of inserting a question mark when encoding fails.
        public static System.Text.UTF8Encoding UTF8 { get; } = new System.Text.UTF8Encoding(false, true);
    }
}
