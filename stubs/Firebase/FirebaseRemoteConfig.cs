// Stand-in for the Firebase Unity SDK's Firebase.RemoteConfig (FirebaseRemoteConfig, ConfigValue, ConfigInfo).
// A fetch reads a settings file of this machine instead of the Firebase service: the JSON object in the file named by
// the environment variable GAME_REMOTE_CONFIG, else stubs/Firebase/remote_config.json found from the program's folder
// upwards. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public enum ValueSource
    {
        StaticValue,
        DefaultValue,
        RemoteValue,
    }

    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending,
    }

    public enum FetchFailureReason
    {
        Invalid,
        /// <summary>
        /// Firebase's own enum also has Throttled at 1, which no fetch here can report, so
        /// ThrottledEndTime is never set either.
        /// </summary>
        Error = 2,
    }

    public class ConfigInfo
    {
        public DateTime FetchTime { get; internal set; }
        public LastFetchStatus LastFetchStatus { get; internal set; } = LastFetchStatus.Pending;
        public FetchFailureReason LastFetchFailureReason { get; internal set; } = FetchFailureReason.Invalid;
        public DateTime ThrottledEndTime { get; internal set; }
    }

    public struct ConfigValue
    {
        readonly string value;

        public ValueSource Source { get; private set; }

        internal ConfigValue(string value, ValueSource source)
        {
            this.value = value;
            Source = source;
        }

        public string StringValue { get { return value ?? string.Empty; } }

        public bool BooleanValue
        {
            get
            {
                switch (StringValue.Trim().ToLowerInvariant())
                {
                    case "1": case "true": case "t": case "yes": case "y": case "on":
                        return true;
                }
                return false;
            }
        }

        public long LongValue
        {
            get
            {
                long result;
                return long.TryParse(StringValue.Trim(), out result) ? result : 0;
            }
        }
    }

    public static class FirebaseRemoteConfig
    {
        public const string EnvironmentVariable = "GAME_REMOTE_CONFIG";
        const string DefaultFile = "stubs/Firebase/remote_config.json";

        static readonly object sync = new object();
        static Dictionary<string, string> defaults = new Dictionary<string, string>();
        static Dictionary<string, string> fetched;
        static Dictionary<string, string> active = new Dictionary<string, string>();
        static readonly ConfigInfo info = new ConfigInfo();

        public static ConfigInfo Info { get { return info; } }

        public static void SetDefaults(IDictionary<string, object> values)
        {
            var table = new Dictionary<string, string>();
            foreach (var pair in values)
            {
                table[pair.Key] = pair.Value is bool ? ((bool)pair.Value ? "true" : "false") : Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            lock (sync) defaults = table;
        }

        /// <summary>Reads the settings file at once; the task faults when the file cannot be read.</summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            // cacheExpiration is ignored, so every call reads the settings file again; Firebase
            // uses its cached values instead of fetching when they are younger than it.
            try
            {
                var table = ReadSettings(SettingsPath());
                lock (sync) fetched = table;
                info.FetchTime = DateTime.Now;
                info.LastFetchStatus = LastFetchStatus.Success;
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                info.LastFetchStatus = LastFetchStatus.Failure;
                info.LastFetchFailureReason = FetchFailureReason.Error;
                return Task.FromException(e);
            }
        }

        /// <summary>Makes the last fetched values the ones GetValue answers; false when nothing was fetched.</summary>
        public static bool ActivateFetched()
        {
            lock (sync)
            {
                if (fetched == null) return false;
                active = fetched;
                fetched = null;
                return true;
            }
        }

        /// <summary>
        /// configNamespace is ignored and all keys share one table, unlike Firebase, which keeps
        /// each namespace's values apart.
        /// </summary>
        public static ConfigValue GetValue(string key, string configNamespace)
        {
            string value;
            lock (sync)
            {
                if (active.TryGetValue(key, out value)) return new ConfigValue(value, ValueSource.RemoteValue);
                if (defaults.TryGetValue(key, out value)) return new ConfigValue(value, ValueSource.DefaultValue);
            }
            return new ConfigValue(string.Empty, ValueSource.StaticValue);
        }

        static string SettingsPath()
        {
            var path = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (!string.IsNullOrEmpty(path)) return path;
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, DefaultFile);
                    if (File.Exists(candidate)) return candidate;
                }
            }
            throw new FileNotFoundException("remote config settings not found (set " + EnvironmentVariable + ")", DefaultFile);
        }

        // Strings are taken as they are; any other JSON value (bool, number, array) as its JSON text.
        static Dictionary<string, string> ReadSettings(string path)
        {
            var table = new Dictionary<string, string>();
            using (var document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                foreach (var property in document.RootElement.EnumerateObject())
                {
                    table[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }
            return table;
        }
    }
}
