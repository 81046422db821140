// Stand-in for the Unity engine (not the real engine): assets from the Resources folder of the
// build output, PlayerPrefs kept in a file, and WWW downloads (WWW_ROOT stands in for the CDN).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public class ScriptableObject : Object { }

    /// <summary>Blank placeholder art.</summary>
    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        private static string Root
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        /// <summary>The host registers a prefab under its Resources path; it stays out of the scene.</summary>
        public static void Register(string path, GameObject prefab)
        {
            prefab.asset = true;
            prefabs[path] = prefab;
        }

        internal static void Clear()
        {
            prefabs.Clear();
        }

        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject))
            {
                if (!prefabs.ContainsKey(path))
                {
                    Register(path, new GameObject(Path.GetFileName(path))); // missing art: a blank object
                }
                return prefabs[path] as T;
            }
            string file = Find(path);
            if (file == null)
            {
                return null;
            }
            Object asset;
            if (typeof(T) == typeof(TextAsset))
            {
                asset = new TextAsset { text = File.ReadAllText(file) };
            }
            else if (typeof(T) == typeof(Sprite))
            {
                asset = new Sprite();
            }
            else if (typeof(T) == typeof(AudioClip))
            {
                asset = new AudioClip { length = WavLength(File.ReadAllBytes(file)) };
            }
            else
            {
                // A ScriptableObject: its fields from JSON; a field holding an asset names its Resources path.
                var settings = new JsonSerializerSettings();
                settings.Converters.Add(new AssetReferenceConverter());
                asset = (Object)JsonConvert.DeserializeObject(File.ReadAllText(file), typeof(T), settings);
            }
            asset.name = Path.GetFileName(path);
            return asset as T;
        }

        private static string Find(string path)
        {
            string folder = Path.Combine(Root, Path.GetDirectoryName(path));
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(path))
                {
                    return file;
                }
            }
            return null;
        }

        private static float WavLength(byte[] wav)
        {
            if (wav.Length < 44)
            {
                return 0f;
            }
            int byteRate = BitConverter.ToInt32(wav, 28);
            int dataSize = BitConverter.ToInt32(wav, 40);
            return byteRate > 0 ? (float)dataSize / byteRate : 0f;
        }

        private class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(AudioClip);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                string path = (string)reader.Value;
                return path == null ? null : Load<AudioClip>(path);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>Key-value settings kept in a file under Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";
        private static Dictionary<string, JToken> values;

        private static Dictionary<string, JToken> Values
        {
            get
            {
                if (values == null)
                {
                    string file = Path.Combine(Application.persistentDataPath, FileName);
                    values = File.Exists(file)
                        ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(file))
                        : new Dictionary<string, JToken>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out JToken value) && value.Type == JTokenType.Integer ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out JToken value) && value.Type == JTokenType.String ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        internal static void Unload()
        {
            values = null;
        }
    }

    /// <summary>
    /// Downloads a URL in the background. Where WWW_ROOT names a folder, https://HOST/PATH is read
    /// from WWW_ROOT/HOST/PATH; otherwise the request goes out.
    /// </summary>
    public class WWW
    {
        private readonly Task<byte[]> download;

        public WWW(string url)
        {
            // the WWW_ROOT folder is on this machine: its read is done at once; a network request runs in the background
            download = new Task<byte[]>(() => Fetch(url));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WWW_ROOT")))
            {
                download.Start();
            }
            else
            {
                download.RunSynchronously();
            }
        }

        public bool isDone
        {
            get { return download.IsCompleted; }
        }

        public string error
        {
            get { return download.IsFaulted ? download.Exception.GetBaseException().Message : null; }
        }

        public byte[] bytes
        {
            get { return download.Status == TaskStatus.RanToCompletion ? download.Result : new byte[0]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }

        private static byte[] Fetch(string url)
        {
            var uri = new Uri(url);
            string root = Environment.GetEnvironmentVariable("WWW_ROOT");
            if (!string.IsNullOrEmpty(root))
            {
                string file = Path.Combine(root, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
                if (!File.Exists(file))
                {
                    throw new FileNotFoundException("404 Not Found: " + url);
                }
                return File.ReadAllBytes(file);
            }
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
            {
                return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
        }
    }
}
