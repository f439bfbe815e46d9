/*
 * Template is a JSON data carrier for a template that nests its inspection level, inspection type,
 * model and product, each with an ID derived from the nested object. The two inspection IDs fall
 * back to 0, while ModelID and ProductID are nullable, so an absent model or product is written
 * out as null.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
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
        public Boolean IsActive { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

        [JsonProperty(PropertyName = "InspectionLevel")]
        public InspectionLevel InspectionLevel { get; set; }

        /// <summary>
        /// Level with ID 4 gives 4, no level gives 0.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionLevelID")]
        public int InspectionLevelID { 
            get
            {
                return this.InspectionLevel == null ? 0 : this.InspectionLevel.ID;
            }
            // The assignment targets the value parameter, so neither InspectionLevel nor the
            // reported ID changes when this is set or deserialized.
            set
            {
                value = this.InspectionLevel != null ? this.InspectionLevel.ID : 0;
            }
        }

        

        [JsonProperty(PropertyName = "InspectionType")]
        public InspectionType InspectionType { get; set; }
        
        /// <summary>
        /// Same rule as InspectionLevelID: the nested type's ID, or 0 without one.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionTypeID")]
        public int InspectionTypeID {
            get
            {
                return this.InspectionType == null ? 0 : this.InspectionType.ID;
            }
            // Setting this changes neither the nested type nor the value later read.
            set
            {
                value = this.InspectionType != null ? this.InspectionType.ID : 0;
            }
        }


        [JsonProperty(PropertyName = "Model")]
        public Model Model { get; set; }

        /// <summary>
        /// Nullable rather than 0: a template without a Model reports null and serializes
        /// "ModelID": null.
        /// </summary>
        [JsonProperty(PropertyName = "ModelID")]
        public int? ModelID { 
            get
            {
                return this.Model == null ? default(Int32?) : this.Model.ID;
            }
            // The incoming value is discarded; only the nested Model decides what is read back.
            set
            {
                value = this.Model != null ? this.Model.ID : default(Int32?);
            }
        }

        [JsonProperty(PropertyName = "Product")]
        public Product Product { get; set; }

        /// <summary>
        /// Product with ID 12 gives 12; no Product gives null.
        /// </summary>
        [JsonProperty(PropertyName = "ProductID")]
        public int? ProductID { 
            get
            {
                return this.Product == null ? default(Int32?) : this.Product.ID;
            }
            // Setting ProductID changes neither Product nor the reported ID.
            set
            {
                value = this.Product != null ? this.Product.ID : default(Int32?);
            }
        }
    }
}
