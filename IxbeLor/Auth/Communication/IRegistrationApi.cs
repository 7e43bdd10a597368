/*
 * Declares one async registration call that takes a user's name, contact, location and birth date
 * fields and yields a UserResponse message.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.User.Communication;

namespace IxbeLor.Auth.Communication
{
    public interface IRegistrationApi
    {
        Task<ServerResponseMessage<UserResponse>> RegisterAsync(string firstName, string lastName, string email, string phoneNumber, string country, string zipCode, DateTime birthDate);
    }
}
