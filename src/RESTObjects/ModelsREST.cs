/*
 * Defines the JSON shapes exchanged with a REST service and the client that fetches and posts
 * them. Replies are read as a RESTResponse<T> envelope, which holds a RESTMeta status block and a
 * data payload. The RESTService methods build a path-style URL from the base URL, an endpoint and
 * key/value pairs, send it with RestSharp and unwrap the payload through Deserialize. Deserialize
 * and Serialize share the Converter settings. Entity classes use opt-in serialization, so only
 * members marked JsonProperty are read or written, and several expose a derived ID beside the
 * nested object it comes from.
 */
namespace cynetec.RESTObjects
{
    using System.Net;
    using Newtonsoft.Json.Converters;
    using RestSharp;
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Xml.Serialization;

    using System.Collections.Generic;

    using Newtonsoft.Json;

    /// <summary>
    /// A property added here without a JsonProperty attribute is neither read nor written. ID is
    /// what Equipment.CustomerID reports when this customer is attached.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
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

        [JsonProperty(PropertyName = "ZipCode")]
        public string ZipCode { get; set; }

        /// <summary>
        /// CreateDate and CreateUserID are not nullable, so a field missing from the JSON reads as
        /// DateTime.MinValue and 0, while the nullable update pair can hold JSON null.
        /// </summary>
        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

    }

    /// <summary>
    /// The links to other records travel as nested Make, Product, Model and Customer objects, and
    /// each paired ID property is computed from its object rather than stored.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Equipment
    {

        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        /// <summary>
        /// Nullable, so an item with no barcode is written as null instead of 0.
        /// </summary>
        [JsonProperty(PropertyName = "BarcodeID")]
        public int? BarcodeID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "LastServiceDate")]
        public DateTime? LastServiceDate { get; set; }

        [JsonProperty(PropertyName = "Location")]
        public string Location { get; set; }

        /// <summary>
        /// ManufacturerYear, MeterReading and Odometer are kept as strings, so nothing here checks
        /// their format or range.
        /// </summary>
        [JsonProperty(PropertyName = "ManufacturerYear")]
        public string ManufacturerYear { get; set; }

        [JsonProperty(PropertyName = "MeterReading")]
        public string MeterReading { get; set; }

        [JsonProperty(PropertyName = "Number")]
        public string Number { get; set; }

        [JsonProperty(PropertyName = "Odometer")]
        public string Odometer { get; set; }

        [JsonProperty(PropertyName = "SerialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

        [JsonProperty(PropertyName = "Make")]
        public Make Make { get; set; }

        /// <summary>
        /// The getter reads through to Make: with Make { ID = 7 } MakeID serializes as 7, and with
        /// Make null it serializes as 0. To change it, change Make.
        /// </summary>
        [JsonProperty(PropertyName = "MakeID")]
        public int MakeID { get { return Make != null ? Make.ID : 0; } set { var tmp = Make != null ? Make.ID : 0; } }

        [JsonProperty(PropertyName = "Product")]
        public Product Product { get; set; }

        /// <summary>
        /// Follows Product the same way: Product.ID, or 0 when Product is null.
        /// </summary>
        [JsonProperty(PropertyName = "ProductID")]
        public int ProductID { get { return Product != null ? Product.ID : 0; } set { var tmp = Product != null ? Product.ID : 0; } }

        [JsonProperty(PropertyName = "Model")]
        public Model Model { get; set; }

        /// <summary>
        /// Follows Model the same way: Model.ID, or 0 when Model is null.
        /// </summary>
        [JsonProperty(PropertyName = "ModelID")]
        public int ModelID { get { return Model != null ? Model.ID : 0; } set { var tmp = Model != null ? Model.ID : 0; } }

        [JsonProperty(PropertyName = "Customer")]
        public Customer Customer { get; set; }

        /// <summary>
        /// Follows Customer the same way: Customer.ID, or 0 when Customer is null.
        /// </summary>
        [JsonProperty(PropertyName = "CustomerID")]
        public int CustomerID { get { return Customer != null ? Customer.ID : 0; } set { var tmp = Customer != null ? Customer.ID : 0; } }


    }

    /// <summary>
    /// Carries only an ID; the serializer drops any other fields in the JSON when reading.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Inspection
    {
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }
    }

    /// <summary>
    /// Points to its InspectionType, while InspectionType lists its levels, so the two types can
    /// nest each other in JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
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
        /// Has no setter, so the value depends on InspectionType alone: its ID, or 0 when it is
        /// null.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionTypeID")]
        public int InspectionTypeID { get { return InspectionType != null ? InspectionType.ID : 0; } }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

    }

    [JsonObject(MemberSerialization.OptIn)]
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
        /// Null when the JSON omits the field; nothing in this class creates an empty list.
        /// </summary>
        [JsonProperty(PropertyName = "InspectionLevels")]
        public List<InspectionLevel> InspectionLevels { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Make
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
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

    }

    /// <summary>
    /// Links to a Make and a Product the same way Equipment does, with MakeID and ProductID derived
    /// from them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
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
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "Make")]
        public Make Make { get; set; }

        /// <summary>
        /// Make.ID, or 0 when Make is null; set Make to change it.
        /// </summary>
        [JsonProperty(PropertyName = "MakeID")]
        public int MakeID { get { return Make != null ? Make.ID : 0; } set { var tmp = Make != null ? Make.ID : 0; } }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Product")]
        public Product Product { get; set; }

        /// <summary>
        /// Product.ID, or 0 when Product is null; set Product to change it.
        /// </summary>
        [JsonProperty(PropertyName = "ProductID")]
        public int ProductID { get { return Product != null ? Product.ID : 0; } set { var tmp = Product != null ? Product.ID : 0; }  }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Priority
    {
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Code is a string kept apart from the numeric ID that Equipment.ProductID and Model.ProductID
    /// report.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Product
    {

        [JsonProperty(PropertyName = "Code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }

    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Reason
    {

        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "IsActive")]
        public bool IsActive { get; set; }

        [JsonProperty(PropertyName = "CreateDate")]
        public DateTime CreateDate { get; set; }

        [JsonProperty(PropertyName = "CreateUserID")]
        public int CreateUserID { get; set; }

        /// <summary>
        /// Null, with UpdateUserID, for a reason that was never updated.
        /// </summary>
        [JsonProperty(PropertyName = "UpdateDate")]
        public DateTime? UpdateDate { get; set; }

        [JsonProperty(PropertyName = "UpdateUserID")]
        public int? UpdateUserID { get; set; }
    }

    /// <summary>
    /// Status block of an envelope. Because of the field initializers, a reply with no meta fields
    /// reads as success with numResults 0 and a null errorMessage and type.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RESTMeta {
        private int _numResults = 0;
        [JsonProperty(PropertyName = "numResults")]
        public int numResults { 
            get { return _numResults; } 
            set { _numResults = value; } 
        }
        /// <summary>
        /// Starts true, so only an explicit false in the reply marks a failure.
        /// </summary>
        private bool _success = true;
        [JsonProperty(PropertyName = "success")]
        
        public bool success { 
            get { return _success; } 
            set { _success = value; } 
        }

        private string _errorMessage;
        [JsonProperty(PropertyName = "errorMessage")]
        public string errorMessage {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        private string _type = null;
        [JsonProperty(PropertyName = "type")]
        public string type {
            get { return _type; }
            set { _type = value; }
        }

    }

    /// <summary>
    /// Generic envelope used by every RESTService request method except the raw-string RestGet; T
    /// is the payload, either a single object or a List.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class RESTResponse<T>
    {
        private RESTMeta _meta;
        [JsonProperty(PropertyName = "meta")]
        public RESTMeta meta { get {
                // Created on first read, so meta is never null, even when the JSON had no meta or
                // an explicit null. Callers can test meta.success without a null check.
                if (_meta == null) { _meta = new RESTMeta(); }
                return _meta; } 
            set { _meta = value; } 
        }

        /// <summary>
        /// Stays default(T) when the reply has no data field, which is null for reference types and
        /// lists.
        /// </summary>
        private T _data;
        [JsonProperty(PropertyName = "data")]
        public T data { get { return _data; } set { _data = value; } }
    }

    public static class Deserialize
    {
        /// <summary>
        /// An empty body gives null for reference types, and malformed JSON throws a JsonException.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return  JsonConvert.DeserializeObject<T>(json, Converter.Settings);
        }
    }

    public static class Serialize
    {
        /// <summary>
        /// Extension method on any type, so obj.ToJson() works on every value. It uses the same
        /// settings as FromJson, so dates are written in the ISO form that FromJson expects.
        /// </summary>
        public static string ToJson<T>(this T self) => JsonConvert.SerializeObject(self, Converter.Settings);
    }

    internal static class Converter
    {
        /// <summary>
        /// MetadataPropertyHandling.Ignore treats $id, $ref and $type as ordinary names.
        /// DateParseHandling.None keeps date-like strings as strings while tokens are read, though
        /// typed DateTime members are still converted. IsoDateFormat writes dates as ISO 8601.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            };
    }

    /// <summary>
    /// Every request URL starts from _baseUrl, so whatever the constructor or the BaseUrl setter
    /// puts there becomes a prefix for all later calls. Each request method creates its own
    /// RestClient and disposes of it when the method returns.
    /// </summary>
    public class RESTService
    {
        private HttpClient _httpClient;
        private string _baseUrl = "http://services.example:8081";

        /// <summary>
        /// Assigning this replaces the whole base, including any path the constructor appended.
        /// </summary>
        public string BaseUrl
        {
            get { return _baseUrl; }
            set { _baseUrl = value; }
        }

        /// <summary>
        /// Extends the base URL with the endpoint, then adds each key, and adds the value only when
        /// it is not null or empty. For example, "wo" with {"id":"5","all":""} gives base +
        /// "/wo/id/5/all". Parameters must not be null, because the loop would throw.
        /// </summary>
        public RESTService(string endPoint, Dictionary<string, string> parameters)
        {
            _baseUrl += "/" + endPoint;

            foreach (KeyValuePair<string, string> entry in parameters)
            {
                _baseUrl += "/" + entry.Key;

                if (!string.IsNullOrEmpty(entry.Value))
                    _baseUrl += "/" + entry.Value;
            }

            // Must follow the loop, because the base address is parsed from the finished URL; an
            // invalid URL throws here.
            _httpClient = new HttpClient(new HttpClientHandler() { UseCookies = true, CookieContainer = new CookieContainer() });
            _httpClient.BaseAddress = new Uri(_baseUrl);
            _httpClient.DefaultRequestHeaders.Accept.Add(MediaTypeWithQualityHeaderValue.Parse("application/json"));
        }

        /// <summary>
        /// Leaves _baseUrl at its default and the HttpClient unset; the request methods read only
        /// _baseUrl.
        /// </summary>
        public RESTService() { }

        /// <summary>
        /// Returns the raw body. The endpoint is appended once, to the client URL, and each
        /// parameter follows it as key/value.
        /// </summary>
        public string RestGet(string endpoint, Dictionary<string, string> parameters = null)
        {

            // The trailing slash lets the first pair join without a doubled slash, so {"a":"1"}
            // takes base/ep/ to base/ep/a/1. With no pairs, the URL keeps the trailing slash.
            string _url = _baseUrl + "/" + endpoint + "/";
            if (parameters != null) { 
                foreach (KeyValuePair<string, string> entry in parameters)
                {
                    // Keys and values are inserted without URL encoding. Unlike the constructor,
                    // empty values are not skipped: with {"a":"","b":"2"} the URL becomes
                    // base/ep/a/ and then base/ep/a/b/2.
                    _url += (_url.EndsWith("/") ? "" : "/") + entry.Key + "/" + entry.Value;
                }
            }

            using RestClient client = new RestClient(_url);
            RestRequest request = new RestRequest();
            request.AddHeader("Accept", "application/json");
            request.Method = Method.Get;

            RestResponse response = client.Execute(request);

            // The status code is not checked, so the body of an error reply comes back just like a
            // success.
            return response.Content;
        }

        /// <summary>
        /// Unwraps the envelope and returns only data, or the default when there is no envelope;
        /// single is not used. Parameters are appended as key/value pairs, so {"a":"1","b":"2"}
        /// gives ".../ep/a/1/b/2".
        /// </summary>
        public T RestGet<T>(bool single, string endpoint, Dictionary<string, string> parameters = null)
        {            
            string _url = _baseUrl + "/" + endpoint + "/";
            if (parameters != null) { 
                foreach (KeyValuePair<string, string> entry in parameters)
                {
                    _url += (_url.EndsWith("/") ? "" : "/") + entry.Key + "/" + entry.Value;
                }
            }
            using RestClient client = new RestClient(_url);
            RestRequest request = new RestRequest();
            request.AddHeader("Accept", "application/json");
            request.Method = Method.Get;

            RestResponse response = client.Execute(request);

            // An empty or failed reply yields a null envelope, and then the default is returned.
            RESTResponse<T> retVal = Deserialize.FromJson<RESTResponse<T>>(response.Content);

            return retVal == null ? default(T) : retVal.data;

        }

        /// <summary>
        /// Sends an already serialized JSON string (for example from ToJson) to base/endpoint/ and
        /// returns the data of the reply envelope. The request body and the raw reply are both
        /// written to the console, each after blank lines.
        /// </summary>
        public T PostRest<T>(string json, string endpoint)
        {
            string _url = _baseUrl + "/" + endpoint + "/";
            using RestClient client = new RestClient(_url);

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(json);
            RestRequest request = new RestRequest();
            request.Method = Method.Post;
            request.RequestFormat = DataFormat.Json;
            request.AddBody(json);
            request.AddHeader("Accept", "application/json");
            RestResponse response = client.Execute(request);

            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine(response.Content);

            // Read with the same envelope rules as RestGet<T>.
            RESTResponse<T> retVal = Deserialize.FromJson<RESTResponse<T>>(response.Content);

            return retVal.data;
        }

        /// <summary>
        /// Works like the two-argument PostRest, but appends key/value pairs the way RestGet does
        /// and writes nothing to the console. There is no null check, so parameters must not be
        /// null.
        /// </summary>
        public T PostRest<T>(string json, string endpoint,  Dictionary<string, string> parameters)
        {
            string _url = _baseUrl + "/" + endpoint + "/";
            foreach (KeyValuePair<string, string> entry in parameters)
            {
                _url += (_url.EndsWith("/") ? "" : "/") + entry.Key + "/" + entry.Value;
            }

            using RestClient client = new RestClient(_url);

            RestRequest request = new RestRequest(_url, Method.Post);
            request.AddBody(json);
            request.AddHeader("Accept", "application/json");
            RestResponse response = client.Execute(request);

            RESTResponse<T> retVal = Deserialize.FromJson<RESTResponse<T>>(response.Content);

            return retVal.data;
        }

        /// <summary>
        /// Returns a copy of the data list, empty when the reply holds no envelope or no data.
        /// </summary>
        public List<T> RestGet<T>(string endpoint, Dictionary<string, string> parameters = null)
        {

            // The payload is read as List<T>, so a reply whose data is a single object instead of
            // an array fails to deserialize.
            string _url = _baseUrl + "/" + endpoint + "/";
            if (parameters != null) { 
                foreach (KeyValuePair<string, string> entry in parameters)
                {
                    _url += (_url.EndsWith("/") ? "" : "/") + entry.Key + "/" + entry.Value;
                }
            }
            using RestClient client = new RestClient(_url);
            RestRequest request = new RestRequest();
            request.Method = Method.Get;
            request.AddHeader("Accept", "application/json");
            RestResponse response = client.Execute(request);

            RESTResponse<List<T>> retVal = Deserialize.FromJson<RESTResponse<List<T>>>(response.Content);

            // A new list is returned on every path, so callers never get null and never hold the
            // envelope's own list.
            List<T> retFinal = new List<T>();

            if (retVal != null && retVal.data != null)
                retFinal.AddRange(retVal.data);

            return retFinal;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Status
    {
        [JsonProperty(PropertyName = "ID")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }
    }
}
