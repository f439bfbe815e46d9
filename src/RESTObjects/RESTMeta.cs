/*
 * RESTMeta is the status block of a REST reply: result count, success flag, error text and type
 * name.
 */
using Newtonsoft.Json;

namespace cynetec.RESTObjects
{
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class RESTMeta
    {
        /// <summary>
        /// These defaults hold until the JSON sets them: a reply with no "success" field still
        /// reads as success true with 0 results.
        /// </summary>
        private int _numResults = 0;
        private string _type;
        private bool _success = true;
        private string _errorMessage;

        /// <summary>
        /// Lower-case property names match the wire names exactly.
        /// </summary>
        [JsonProperty(PropertyName = "numResults")]
        public int numResults { get { return _numResults; } set { _numResults = value; } }

        [JsonProperty(PropertyName = "success")]
        public bool success { get { return _success; } set { _success = value; } }

        [JsonProperty(PropertyName = "errorMessage")]
        public string errorMessage { get { return _errorMessage; } set { _errorMessage = value; } }

        [JsonProperty(PropertyName = "type")]
        public string type { get { return _type; } set { _type = value; } }
    }
}
