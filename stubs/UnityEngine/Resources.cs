// Stand-in for the Unity engine's Resources: loads assets by path from the folder Resources/ beside the game library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Assets by path under Resources/ (beside the Game library, else beside the program), case-insensitive, without
    /// the extension. .txt/.json are TextAssets, .prefab are prefabs in the plain format (see PrefabLoader), .png/.jpg
    /// are blank Texture2D/Sprite placeholders, .wav/.mp3/.ogg blank AudioClips. Each load of a file gives the same
    /// asset object until EngineLoop.Reset, which drops the cache. A missing path gives null.
    /// </summary>
    public static class Resources
    {
        private enum Kind { Text, Prefab, Image, Sound }

        private sealed class Entry
        {
            internal string m_File;      // full path
            internal string m_Display;   // relative path with extension, for messages
            internal Kind m_Kind;
        }

        private static readonly Dictionary<string, Kind> s_Extensions = new Dictionary<string, Kind>(StringComparer.OrdinalIgnoreCase)
        {
            [".txt"] = Kind.Text, [".json"] = Kind.Text, [".prefab"] = Kind.Prefab,
            [".png"] = Kind.Image, [".jpg"] = Kind.Image, [".jpeg"] = Kind.Image,
            [".wav"] = Kind.Sound, [".mp3"] = Kind.Sound, [".ogg"] = Kind.Sound,
        };

        private static readonly object s_Lock = new object();
        private static SortedDictionary<string, List<Entry>> s_Index;
        private static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        static Resources()
        {
            EngineLoop.s_OnReset += () => { lock (s_Lock) { s_Index = null; s_Cache.Clear(); } };
        }

        public static Object Load(string path) => Find(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Find(path, typeof(T));

        public static T[] LoadAll<T>(string path) where T : Object
        {
            lock (s_Lock)
            {
                string folder = Normalize(path);
                var list = new List<T>();
                foreach (var pair in Index)
                {
                    bool inside = folder.Length == 0 || pair.Key.Equals(folder, StringComparison.OrdinalIgnoreCase)
                        || pair.Key.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
                    if (!inside) continue;
                    foreach (var e in pair.Value)
                        if (AssetOf(e, typeof(T)) is T t) list.Add(t);
                }
                return list.ToArray();
            }
        }

        /// <summary>The first asset at path that is of the given type (for a prefab and a component type, its root's component).</summary>
        internal static Object Find(string path, Type type)
        {
            lock (s_Lock)
            {
                if (!Index.TryGetValue(Normalize(path), out var entries)) return null;
                foreach (var e in entries)
                {
                    Object a = AssetOf(e, type);
                    if (a != null) return a;
                }
                return null;
            }
        }

        private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        private static Object AssetOf(Entry e, Type type)
        {
            switch (e.m_Kind)
            {
                case Kind.Text:
                    return type.IsAssignableFrom(typeof(TextAsset)) ? Cached(e, typeof(TextAsset)) : null;
                case Kind.Sound:
                    return type.IsAssignableFrom(typeof(AudioClip)) ? Cached(e, typeof(AudioClip)) : null;
                case Kind.Image:
                    // the main asset of a picture is its Texture2D, as in Unity; a Sprite only when asked for
                    if (type.IsAssignableFrom(typeof(Texture2D))) return Cached(e, typeof(Texture2D));
                    return type == typeof(Sprite) ? Cached(e, typeof(Sprite)) : null;
                case Kind.Prefab:
                    if (type.IsAssignableFrom(typeof(GameObject))) return Cached(e, typeof(GameObject));
                    if (!typeof(Component).IsAssignableFrom(type)) return null;
                    var go = (GameObject)Cached(e, typeof(GameObject));
                    return go.GetComponent(type);
            }
            return null;
        }

        private static Object Cached(Entry e, Type type)
        {
            if (s_Cache.TryGetValue((e.m_File, type), out var a)) return a;
            string name = Path.GetFileNameWithoutExtension(e.m_File);
            if (type == typeof(GameObject))
            {
                // cached before its fields are resolved, so prefabs may refer to each other (or to themselves)
                try { return PrefabLoader.Build(e.m_File, e.m_Display, go => s_Cache[(e.m_File, type)] = go); }
                catch { s_Cache.Remove((e.m_File, type)); throw; }
            }
            if (type == typeof(TextAsset)) a = new TextAsset(File.ReadAllText(e.m_File)) { name = name };
            else if (type == typeof(AudioClip)) a = AudioClip.Placeholder(name);
            else if (type == typeof(Sprite)) a = Sprite.Placeholder(name);
            else a = new Texture2D(0, 0) { name = name };
            return s_Cache[(e.m_File, type)] = a;
        }

        private static SortedDictionary<string, List<Entry>> Index
        {
            get
            {
                if (s_Index != null) return s_Index;
                var index = new SortedDictionary<string, List<Entry>>(StringComparer.OrdinalIgnoreCase);
                string root = Root();
                if (root != null)
                    foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        if (!s_Extensions.TryGetValue(Path.GetExtension(file), out Kind kind)) continue;
                        string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                        string key = rel.Substring(0, rel.Length - Path.GetExtension(file).Length);
                        if (!index.TryGetValue(key, out var list)) index[key] = list = new List<Entry>();
                        list.Add(new Entry { m_File = file, m_Display = rel, m_Kind = kind });
                    }
                return s_Index = index;
            }
        }

        /// <summary>The game's scripts ("Game"), loaded if it is not yet; null when there is none.</summary>
        internal static Assembly GameAssembly()
        {
            try { return Assembly.Load("Game"); } catch (Exception) { }
            string file = Path.Combine(AppContext.BaseDirectory, "Game.dll");
            try { return File.Exists(file) ? Assembly.LoadFrom(file) : null; } catch (Exception) { return null; }
        }

        /// <summary>Resources/ beside the Game library, else beside the program.</summary>
        private static string Root()
        {
            string gameDir = GameAssembly() is Assembly game && game.Location.Length > 0 ? Path.GetDirectoryName(game.Location) : null;
            foreach (var dir in new[] { gameDir, AppContext.BaseDirectory })
            {
                if (string.IsNullOrEmpty(dir)) continue;
                string r = Path.Combine(dir, "Resources");
                if (Directory.Exists(r)) return r;
            }
            return null;
        }
    }
}
