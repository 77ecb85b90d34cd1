/*
 * Reads typed values out of Newtonsoft JSON objects by key. Every typed getter funnels into
 * Get<T>, which uses option flags to decide whether a missing key or a JSON null is an error or
 * yields a default. The wrappers differ only in the flags they pass and in their generic
 * constraints. GetNonBlankString adds a whitespace check on top of the non-null path, and
 * ConvertAll and ConvertAllObjects map each property of an object through a caller's converter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BrutalLegendModManager.Utilities
{
    /// <summary>
    /// Provides a number of helper extension methods for the Newtonsoft JSON.Net library.
    /// </summary>
    public static class JObjectHelpers
    {
        #region Get* from JObject

        public static T Get<T>(this JObject obj, string key, GetJObjectOptions options)
        {
            Ensure.ArgNotNull(obj, nameof(obj));
            Ensure.ArgNotNull(key, nameof(key));

            // The indexer gives a C# null when the property is absent, which differs from a
            // present property holding JSON null, so the two cases are checked separately below.
            var token = obj[key];
            if (token == null)
            {
                if ((options & GetJObjectOptions.AllowMissing) != GetJObjectOptions.AllowMissing)
                {
                    throw new KeyNotFoundException($"The key '{key}' was not found in the json object.");
                }

                // With AllowMissing an absent key gives default(T), which is null for reference
                // types and Nullable<T>.
                return default(T);
            }

            // A present JSON null reaches ToObject only when AllowNull is set.
            if ((token.Type == JTokenType.Null) && ((options & GetJObjectOptions.AllowNull) != GetJObjectOptions.AllowNull))
            {
                throw new ArgumentException($"The key '{key}' in the json object is null.");
            }

            return token.ToObject<T>();
        }

        public static T GetNonNull<T>(this JObject obj, string key)
        {
            return obj.Get<T>(key, GetJObjectOptions.Default);
        }

        public static T GetIfFound<T>(this JObject obj, string key) where T : class
        {
            return obj.Get<T>(key, GetJObjectOptions.AllowMissing | GetJObjectOptions.AllowNull);
        }

        public static T GetAllowNull<T>(this JObject obj, string key) where T : class
        {
            return obj.Get<T>(key, GetJObjectOptions.AllowNull);
        }

        public static T? GetNullable<T>(this JObject obj, string key) where T : struct
        {
            // Asking for T? lets a JSON null come back as null instead of a struct value.
            return obj.Get<T?>(key, GetJObjectOptions.AllowNull);
        }

        public static T? GetNullableIfFound<T>(this JObject obj, string key) where T : struct
        {
            return obj.Get<T?>(key, GetJObjectOptions.AllowMissing | GetJObjectOptions.AllowNull);
        }

        public static JObject GetJObject(this JObject parent, string key)
        {
            return parent.GetNonNull<JObject>(key);
        }

        public static JArray GetJArray(this JObject parent, string key)
        {
            return parent.GetNonNull<JArray>(key);
        }

        public static Int64 GetInt64(this JObject obj, string key)
        {
            return obj.GetNonNull<Int64>(key);
        }

        public static string GetStringIfFound(this JObject obj, string key)
        {
            return obj.GetIfFound<string>(key);
        }

        public static string GetStringAllowNull(this JObject obj, string key)
        {
            return obj.GetAllowNull<string>(key);
        }

        public static string GetNonNullString(this JObject obj, string key)
        {
            return obj.GetNonNull<string>(key);
        }

        public static string GetNonBlankString(this JObject obj, string key)
        {
            string value = obj.GetNonNull<string>(key);
            // Blank means null, empty or whitespace only, so a value of "   " throws here even
            // though it is present.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException($"The key '{key}' in the json object is blank.");
            }
            return value;
        }

        #endregion Get* from JObject

        public static IEnumerable<T> ConvertAll<T>(this JObject obj, Func<string, JToken, T> converter)
        {
            Ensure.ArgNotNull(obj, nameof(obj));
            Ensure.ArgNotNull(converter, nameof(converter));

            // Select is deferred, so the converter runs only when the result is enumerated, runs
            // again on each enumeration, and sees the properties as they are at that time.
            return obj.Properties().Select(x => converter(x.Name, x.Value));
        }

        public static IEnumerable<T> ConvertAllObjects<T>(this JObject obj, Func<string, JObject, T> converter)
        {
            // The null checks on obj and converter run inside ConvertAll, and the converter
            // receives each property value after AsJObject.
            return obj.ConvertAll((string name, JToken token) => converter(name, token.AsJObject()));
        }
    }
}
