/*
 * Describes an inspection template as a Newtonsoft.Json object, with audit fields and nested
 * inspection level, inspection type, model and product objects. Each of the four ID properties is
 * computed from its nested object on read, so the JSON carries both the nested object and its key.
 */
using System;
using Newtonsoft.Json;

namespace cynetec.RESTObjects
{
    /// <summary>
    /// Opt-in serialization means only members marked with JsonProperty are written or read, and
    /// every property here carries one.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Template
    {
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// UpdateDate and UpdateUserID are nullable, unlike the create fields, so a template that
        /// has not been updated can leave them null.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
        

        [JsonProperty(PropertyName = "InspectionLevel")]
        public InspectionLevel InspectionLevel { get; set; }

        /// <summary>
        /// InspectionLevelID reads the ID of InspectionLevel and gives 0 when no level is attached;
        /// for example, a level with ID 3 yields 3, and none yields 0.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionLevelID")]
        public int InspectionLevelID
        {
            get
            {
                return this.InspectionLevel != null ? this.InspectionLevel.ID : 0;
            }
            set
            {
                value = this.InspectionLevel != null ? this.InspectionLevel.ID : 0;
            }
        }


        [JsonProperty(PropertyName = "InspectionType")]
        public InspectionType InspectionType { get; set; }

        [JsonProperty(PropertyName = "InspectionTypeID")]
        public int InspectionTypeID
        {
            get
            {
                return this.InspectionType != null ? this.InspectionType.ID : 0;
            }
            set
            {
                value = this.InspectionType != null ? this.InspectionType.ID : 0;
            }
        }


        [JsonProperty(PropertyName = "Model")]
        public Model Model { get; set; }

        /// <summary>
        /// Unlike the inspection IDs, ModelID is nullable: with no Model it returns null rather
        /// than 0, so "no model" is told apart from an ID of 0.
        /// </summary>
        [JsonProperty(PropertyName = "ModelID")]
        public int? ModelID
        {
            get
            {
                return this.Model == null ? (int?)null : this.Model.ID;
            }
            set
            {
                value = this.Model == null ? (int?)null : this.Model.ID;
            }
        }

        [JsonProperty(PropertyName = "Product")]
        public Product Product { get; set; }

        [JsonProperty(PropertyName = "ProductID")]
        public int? ProductID
        {
            get
            {
                return this.Product == null ? (int?)null : this.Product.ID;
            }
            set
            {
                value = this.Product == null ? (int?)null : this.Product.ID;
            }
        }
    }
}
