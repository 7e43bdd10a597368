/*
 * Data contract for one remote setting entry: its name, the category it belongs to, and its value
 * kept as a raw string.
 */
using System.Runtime.Serialization;

namespace IxbeLor.RemoteSettings.Base
{
    [DataContract]
    public class RemoteSettingsCategoryData
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "category")]
        public string Category { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
