/*
 * InspectionLevel is a JSON data carrier whose parent InspectionType is held as a nested object,
 * with the parent's ID exposed as a derived, read-only value.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
    /// <summary>
    /// Without OptIn, every public property is serialized; here each one already carries an
    /// explicit JsonProperty name.
    /// </summary>
    public class InspectionLevel
    {
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "InspectionType")]
        public InspectionType InspectionType { get; set; }

        /// <summary>
        /// Getter only, so it is written out but ignored on read: a nested type with ID 7 gives 7,
        /// and no nested type gives 0.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionTypeID")]
        public int InspectionTypeID
        {
            get
            {
                return InspectionType == null ? 0 : InspectionType.ID;
            }
        }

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
