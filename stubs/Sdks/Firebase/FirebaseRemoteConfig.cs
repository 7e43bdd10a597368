// Stand-in for Firebase Remote Config (Firebase.RemoteConfig): no remote values exist, so every key
// answers the default it was given (SetDefaultsAsync); a fetch succeeds and brings nothing new.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending
    }

    public class ConfigInfo
    {
        public DateTime FetchTime { get; internal set; }

        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
    }

    public struct ConfigValue
    {
        private static readonly string[] TrueValues = { "1", "true", "t", "yes", "y", "on" };

        private readonly string _value;

        internal ConfigValue(string value)
        {
            _value = value;
        }

        public string StringValue => _value ?? string.Empty;

        public bool BooleanValue => Array.IndexOf(TrueValues, StringValue.ToLowerInvariant()) >= 0;
    }

    public sealed class FirebaseRemoteConfig
    {
        private static FirebaseRemoteConfig _defaultInstance;

        private readonly Dictionary<string, string> _defaults = new();

        public static FirebaseRemoteConfig DefaultInstance => _defaultInstance ??= new FirebaseRemoteConfig();

        public ConfigInfo Info { get; } = new ConfigInfo();

        public Task SetDefaultsAsync(IDictionary<string, object> defaults)
        {
            foreach (var pair in defaults)
            {
                _defaults[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// cacheExpiration is ignored and no request is made, so the fetch cannot fail or be
        /// throttled; Firebase skips the network only while its cached values are younger than
        /// cacheExpiration.
        /// </summary>
        public Task FetchAsync(TimeSpan cacheExpiration)
        {
            Info.LastFetchStatus = LastFetchStatus.Success;
            Info.FetchTime = DateTime.UtcNow;
            return Task.CompletedTask;
        }

        public Task<bool> ActivateAsync()
        {
            return Task.FromResult(false);
        }

        public ConfigValue GetValue(string key)
        {
            return new ConfigValue(_defaults.TryGetValue(key, out var value) ? value : null);
        }
    }
}
