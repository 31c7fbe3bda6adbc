using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace norsatra.testmaker.question.import.utils
{
    public class JsonHelper
    {
        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <param name="o">The o.</param>
        /// <returns>System.String.</returns>
        public static string SerializeObject(object o)
        {
            // Ignore skips properties that point back to an object already being written, so
            // cyclic graphs serialize instead of throwing.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
            //Object reference loop handling
            jsonSerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            
            return Newtonsoft.Json.JsonConvert.SerializeObject(o, jsonSerializerSettings);
        }
        /// <summary>
        /// Deserializes the json to object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">The json.</param>
        /// <returns>T.</returns>
        public static T DeserializeJsonToObject<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(T));
            // Empty input or a JSON null gives null here rather than an exception; a JSON value
            // that cannot map to T still throws.
            return o as T;
        }

        /// <summary>
        /// Deserializes the json to list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">The json.</param>
        /// <returns>List&lt;T&gt;.</returns>
        public static List<T> DeserializeJsonToList<T>(string json) where T : class
        {
            JsonSerializer serializer = new JsonSerializer();
            StringReader sr = new StringReader(json);
            object o = serializer.Deserialize(new JsonTextReader(sr), typeof(List<T>));
            // Same null result for empty input or a JSON null; a JSON object instead of an array
            // throws.
            return o as List<T>;
        }

        /// <summary>
        /// 反序列化AnonymousType类型实体，可用于匿名类型的反序列化
        /// 适用于反序列化匿名类型的时候，当json可能存在非法的情况下
        /// 这种情况，仍然可以根据对象的属性名称赋值，其他非法情况也不抛出异常，如，bool类型属性，json的值是“aa”
        /// <typeparam name="T">目标对象类型实体</typeparam>
        /// <param name="json">json字符串</param>
        /// <param name="anonymousTypeObject">匿名类型，可以为null</param>     
        /// <returns></returns>
        /// </summary>
        public static T DeserializeAnonymousType<T>(string json, T anonymousTypeObject)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeAnonymousType(json, anonymousTypeObject);
        }
    }
}
