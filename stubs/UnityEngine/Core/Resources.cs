// Stand-in of the Unity engine API (UnityEngine.Resources): not the real engine.
// Reads files under EngineLoop.resourcesPath; only TextAssets can be loaded.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (string.IsNullOrEmpty(path) || !typeof(T).IsAssignableFrom(typeof(TextAsset))) return null;
            string file = FindFile(EngineLoop.resourcesPath, path);
            if (file == null) return null;
            string name = Path.GetFileName(path.Replace('\\', '/').TrimEnd('/'));
            // Each call reads the file again and returns a new TextAsset, so two loads of one path
            // are not ==. Unity returns the same loaded asset.
            return (T)(Object)new TextAsset(name, File.ReadAllBytes(file));
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        static string FindFile(string root, string path)
        {
            if (string.IsNullOrEmpty(root)) return null;
            string rel = path.Replace('\\', '/').Trim('/');
            string dir = Path.GetDirectoryName(Path.Combine(root, rel));
            string name = Path.GetFileName(rel);
            if (dir == null || !Directory.Exists(dir)) return null;
            string match = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                string fileName = Path.GetFileName(f);
                string stem = Path.GetFileNameWithoutExtension(f);
                if (stem == name || fileName == name) return f;
                if (match == null && (string.Equals(stem, name, StringComparison.OrdinalIgnoreCase) || string.Equals(fileName, name, StringComparison.OrdinalIgnoreCase)))
                    match = f;
            }
            return match;
        }
    }
}
