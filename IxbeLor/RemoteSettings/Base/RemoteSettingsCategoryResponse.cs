/*
 * Server response wrapper that carries a category's settings as a list under the JSON key "data".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using IxbeLor.Core.Communication;

namespace IxbeLor.RemoteSettings.Base
{
    [DataContract]
    public class RemoteSettingsCategoryResponse : BaseResponse
    {
        [DataMember(Name = "data")]
        public List<RemoteSettingsCategoryData> Data { get; set; }
    }
}
