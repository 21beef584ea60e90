/*
 * Thin wrappers over Newtonsoft JsonConvert that read JSON from files or strings and write objects
 * as JSON, either compact or in a chosen format.
 */
using System;
using Newtonsoft.Json;
using System.IO;

namespace APIConnector
{
    public static class NuGetJsonConverter
    {
        public static T DeserializeJsonfile<T>(string jsonfilepath, bool isToConvert = false)
        {
            T result = default(T);
            using (StreamReader r = new StreamReader(jsonfilepath))
            {
                string rdata = r.ReadToEnd();
                // Turns back-to-back objects into an array. Every backslash is doubled, the text
                // is wrapped in brackets, and "}{" becomes "},{", so {"a":1}{"a":2} becomes
                // [{"a":1},{"a":2}]. Only directly adjacent braces get a comma.
                if (isToConvert)
                {
                    rdata = "[" + rdata.Replace("\\", "\\\\") + "]";
                    rdata = rdata.Replace("}{", "},{");
                }
                result = JsonConvert.DeserializeObject<T>(rdata);
            }
            return result;
        }

        public static T DeserializeJsonstring<T>(this string jsonformatdata)
        {
            return JsonConvert.DeserializeObject<T>(jsonformatdata);
        }

        public static string SerializeStatusJson(object serializeObject)
        {
            return JsonConvert.SerializeObject(serializeObject);
        }
        public static string SerializeStatusJson(object serializeObject, Formatting formattingType)
        {
            return JsonConvert.SerializeObject(serializeObject, formattingType);
        }

       
    }
}
