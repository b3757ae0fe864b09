namespace PlanetBookmarks
{
    // ZOOM TO: opens the game's star map and, once it is up, points its camera at the planet.
    internal static class Zoom
    {
        private static PlanetData pending;

        public static void Request(PlanetData p)
        {
            UIGame g = UIRoot.instance != null ? UIRoot.instance.uiGame : null;
            if (g == null || g.starmap == null) return;
            pending = p;
            if (!g.starmap.active) g.OpenStarmap();
        }

        public static void Tick()
        {
            if (pending == null) return;
            UIGame g = UIRoot.instance != null ? UIRoot.instance.uiGame : null;
            // The request waits until the star map is actually open.
            if (g == null || g.starmap == null || !g.starmap.active) return;
            // Close in: a view a few planet radii away.
            g.starmap.screenCameraController.SetViewTarget(pending, pending.realRadius * 4.0);
            pending = null;
        }
    }
}
