/*
 * Sends the registration form to the registration service and returns the created user as a
 * UserResponse.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.User.Communication;

namespace IxbeLor.Auth.Communication
{
    public class RegistrationService : BaseService, IRegistrationApi
    {
        public RegistrationService(CancellationToken cancellationToken) : base(ServerCommunicatorType.RegistrationService,
            cancellationToken)
        {
        }

        public async Task<ServerResponseMessage<UserResponse>> RegisterAsync(string firstName, string lastName, 
            string email, string phoneNumber, string country, string zipCode, DateTime birthDate)
        {
            var registerRequest = new RegistrationRequest(firstName, lastName, email, phoneNumber, country, zipCode, birthDate);
            // The seven values are wrapped in a RegistrationRequest and posted to users/register
            // through the base class's SendRequestAsync, using the registration service
            // communicator type.
            return await SendRequestAsync<RegistrationRequest, UserResponse>(registerRequest, "users/register", HttpMethod.Post);
        }
    }
}
