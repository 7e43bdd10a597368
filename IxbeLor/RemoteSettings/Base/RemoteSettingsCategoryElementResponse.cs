/*
 * Server response wrapper that carries a single remote setting under the JSON key "data".
 */
using System.Runtime.Serialization;

using IxbeLor.Core.Communication;

namespace IxbeLor.RemoteSettings.Base
{
    [DataContract]
    public class RemoteSettingsCategoryElementResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public RemoteSettingsCategoryData Data { get; set; }
    }
}
