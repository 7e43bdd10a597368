/*
 * User profile record returned inside UserResponse and mapped from JSON keys through DataMember
 * names. Personal details are marked CanBeNull, and the nullable dates and depositor flag stay
 * null when the server omits them.
 */
using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace IxbeLor.User.Communication
{
    [DataContract]
    public class UserCommonData
    {
        [DataMember(Name = "userId")]
        public string UserId { get; set; }
        
        [DataMember(Name = "userName")]
        public string UserName { get; set; }
        
        [DataMember(Name = "firstName")]
        [CanBeNull]
        public string FirstName { get; set; }
        
        [DataMember(Name = "lastName")]
        [CanBeNull]
        public string LastName { get; set; }
        
        [DataMember(Name = "email")]
        [CanBeNull]
        public string Email { get; set; }
        
        [DataMember(Name = "phoneNumber")]
        [CanBeNull]
        public string PhoneNumber { get; set; }
        
        [DataMember(Name = "country")]
        [CanBeNull]
        public string Country { get; set; }
        
        [DataMember(Name = "zipCode")]
        [CanBeNull]
        public string ZipCode { get; set; }
        
        /// <summary>
        /// Null when no birth date is known, as opposed to a default DateTime.
        /// </summary>
        [DataMember(Name = "birthDate")]
        public DateTime? BirthDate { get; set; }
        
        [DataMember(Name = "createdAt")]
        public DateTime? CreatedAt { get; set; }

        [DataMember(Name = "isRegistered")]
        public bool IsRegistered { get; set; }
        
        [DataMember(Name = "avatar")]
        public string Avatar { get; set; }
        
        [DataMember(Name = "avatarId")]
        public string AvatarId { get; set; }
        
        /// <summary>
        /// Nullable, so "unknown" is kept separate from false.
        /// </summary>
        [DataMember(Name = "isDepositor")]
        public bool? IsDepositor { get; set; }
        
        [DataMember(Name = "isVip")]
        public bool IsVip { get; set; }
        
        [DataMember(Name = "isVipBattlePass")]
        public bool IsVipBattlePass { get; set; }
        
        /// <summary>
        /// Monetary totals use decimal, which avoids binary rounding in sums.
        /// </summary>
        [DataMember(Name = "totalDepositAmount")]
        public decimal TotalDepositAmount { get; set; }
        
        [DataMember(Name = "totalWithdrawAmount")]
        public decimal TotalWithdrawAmount { get; set; }
        
        [DataMember(Name = "rtpCash")]
        public decimal RtpCash { get; set; }
    }
}
