/*
 * RESTResponse pairs a REST reply's meta block with its typed data and holds the shared Json.NET
 * settings that Deserialize.FromJson and the ToJson extension both use.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class RESTResponse<T>
    {
        private RESTMeta _meta;
        private T _data;

        [JsonProperty(PropertyName = "meta")]
        public RESTMeta meta { get { if (_meta == null) { _meta = new RESTMeta(); } return _meta; } set { _meta = value; } }

        [JsonProperty(PropertyName = "data")]
        public T data { get { return _data; } set { _data = value; } }
    }

    public static class Deserialize
    {
        /// <summary>
        /// Throws on malformed JSON; on JSON null text it returns default(T).
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Converter.Settings);
    }

    public static class Serialize
    {
        public static string ToJson<T>(this T self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// Ignore stops "$"-prefixed properties from being treated as metadata, None keeps
        /// date-looking strings as strings unless the target type is a date, and written dates take
        /// the "\/Date(ms)\/" form.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };
    }
}
