/*
 * Keeps planet bookmarks in memory and persists them to one text file per galaxy, keyed by seed
 * and star count. Sync reloads only when the current galaxy differs from the loaded one. Upsert
 * and Remove change just the list, so Save must be called to write it. Each line holds an id, a
 * tab and a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx;

namespace PlanetBookmarks
{
    internal class Bookmark { public int PlanetId; public string Name; }

    internal static class Store
    {
        public static readonly List<Bookmark> Items = new List<Bookmark>();
        private static string loadedKey;

        public static string Folder { get { return Path.Combine(Paths.ConfigPath, "PlanetBookmarks"); } }
        private static string FilePath { get { return Path.Combine(Folder, "galaxy_" + loadedKey + ".txt"); } }

        public static string CurrentKey()
        {
            GameData data = GameMain.data;
            if (data == null || data.gameDesc == null) return null;
            // Example: seed 12345 with 64 stars gives "12345_64", stored as galaxy_12345_64.txt.
            return data.gameDesc.galaxySeed + "_" + data.gameDesc.starCount;
        }

        // Called when a universe appears; returns true if it switched to a different galaxy.
        public static bool Sync()
        {
            string key = CurrentKey();
            if (key == null || key == loadedKey) return false;
            loadedKey = key;
            Load();
            return true;
        }

        /// <summary>
        /// A line is skipped if its tab is missing or first, its id is non-numeric or not positive,
        /// or its name is empty. For a repeated id the first line wins. Read errors are logged,
        /// leaving any entries read before the failure.
        /// </summary>
        private static void Load()
        {
            Items.Clear();
            try {
                if (!File.Exists(FilePath)) return;
                foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
                    int tab = line.IndexOf('\t');
                    int id;
                    if (tab <= 0 || !int.TryParse(line.Substring(0, tab), out id) || id <= 0) continue;
                    string name = line.Substring(tab + 1).Trim();
                    if (name.Length == 0 || Find(id) != null) continue;
                    Items.Add(new Bookmark { PlanetId = id, Name = name });
                }
            } catch (Exception e) { PlanetBookmarksPlugin.Log.LogError("Could not read bookmarks: " + e); }
        }

        public static void Save()
        {
            // Nothing is written until Sync has loaded a galaxy, so the file name never uses a
            // null key.
            if (loadedKey == null) return;
            try {
                Directory.CreateDirectory(Folder);
                StringBuilder sb = new StringBuilder();
                foreach (Bookmark b in Items) sb.Append(b.PlanetId).Append('\t').Append(b.Name).Append('\n');
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            } catch (Exception e) { PlanetBookmarksPlugin.Log.LogError("Could not save bookmarks: " + e); }
        }

        public static Bookmark Find(int planetId)
        {
            foreach (Bookmark b in Items) if (b.PlanetId == planetId) return b;
            return null;
        }

        public static void Upsert(int planetId, string name)
        {
            name = Clean(name);
            Bookmark b = Find(planetId);
            if (b != null) { b.Name = name; return; }
            Items.Add(new Bookmark { PlanetId = planetId, Name = name });
        }

        public static void Remove(int planetId)
        {
            Items.RemoveAll(b => b.PlanetId == planetId);
        }

        /// <summary>
        /// Tabs and line breaks become spaces so a name cannot split its line or its id field. The
        /// result is trimmed and cut to 40 characters; for example, " Home\tBase " becomes "Home
        /// Base".
        /// </summary>
        public static string Clean(string s)
        {
            if (s == null) return "";
            s = s.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
            return s.Length > 40 ? s.Substring(0, 40) : s;
        }
    }
}
