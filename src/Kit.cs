/*
 * Holds the mod's shared palette, fonts and procedurally drawn sprites, plus helpers that build
 * Unity UI objects from them. Fonts and sprites are created on first property access and cached in
 * static fields, so each texture is rendered once. The builders stack: NewRect makes a child
 * RectTransform, Plain adds a non-clickable Image, RoundBox and Frame apply the sliced rounded
 * sprites, and Btn, Field and ScrollList combine these with Label into controls. Interactive
 * builders switch raycastTarget back on, since Plain turns it off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PlanetBookmarks
{
    // Shared look for the whole mod.
    internal static class Kit
    {
        public static readonly Color PanelBg  = new Color(0.030f, 0.060f, 0.095f, 0.95f);
        public static readonly Color HeaderBg = new Color(0.090f, 0.150f, 0.220f, 0.97f);
        public static readonly Color FrameCol = new Color(0.360f, 0.640f, 0.900f, 0.55f);
        public static readonly Color Blue     = new Color(0.450f, 0.780f, 1.000f, 1f);
        public static readonly Color Orange   = new Color(1.000f, 0.620f, 0.220f, 1f);
        public static readonly Color Red      = new Color(1.000f, 0.380f, 0.320f, 1f);
        public static readonly Color TextMain = new Color(0.900f, 0.950f, 1.000f, 1f);
        public static readonly Color TextSub  = new Color(0.580f, 0.700f, 0.800f, 1f);
        public static readonly Color RowBg    = new Color(0.070f, 0.120f, 0.180f, 0.92f);
        public static readonly Color FieldBg  = new Color(0.020f, 0.040f, 0.070f, 0.95f);

        /// <summary>
        /// Caches behind the properties below. Unity's overloaded == treats a destroyed object as
        /// null, so a destroyed asset would be rebuilt on next access.
        /// </summary>
        private static Font titleFont, bodyFont;
        private static Sprite fillSprite, frameSprite, iconSprite, glowSprite;

        // The game's own UI font when one can be borrowed (the panel title uses it).
        public static Font TitleFont { get { if (titleFont == null) titleFont = FindGameFont() ?? BodyFont; return titleFont; } }

        // Dynamic OS fonts - always available, follows the player's language.
        public static Font BodyFont { get { if (bodyFont == null) bodyFont = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Arial", "Tahoma" }, 14); return bodyFont; } }

        /// <summary>
        /// Scans every Text under the game's main UI, inactive ones included, and returns the first
        /// font whose name does not start with "Arial". A missing UI root or any exception yields
        /// null. TitleFont then caches BodyFont, so the search is not tried again.
        /// </summary>
        private static Font FindGameFont()
        {
            try {
                UIRoot root = UIRoot.instance;
                if (root == null || root.uiGame == null) return null;
                foreach (Text t in root.uiGame.GetComponentsInChildren<Text>(true)) {
                    if (t != null && t.font != null && !t.font.name.StartsWith("Arial", StringComparison.OrdinalIgnoreCase)) return t.font;
                }
            } catch (Exception) {}
            return null;
        }

        // A soft rounded rectangle sprite (cached, rendered once).
        public static Sprite FillSprite { get { return fillSprite != null ? fillSprite : (fillSprite = Rounded(32, 5f, 0f)); } }
        public static Sprite FrameSprite { get { return frameSprite != null ? frameSprite : (frameSprite = Rounded(32, 5f, 1.2f)); } }

        // Procedural icon: a round "globe reticle" - planet disc, glowing ring, orange marker pin.
        public static Sprite IconSprite { get { return iconSprite != null ? iconSprite : (iconSprite = MakeIcon(96)); } }
        public static Sprite GlowSprite { get { return glowSprite != null ? glowSprite : (glowSprite = MakeGlow(64)); } }

        private static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }

        /// <summary>
        /// Draws a white rounded square from a signed distance d: negative inside, zero on the
        /// edge, positive outside. Alpha ramps across one pixel around d = 0 to smooth the edge.
        /// When border &gt; 0, the second factor fades alpha out again deeper than border pixels
        /// inside, leaving only an outline.
        /// </summary>
        private static Sprite Rounded(int size, float radius, float border)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear; tex.wrapMode = TextureWrapMode.Clamp; tex.hideFlags = HideFlags.HideAndDontSave;
            Color32[] px = new Color32[size * size];
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++) {
                    // Example, size 32 and radius 5 (c = 16). Pixel (0,15) gives qx = 4.5 and qy =
                    // -10.5, so d = -0.5 and alpha = 1; the border factor Clamp01(-0.5 + 1.7) = 1
                    // keeps it. The center pixel gets d = -15.5: opaque when filled, transparent
                    // as a frame.
                    float qx = Mathf.Abs(x + 0.5f - c) - (c - radius);
                    float qy = Mathf.Abs(y + 0.5f - c) - (c - radius);
                    float outsideX = Mathf.Max(qx, 0f), outsideY = Mathf.Max(qy, 0f);
                    float d = Mathf.Sqrt(outsideX * outsideX + outsideY * outsideY) + Mathf.Min(Mathf.Max(qx, qy), 0f) - radius;
                    float a = Clamp01(0.5f - d);
                    if (border > 0f) a *= Clamp01(d + border + 0.5f);
                    px[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            tex.SetPixels32(px); tex.Apply();
            // The 9-slice border of radius + 3 = 8 px keeps the corners unstretched under
            // Image.Type.Sliced; only the middle of the texture scales.
            float p = radius + 3f;
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(p, p, p, p));
        }

        /// <summary>
        /// Builds the icon per pixel with the Over blend, using coordinates laid out on a 64px grid
        /// and scaled by s (1.5 at 96px). The layers run from the bottom up. First come a dark
        /// plate of radius 31s and a blue ring at 29.5s. Then the back half of a tilted orange
        /// ellipse, the shaded planet disc of radius 11s and the ellipse's front half. Last come an
        /// orange marker and a dark dot inside it.
        /// </summary>
        private static Sprite MakeIcon(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear; tex.wrapMode = TextureWrapMode.Clamp; tex.hideFlags = HideFlags.HideAndDontSave;
            Color[] px = new Color[size * size];
            float s = size / 64f;                       // authored on a 64px grid
            float cx = size * 0.5f;
            float cosA = Mathf.Cos(-0.38f), sinA = Mathf.Sin(-0.38f);

            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++) {
                    float px0 = x + 0.5f - cx, py0 = y + 0.5f - cx;
                    float r = Mathf.Sqrt(px0 * px0 + py0 * py0);
                    Color c = new Color(0f, 0f, 0f, 0f);

                    // Planet disc on a transparent plate (so it reads on any panel color)
                    float plateR = Clamp01(31f * s - r + 0.5f);
                    c = Over(c, new Color(0.035f, 0.070f, 0.110f, 0.92f * plateR));
                    float ringA = Clamp01(1.4f * s - Mathf.Abs(r - 29.5f * s) + 0.5f);
                    c = Over(c, new Color(Blue.r, Blue.g, Blue.b, ringA));
                    // planet body
                    float gx = px0 + 2f * s, gy = py0 + 2f * s;
                    // The planet's center sits 2s left of and below the icon center, because gx
                    // and gy add 2s to the offset (texture y grows upward).
                    float gr = Mathf.Sqrt(gx * gx + gy * gy);
                    float gl = Clamp01(11f * s - gr + 0.5f);
                    float dx = px0 - 14f * s, dy = py0 - 17f * s;

                    // Orbit ellipse (orange, tilted), parted behind the planet so the planet reads in front.
                    float lx = gx * cosA - gy * sinA, ly = gx * sinA + gy * cosA;
                    // Rotating by -0.38 rad and dividing by 21² and 7² makes ed = 1 exactly on an
                    // ellipse with semi-axes 21s and 7s. With s = 1.5, orbA is 1 while |ed - 1| ≤
                    // 0.085 and reaches 0 at about 0.159.
                    float ed = Mathf.Sqrt(lx * lx / (441f * s * s) + ly * ly / (49f * s * s));
                    float orbA = Clamp01(1.1f * s - Mathf.Abs(ed - 1f) * 9f * s + 0.5f);
                    // The half with ly > 0 is drawn before the planet, so the disc covers it. The
                    // other half is drawn afterwards and crosses in front.
                    bool behind = ly > 0f;
                    if (behind) c = Over(c, new Color(Orange.r, Orange.g, Orange.b, orbA));   // behind: above the planet

                    if (gl > 0f) {
                        // At the planet's center shade = 0.55, giving a color 55% of the way from
                        // the dark blue to the light blue. Shade rises toward the top-left, where
                        // -gx + gy grows.
                        float shade = Clamp01(0.55f + (-gx + gy) / (22f * s));      // lit from top-left
                        Color p = Color.Lerp(new Color(0.18f, 0.38f, 0.62f), new Color(0.62f, 0.86f, 1.00f), shade);
                        p.a = gl;
                        c = Over(c, p);
                    }
                    if (!behind) c = Over(c, new Color(Orange.r, Orange.g, Orange.b, orbA));     // in front: below the planet

                    float pinDist = Mathf.Sqrt(dx * dx + dy * dy);
                    // The marker is the larger of a disc of radius 4.2s and a downward point. For
                    // dy between -8s and 0, the point's half-width is (dy + 8s) * 0.55, shrinking
                    // to zero 8s below the marker's center.
                    float pin = Mathf.Max(Clamp01(4.2f * s - pinDist + 0.5f),
                                          (dy < 0f && dy > -8f * s) ? Clamp01((dy + 8f * s) * 0.55f - Mathf.Abs(dx) + 0.5f) : 0f);
                    c = Over(c, new Color(Orange.r, Orange.g, Orange.b, pin));
                    float dot = Clamp01(1.6f * s - pinDist + 0.5f);
                    c = Over(c, new Color(0.035f, 0.070f, 0.110f, dot));

                    // Anything outside the plate (plateR = 0, beyond r = 31s + 0.5) is made fully
                    // transparent.
                    c.a *= plateR > 0f ? 1f : 0f;
                    px[y * size + x] = c;
                }
            tex.SetPixels(px); tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Alpha is (1 - d)², with d the distance from the center scaled so the inscribed circle's
        /// edge is 1. For example, d = 0.5 gives 0.25, and the corners are empty. The texture is
        /// white, so the Image color sets its tint.
        /// </summary>
        private static Sprite MakeGlow(int size)
        {
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear; tex.wrapMode = TextureWrapMode.Clamp; tex.hideFlags = HideFlags.HideAndDontSave;
            Color[] px = new Color[size * size];
            float c = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++) {
                    float dx = (x + 0.5f - c) / c, dy = (y + 0.5f - c) / c;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    float a = Clamp01(1f - d);
                    px[y * size + x] = new Color(1f, 1f, 1f, a * a);
                }
            tex.SetPixels(px); tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Applies Porter-Duff "over" to straight-alpha colors: each channel is the alpha-weighted
        /// mix divided by the result alpha. A zero result returns transparent black and avoids
        /// dividing by zero. Example: 50% white over opaque black gives alpha 1 and gray 0.5.
        /// </summary>
        private static Color Over(Color dst, Color src)
        {
            float a = src.a + dst.a * (1f - src.a);
            if (a <= 0f) return new Color(0f, 0f, 0f, 0f);
            float f = dst.a * (1f - src.a);
            return new Color((src.r * src.a + dst.r * f) / a, (src.g * src.a + dst.g * f) / a, (src.b * src.a + dst.b * f) / a, a);
        }

        // ---- constructors -------------------------------------------------------
        public static RectTransform NewRect(string name, Transform parent)
        {
            // Takes the parent's layer, or 5 (Unity's UI layer) when there is no parent. Passing
            // false to SetParent keeps the fresh local values instead of preserving a world
            // position.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = parent != null ? parent.gameObject.layer : 5;
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            return r;
        }

        // Anchor + pivot on one corner/center, position tracks size changes.
        public static void Place(RectTransform r, Vector2 corner, Vector2 pos, Vector2 size)
        {
            // Example: corner (1, 0) with pos (-10, 10) places the rect's bottom-right corner 10
            // units in from the parent's bottom-right.
            r.anchorMin = corner; r.anchorMax = corner; r.pivot = corner;
            r.anchoredPosition = pos; r.sizeDelta = size;
        }

        /// <summary>
        /// Fills the parent, inset by l, b, rt and t. offsetMax is negated so positive insets
        /// shrink the rect inward.
        /// </summary>
        public static void Stretch(RectTransform r, float l = 0f, float b = 0f, float rt = 0f, float t = 0f)
        {
            r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.pivot = new Vector2(0.5f, 0.5f);
            r.offsetMin = new Vector2(l, b); r.offsetMax = new Vector2(-rt, -t);
        }

        /// <summary>
        /// raycastTarget is off so decoration does not swallow clicks aimed at controls beneath it.
        /// </summary>
        public static Image Plain(string name, Transform parent, Color c)
        {
            Image im = NewRect(name, parent).gameObject.AddComponent<Image>();
            im.color = c; im.raycastTarget = false;
            return im;
        }

        public static Image RoundBox(string name, Transform parent, Color c)
        {
            Image im = Plain(name, parent, c);
            im.sprite = FillSprite; im.type = Image.Type.Sliced;
            return im;
        }

        public static Image Frame(Transform parent, Color c)
        {
            Image im = Plain("frame", parent, c);
            im.sprite = FrameSprite; im.type = Image.Type.Sliced;
            Stretch(im.rectTransform);
            return im;
        }

        /// <summary>
        /// Rich text is off, so markup in names shows literally. Overflow in both directions lets
        /// long strings run past the rect instead of wrapping or being cut. gameFont selects
        /// TitleFont, otherwise BodyFont.
        /// </summary>
        public static Text Label(string name, Transform parent, string text, int size, TextAnchor align, Color color, bool gameFont = false)
        {
            Text t = NewRect(name, parent).gameObject.AddComponent<Text>();
            t.font = gameFont ? TitleFont : BodyFont;
            t.fontSize = size; t.alignment = align; t.color = color; t.text = text;
            t.raycastTarget = false;
            t.supportRichText = false;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            return t;
        }

        /// <summary>
        /// The box is white, so the ColorBlock alone sets its color: the accent scaled to 22%
        /// normally, 42% on hover and 65% when pressed. selectedColor equals normal, so a clicked
        /// button does not stay lit. The label comes back through out so callers can change its
        /// text.
        /// </summary>
        public static Button Btn(string name, Transform parent, string text, int size, Color accent, out Text label)
        {
            Image box = RoundBox(name, parent, Color.white);
            box.raycastTarget = true;
            Button b = box.gameObject.AddComponent<Button>();
            b.targetGraphic = box;
            ColorBlock cb = b.colors;
            cb.normalColor      = new Color(accent.r * 0.22f, accent.g * 0.22f, accent.b * 0.22f, 0.95f);
            cb.highlightedColor = new Color(accent.r * 0.42f, accent.g * 0.42f, accent.b * 0.42f, 1f);
            cb.pressedColor     = new Color(accent.r * 0.65f, accent.g * 0.65f, accent.b * 0.65f, 1f);
            cb.selectedColor    = cb.normalColor;
            cb.disabledColor    = new Color(0.12f, 0.12f, 0.12f, 0.6f);
            cb.colorMultiplier  = 1f; cb.fadeDuration = 0.08f;
            b.colors = cb;
            b.navigation = new Navigation { mode = Navigation.Mode.None };
            Frame(box.transform, new Color(accent.r, accent.g, accent.b, 0.75f));
            label = Label("text", box.transform, text, size, TextAnchor.MiddleCenter, TextMain, true);
            Stretch(label.rectTransform);
            return b;
        }

        public static Button Btn(string name, Transform parent, string text, int size, Color accent)
        {
            return Btn(name, parent, text, size, accent, out _);
        }

        /// <summary>
        /// Layers from back to front are the FieldBg box, a faint frame, then the italic
        /// placeholder and the text, each inset 9 by 2 units. The InputField hides the placeholder
        /// while text is present and caps input at limit characters.
        /// </summary>
        public static InputField Field(string name, Transform parent, string placeholder, int limit)
        {
            Image box = RoundBox(name, parent, FieldBg);
            box.raycastTarget = true;
            Frame(box.transform, new Color(FrameCol.r, FrameCol.g, FrameCol.b, 0.45f));
            Text ph = Label("placeholder", box.transform, placeholder, 14, TextAnchor.MiddleLeft, new Color(0.5f, 0.6f, 0.7f, 0.6f), false);
            ph.fontStyle = FontStyle.Italic;
            Stretch(ph.rectTransform, 9f, 2f, 9f, 2f);
            Text tx = Label("text", box.transform, "", 14, TextAnchor.MiddleLeft, TextMain, false);
            tx.horizontalOverflow = HorizontalWrapMode.Overflow;
            Stretch(tx.rectTransform, 9f, 2f, 9f, 2f);
            InputField f = box.gameObject.AddComponent<InputField>();
            f.targetGraphic = box;
            f.textComponent = tx;
            f.placeholder = ph;
            f.characterLimit = limit;
            f.lineType = InputField.LineType.SingleLine;
            f.caretColor = Blue;
            f.customCaretColor = true;
            f.selectionColor = new Color(Blue.r, Blue.g, Blue.b, 0.35f);
            f.navigation = new Navigation { mode = Navigation.Mode.None };
            ColorBlock cb = f.colors;
            cb.normalColor = Color.white; cb.highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f);
            cb.selectedColor = Color.white; cb.pressedColor = Color.white;
            f.colors = cb;
            return f;
        }

        // A scrollable vertical list: clipped viewport + content + thin auto-hiding bar.
        public static RectTransform ScrollList(string name, Transform parent, float spacing)
        {
            Image view = RoundBox(name, parent, new Color(0f, 0f, 0f, 0.25f));
            view.raycastTarget = true;
            view.gameObject.AddComponent<RectMask2D>();
            RectTransform content = NewRect("content", view.transform);
            content.anchorMin = new Vector2(0f, 1f); content.anchorMax = new Vector2(1f, 1f);
            content.pivot = new Vector2(0.5f, 1f);
            // Content spans the view's top and is 18 units narrower, shifted 5 left. That leaves 4
            // units on the left and 14 on the right, clearing the 6-unit bar that sits 3 units
            // from the right edge.
            content.sizeDelta = new Vector2(-18f, 0f); content.anchoredPosition = new Vector2(-5f, 0f);
            VerticalLayoutGroup vl = content.gameObject.AddComponent<VerticalLayoutGroup>();
            vl.spacing = spacing; vl.childAlignment = TextAnchor.UpperLeft;
            // The layout sets child heights without expanding them, so each row needs a preferred
            // height (see Height). ContentSizeFitter then sizes content to the rows' total, which
            // tells the ScrollRect how far it can scroll.
            vl.childControlWidth = true; vl.childForceExpandWidth = true;
            vl.childControlHeight = true; vl.childForceExpandHeight = false;
            vl.padding = new RectOffset(0, 0, 4, 6);
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // subtle bar + handle on the right
            Image bar = Plain("bar", view.transform, new Color(1f, 1f, 1f, 0.05f));
            bar.raycastTarget = true;
            RectTransform bt = bar.rectTransform;
            bt.anchorMin = new Vector2(1f, 0f); bt.anchorMax = new Vector2(1f, 1f); bt.pivot = new Vector2(1f, 0.5f);
            bt.sizeDelta = new Vector2(6f, -8f); bt.anchoredPosition = new Vector2(-3f, 0f);
            Image handle = RoundBox("handle", bar.transform, new Color(Blue.r, Blue.g, Blue.b, 0.55f));
            handle.raycastTarget = true;
            Stretch(handle.rectTransform);
            Scrollbar sb = bar.gameObject.AddComponent<Scrollbar>();
            sb.direction = Scrollbar.Direction.BottomToTop;
            sb.handleRect = handle.rectTransform;
            sb.targetGraphic = handle;
            sb.navigation = new Navigation { mode = Navigation.Mode.None };

            ScrollRect sr = view.gameObject.AddComponent<ScrollRect>();
            sr.content = content;
            sr.viewport = view.rectTransform;
            sr.horizontal = false; sr.vertical = true;
            sr.movementType = ScrollRect.MovementType.Clamped;
            sr.scrollSensitivity = 28f;
            sr.verticalScrollbar = sb;
            sr.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            return content;
        }

        /// <summary>
        /// Setting both preferred and min height stops the layout group from growing or shrinking
        /// the element. An existing LayoutElement is reused rather than stacking another.
        /// </summary>
        public static void Height(Component c, float h)
        {
            LayoutElement le = c.gameObject.GetComponent<LayoutElement>();
            if (le == null) le = c.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = h; le.minHeight = h;
        }

        /// <summary>
        /// Children are walked backwards because each one is detached inside the loop.
        /// Object.Destroy only acts at the end of the frame. Deactivating and unparenting first
        /// removes the child from layout and childCount at once, so a list can be rebuilt in the
        /// same frame.
        /// </summary>
        public static void Clear(Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--) {
                GameObject go = t.GetChild(i).gameObject;
                go.SetActive(false); go.transform.SetParent(null, false);
                UnityEngine.Object.Destroy(go);
            }
        }

        public static void Popup(string text)
        {
            // Exceptions from the game's tip popup are swallowed so a failed notice never breaks
            // the calling action.
            try { UIRealtimeTip.Popup(text, false, 0); } catch (Exception) {}
        }
    }
}
