/*
 * InspectionType is a JSON data carrier for an inspection type that can carry its list of
 * InspectionLevel objects inline.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace cynetec.RESTObjects
{
    public class InspectionType
    {
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        /// <summary>
        /// Stays null when the JSON has no "InspectionLevels" field, so callers must check before
        /// iterating.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionLevels")]
        public List<InspectionLevel> InspectionLevels { get; set; }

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
