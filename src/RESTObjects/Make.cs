/*
 * Make is a JSON data carrier for a make record, referenced from Model.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
    /// <summary>
    /// Only JsonProperty-marked members take part in serialization.
    /// </summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class Make
    {
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// This is the value Model.MakeID reports for a model that holds this make.
        /// </summary>
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public Boolean IsActive { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
    }
}
