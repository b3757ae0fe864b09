// The example: loads the plug-in as BepInEx does into a game played from a galaxy file, then takes
// the player's mouse and keyboard as commands, one a line (the README lists them), runs frames
// after each and prints the tips, the log and, on "show", the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlanetBookmarks.Example
{
    public static class Program
    {
        /// <summary>
        /// The first argument is the galaxy file and the second the settings folder, each with a
        /// default. Start must run before LoadPlugins, because the plug-in base class reads
        /// Paths.ConfigPath when it is constructed.
        /// </summary>
        public static void Main(string[] args)
        {
            World.Start(args.Length > 1 ? args[1] : Path.Combine("BepInEx", "config"));
            World.LoadGalaxy(args.Length > 0 ? args[0] : Path.Combine("example", "galaxy.txt"));
            World.LoadPlugins();
            // The screen is printed once before any input. The loop then ends at the end of input,
            // or on a line that trims to exactly "quit" (the case must match).
            Console.Write(Do("show"));
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") Console.Write(Do(line));
        }

        /// <summary>
        /// Runs one command and returns all it printed. An exception from the command becomes an
        /// "error:" line instead of ending the session, and the frames, tips and screen that follow
        /// still run.
        /// </summary>
        public static string Do(string line)
        {
            StringWriter o = new StringWriter();
            string[] w = line.Trim().Split(new[] { ' ' }, 2);
            string verb = w[0].ToLowerInvariant(), rest = w.Length > 1 ? w[1].Trim() : "";
            // For the commands that take numbers, a holds up to three words of the rest. "drag 10
            // -5 Planet list" gives 10, -5 and "Planet list": the limit of three keeps the spaces
            // in the last word.
            string[] a = rest.Split(new[] { ' ' }, 3);
            try
            {
                switch (verb)
                {
                    case "": case "show": break;
                    // click needs a match that has a click handler on itself or a parent, so a
                    // label inside a button is found but plain text is skipped. hover and leave
                    // accept any match.
                    case "click": PointerInput.Click(Find(rest, PointerInput.Owner<IPointerClickHandler>)); break;
                    case "hover": PointerInput.Enter(Find(rest, go => go)); break;
                    case "leave": PointerInput.Exit(Find(rest, go => go)); break;
                    case "drag":
                        // The target must have a drag handler on itself or a parent. With "drag 0
                        // 0 ..." no drag events go out, so it is only a press and a click.
                        PointerInput.Drag(Find(a[2], PointerInput.Owner<IDragHandler>), new Vector2(float.Parse(a[0]), float.Parse(a[1])));
                        break;
                    case "type":
                        // The field is the first word, so its name cannot hold a space. The text
                        // is everything after one space: "type search Mars base" enters "Mars
                        // base", and "type search" alone clears the field.
                        InputField field = Find(a[0], go => go.GetComponent<InputField>() != null ? go : null).GetComponent<InputField>();
                        field.ActivateInputField();
                        field.text = rest.Length > a[0].Length ? rest.Substring(a[0].Length + 1) : "";
                        break;
                    case "key": Press(rest); break;
                    case "wait": World.Run(float.Parse(rest)); break;
                    case "goto": World.Land(World.Planet(rest)); break;
                    case "space":
                        // Without coordinates the player lifts off but stays in the current star
                        // system. With three numbers the player leaves every system for that
                        // absolute position.
                        if (rest.Length == 0) World.Land(null);
                        else World.FlyTo(new VectorLF3(double.Parse(a[0]), double.Parse(a[1]), double.Parse(a[2])));
                        break;
                    case "open": case "close": SetScreen(rest, verb == "open"); break;
                    // Any word other than "on", or no word, turns typing off.
                    case "typing": VFInput.inputing = rest == "on"; break;
                    case "scale": UIRoot.instance.overlayCanvas.scaleFactor = float.Parse(rest); break;
                    case "galaxy": World.LoadGalaxy(rest); break;
                    // "guide off" stores 0 for no target. Otherwise the planet is looked up by id
                    // or name and its astro id is stored.
                    case "guide": GameMain.mainPlayer.navigation.indicatorAstroId = rest == "off" ? 0 : World.Planet(rest).astroId; break;
                    default: o.WriteLine("unknown command: " + verb); break;
                }
            }
            catch (Exception e) { o.WriteLine("error: " + e.Message); }
            // Three frames of 1/60 s follow every command, failed and unknown ones included, so
            // code driven by frames reacts before the tips and the screen are read.
            World.Run(0.05f);
            foreach (string tip in UIRealtimeTip.shown) o.WriteLine("tip: " + tip);
            // Clearing the list makes each command report only the tips raised while it ran.
            UIRealtimeTip.shown.Clear();
            if (verb == "show") Show(o);
            return o.ToString();
        }

        // "LeftControl+B": the modifiers and the key go down for one frame, then up.
        private static void Press(string combo)
        {
            // Key names are parsed ignoring case, and an unknown name throws before any key goes
            // down. All the keys go down together, so each one reads as just pressed in that
            // frame; releasing them after one step means the following frames see none held.
            KeyCode[] keys = combo.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim(), true)).ToArray();
            foreach (KeyCode k in keys) Input.SetKey(k, true);
            Frame.Step(1f / 60f);
            foreach (KeyCode k in keys) Input.SetKey(k, false);
        }

        private static void SetScreen(string name, bool open)
        {
            UIGame ui = World.Ui;
            switch (name)
            {
                case "esc": ui.escMenu.active = open; break;
                case "tech": ui.techTree.active = open; break;
                case "dyson": ui.dysonEditor.active = open; break;
                case "dashboard": ui.dashboard.active = open; break;
                case "starmap": ui.starmap.active = open; break;
                case "demo": GameMain.instance.isMenuDemo = open; break;
                case "game": GameMain.isRunning = open; break;
                default: throw new ArgumentException("no screen " + name + " (esc, tech, dyson, dashboard, starmap, demo, game)");
            }
        }

        // The plug-in's screens are the root canvases; the game's own UI sits under UI Root.
        private static Transform[] Canvases()
        {
            // Find and Show both walk these canvases in the order FindObjectsOfType returns them,
            // and that order decides what "first" and "#2" mean.
            return UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.transform.parent == null).Select(c => c.transform).ToArray();
        }

        // The N-th visible object, in screen order, whose name or text is the target and that has
        // an owner for the action (a button and its label count once): "DEL#2" is the second DEL.
        private static GameObject Find(string target, Func<GameObject, GameObject> owner)
        {
            HashSet<GameObject> counted = new HashSet<GameObject>();
            int n = 1, hash = target.LastIndexOf('#');
            // hash > 0 keeps a target that starts with # whole. TryParse sets n to 0 when the
            // suffix is not a number, so the else restores 1 and the # stays part of the name:
            // "Note#a" looks for "Note#a". A count of 0 or less goes past zero without ever
            // equalling it, so the search ends in the throw.
            if (hash > 0 && int.TryParse(target.Substring(hash + 1), out n)) target = target.Substring(0, hash).Trim();
            else n = 1;
            foreach (Transform c in Canvases())
                foreach (Transform t in c.GetComponentsInChildren<Transform>(false))
                {
                    // Only active objects are walked. A match is the object's name or the text of
                    // an enabled Text on it, either one ignoring case.
                    if (!Same(t.gameObject.name, target) && !Same(Label(t.gameObject), target)) continue;
                    GameObject o = owner(t.gameObject);
                    // A button and its label resolve to the same owner, so the set counts them
                    // once. The object returned is the match itself, not its owner, and the
                    // pointer input walks up from it again.
                    if (o != null && counted.Add(o) && --n == 0) return t.gameObject;
                }
            throw new ArgumentException("nothing on the screen called \"" + target + "\"");
        }

        private static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        private static string Label(GameObject go)
        {
            Text t = go.GetComponent<Text>();
            // A disabled Text counts as no label, for both finding and printing.
            return t != null && t.enabled ? t.text : null;
        }

        private static void Show(TextWriter o)
        {
            UIGame ui = World.Ui;
            // The screens whose active flag is set are joined by object name, for example "Esc
            // Menu, Starmap".
            string open = string.Join(", ", new ManualBehaviour[] { ui.escMenu, ui.techTree, ui.dysonEditor, ui.dashboard, ui.starmap }
                .Where(s => s.active).Select(s => s.gameObject.name));
            o.WriteLine("game: " + (!GameMain.isRunning ? "not running" : GameMain.instance.isMenuDemo ? "menu demo" : "running")
                + "; open: " + (open.Length > 0 ? open : "none") + "; ui scale " + UIRoot.instance.overlayCanvas.scaleFactor);
            PlanetData here = GameMain.localPlanet;
            StarData star = GameMain.localStar;
            o.WriteLine("player: " + (here != null ? "on " + here.displayName : star != null ? "in space at " + star.displayName : "in deep space")
                + (VFInput.inputing ? " (typing)" : ""));
            // A planet's astro id is its id in the example's galaxies.
            PlanetData guide = GameMain.galaxy.PlanetById(GameMain.mainPlayer.navigation.indicatorAstroId);
            o.WriteLine("guide: " + (guide != null ? guide.displayName : "none"));
            // The camera's planet and distance are read only while the star map is open.
            StarmapCameraController cam = ui.starmap.screenCameraController;
            o.WriteLine("star map: " + (!ui.starmap.active ? "closed" : "open, viewing "
                + (cam.viewPlanet != null ? cam.viewPlanet.displayName + " from " + cam.viewDistance : "the galaxy")));
            foreach (Transform c in Canvases()) Print(o, c, 0);
        }

        // One line a visible object: its name, its text, the colour of bars and glows, and where
        // the canvas's own children stand (x, y from the bottom-left; width x height).
        private static void Print(TextWriter o, Transform t, int depth)
        {
            GameObject go = t.gameObject;
            // An inactive object hides its whole subtree, which matches what Find can reach.
            if (!go.activeSelf) return;
            string line = new string(' ', depth * 2) + go.name;
            string text = Label(go);
            // Line breaks are printed as \n so each object stays on one line. Only fully opaque
            // orange text gets the tag, because translucent text also names its alpha and so never
            // equals "orange".
            if (!string.IsNullOrEmpty(text)) line += "  \"" + text.Replace("\n", "\\n") + "\"" + (ColorName(go.GetComponent<Text>().color) == "orange" ? " (orange)" : "");
            if (go.name == "bar" || go.name == "glow") line += "  [" + ColorName(go.GetComponent<Image>().color) + "]";
            RectTransform r = t as RectTransform;
            // Depth 0 is always a root canvas from Canvases, so the Canvas component is there.
            if (depth == 0) line += "  scale " + go.GetComponent<Canvas>().scaleFactor;
            if (depth == 1) line += "  at " + r.anchoredPosition.x + "," + r.anchoredPosition.y + " size " + r.sizeDelta.x + "x" + r.sizeDelta.y;
            // Objects named frame are not printed, but their children still are, indented one
            // level deeper than the frame.
            if (go.name != "frame") o.WriteLine(line);
            for (int i = 0; i < t.childCount; i++) Print(o, t.GetChild(i), depth + 1);
        }

        /// <summary>
        /// Returns the nearest of five reference colours by summed RGB difference, and a tie keeps
        /// the earlier name. Alpha below 0.01 reads as clear, and alpha below 0.99 is appended:
        /// white at half alpha prints "white 0.50".
        /// </summary>
        private static string ColorName(Color c)
        {
            if (c.a < 0.01f) return "clear";
            string[] names = { "orange", "blue", "grey", "red", "white" };
            Color[] colors = { Kit.Orange, Kit.Blue, Kit.TextSub, Kit.Red, Color.white };
            int best = 0;
            for (int i = 1; i < colors.Length; i++) if (Distance(colors[i], c) < Distance(colors[best], c)) best = i;
            return names[best] + (c.a < 0.99f ? " " + c.a.ToString("0.00") : "");
        }

        /// <summary>
        /// Alpha is left out here because ColorName handles it on its own.
        /// </summary>
        private static float Distance(Color a, Color b) { return Math.Abs(a.r - b.r) + Math.Abs(a.g - b.g) + Math.Abs(a.b - b.b); }
    }
}
