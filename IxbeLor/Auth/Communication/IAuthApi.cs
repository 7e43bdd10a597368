/*
 * Declares two async auth calls, a token request from a key-value dictionary and a phone number
 * submission, each yielding an AuthResponse message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using UnityEngine;

namespace IxbeLor.Auth.Communication
{
    public interface IAuthApi
    {
        Task<ServerResponseMessage<AuthResponse>> ConnectTokenAsync(Dictionary<string, string> authDictionary);
        Task<ServerResponseMessage<AuthResponse>> SendPhoneNumberAsync(string phoneNumber);
    }
}
