// Stand-in for Unity.Services.Core: UnityServices, its state and its InitializationOptions. There is no
// services backend here, so initialisation succeeds at once, on this machine.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState
    {
        Uninitialized,
        Initializing,
        Initialized,
    }

    public class InitializationOptions
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
    }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static Task InitializeAsync(InitializationOptions options)
        {
            State = ServicesInitializationState.Initialized;
            return Task.CompletedTask;
        }
    }
}
