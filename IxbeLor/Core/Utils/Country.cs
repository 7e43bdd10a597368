/*
 * Models the country list JSON: a root object whose countries array holds entries with name,
 * dial_code and code, which Newtonsoft attributes map onto Country and its nested CountryData.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace IxbeLor.Core.Utils
{
    /// <summary>
    /// The country list (Resources/country-codes-full): {"countries": [{"name": "United States", "dial_code": "+1", "code": "US"}, ...]}.
    /// </summary>
    [System.Serializable]
    public class Country
    {
        [JsonProperty("countries")] public List<CountryData> Countries { get; set; } = new List<CountryData>();

        public static Country CreateFromJson(string jsonString)
        {
            // Returns null for the JSON literal null. A document with no countries property keeps
            // the empty default list.
            return JsonConvert.DeserializeObject<Country>(jsonString);
        }

        [System.Serializable]
        public class CountryData
        {
            [JsonProperty("name")] public string Name { get; set; }
            [JsonProperty("dial_code")] public string PhoneCode { get; set; }
            [JsonProperty("code")] public string Code { get; set; }
        }
    }
}
