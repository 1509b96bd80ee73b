// Stand-in for Unity's assets, audio, rendering, animation and PlayerPrefs, written for this
// project: Resources reads files beside the program; nothing is drawn or heard. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Unlike Unity, which also calls the new instance's Awake and OnEnable, this stub only
        /// constructs the object.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Material(string name) { this.name = name; }
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out float v) ? v : 0f;
    }

    public class AudioClip : Object
    {
        public int samples { get; internal set; }
        public int frequency { get; internal set; } = 1;
        public float length => (float)samples / frequency;
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Unity's dspTime counts the audio system's processed samples in seconds; this stub
        /// returns the game clock, so times given to PlayScheduled share the Time.time scale.
        /// </summary>
        public static double dspTime => Time.time;
    }

    /// <summary>Keeps what is playing; nothing is heard. A clip that does not loop stops after its length.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute;
        float startedAt = float.NaN;
        public bool isPlaying => !float.IsNaN(startedAt) && Time.time >= startedAt && (loop || clip == null || Time.time < startedAt + clip.length);
        public void Play() => startedAt = Time.time;
        public void PlayScheduled(double time) => startedAt = (float)time;
        public void Stop() => startedAt = float.NaN;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        /// <summary>Triggers set, in order (what a state machine would consume).</summary>
        public readonly List<string> triggers = new List<string>();
        public void SetTrigger(string name) => triggers.Add(name);
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        public Material material;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class MeshRenderer : Renderer { }

    public enum RenderTextureFormat { ARGB32 }
    public enum TextureFormat { RGBA32 }

    public class RenderTexture : Object
    {
        public static RenderTexture active { get; set; }
        public readonly int width, height;
        /// <summary>
        /// The depth and format arguments are ignored here; Unity uses them to allocate the
        /// texture's depth buffer and pixel format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }

    /// <summary>Render draws nothing: its target stays transparent.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public void Render() { }
    }

    public class Texture2D : Object
    {
        public readonly int width, height;
        readonly byte[] pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new byte[width * height * 4]; }
        /// <summary>Copies from RenderTexture.active, which a stand-in camera leaves transparent.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Empty here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>A real PNG (8-bit RGBA, no filter) of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--) { raw.WriteByte(0); raw.Write(pixels, y * width * 4, width * 4); }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, width); BigEndian(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }

    /// <summary>
    /// Reads Resources/ beside the program: ScriptableObjects from .json, Sprite from .png, AudioClip
    /// from .wav (length from its header), Material from .mat (name only). One path gives one instance.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string ext = Extension(typeof(T));
            if (ext == null) return null;
            string file = Path.Combine(Root, path + ext);
            if (!loaded.TryGetValue(file, out Object o))
            {
                o = File.Exists(file) ? Read(typeof(T), file) : null;
                loaded[file] = o;
            }
            return o as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path), ext = Extension(typeof(T));
            if (ext == null || !Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*" + ext).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(Path.GetRelativePath(Root, f)[..^ext.Length])).Where(x => x != null).ToArray();
        }

        static string Extension(Type t) =>
            typeof(ScriptableObject).IsAssignableFrom(t) ? ".json" : t == typeof(Sprite) ? ".png" : t == typeof(AudioClip) ? ".wav" : t == typeof(Material) ? ".mat" : null;

        static Object Read(Type t, string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (t == typeof(Sprite)) return new Sprite { name = name };
            if (t == typeof(Material)) return new Material(name);
            if (t == typeof(AudioClip))
            {
                byte[] b = File.ReadAllBytes(file);
                int rate = BitConverter.ToInt32(b, 24), blockAlign = BitConverter.ToInt16(b, 32), dataSize = 0;
                for (int at = 12; at + 8 <= b.Length; at += 8 + BitConverter.ToInt32(b, at + 4))
                    if (b[at] == 'd' && b[at + 1] == 'a' && b[at + 2] == 't' && b[at + 3] == 'a') { dataSize = BitConverter.ToInt32(b, at + 4); break; }
                return new AudioClip { name = name, frequency = rate, samples = dataSize / Math.Max(1, blockAlign) };
            }
            ScriptableObject so = ScriptableObject.CreateInstance(t);
            JsonConvert.PopulateObject(File.ReadAllText(file), so);
            so.name = name;
            return so;
        }

        internal static void Reset() => loaded.Clear();
    }

    /// <summary>Kept in memory; written as JSON in Application.persistentDataPath by Save() and on quit, read at start.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values => values ??= File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();

        public static void SetInt(string key, int value) => Values[key] = (long)value;
        public static void SetFloat(string key, float value) => Values[key] = (double)value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static int GetInt(string key) => Values.TryGetValue(key, out object v) && v is long l ? (int)l : 0;
        public static float GetFloat(string key) => Values.TryGetValue(key, out object v) && v is double d ? (float)d : 0f;
        public static string GetString(string key) => Values.TryGetValue(key, out object v) && v is string s ? s : "";

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        /// <summary>Tests start from empty prefs (nothing is read from disk after a reset).</summary>
        internal static void Reset() => values = new Dictionary<string, object>();
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps exposed parameter values (volumes in dB).</summary>
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// This stub accepts any name and always returns true. Unity returns false for a parameter
        /// that the mixer does not expose, and its GetFloat reports an exposed parameter's current
        /// value even if it was never set, whereas here it reports only values that were set.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ScriptableRendererFeature : ScriptableObject
    {
        public bool isActive { get; private set; }
        public void SetActive(bool active) => isActive = active;
    }
}
