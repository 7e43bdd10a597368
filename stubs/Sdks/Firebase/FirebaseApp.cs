// Stand-in for the Firebase Unity SDK core (Firebase.App): FirebaseApp and DependencyStatus.
// Dependencies are always available.
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavilableMissing,
        UnavailablePermission,
        UnavailableUpdaterequired,
        UnavailableUpdating,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        private static FirebaseApp _defaultInstance;

        private FirebaseApp()
        {
        }

        /// <summary>
        /// Here this reads no configuration file, while Firebase builds the default app from the
        /// project's google-services settings.
        /// </summary>
        public static FirebaseApp DefaultInstance => _defaultInstance ??= new FirebaseApp();

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
