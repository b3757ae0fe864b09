// Stand-in for the game's own assembly (Assembly-CSharp): the galaxy, the player and its guide,
// the UI root with its screens and star map, the typing flag and the realtime tip. Plain data
// that the host fills in; none of the game's simulation or drawing is here.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameMain
{
    public static GameMain instance;
    public static bool isRunning;
    public static GameData data;
    public bool isMenuDemo;

    public static Player mainPlayer { get { return data != null ? data.mainPlayer : null; } }
    public static GalaxyData galaxy { get { return data != null ? data.galaxy : null; } }
    public static PlanetData localPlanet { get { return data != null ? data.localPlanet : null; } }
    public static StarData localStar { get { return data != null ? data.localStar : null; } }
}

public class GameData
{
    public GameDesc gameDesc;
    public GalaxyData galaxy;
    public Player mainPlayer;
    public PlanetData localPlanet;
    public StarData localStar;
}

public class GameDesc
{
    public int galaxySeed;
    public int starCount;
}

public class GalaxyData
{
    public StarData[] stars;

    public PlanetData PlanetById(int id)
    {
        foreach (StarData s in stars)
            foreach (PlanetData p in s.planets)
                if (p.id == id) return p;
        return null;
    }
}

public class StarData
{
    public int id;
    public string displayName;
    public VectorLF3 uPosition;
    public PlanetData[] planets;
    public int planetCount;
}

public class PlanetData
{
    public int id;
    public int astroId;
    public string displayName;
    public string typeString;
    public StarData star;
    public VectorLF3 uPosition;
    public float realRadius;
}

public class Player
{
    public VectorLF3 uPosition;
    public PlayerNavigation navigation = new PlayerNavigation();
}

public class PlayerNavigation
{
    // The astro id the direction indicator points at; 0 is none.
    public int indicatorAstroId;
}

public struct VectorLF3
{
    public double x, y, z;
    public VectorLF3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
    public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }
    public static VectorLF3 operator -(VectorLF3 a, VectorLF3 b) { return new VectorLF3(a.x - b.x, a.y - b.y, a.z - b.z); }
}

public static class VFInput
{
    // Set by the game while the player types in a text field.
    public static bool inputing;
}

public class UIRoot : MonoBehaviour
{
    public static UIRoot instance;
    public UIGame uiGame;
    public Canvas overlayCanvas;
}

// A game window that is shown while `active`.
public class ManualBehaviour : MonoBehaviour
{
    public bool active;
}

public class UIGame : ManualBehaviour
{
    public ManualBehaviour escMenu, techTree, dysonEditor, dashboard;
    public UIStarmap starmap;

    public void OpenStarmap() { starmap.active = true; }
}

public class UIStarmap : ManualBehaviour
{
    public StarmapCameraController screenCameraController = new StarmapCameraController();
}

// The star map's camera: it remembers what it was pointed at and from how far.
public class StarmapCameraController
{
    public PlanetData viewPlanet;
    public double viewDistance;

    public void SetViewTarget(PlanetData planet, double distance)
    {
        viewPlanet = planet;
        viewDistance = distance;
    }
}

// The game's short message at the top of the screen; the host shows what is popped up here.
public class UIRealtimeTip
{
    public static readonly List<string> shown = new List<string>();

    public static void Popup(string text, bool playSound, int delay) { shown.Add(text); }
}
