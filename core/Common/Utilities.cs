/*
 * Extension methods that turn objects into JSON with Json.NET and back; the byte forms only add
 * UTF-8 encoding around the string forms, so both paths give the same JSON.
 */
using System.Text;
using Newtonsoft.Json;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// JSON in and out of strings and UTF-8 bytes.
    /// </summary>
    public static class SerializationExtensions
    {
        public static T DeserializeFromBytes<T>(this byte[] bytes) => Encoding.UTF8.GetString(bytes).DeserializeFromString<T>();

        public static T DeserializeFromString<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        public static byte[] SerializeToBytes(this object value) => Encoding.UTF8.GetBytes(value.SerializeToString());

        public static string SerializeToString(this object value) => JsonConvert.SerializeObject(value);
    }
}
