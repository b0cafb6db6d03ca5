/*
 * Turns the query part of an absolute URI into a key/value dictionary, with a string overload that
 * first builds a Uri and then calls the Uri version.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SetupCompanion.Core.Extensions
{
    public static class HttpExtensions
    {
        public static Dictionary<string, string> ParseQueryString(this Uri uri)
        {
            // Uri.Query keeps its leading '?', so IndexOf returns 0 and the substring starts just
            // after it; an empty query gives -1 + 1 = 0 and an empty string.
            var queryString = uri.Query.Substring(uri.Query.IndexOf('?') + 1);
            // Splitting at the first '=' only lets values contain '='; pieces with no '=' are
            // dropped.
            var parts = queryString.Split('&').Select(part => part.Split(new[] {'='}, 2)).Where(items => items.Length == 2);

            var keys = parts.Select(pair => Uri.UnescapeDataString(pair[0]));
            var values = parts.Select(pair => Uri.UnescapeDataString(pair[1]));

            // Grouping and taking Last means a repeated key keeps its final value, so
            // '?a=1&a=2&b=x%3Dy' gives a=2 and b=x=y.
            return keys.Zip(values, (key, value) => new {key, value}).GroupBy(item => item.key).ToDictionary(group => group.Key, group => group.Last().value);
        }

        public static Dictionary<string, string> ParseQueryString(this string uriString)
        {
            return new Uri(uriString).ParseQueryString();
        }
    }
}
