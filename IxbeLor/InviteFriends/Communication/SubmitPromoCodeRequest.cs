/*
 * Request body for applying a promo code. The constructor stores the code, which is serialized
 * under the "promoCode" key.
 */
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;

namespace IxbeLor.InviteFriends.Communication
{
    [DataContract]
    public class SubmitPromoCodeRequest : BaseServerRequest
    {
        public SubmitPromoCodeRequest(string promoCode)
        {
            PromoCode = promoCode;
        }
        
        [DataMember(Name = "promoCode")]
        public string PromoCode { get; set; }
    }
}
