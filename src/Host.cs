/*
 * Lazily builds an overlay canvas that holds the launcher button and the bookmark panel, and
 * drives both from Tick, which is meant to run every frame. Tick hides the whole canvas when the
 * game is not in normal play or a full-screen view is open, builds the UI only once, matches the
 * canvas scale to the game's overlay canvas and forwards ticks to the panel and Zoom. Positions
 * are canvas units measured from the bottom-left corner, and ClampToScreen keeps rects inside the
 * canvas. Any exception during Tick sets failed, after which the UI stops updating.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlanetBookmarks
{
    // Owns the dedicated canvas, the floating button and the panel; the canvas scale
    // follows the game's overlay canvas.
    internal static class Host
    {
        static GameObject root;
        static Canvas canvas;
        static CanvasScaler scaler;
        static RectTransform canvasRect;
        static RectTransform button;
        static BookmarkPanel panel;
        /// <summary>
        /// Once true, Tick returns at once; nothing here clears it.
        /// </summary>
        static bool failed;

        public static float Scale
        {
            // Falls back to 1 before the canvas exists or while its factor is near zero, so
            // callers that divide by Scale never divide by zero.
            get { return canvas != null && canvas.scaleFactor > 0.01f ? canvas.scaleFactor : 1f; }
        }

        public static bool PanelOpen { get { return panel != null && panel.Visible; } }

        public static void Tick()
        {
            if (failed) return;
            try
            {
                if (!ShouldShow())
                {
                    // Deselects first so the EventSystem is not left pointing at a control on a
                    // hidden canvas.
                    if (root != null && root.activeSelf) { Deselect(); root.SetActive(false); }
                    return;
                }
                // Build also creates the panel, so panel.Tick below has an object to call.
                if (root == null) Build();
                if (!root.activeSelf) root.SetActive(true);
                SyncScale();
                if (Store.Sync() && panel != null) panel.OnGalaxyChanged();
                if (PlanetBookmarksPlugin.ToggleKey.Value.IsDown() && !VFInput.inputing) TogglePanel();
                panel.Tick();
                Zoom.Tick();
            }
            catch (Exception ex)
            {
                // Stopping for good means a repeating error is logged only once instead of every
                // frame.
                failed = true;
                PlanetBookmarksPlugin.Log.LogError("PlanetBookmarks UI stopped: " + ex);
            }
        }

        static bool ShouldShow()
        {
            if (GameMain.instance == null || GameMain.instance.isMenuDemo || !GameMain.isRunning) return false;
            if (GameMain.mainPlayer == null || GameMain.data == null || GameMain.galaxy == null) return false;
            UIRoot ui = UIRoot.instance;
            if (ui == null || ui.uiGame == null || !ui.uiGame.active) return false;
            UIGame g = ui.uiGame;
            if (g.techTree != null && g.techTree.active) return false;
            if (g.dysonEditor != null && g.dysonEditor.active) return false;
            if (g.dashboard != null && g.dashboard.active) return false;
            if (g.escMenu != null && g.escMenu.active) return false;
            return true;
        }

        static void Build()
        {
            root = new GameObject("PlanetBookmarks_Canvas");
            UnityEngine.Object.DontDestroyOnLoad(root);
            root.layer = 5; // UI layer

            canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            Canvas overlay = UIRoot.instance != null ? UIRoot.instance.overlayCanvas : null;
            // Sorting two above the game's overlay canvas draws this UI on top of it, or at 100
            // when there is no overlay.
            canvas.sortingOrder = overlay != null ? overlay.sortingOrder + 2 : 100;

            scaler = root.AddComponent<CanvasScaler>();
            // With constant pixel size, SyncScale alone sets the factor.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
            root.AddComponent<GraphicRaycaster>();
            canvasRect = root.transform as RectTransform;
            SyncScale();

            panel = new BookmarkPanel(root.transform);
            BuildButton();
        }

        static void SyncScale()
        {
            Canvas overlay = UIRoot.instance != null ? UIRoot.instance.overlayCanvas : null;
            float f = overlay != null && overlay.scaleFactor > 0.01f ? overlay.scaleFactor : 1f;
            // Writes only on a real change, so the same value is not assigned again every frame.
            if (Math.Abs(scaler.scaleFactor - f) > 0.0001f) scaler.scaleFactor = f;
        }

        static Vector2 CanvasSize()
        {
            Vector2 s = canvasRect != null ? canvasRect.rect.size : Vector2.zero;
            // Before layout the rect can be near zero; then the screen size divided by Scale is
            // used, e.g. 1920x1080 at scale 1.5 gives 1280x720.
            if (s.x < 10f || s.y < 10f) s = new Vector2(Screen.width / Scale, Screen.height / Scale);
            return s;
        }

        static void BuildButton()
        {
            // Whatever is configured, the button stays between 24 and 128 units.
            float size = Mathf.Clamp(PlanetBookmarksPlugin.ButtonSize.Value, 24f, 128f);
            button = Kit.NewRect("PlanetBookmarks_Button", root.transform);
            // Bottom-left anchor with a centre pivot makes anchoredPosition the button's centre,
            // measured from the canvas corner.
            button.anchorMin = button.anchorMax = Vector2.zero;
            button.pivot = new Vector2(0.5f, 0.5f);
            button.sizeDelta = new Vector2(size, size);

            Image glow = Kit.Plain("glow", button, new Color(Kit.Blue.r, Kit.Blue.g, Kit.Blue.b, 0f));
            glow.sprite = Kit.GlowSprite;
            // Negative insets extend the glow 35% of the size past each edge, e.g. 16.8 units for
            // a 48-unit button.
            Kit.Stretch(glow.rectTransform, -size * 0.35f, -size * 0.35f, -size * 0.35f, -size * 0.35f);

            Image icon = Kit.Plain("icon", button, Color.white);
            icon.sprite = Kit.IconSprite;
            icon.raycastTarget = true;
            icon.preserveAspect = true;
            Kit.Stretch(icon.rectTransform, 0f, 0f, 0f, 0f);

            Image tipBg = Kit.RoundBox("tip", button, Kit.PanelBg);
            Kit.Frame(tipBg.transform, Kit.FrameCol);
            RectTransform tr = tipBg.rectTransform;
            tr.anchorMin = tr.anchorMax = new Vector2(0.5f, 1f);
            tr.pivot = new Vector2(0.5f, 0f); // opens upward from the button
            tr.anchoredPosition = new Vector2(0f, 6f);
            tr.sizeDelta = new Vector2(200f, 40f);
            Kit.Stretch(Kit.Label("t1", tr, "Planet Bookmarks", 14, TextAnchor.UpperCenter, Kit.TextMain, true).rectTransform, 4f, 0f, 4f, 4f);
            Kit.Stretch(Kit.Label("t2", tr, "click: open  ·  drag: move", 12, TextAnchor.LowerCenter, Kit.TextSub, false).rectTransform, 4f, 4f, 4f, 0f);
            tipBg.gameObject.SetActive(false);

            // The handler sits on the icon because it is the raycast target, while Target is the
            // parent rect, so a drag moves the glow and tip too.
            FloatingButton fb = icon.gameObject.AddComponent<FloatingButton>();
            fb.OnClick = TogglePanel;
            fb.Glow = glow;
            fb.Icon = icon;
            fb.Tip = tipBg.gameObject;
            fb.Target = button;

            float x = PlanetBookmarksPlugin.ButtonX.Value, y = PlanetBookmarksPlugin.ButtonY.Value;
            // On a 720-unit-high canvas the default centre is x 42, y 446.4.
            if (x < 0f || y < 0f) { x = 42f; y = CanvasSize().y * 0.62f; } // no saved position yet
            button.anchoredPosition = new Vector2(x, y);
            ClampToScreen(button);
        }

        public static RectTransform ButtonRect { get { return button; } }

        public static void TogglePanel()
        {
            if (panel == null) return;
            if (panel.Visible) { ClosePanel(); return; }
            // Passes the button's centre, its width and the canvas size to the panel.
            panel.Open(button.anchoredPosition, button.sizeDelta.x, CanvasSize());
        }

        public static void ClosePanel()
        {
            if (panel == null) return;
            Deselect();
            panel.Close();
        }

        // Clears the EventSystem selection if it still points at one of our controls.
        public static void Deselect()
        {
            EventSystem es = EventSystem.current;
            if (es == null || root == null) return;
            GameObject sel = es.currentSelectedGameObject;
            // IsChildOf is also true for root itself, so any selection inside this canvas is
            // cleared.
            if (sel != null && sel.transform.IsChildOf(root.transform)) es.SetSelectedGameObject(null);
        }

        // Keep a child rect's edges inside the canvas so it can never be flung off-screen.
        public static void ClampToScreen(RectTransform r)
        {
            Vector2 c = CanvasSize();
            Vector2 s = r.sizeDelta, p = r.anchoredPosition;
            // For a 48-unit button with a centre pivot on a 1280-wide canvas, x is kept between 24
            // and 1256.
            float minX = r.pivot.x * s.x, maxX = c.x - (1f - r.pivot.x) * s.x;
            float minY = r.pivot.y * s.y, maxY = c.y - (1f - r.pivot.y) * s.y;
            // If the rect is wider than the canvas, it is pinned so its left edge is visible.
            p.x = maxX >= minX ? Mathf.Clamp(p.x, minX, maxX) : minX;
            // If it is taller than the canvas, its top edge is aligned with the canvas top.
            p.y = maxY >= minY ? Mathf.Clamp(p.y, minY, maxY) : maxY;
            r.anchoredPosition = p;
        }

        public static void SaveButtonPosition()
        {
            if (button == null) return;
            // Stored rounded to whole units.
            PlanetBookmarksPlugin.ButtonX.Value = Mathf.Round(button.anchoredPosition.x);
            PlanetBookmarksPlugin.ButtonY.Value = Mathf.Round(button.anchoredPosition.y);
        }
    }
}
