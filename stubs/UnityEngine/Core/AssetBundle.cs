// Stand-in of the Unity engine API (UnityEngine.AssetBundle): not the real engine.
// A bundle is a zip file whose entries are its assets, loaded as TextAssets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly HashSet<string> s_Loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        string m_Path;
        Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>();
        List<TextAsset> m_LoadedAssets = new List<TextAsset>();

        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            string full = Path.GetFullPath(path);
            if (s_Loaded.Contains(full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            AssetBundle bundle = new AssetBundle();
            bundle.m_Path = full;
            bundle.m_Name = Path.GetFileName(path);
            try
            {
                // Every zip entry is read into memory at once. A real Unity bundle is a built
                // archive, not a zip.
                using (ZipArchive zip = ZipFile.OpenRead(full))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (e.FullName.EndsWith("/")) continue;
                        using (Stream s = e.Open())
                        using (MemoryStream ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            bundle.m_Entries[e.FullName] = ms.ToArray();
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                Debug.LogError("Failed to read data for the AssetBundle '" + path + "'.");
                return null;
            }
            s_Loaded.Add(full);
            return bundle;
        }

        public Object LoadAsset(string name)
        {
            if (m_Destroyed || name == null) return null;
            foreach (KeyValuePair<string, byte[]> e in m_Entries)
            {
                string entry = e.Key;
                string file = Path.GetFileName(entry);
                if (string.Equals(entry, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(file, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase))
                {
                    // Each match yields a new TextAsset named by the entry's file name without its
                    // extension, while Unity returns the asset as its own type.
                    TextAsset asset = new TextAsset(Path.GetFileNameWithoutExtension(file), e.Value);
                    m_LoadedAssets.Add(asset);
                    return asset;
                }
            }
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (m_Destroyed) return;
            if (unloadAllLoadedObjects)
                foreach (TextAsset a in m_LoadedAssets) a.m_Destroyed = true;
            m_LoadedAssets.Clear();
            m_Entries.Clear();
            s_Loaded.Remove(m_Path);
            m_Destroyed = true;
        }

        internal static void ResetBundles()
        {
            s_Loaded.Clear();
        }
    }
}
