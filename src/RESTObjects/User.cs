/*
 * Minimal user reference with an ID and a string number, serialized opt-in with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace cynetec.RESTObjects
{
    [JsonObject(MemberSerialization.OptIn)]
    public class User
    {
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "Number")]
        public string Number { get; set; }
    }
}
