/*
 * Holds a url string and a data string, read from one JSON object with Json.NET.
 */
using System;
using System.IO;
using norsatra.testmaker.question.import.utils;

using Newtonsoft.Json;

namespace norsatra.testmaker.question.import.utils
{
    public class CallHttpParams
    {

        public string url { get; set; }
        public string data { get; set; }

        /// <summary>
        /// JSON keys are matched to the two properties by name, and a key absent from the JSON
        /// leaves its property null.
        /// </summary>
        public static CallHttpParams ParseJson(String json)
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            return (CallHttpParams)serializer.Deserialize(new JsonTextReader(sr), typeof(CallHttpParams));
        }



    }
}
