/*
 * Converts parts of a parsed JSON object into typed values. Nested objects and arrays go through a
 * factory supplied by the caller, arrays of plain values go through Newtonsoft's Values<T>, and
 * integer millisecond timestamps become DateTime values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elnerex.Wildcat.RestClient.Extensions
{
    internal static class NewtonsoftJsonExtensions
    {
        public static T Convert<T>(this JObject jObject, string key, Func<JObject, T> CreateItemDelegate)
        {
            // A missing key, or a value that is not an object, yields null here, and the factory
            // receives that null.
            var valueJObject = jObject[key] as JObject;
            return CreateItemDelegate(valueJObject);
        }

        public static List<T> JObjectsToList<T>(this JObject jObject, string key, Func<JObject, T> CreateItemDelegate)
        {
            var valueJArray = jObject[key] as JArray;
            return JObjectsToList(valueJArray, CreateItemDelegate);
        }

        public static List<T> JObjectsToList<T>(this JArray jarray, Func<JObject, T> CreateItemDelegate)
        {
            // Elements that are not objects reach the factory as null, so the list keeps one entry
            // per array element.
            return jarray.Select(t => CreateItemDelegate(t as JObject)).ToList();
        }

        public static List<T> JTokensToList<T>(this JObject jObject, string key)
        {
            var jArray = jObject[key] as JArray;
            // A missing key or a value that is not an array gives an empty list rather than null.
            return jArray == null ? new List<T>() : jArray.Values<T>().ToList();
        }

        public static List<T> JTokensToList<T>(this JArray jarray)
        {
            return jarray.Values<T>().ToList();
        }

        public static DateTime ToDateTime(this JToken jToken)
        {
            var jValue = jToken as JValue;
            if(jValue == null || jValue.Value == null || jValue.Type != JTokenType.Integer)
                throw new InvalidDataException("Invalid timestamp value");

            var milliseconds = (long)jToken;
            // Values at or above this threshold return DateTime.MaxValue and are not added to the
            // epoch.
            if (milliseconds >= 253370764800000)
                return DateTime.MaxValue;
            
            var time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Milliseconds become fractional seconds after the Unix epoch, with an unspecified
            // kind; for example, 1500 becomes 1.5 seconds after the epoch.
            return time.AddSeconds(milliseconds / 1000.0);
        }
    }
}
