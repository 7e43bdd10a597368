/*
 * Parses a JSON object holding a names array into a list of strings with Newtonsoft.Json.
 * Malformed JSON makes CreateFromJson throw.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace IxbeLor.Auth.Data
{
    [System.Serializable]
    public class Name
    {
        [JsonProperty("names")] public List<string> Names { get; set; }

        public static Name CreateFromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Name>(jsonString);
        }
    }
}
