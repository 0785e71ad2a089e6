using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using RegistroHorario.Helpers;

// Essentials (Preferences, SecureStorage, MainThread) are process-wide: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegistroHorario.Tests
{
    /// <summary>
    /// Starts the web-service stand-in (stubs/Server) on a free port with the data file below and
    /// points the app's Conexion at it through the "UrlWS" setting.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The ServerTests cases depend on this data: one company with two activities, users in
        /// several statuses, and an office with two workers. The two other companies each carry an
        /// account status.
        /// </summary>
        const string Data = """
            { "companies": [
              { "id": 5, "name": "ACME", "activities": [ { "id": 1, "name": "Comida" }, { "id": 2, "name": "Médico" } ],
                "users": [
                  { "id": 7, "name": "Ana", "serial": "SERIAL-1", "admin": true, "type": 3, "datetime": "2024-05-06T18:00:00" },
                  { "id": 8, "name": "Bea", "serial": "SERIAL-P" },
                  { "id": 9, "name": "Blas", "serial": "SERIAL-OLD", "status": "wrongCode" },
                  { "id": 10, "name": "Carla", "serial": "SERIAL-INACTIVE", "status": "inactive" } ],
                "offices": [ { "id": 27, "name": "Kiosko", "user": "kiosko", "password": "1234", "workers": [
                  { "id": 456, "name": "Luis", "device": 100123 }, { "id": 457, "name": "Marta", "device": 100123 } ] } ] },
              { "id": 7, "name": "INITECH", "status": "licenceOff", "users": [ { "id": 12, "name": "Dario", "serial": "SERIAL-OFF" } ] },
              { "id": 8, "name": "UMBRELLA", "status": "trialEnded", "users": [ { "id": 13, "name": "Elena", "serial": "SERIAL-TRIAL" } ] } ] }
            """;

        readonly StandIns standIns = new(Data);
        /// <summary>
        /// This is captured during field initialization, before the constructor swaps anything, so
        /// it holds the defaults that were active when the fixture was created.
        /// </summary>
        readonly (IPreferences, ISecureStorage, IServiceProvider) before = (Preferences.Default, SecureStorage.Default, App.Services);

        public ServerFixture()
        {
            // Registering NoLegacyStorage means any code that resolves ISecureStorageService from
            // App.Services gets empty answers.
            Install(new MemoryPreferences(), new MemorySecureStorage(),
                new ServiceCollection().AddSingleton<ISecureStorageService, NoLegacyStorage>().BuildServiceProvider());
            // This calls the non-public SetCustomImplementation by reflection. The first argument
            // makes every thread count as the main thread, and the second runs each dispatched
            // action at once on the calling thread, so main-thread calls finish before the test
            // continues.
            typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(action => action())]);
            // This must come after Install. Otherwise the address would go into the store that
            // Dispose puts back.
            Preferences.Set("UrlWS", standIns.Ws);
        }

        public void Dispose()
        {
            // The server is stopped before the defaults are restored, and each is undone
            // independently.
            standIns.Dispose();
            Install(before.Item1, before.Item2, before.Item3);
        }

        /// <summary>
        /// The Essentials defaults have no public setter, so the non-public static SetDefault
        /// methods are invoked by reflection. App.Services is assigned through its property on a
        /// null target, which means it is static.
        /// </summary>
        static void Install(IPreferences preferences, ISecureStorage secureStorage, IServiceProvider services)
        {
            typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [preferences]);
            typeof(SecureStorage).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, [secureStorage]);
            typeof(App).GetProperty(nameof(App.Services)).SetValue(null, services);
        }

        /// <summary>
        /// Values are keyed by the (sharedName, key) pair, so the same key under two shared names
        /// is stored separately.
        /// </summary>
        internal class MemoryPreferences : IPreferences
        {
            readonly Dictionary<(string, string), object> values = new();
            public bool ContainsKey(string key, string sharedName) => values.ContainsKey((sharedName, key));
            public void Remove(string key, string sharedName) => values.Remove((sharedName, key));
            /// <summary>
            /// The matching keys are copied to a list first, because removing from the dictionary
            /// while enumerating its Keys would throw.
            /// </summary>
            public void Clear(string sharedName) { foreach (var k in values.Keys.Where(k => k.Item1 == sharedName).ToList()) values.Remove(k); }
            public void Set<T>(string key, T value, string sharedName) => values[(sharedName, key)] = value;
            /// <summary>
            /// A missing key or a stored null returns defaultValue. A value of another type fails
            /// the cast: for example, an int stored under a key and read with T as long throws
            /// InvalidCastException.
            /// </summary>
            public T Get<T>(string key, T defaultValue, string sharedName) => values.TryGetValue((sharedName, key), out var v) && v != null ? (T)v : defaultValue;
        }

        class MemorySecureStorage : ISecureStorage
        {
            readonly Dictionary<string, string> values = new();
            /// <summary>
            /// A missing key yields null rather than throwing.
            /// </summary>
            public Task<string> GetAsync(string key) => Task.FromResult(values.GetValueOrDefault(key));
            public Task SetAsync(string key, string value) { values[key] = value; return Task.CompletedTask; }
            public bool Remove(string key) => values.Remove(key);
            public void RemoveAll() => values.Clear();
        }

        class NoLegacyStorage : ISecureStorageService
        {
            /// <summary>
            /// Every lookup returns null, and Remove always reports that nothing was removed.
            /// </summary>
            public Task<string> GetAsync(string key) => Task.FromResult<string>(null);
            public bool Remove(string key) => false;
            public void RemoveAll() { }
        }
    }
}
