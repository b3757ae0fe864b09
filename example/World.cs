// The hosts' part, for the example and the tests: the engine's screen and frames, the game (a
// galaxy from a file, the player, the UI root and its screens) and BepInEx loading the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace PlanetBookmarks.Example
{
    /// <summary>
    /// Start sets Ui, and Program's screen commands read it. manager keeps the current plug-in
    /// object from one load to the next.
    /// </summary>
    public static class World
    {
        public static UIGame Ui;
        private static GameObject manager;

        /// <summary>
        /// Paths.ConfigPath must be set here before LoadPlugins runs. The EventSystem sets itself
        /// as EventSystem.current, which the pointer input reads. The game's screens hang under UI
        /// Root, so their canvas has a parent and stays out of the example's list of root canvases.
        /// </summary>
        public static void Start(string configPath)
        {
            Paths.ConfigPath = configPath;
            Screen.SetResolution(1920, 1080, false);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            UIRoot root = new GameObject("UI Root").AddComponent<UIRoot>();
            UIRoot.instance = root;
            root.overlayCanvas = Child<Canvas>("Overlay Canvas", root.transform);
            Ui = root.uiGame = Child<UIGame>("Game UI", root.overlayCanvas.transform);
            Ui.escMenu = Child<ManualBehaviour>("Esc Menu", Ui.transform);
            Ui.techTree = Child<ManualBehaviour>("Tech Tree", Ui.transform);
            Ui.dysonEditor = Child<ManualBehaviour>("Dyson Editor", Ui.transform);
            Ui.dashboard = Child<ManualBehaviour>("Dashboard", Ui.transform);
            Ui.starmap = Child<UIStarmap>("Starmap", Ui.transform);
            Ui.active = true;
            GameMain.instance = new GameMain();
            GameMain.isRunning = true;
        }

        private static T Child<T>(string name, Transform parent) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        // As BepInEx does: every plug-in class of the plug-in's assembly goes on the manager
        // object. Loading again stands for the next start of the game.
        public static void LoadPlugins()
        {
            // Destroying the old manager removes the previous plug-in instance, so only one runs.
            // The new one reads the same settings file, as it would after a restart.
            if (manager != null) Object.Destroy(manager);
            manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            foreach (Type t in typeof(PlanetBookmarksPlugin).Assembly.GetTypes())
                if (typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin), false)) manager.AddComponent(t);
        }

        public static void LoadGalaxy(string path)
        {
            // A new GameData replaces the old one whole, player included, so loading a galaxy
            // during a session also resets the player.
            GameData d = new GameData { gameDesc = new GameDesc(), galaxy = new GalaxyData(), mainPlayer = new Player() };
            List<StarData> stars = new List<StarData>();
            List<PlanetData> planets = new List<PlanetData>();
            int start = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                // Each line is "kind: field; field; ...". Lines starting with #, lines with no
                // colon and unknown kinds are skipped.
                if (line.StartsWith("#") || colon < 0) continue;
                string[] f = line.Substring(colon + 1).Split(';').Select(s => s.Trim()).ToArray();
                switch (line.Substring(0, colon).Trim())
                {
                    case "galaxy": d.gameDesc.galaxySeed = int.Parse(f[0]); d.gameDesc.starCount = int.Parse(f[1]); break;
                    case "star": stars.Add(new StarData { id = int.Parse(f[0]), displayName = f[1], uPosition = Position(f[2], new VectorLF3()) }); break;
                    case "planet":
                        // Planet fields are id; star id; name; type; position from the star;
                        // radius. The star must be on an earlier line, or First throws, and the id
                        // doubles as the astro id. For example, star 1 at "100 0 0" and planet
                        // position "10 0 0" put the planet at 110, 0, 0.
                        StarData star = stars.First(s => s.id == int.Parse(f[1]));
                        planets.Add(new PlanetData { id = int.Parse(f[0]), astroId = int.Parse(f[0]), star = star, displayName = f[2],
                            typeString = f[3], uPosition = Position(f[4], star.uPosition), realRadius = float.Parse(f[5]) });
                        break;
                    // With no player line, the start is planet 0.
                    case "player": start = int.Parse(f[0]); break;
                }
            }
            foreach (StarData s in stars)
            {
                // Planets are grouped by their star object, in file order.
                s.planets = planets.Where(p => p.star == s).ToArray();
                s.planetCount = s.planets.Length;
            }
            d.galaxy.stars = stars.ToArray();
            GameMain.data = d;
            Land(d.galaxy.PlanetById(start));
        }

        private static VectorLF3 Position(string text, VectorLF3 from)
        {
            // Any run of spaces separates the numbers, and fewer than three numbers throws.
            double[] v = text.Split(' ').Where(s => s.Length > 0).Select(double.Parse).ToArray();
            return new VectorLF3(from.x + v[0], from.y + v[1], from.z + v[2]);
        }

        // On a planet, or (null) lifted off into space in the same system.
        public static void Land(PlanetData planet)
        {
            GameData d = GameMain.data;
            d.localPlanet = planet;
            // With null, the star and the player's position are left as they were, and that is
            // what keeps a lifted-off player in the same system.
            if (planet == null) return;
            d.localStar = planet.star;
            d.mainPlayer.uPosition = planet.uPosition;
        }

        // Out in deep space, in no system.
        public static void FlyTo(VectorLF3 position)
        {
            GameMain.data.localPlanet = null;
            GameMain.data.localStar = null;
            GameMain.data.mainPlayer.uPosition = position;
        }

        public static PlanetData Planet(string nameOrId)
        {
            // The id is compared as text, so "05" does not match planet 5. Names ignore case, and
            // the first match in star order wins.
            foreach (StarData s in GameMain.galaxy.stars)
                foreach (PlanetData p in s.planets)
                    if (p.id.ToString() == nameOrId || string.Equals(p.displayName, nameOrId, StringComparison.OrdinalIgnoreCase)) return p;
            throw new ArgumentException("no planet " + nameOrId);
        }

        // The engine's frames, 60 a second.
        public static void Run(float seconds)
        {
            // The loop always runs at least one frame, even for zero seconds. The 0.001 margin
            // absorbs float rounding, so 0.05 s gives three frames and 1 s gives sixty.
            do { Frame.Step(1f / 60f); seconds -= 1f / 60f; } while (seconds > 0.001f);
        }
    }
}
