/*
 * Plugin entry point: Awake binds the mod's settings to static ConfigEntry fields that other
 * classes read, and Update hands every frame to Host.Tick.
 */
using BepInEx;
using BepInEx.Configuration;

namespace PlanetBookmarks
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [BepInDependency("dsp.nebula-multiplayer", BepInDependency.DependencyFlags.SoftDependency)]
    public class PlanetBookmarksPlugin : BaseUnityPlugin
    {
        public const string GUID = "fenverel.dsp.planetbookmarks";
        public const string NAME = "PlanetBookmarks";
        public const string VERSION = "1.0.0";

        internal static BepInEx.Logging.ManualLogSource Log;

        internal static ConfigEntry<float> ButtonX, ButtonY, ButtonSize;
        internal static ConfigEntry<KeyboardShortcut> ToggleKey;
        internal static ConfigEntry<int> MaxPickerRows;

        /// <summary>
        /// Log is assigned first because Store reports file errors through it. A position of -1 on
        /// either axis means "use the default placement", and MaxPickerRows caps how many planets
        /// the picker lists, nearest first.
        /// </summary>
        void Awake()
        {
            Log = Logger;
            ButtonX = Config.Bind("Button", "PositionX", -1f, "Floating button position (UI units from the left edge). -1 = default. Updated when you drag the button.");
            ButtonY = Config.Bind("Button", "PositionY", -1f, "Floating button position (UI units from the bottom edge). -1 = default. Updated when you drag the button.");
            ButtonSize = Config.Bind("Button", "Size", 46f, "Floating button size.");
            ToggleKey = Config.Bind("Button", "ToggleKey", KeyboardShortcut.Empty, "Optional keyboard shortcut that opens / closes the panel (empty = none).");
            MaxPickerRows = Config.Bind("Panel", "MaxPickerRows", 150, "How many planets the picker list shows at once (nearest first). Type in the search box to find others.");
            Log.LogInfo(NAME + " " + VERSION + " loaded");
        }

        void Update() { Host.Tick(); }
    }
}
