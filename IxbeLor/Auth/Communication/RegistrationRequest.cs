/*
 * Carries the fields of a new user registration as a data contract, with the DataMember names
 * giving the camelCase keys. RegistrationService builds it from its arguments and posts it.
 */
using System;
using IxbeLor.Core.Communication;

namespace IxbeLor.Auth.Communication
{
    using System;
    using System.Runtime.Serialization;

    [System.Runtime.Serialization.DataContract]
    public class RegistrationRequest : BaseServerRequest
    {
        [System.Runtime.Serialization.DataMember(Name = "firstName")]
        public string FirstName { get; set; }
        
        [System.Runtime.Serialization.DataMember(Name = "lastName")]
        public string LastName { get; set; }
        
        [System.Runtime.Serialization.DataMember(Name = "email")]
        public string Email { get; set; }
        
        [System.Runtime.Serialization.DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "country")]
        public string Country { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "zipCode")]
        public string ZipCode { get; set; }

        /// <summary>
        /// BirthDate is a DateTime rather than a string, so its text form depends on the serializer
        /// that sends the request.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "birthDate")]
        public DateTime BirthDate { get; set; }

        /// <summary>
        /// Stores each argument as given without checks, so null or empty strings pass straight
        /// into the request.
        /// </summary>
        public RegistrationRequest(
            string firstName,
            string lastName,
            string email,
            string phoneNumber,
            string country,
            string zipCode,
            DateTime birthDate)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            PhoneNumber = phoneNumber;
            Country = country;
            ZipCode = zipCode;
            BirthDate = birthDate;
        }
    }
}
