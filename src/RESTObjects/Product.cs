/*
 * Product is a JSON data carrier for a product record, nested inside Model and Template.
 */
using Newtonsoft.Json;
using System;

namespace cynetec.RESTObjects
{
    public class Product
    {
        /// <summary>
        /// The only field Product has that the other lookup records lack.
        /// </summary>
        [JsonProperty(PropertyName = "Code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Read back as Model.ProductID and Template.ProductID.
        /// </summary>
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public Boolean IsActive { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
    }
}
