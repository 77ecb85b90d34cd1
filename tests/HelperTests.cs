/*
 * Tests three helpers: Exception.BestMessage, the JObject.Get extension with its
 * GetJObjectOptions, and Safe.Format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrutalLegendModManager.Utilities;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BrutalLegendModManager.Tests
{
    public class HelperTests
    {
        [Fact]
        public void BestMessage_JoinsDistinctInnerMessages()
        {
            Assert.Equal("Alone", new Exception("Alone").BestMessage());
            Assert.Equal("Load failed -- File missing", new Exception("Load failed", new Exception("File missing")).BestMessage());
            // The inner message is dropped when the outer one already contains it. In the next
            // case, the repeated "B" appears only once.
            Assert.Equal("Problem: File missing", new Exception("Problem: File missing", new Exception("File missing")).BestMessage());
            Assert.Equal("A -- B -- C", new Exception("A", new Exception("B", new Exception("C", new Exception("B")))).BestMessage());
        }

        [Fact]
        public void BestMessage_IncludesAggregateInners()
        {
            var agg = new AggregateException("Top", new Exception("X", new Exception("Y")), new Exception("Z", new Exception("W")));
            var parts = agg.BestMessage().Split(" -- ");
            Assert.Equal(agg.Message, parts[0]);
            // The aggregate's own Message comes first, followed only by the innermost messages W
            // and Y; the middle X and Z do not appear. Their order is not fixed, so they are
            // sorted before comparing.
            Assert.Equal(new[] { "W", "Y" }, parts.Skip(1).OrderBy(x => x));
        }

        [Theory]
        [InlineData("{}", GetJObjectOptions.Default, typeof(KeyNotFoundException), null)]
        [InlineData("{}", GetJObjectOptions.AllowNull, typeof(KeyNotFoundException), null)]
        [InlineData("{}", GetJObjectOptions.AllowMissing, null, null)]
        [InlineData("{'k':null}", GetJObjectOptions.Default, typeof(ArgumentException), null)]
        [InlineData("{'k':null}", GetJObjectOptions.AllowMissing, typeof(ArgumentException), null)]
        [InlineData("{'k':null}", GetJObjectOptions.AllowNull, null, null)]
        [InlineData("{'k':'v'}", GetJObjectOptions.Default, null, "v")]
        public void JObjectGet_MissingAndNullFollowOptions(string json, GetJObjectOptions options, Type error, string expected)
        {
            var j = JObject.Parse(json);
            // A missing key throws KeyNotFoundException unless AllowMissing is set, and a null
            // value throws ArgumentException unless AllowNull is set; each option covers only its
            // own case.
            if (error != null) { Assert.IsType(error, Record.Exception(() => j.Get<string>("k", options))); }
            else { Assert.Equal(expected, j.Get<string>("k", options)); }
            // With AllowMissing on an empty object, a value type comes back as its default, 0.
            if (error == null && json == "{}") { Assert.Equal(0L, j.Get<long>("k", options)); }
        }

        [Fact]
        public void SafeFormat_BadFormatFallsBackToListing()
        {
            Assert.Equal("a-2", Safe.Format("{0}-{1}", "a", 2));
            // An index with no matching argument does not throw. Instead the result lists the
            // format and each argument numbered from 1, with null shown as (null).
            Assert.Equal("[Formatted message: \"{1}\", Argument #1: \"x\"]", Safe.Format("{1}", "x"));
            Assert.Equal("[Formatted message: \"{0} {2}\", Argument #1: (null), Argument #2: \"7\"]", Safe.Format("{0} {2}", null, 7));
        }
    }
}
