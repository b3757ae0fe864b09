using System;
using System.IO;
using PlanetBookmarks.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlanetBookmarks.Tests
{
    // The world is built once, as Host keeps its canvas for the whole process; each test gets a
    // galaxy with a seed of its own, so the plug-in starts it on a fresh bookmark list.
    public static class Game
    {
        public static readonly string Config = Path.Combine(Path.GetTempPath(), "planetbookmarks-" + Guid.NewGuid().ToString("N"));
        public static readonly string Cfg = Path.Combine(Config, "fenverel.dsp.planetbookmarks.cfg");
        private static int seed = 5000;

        // The first start reads a button size the user wrote, so the button is built 60 wide.
        static Game()
        {
            Directory.CreateDirectory(Config);
            File.WriteAllText(Cfg, "[Button]\nSize = 60\n");
            World.Start(Config);
            World.LoadPlugins();
            World.LoadGalaxy(Path.Combine(AppContext.BaseDirectory, "galaxy.txt"));
            World.Run(0.1f);
        }

        public static int Seed { get { return seed; } }

        public static string Bookmarks { get { return Path.Combine(Config, "PlanetBookmarks", "galaxy_" + seed + "_3.txt"); } }

        // The plug-in loaded anew from the cfg text given (none: defaults), then a new galaxy with
        // the bookmark file lines given, on the game view with the panel shut.
        public static void Fresh(string cfg = null, params string[] bookmarks)
        {
            seed++;
            if (cfg != null) File.WriteAllText(Cfg, cfg);
            else File.Delete(Cfg);
            Directory.CreateDirectory(Path.GetDirectoryName(Bookmarks));
            if (bookmarks.Length > 0) File.WriteAllLines(Bookmarks, bookmarks);
            World.LoadPlugins();
            World.LoadGalaxy(Path.Combine(AppContext.BaseDirectory, "galaxy.txt"));
            GameMain.data.gameDesc.galaxySeed = seed;
            foreach (string screen in new[] { "esc", "tech", "dyson", "dashboard", "starmap", "demo" }) Do("close " + screen);
            Do("open game");
            Do("typing off");
            Do("scale 1");
            Host.ClosePanel();
            UIRealtimeTip.shown.Clear();
        }

        public static string Do(string command) { return Program.Do(command); }

        public static string Show() { return Program.Do("show"); }

        // Drags the floating button so that its centre stands at x, y.
        public static void MoveButton(float x, float y)
        {
            Vector2 p = Host.ButtonRect.anchoredPosition;
            if (p.x != x || p.y != y) Do("drag " + (x - p.x) + " " + (y - p.y) + " icon");
        }

        public static int Count(string screen, string line)
        {
            int n = 0;
            foreach (string l in screen.Split('\n')) if (l.Trim() == line) n++;
            return n;
        }
    }
}
