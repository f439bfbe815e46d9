/*
 * RESTService issues GET requests to a fixed HTTP service, building each URL as
 * base/endpoint/key/value and, for the generic call, unwrapping the data list from the service's
 * meta/data envelope.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;

namespace cynetec.RESTObjects
{
    public class RESTService
    {
        private HttpClient _httpClient;
        /// <summary>
        /// Every URL starts here; the second constructor then appends its own endpoint and
        /// parameters onto it.
        /// </summary>
        private string _baseUrl = "http://services.example:8081";


        /// <summary>
        /// Leaves _httpClient null and _baseUrl at the bare host.
        /// </summary>
        public RESTService()
        {

        }
        /// <summary>
        /// For "customers" with {"id":"5","active":""} the URL becomes base/customers/id/5/active:
        /// an empty value adds the key alone.
        /// </summary>
        public RESTService(string endPoint, Dictionary<string, string> parameters)
        {
            _baseUrl = _baseUrl +  "/" + endPoint;

            // Segments follow the dictionary's enumeration order.
            foreach (var param in parameters)
            {
                _baseUrl = _baseUrl + "/" + param.Key;
                if (!string.IsNullOrEmpty(param.Value))
                    _baseUrl += "/" + param.Value;
            }

            var httpClientHandler = new HttpClientHandler()
            {
                UseCookies = true,
                CookieContainer = new CookieContainer(),
            };

            _httpClient = new HttpClient(httpClientHandler)
            {
                BaseAddress = new Uri(_baseUrl)
            };
            _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// Returns the raw body of base/endpoint/key/value/, the parameters added as the
        /// constructor adds them; no status check is made, so a failed call can yield an empty or
        /// null string.
        /// </summary>
        public string RestGet(string endpoint, Dictionary<string, string> parameters = null)
        {
            // Appended after any path the constructor already built, so the endpoint is relative
            // to it.
            string url = this._baseUrl + "/" + endpoint;
            foreach (var param in parameters ?? new Dictionary<string, string>())
                url += "/" + param.Key + (string.IsNullOrEmpty(param.Value) ? "" : "/" + param.Value);
            // The URL always ends with a trailing slash.
            using var client = new RestClient(url + "/");
            var request = new RestRequest();
            request.AddHeader("Accept", "application/json");
            request.Method = Method.Get;
            return client.Execute(request).Content;
        }

        public List<T> RestGet<T>(string endpoint)
        {
            using var client = new RestClient(this._baseUrl + "/" + endpoint + "/");
            var request = new RestRequest();
            request.Method = Method.Get;
            request.AddHeader("Accept", "application/json");
            // Expects the JSON body to be a meta/data envelope whose data is an array of T.
            RESTResponse<List<T>> response = Deserialize.FromJson<RESTResponse<List<T>>>(client.Execute(request).Content);

            List<T> items = new List<T>();
            // AddRange throws ArgumentNullException when the reply has no "data" array.
            items.AddRange(response.data);
            return items;
        }
    }
}
