/*
 * One popup's entry in the remote order list; the DataMember names fix the JSON keys used to read
 * and write it.
 */
namespace IxbeLor.RemoteSettings.PopupOrdering
{
    using System.Runtime.Serialization;
    
    [DataContract]
    public class PopupOrderData<T>
    {
        [DataMember(Name = "PopUpType")]
        public T PopUpType { get; set; }

        [DataMember(Name = "IsEnable")]
        public bool IsEnable { get; set; }

        [DataMember(Name = "OrderIndex")]
        public int OrderIndex { get; set; }
    }
}
