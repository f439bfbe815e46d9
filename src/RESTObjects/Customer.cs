/*
 * Plain data carriers for customer records exchanged as JSON, with the wire name of each property
 * pinned by an attribute.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
    /// <summary>
    /// OptIn means only members marked with JsonProperty are read or written; a new property
    /// without the attribute is silently left out of the JSON.
    /// </summary>
    [JsonObjectAttribute(MemberSerialization.OptIn)]
    public class Customer
    {
        [JsonProperty(PropertyName = "Address")]
        public string Address { get; set; }

        [JsonProperty(PropertyName = "Address2")]
        public string Address2 { get; set; }

        [JsonProperty(PropertyName = "City")]
        public string City { get; set; }

        [JsonProperty(PropertyName = "State")]
        public string State { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Number")]
        public string Number { get; set; }

        /// <summary>
        /// A missing "ID" leaves the default 0.
        /// </summary>
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "Phone1")]
        public string Phone1 { get; set; }

        [JsonProperty(PropertyName = "Phone2")]
        public string Phone2 { get; set; }

        [JsonProperty(PropertyName = "Fax")]
        public string Fax { get; set; }

        /// <summary>
        /// Non-nullable, so an absent value deserializes to DateTime.MinValue, while an explicit
        /// JSON null cannot be stored here and Json.NET throws.
        /// </summary>
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        /// <summary>
        /// UpdateDate and UpdateUserID are both null for a customer that was never updated.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
    }
}
