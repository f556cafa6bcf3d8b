// Stand-in for Unity.Services.Authentication: AuthenticationService and the SetProfile option. A sign-in
// service is not rebuilt: anonymous sign-in succeeds locally; the profile SetProfile gives is kept in the
// initialisation options and not read.
using System.Threading.Tasks;
using Unity.Services.Core;

namespace Unity.Services.Authentication
{
    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        Task SignInAnonymouslyAsync();
    }

    public static class AuthenticationService
    {
        public static IAuthenticationService Instance { get; } = new LocalAuthentication();

        private sealed class LocalAuthentication : IAuthenticationService
        {
            public bool IsSignedIn { get; private set; }

            public Task SignInAnonymouslyAsync()
            {
                IsSignedIn = true;
                return Task.CompletedTask;
            }
        }
    }

    public static class AuthenticationExtensions
    {
        internal const string ProfileKey = "com.unity.services.authentication.profile";

        /// <summary>Signs in as a separate player on the same device.</summary>
        public static InitializationOptions SetProfile(this InitializationOptions options, string profile)
        {
            options.Values[ProfileKey] = profile;
            return options;
        }
    }
}
