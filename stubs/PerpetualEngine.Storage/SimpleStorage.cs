// Stand-in for PerpetualEngine.Storage.SimpleStorage (not served here): a key/value store kept as
// JSON in one file per group, in the application's data folder, so values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PerpetualEngine.Storage
{
    public class SimpleStorage
    {
        static readonly object sync = new object();
        static string folder;

        readonly string path;

        SimpleStorage(string group)
        {
            path = Path.Combine(Folder, group + ".json");
        }

        /// <summary>
        /// The folder the groups are kept in: the one set by SetContext, else JALRIZA_DATA_DIR,
        /// else the user's local application data.
        /// </summary>
        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    folder = Environment.GetEnvironmentVariable("JALRIZA_DATA_DIR")
                        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JalriZa");
                }
                return folder;
            }
            set { folder = value; }
        }

        /// <summary>
        /// Android hands the application context here before any use; the folder itself comes
        /// from Folder.
        /// </summary>
        public static void SetContext(Android.Content.Context context)
        {
        }

        public static SimpleStorage EditGroup(string group)
        {
            return new SimpleStorage(group);
        }

        public bool HasKey(string key)
        {
            lock (sync) return Load().ContainsKey(key);
        }

        public T Get<T>(string key)
        {
            lock (sync)
            {
                string json;
                return Load().TryGetValue(key, out json) ? JsonConvert.DeserializeObject<T>(json) : default(T);
            }
        }

        public void Put<T>(string key, T value)
        {
            lock (sync)
            {
                var values = Load();
                values[key] = JsonConvert.SerializeObject(value);
                Save(values);
            }
        }

        public void Delete(string key)
        {
            lock (sync)
            {
                var values = Load();
                if (values.Remove(key)) Save(values);
            }
        }

        Dictionary<string, string> Load()
        {
            return File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        void Save(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values));
        }
    }
}
