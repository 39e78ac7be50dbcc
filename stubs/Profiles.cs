// Replacements for the framework's profile service and per-monitor storage, for real: one JSON
// file a storage name in the current profile's folder, <RootFolder>/<profile>/<name>.json, holding
// section, then key, then value, with enums by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using IXVEVO.Omen.Features.Services.Profiles.Common.ProfileService;

namespace IXVEVO.Omen.Features.Services.Profiles.Common.ProfileService
{
    public class ProfileManager
    {
        private readonly List<Action> _subscribers = new List<Action>();

        public static ProfileManager Instance { get; set; } = new ProfileManager();

        public string CurrentProfileName { get; private set; } = "Default";

        public void SubscribeProfileChanged(Action handler)
        {
            lock (_subscribers)
            {
                _subscribers.Add(handler);
            }
        }

        public void SwitchProfile(string name)
        {
            CurrentProfileName = name;
            Action[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber();
            }
        }
    }
}

namespace IXVEVO.Omen.Features.Services.Profiles.Common.Storage.Monitor
{
    public static class MonitorStorageHelper
    {
        private static readonly object _locker = new object();
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() }
        };

        public static string RootFolder { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXVEVO", "Omen", "Profiles");

        public static void CreateProfileStorage(string name)
        {
            lock (_locker)
            {
                if (!File.Exists(GetPath(name)))
                {
                    Save(name, new JsonObject());
                }
            }
        }

        public static bool CheckKeyExist(string section, string key, string name)
        {
            lock (_locker)
            {
                return Load(name)[section]?[key] != null;
            }
        }

        public static void SetProfileValue<T>(string section, string key, T value, string name)
        {
            lock (_locker)
            {
                var storage = Load(name);
                if (storage[section] is not JsonObject sectionNode)
                {
                    sectionNode = new JsonObject();
                    storage[section] = sectionNode;
                }

                sectionNode[key] = JsonSerializer.SerializeToNode(value, _options);
                Save(name, storage);
            }
        }

        /// <summary>
        /// A missing key reads as default(T).
        /// </summary>
        public static T GetProfileValue<T>(string section, string key, string name)
        {
            lock (_locker)
            {
                var node = Load(name)[section]?[key];
                return node == null ? default : node.Deserialize<T>(_options);
            }
        }

        private static string GetPath(string name)
        {
            return Path.Combine(RootFolder, ProfileManager.Instance.CurrentProfileName, name + ".json");
        }

        private static JsonObject Load(string name)
        {
            var path = GetPath(name);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }

        private static void Save(string name, JsonObject storage)
        {
            var path = GetPath(name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, storage.ToJsonString(_options));
        }
    }
}
