using System;
using Newtonsoft.Json.Linq;

namespace BrutalLegendModManager.Utilities
{
    [Flags]
    public enum GetJObjectOptions
    {
        Default = 0,
        AllowMissing = 1,
        AllowNull = 2,
    }

    public static class JTokenHelpers
    {
        public static JObject AsJObject(this JToken token)
        {
            return token as JObject ?? throw new ArgumentException($"The json value is {(token == null ? "missing" : "of type " + token.Type)}, not an object.");
        }

        public static string AsNonBlankString(this JToken token)
        {
            if (token?.Type != JTokenType.String)
            {
                throw new ArgumentException($"The json value is {(token == null ? "missing" : "of type " + token.Type)}, not a string.");
            }
            var value = (string)token;
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("The json string is blank.");
            }
            return value;
        }
    }
}
