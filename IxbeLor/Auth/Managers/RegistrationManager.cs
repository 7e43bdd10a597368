/*
 * Registers a user through a RegistrationService created in Init. When the server reports no
 * internal error and returns user data, that data becomes UserManager's current user, and the raw
 * response is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Auth.Communication;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.User.Communication;
using IxbeLor.User.Managers;

namespace IxbeLor.Auth.Managers
{
    public class RegistrationManager : LazySingleton<RegistrationManager>
    {
        private RegistrationService _registrationService;

        public void Init(CancellationToken cancellationToken)
        {
            _registrationService = new RegistrationService(cancellationToken);
        }

        public async Task<ServerResponseMessage<UserResponse>> RegisterAsync(string firstName, string lastName,
            string email, string phoneNumber, string country, string zipCode, DateTime birthDate)
        {
            var response = await _registrationService.RegisterAsync(firstName, lastName, email, phoneNumber, country,
                zipCode, birthDate);

            // A successful response with null Data leaves the current UserData unchanged; the
            // caller still gets the response.
            if (!response.InternalError.HasValue && response.Response.Data != null)
            {
                UserManager.Instance.UserData = response.Response.Data;
            }

            return response;
        }
    }
}
