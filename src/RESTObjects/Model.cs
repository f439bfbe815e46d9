/*
 * Model is a JSON data carrier for a model that holds its Make and Product as nested objects and
 * exposes their IDs as values derived from them.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
    public class Model
    {
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public Boolean IsActive { get; set; }

        [JsonProperty(PropertyName = "Make")]
        public Make Make { get; set; }

        /// <summary>
        /// The ID always follows the nested Make: Make with ID 3 gives 3, no Make gives 0.
        /// </summary>
        [JsonProperty(PropertyName = "MakeID")]
        public int MakeID
        {
            get
            {
                return this.Make == null ? 0 : this.Make.ID;
            }
            // The assignment targets the value parameter, so setting MakeID, including from an
            // incoming "MakeID" field, leaves Make and the reported ID unchanged.
            set
            {
                value = this.Make != null ? this.Make.ID : 0;
            }
        }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Product")]
        public Product Product { get; set; }

        /// <summary>
        /// Same derivation as MakeID: Product with ID 12 gives 12, no Product gives 0.
        /// </summary>
        [JsonProperty(PropertyName = "ProductID")]
        public int ProductID
        {
            get
            {
                return this.Product == null ? 0 : this.Product.ID;
            }
            // Writing ProductID changes neither Product nor the value later read back.
            set
            {
                value = this.Product != null ? this.Product.ID : 0;
            }
        }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
    }
}
