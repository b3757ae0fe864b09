/*
 * Builds and runs a floating panel, made entirely in code, that lists saved planet bookmarks and
 * lets the user pick any planet in the galaxy, name it and save it, turn the player's direction
 * indicator toward it, or ask for a zoom. The constructor builds everything once and hides it.
 * Open places the panel beside a button and rebuilds both lists. Tick, called every frame,
 * refreshes the rows every half second and expires a pending delete. The rebuild methods recreate
 * row widgets and record them in savedRows and pickRows, while RefreshDynamic only recolours and
 * relabels the recorded rows, so new data needs a rebuild first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PlanetBookmarks
{
    // The whole panel, built in code.
    //
    // Parts, top to bottom:
    //   1. SAVED        - click a bookmark to guide to it, EDIT, DEL
    //   2. ADD / RENAME - pick any planet by name, then SAVE
    //   3. the name field sits below the picker list
    internal class BookmarkPanel
    {
        /// <summary>
        /// Panel size in canvas units. Build's running y offset ends the name field 610 units below
        /// the top (-578 minus its 32 height), just inside H = 612. Open subtracts W to place the
        /// panel left of a button.
        /// </summary>
        private const float W = 470f;
        private const float H = 612f;
        /// <summary>
        /// Horizontal inset used for every section, list and button along both side edges.
        /// </summary>
        private const float Pad = 14f;

        public RectTransform Root;

        /// <summary>
        /// Content transforms of the two scroll lists. Build places their parent rect, not the
        /// content itself, to size and position each list.
        /// </summary>
        private RectTransform savedContent;
        private RectTransform pickContent;
        private Text countLabel;
        private Text selectedLabel;
        private Text selectedInfo;
        private Image selectedBar;
        private InputField searchField;
        private InputField nameField;

        /// <summary>
        /// Widgets of the rows currently built, cleared together with the content on every rebuild,
        /// so RefreshDynamic can update rows without recreating them.
        /// </summary>
        private readonly List<SavedRow> savedRows = new List<SavedRow>();
        private readonly List<PickRow> pickRows = new List<PickRow>();

        /// <summary>
        /// Zero means nothing is chosen; Planet returns null for ids of zero or less, so every
        /// check treats 0 as empty.
        /// </summary>
        private int selectedPlanetId;
        private bool nameIsAuto = true;            // name field shows a planet's own name
        /// <summary>
        /// True only while SetName writes the field, so the change listener can tell code edits
        /// from typing.
        /// </summary>
        private bool settingName;                  // guard for the field callback
        /// <summary>
        /// Planet whose DEL was clicked once and awaits a second click (0 for none), and the
        /// unscaled-time deadline for that second click.
        /// </summary>
        private int deleteArmedId;
        private float deleteArmedUntil;
        /// <summary>
        /// Starts true so the first RebuildPicker runs. A rebuild while hidden only happens when
        /// this is set.
        /// </summary>
        private bool pickerDirty = true;
        /// <summary>
        /// Countdown in unscaled seconds. It starts at zero, so the first visible Tick refreshes at
        /// once.
        /// </summary>
        private float refreshTimer;

        public bool Visible
        {
            // False before Build has set Root as well as while the panel is hidden.
            get { return Root != null && Root.gameObject.activeSelf; }
        }

        public BookmarkPanel(Transform parent)
        {
            Build(parent);
            // The panel exists from construction but stays hidden until Open.
            Root.gameObject.SetActive(false);
        }

        // ---------------------------------------------------------------
        // construction
        // ---------------------------------------------------------------

        private void Build(Transform parent)
        {
            // Lays everything out top to bottom. Each part is placed at the running offset y,
            // which then drops by the part's height plus a gap.
            Image panel = Kit.RoundBox("PlanetBookmarks_Panel", parent, Kit.PanelBg);
            panel.raycastTarget = true;
            Root = panel.rectTransform;
            // Anchors at the parent's bottom-left with a top-left pivot, so anchoredPosition is
            // the panel's top-left corner measured from the parent's bottom-left. Open computes
            // its x and top in those terms.
            Root.anchorMin = Root.anchorMax = Vector2.zero;
            Root.pivot = new Vector2(0f, 1f);   // grows downward
            Root.sizeDelta = new Vector2(W, H);
            Kit.Frame(Root, Kit.FrameCol);

            // ---- header --------------------------------------------------
            Image header = Kit.RoundBox("header", Root, Kit.HeaderBg);
            header.raycastTarget = true;
            Kit.Place(header.rectTransform, new Vector2(0f, 1f), new Vector2(1f, -1f), new Vector2(W - 2f, 34f));
            // The drag component sits on the header, but its Target is the whole panel, not just
            // the header.
            header.gameObject.AddComponent<DragHandle>().Target = Root;

            Kit.Place(Kit.Plain("accent", header.transform, Kit.Blue).rectTransform,
                new Vector2(0f, 0.5f), new Vector2(0f, 0f), new Vector2(3f, 20f));
            Kit.Place(Kit.Plain("line", header.transform,
                new Color(Kit.Blue.r, Kit.Blue.g, Kit.Blue.b, 0.35f)).rectTransform,
                new Vector2(0f, 0f), new Vector2(0f, 0f), new Vector2(W - 2f, 1f));

            Text title = Kit.Label("title", header.transform, "PLANET BOOKMARKS", 16, TextAnchor.MiddleLeft, Kit.TextMain, true);
            title.fontStyle = FontStyle.Bold;
            Kit.Place(title.rectTransform, new Vector2(0f, 0.5f), new Vector2(Pad, 0f), new Vector2(240f, 30f));

            countLabel = Kit.Label("count", header.transform, "", 12, TextAnchor.MiddleRight, Kit.TextSub, false);
            Kit.Place(countLabel.rectTransform, new Vector2(1f, 0.5f), new Vector2(-44f, 0f), new Vector2(120f, 30f));

            Button close = Kit.Btn("close", header.transform, "X", 13, Kit.Red);
            Kit.Place(close.transform as RectTransform, new Vector2(1f, 0.5f), new Vector2(-8f, 0f), new Vector2(26f, 22f));
            // The close button goes through Host.ClosePanel rather than calling Close here.
            close.onClick.AddListener(Host.ClosePanel);

            // ---- part 1: saved bookmarks ---------------------------------
            float y = -44f;

            Section("SAVED PLANETS", "click a planet: guide on / off", y);
            y -= 22f;

            savedContent = Kit.ScrollList("saved", Root, 4f);
            Kit.Place(savedContent.parent.GetComponent<RectTransform>(),
                new Vector2(0f, 1f), new Vector2(Pad, y), new Vector2(W - Pad * 2f, 222f));
            // 234 is the 222-unit list height plus a 12-unit gap before the divider.
            y -= 234f;

            // ---- part 2: add / rename / zoom -----------------------------
            Kit.Place(Kit.Plain("divider", Root,
                new Color(Kit.Blue.r, Kit.Blue.g, Kit.Blue.b, 0.18f)).rectTransform,
                new Vector2(0f, 1f), new Vector2(Pad, y), new Vector2(W - Pad * 2f, 1f));
            y -= 10f;

            Section("ADD / RENAME / ZOOM", "choose a planet, then save or zoom", y);
            y -= 22f;

            // selected planet readout + buttons --------------------------
            Image sel = Kit.RoundBox("selected", Root, Kit.RowBg);
            // The 268-unit box starts at x = 14 and ends at 282. ZOOM TO spans 290 to 378 and HERE
            // spans 386 to 456, leaving 8-unit gaps and the 14-unit pad at the right edge.
            Kit.Place(sel.rectTransform, new Vector2(0f, 1f), new Vector2(Pad, y), new Vector2(268f, 38f));
            Kit.Frame(sel.transform, new Color(Kit.FrameCol.r, Kit.FrameCol.g, Kit.FrameCol.b, 0.35f));

            selectedBar = Kit.Plain("bar", sel.transform, Kit.TextSub);
            Kit.Place(selectedBar.rectTransform, new Vector2(0f, 0.5f), new Vector2(2f, 0f), new Vector2(3f, 28f));

            selectedLabel = Kit.Label("name", sel.transform, "No planet chosen", 14, TextAnchor.UpperLeft, Kit.TextMain, false);
            Kit.Stretch(selectedLabel.rectTransform, 12f, 2f, 8f, 3f);
            selectedInfo = Kit.Label("info", sel.transform, "pick one in the list below", 11, TextAnchor.LowerLeft, Kit.TextSub, false);
            Kit.Stretch(selectedInfo.rectTransform, 12f, 3f, 8f, 2f);

            Button here = Kit.Btn("here", Root, "HERE", 13, Kit.Blue);
            Kit.Place(here.transform as RectTransform, new Vector2(1f, 1f), new Vector2(-Pad, y), new Vector2(70f, 38f));
            here.onClick.AddListener(SelectCurrentPlanet);

            Button zoom = Kit.Btn("zoom", Root, "ZOOM TO", 13, Kit.Orange);
            Kit.Place(zoom.transform as RectTransform, new Vector2(1f, 1f), new Vector2(-Pad - 78f, y), new Vector2(88f, 38f));
            zoom.onClick.AddListener(ZoomSelected);

            // 38 for the box and buttons plus an 8-unit gap.
            y -= 46f;

            // search ------------------------------------------------------
            searchField = Kit.Field("search", Root, "Search planet or star...", 30);
            Kit.Place(searchField.transform as RectTransform, new Vector2(0f, 1f),
                new Vector2(Pad, y), new Vector2(W - Pad * 2f, 28f));
            // Every keystroke in the search box rebuilds the picker with the new filter.
            searchField.onValueChanged.AddListener(delegate (string s) { RebuildPicker(); });
            y -= 34f;

            // picker list --------------------------------------------------
            pickContent = Kit.ScrollList("picker", Root, 2f);
            Kit.Place(pickContent.parent.GetComponent<RectTransform>(),
                new Vector2(0f, 1f), new Vector2(Pad, y), new Vector2(W - Pad * 2f, 156f));
            y -= 166f;

            // name field + save -------------------------------------------
            nameField = Kit.Field("name", Root, "Your name for this planet...", 40);
            Kit.Place(nameField.transform as RectTransform, new Vector2(0f, 1f),
                new Vector2(Pad, y), new Vector2(346f, 32f));
            nameField.onValueChanged.AddListener(delegate (string s)
            {
                // This listener also fires when code assigns the text. SetName raises settingName
                // around its assignment, so only the user's own typing switches the field out of
                // auto mode.
                if (!settingName) nameIsAuto = false;
            });
            nameField.onEndEdit.AddListener(delegate (string s)
            {
                // onEndEdit also fires when focus is lost. Checking that Enter is held makes only
                // an Enter press save.
                if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter)) SaveSelected();
            });

            Button save = Kit.Btn("save", Root, "SAVE", 14, Kit.Orange);
            Kit.Place(save.transform as RectTransform, new Vector2(1f, 1f), new Vector2(-Pad, y), new Vector2(88f, 32f));
            save.onClick.AddListener(SaveSelected);
        }

        /// <summary>
        /// Puts a bold section title on the left and a dimmer hint on the right, both on the row at
        /// offset y.
        /// </summary>
        private void Section(string title, string hint, float y)
        {
            Text t = Kit.Label("section", Root, title, 13, TextAnchor.MiddleLeft, Kit.Blue, true);
            t.fontStyle = FontStyle.Bold;
            Kit.Place(t.rectTransform, new Vector2(0f, 1f), new Vector2(Pad, y), new Vector2(200f, 18f));

            Text h = Kit.Label("hint", Root, hint, 11, TextAnchor.MiddleRight, Kit.TextSub, false);
            Kit.Place(h.rectTransform, new Vector2(1f, 1f), new Vector2(-Pad, y), new Vector2(240f, 18f));
        }

        // ---------------------------------------------------------------
        // open / close
        // ---------------------------------------------------------------

        public void Open(Vector2 buttonPos, float buttonSize, Vector2 canvasSize)
        {
            Root.gameObject.SetActive(true);
            // Moves the panel to the end of its parent's children, so it draws above its siblings.
            Root.SetAsLastSibling();

            // Open beside the button: to its right when the button is in the
            // left half of the screen, otherwise to its left.
            float x = buttonPos.x < canvasSize.x * 0.5f
                ? buttonPos.x + buttonSize * 0.5f + 12f
                : buttonPos.x - buttonSize * 0.5f - 12f - W;
            // With the pivot at the top, adding half of H centres the panel on the button's y. On
            // a 1920-wide canvas, a 40-unit button at x = 100 gives x = 132. One at x = 1800 gives
            // 1800 - 20 - 12 - 470 = 1298, so the right edge lands 12 units left of the button.
            float top = buttonPos.y + H * 0.5f;

            Root.anchoredPosition = new Vector2(x, top);
            Host.ClampToScreen(Root);

            // The saved list is rebuilt before the picker, and both finish before the selection
            // default and refresh below.
            RebuildSaved();
            pickerDirty = true;
            RebuildPicker();

            // With nothing chosen, defaults to the planet the player stands on, without a popup if
            // there is none.
            if (selectedPlanetId == 0) SelectCurrentPlanet(false);
            RefreshDynamic();
        }

        public void Close()
        {
            Root.gameObject.SetActive(false);
            // Disarms any pending delete, so a reopened panel shows DEL again.
            deleteArmedId = 0;
        }

        public void OnGalaxyChanged()
        {
            // Planet ids from the previous galaxy are dropped: selection, name and search are
            // reset. When hidden, only the dirty flag is left for the next Open.
            selectedPlanetId = 0;
            SetName("", true);
            if (searchField != null) searchField.text = "";
            pickerDirty = true;
            if (Visible)
            {
                RebuildSaved();
                RebuildPicker();
                UpdateSelectedBox();
            }
        }

        // ---------------------------------------------------------------
        // per-frame
        // ---------------------------------------------------------------

        public void Tick()
        {
            if (!Visible) return;

            // The first DEL click expires three seconds later, and this refresh turns SURE? back
            // into DEL.
            if (deleteArmedId != 0 && Time.unscaledTime > deleteArmedUntil)
            {
                deleteArmedId = 0;
                RefreshDynamic();
            }

            // Unscaled time keeps the half-second refresh and the delete timeout running
            // independently of Time.timeScale.
            refreshTimer -= Time.unscaledDeltaTime;
            if (refreshTimer <= 0f)
            {
                refreshTimer = 0.5f;
                RefreshDynamic();
            }
        }

        // ---------------------------------------------------------------
        // part 1: saved list
        // ---------------------------------------------------------------

        private void RebuildSaved()
        {
            Kit.Clear(savedContent);
            savedRows.Clear();

            // With no bookmarks, a wrapped hint fills the list, and the loop below adds nothing.
            if (Store.Items.Count == 0)
            {
                Text empty = Kit.Label("empty", savedContent,
                    "No saved planets yet.\nChoose one below, give it a name and press SAVE.",
                    13, TextAnchor.MiddleCenter, Kit.TextSub, false);
                empty.horizontalOverflow = HorizontalWrapMode.Wrap;
                Kit.Height(empty, 120f);
            }

            foreach (Bookmark b in Store.Items) savedRows.Add(AddSavedRow(b));

            // Shows "1 saved" for one, and "N saved" otherwise, including "0 saved".
            countLabel.text = Store.Items.Count == 1 ? "1 saved" : Store.Items.Count + " saved";
            RefreshDynamic();
        }

        private SavedRow AddSavedRow(Bookmark b)
        {
            SavedRow row = new SavedRow();
            row.PlanetId = b.PlanetId;
            // The click handlers below capture this local id, so each row's buttons act on their
            // own planet.
            int id = b.PlanetId;

            Image bg = Kit.RoundBox("row", savedContent, Color.white);
            bg.raycastTarget = true;
            Kit.Height(bg, 48f);

            // A Button on the row makes the whole row clickable, not just
            // the name text.
            Button rowButton = bg.gameObject.AddComponent<Button>();
            rowButton.targetGraphic = bg;
            rowButton.navigation = new Navigation { mode = Navigation.Mode.None };
            ColorBlock cb = rowButton.colors;
            cb.normalColor = Kit.RowBg;
            cb.highlightedColor = new Color(0.12f, 0.22f, 0.32f, 1f);
            cb.pressedColor = new Color(0.18f, 0.32f, 0.46f, 1f);
            // Setting selectedColor to normalColor keeps a clicked row from staying tinted.
            cb.selectedColor = cb.normalColor;
            cb.fadeDuration = 0.08f;
            rowButton.colors = cb;
            // A row click toggles the guide first, then selects the same planet for the ADD /
            // RENAME box.
            rowButton.onClick.AddListener(delegate
            {
                ToggleGuide(id);
                Select(id);
            });

            row.Bg = bg;
            row.Bar = Kit.Plain("bar", bg.transform, Kit.Blue);
            Kit.Place(row.Bar.rectTransform, new Vector2(0f, 0.5f), new Vector2(2f, 0f), new Vector2(3f, 36f));

            // left side, from the left edge to EDIT.
            row.Name = Kit.Label("name", bg.transform, b.Name, 15, TextAnchor.UpperLeft, Kit.TextMain, false);
            row.Name.fontStyle = FontStyle.Bold;
            row.Name.horizontalOverflow = HorizontalWrapMode.Wrap;
            row.Name.verticalOverflow = VerticalWrapMode.Truncate;
            // The right inset of 150 stops the bold name short of the status label and the EDIT
            // and DEL buttons.
            Kit.Stretch(row.Name.rectTransform, 13f, 22f, 150f, 5f);

            row.Info = Kit.Label("info", bg.transform, "", 11, TextAnchor.LowerLeft, Kit.TextSub, false);
            row.Info.horizontalOverflow = HorizontalWrapMode.Wrap;
            row.Info.verticalOverflow = VerticalWrapMode.Truncate;
            Kit.Stretch(row.Info.rectTransform, 13f, 5f, 104f, 25f);

            // right side: the status label, then the two buttons.
            row.State = Kit.Label("state", bg.transform, "", 11, TextAnchor.UpperRight, Kit.Orange, true);
            Kit.Place(row.State.rectTransform, new Vector2(1f, 1f), new Vector2(-104f, -5f), new Vector2(60f, 16f));

            Button edit = Kit.Btn("edit", bg.transform, "EDIT", 11, Kit.Blue);
            Kit.Place(edit.transform as RectTransform, new Vector2(1f, 0.5f), new Vector2(-52f, 0f), new Vector2(44f, 24f));
            edit.onClick.AddListener(delegate { EditBookmark(id); });

            // The out parameter keeps the DEL label, so RefreshDynamic can swap it to SURE? while
            // that row is armed.
            Button del = Kit.Btn("del", bg.transform, "DEL", 11, Kit.Red, out row.DelText);
            Kit.Place(del.transform as RectTransform, new Vector2(1f, 0.5f), new Vector2(-6f, 0f), new Vector2(44f, 24f));
            del.onClick.AddListener(delegate { DeleteBookmark(id); });

            return row;
        }

        private void RefreshDynamic()
        {
            // The guide target is read once per refresh and compared with each row's astroId, not
            // its planet id.
            int guided = CurrentGuide();

            foreach (SavedRow row in savedRows)
            {
                PlanetData p = Planet(row.PlanetId);
                bool on = p != null && p.astroId == guided;

                // Bar colour shows which planet the game is guiding to;
                // GUIDING is the same signal as text.
                if (p == null) row.Bar.color = Kit.TextSub;
                else row.Bar.color = on ? Kit.Orange : Kit.Blue;

                row.State.text = on ? "GUIDING" : "";

                // A bookmark whose planet is not in the current galaxy stays listed with a grey
                // bar and this note.
                if (p == null) row.Info.text = "planet not found in this galaxy";
                else row.Info.text = Describe(p);

                row.DelText.text = deleteArmedId == row.PlanetId ? "SURE?" : "DEL";
            }

            foreach (PickRow row in pickRows)
            {
                // The selected planet gets an orange bar; every other picker row gets a fully
                // transparent one.
                row.Bar.color = row.PlanetId == selectedPlanetId ? Kit.Orange : new Color(0f, 0f, 0f, 0f);
            }

            UpdateSelectedBox();
        }

        private void ToggleGuide(int planetId)
        {
            PlanetData p = Planet(planetId);
            Player pl = GameMain.mainPlayer;
            // Needs both the planet and the player's navigation; otherwise the user gets a popup
            // and nothing changes.
            if (p == null || pl == null || pl.navigation == null)
            {
                Kit.Popup("Planet not found in this galaxy");
                return;
            }

            Bookmark bm = Store.Find(planetId);
            // Popups use the bookmark name when one exists, otherwise the planet's game name.
            string name = bm != null ? bm.Name : p.displayName;

            // Point the player's direction indicator at this planet.
            // Clicking the planet already guided switches it off again.
            PlayerNavigation nav = pl.navigation;
            if (nav.indicatorAstroId == p.astroId)
            {
                nav.indicatorAstroId = 0;
                Kit.Popup("Guide off: " + name);
            }
            else
            {
                nav.indicatorAstroId = p.astroId;
                Kit.Popup("Guiding to " + name);
            }
            // Refreshes at once so the orange bar and GUIDING move without waiting for Tick.
            RefreshDynamic();
        }

        private void EditBookmark(int planetId)
        {
            Bookmark b = Store.Find(planetId);
            if (b == null) return;

            selectedPlanetId = planetId;
            // Loads the saved name with auto off, so a later Select keeps it in the field instead
            // of replacing it.
            SetName(b.Name, false);
            RefreshDynamic();

            // Focuses the name field and puts the caret after the existing text, ready for
            // editing.
            nameField.ActivateInputField();
            nameField.MoveTextEnd(false);
        }

        private void DeleteBookmark(int planetId)
        {
            // Deleting takes two clicks on the same row within three seconds. A first click, or a
            // click on a different row, only arms that row.
            if (deleteArmedId != planetId)
            {
                deleteArmedId = planetId;
                deleteArmedUntil = Time.unscaledTime + 3f;
                RefreshDynamic();
                return;
            }

            // The bookmark is looked up before removal so its name can still appear in the popup.
            Bookmark b = Store.Find(planetId);
            deleteArmedId = 0;
            Store.Remove(planetId);
            Store.Save();

            RebuildSaved();
            // The picker is rebuilt too, because its rows show saved names in orange brackets.
            pickerDirty = true;
            RebuildPicker();
            if (b != null) Kit.Popup("Deleted: " + b.Name);
        }

        // ---------------------------------------------------------------
        // part 2: any planet, by name
        // ---------------------------------------------------------------

        private void RebuildPicker()
        {
            // While hidden, the picker rebuilds only when marked dirty. This clears the flag, so
            // the next hidden call returns early.
            if (!Visible && !pickerDirty) return;
            pickerDirty = false;

            Kit.Clear(pickContent);
            pickRows.Clear();

            GalaxyData galaxy = GameMain.galaxy;
            Player pl = GameMain.mainPlayer;
            if (galaxy == null || galaxy.stars == null) return;

            // An empty or blank search matches every planet; otherwise matching is
            // case-insensitive substring search.
            string filter = (searchField.text ?? "").Trim().ToLowerInvariant();

            List<KeyValuePair<double, PlanetData>> all = new List<KeyValuePair<double, PlanetData>>();
            foreach (StarData s in galaxy.stars)
            {
                if (s == null || s.planets == null) continue;
                // Every planet of a star shares the star's distance from the player, or 0 when
                // there is no player.
                double d = pl != null ? (s.uPosition - pl.uPosition).magnitude : 0.0;
                string starName = (s.displayName ?? "").ToLowerInvariant();

                // Reads no further than both planetCount and the array length.
                int count = Math.Min(s.planetCount, s.planets.Length);
                for (int i = 0; i < count; i++)
                {
                    PlanetData p = s.planets[i];
                    if (p == null) continue;

                    // Matches the planet name, the star name, or the name
                    // you have given it.
                    if (filter.Length > 0)
                    {
                        Bookmark bm = Store.Find(p.id);
                        bool hit = (p.displayName ?? "").ToLowerInvariant().Contains(filter)
                            || starName.Contains(filter)
                            || (bm != null && bm.Name.ToLowerInvariant().Contains(filter));
                        if (!hit) continue;
                    }

                    // The tiny offset orders a star's planets by index within the same distance. A
                    // star at 5000 gives keys 5000, 5000.001 and 5000.002.
                    all.Add(new KeyValuePair<double, PlanetData>(d + i * 0.001, p));
                }
            }
            all.Sort(delegate (KeyValuePair<double, PlanetData> a, KeyValuePair<double, PlanetData> b)
            {
                return a.Key.CompareTo(b.Key);
            });

            // At least ten rows are listed, whatever the configured value. A setting of 5 gives
            // 10, a setting of 200 gives 200.
            int total = Math.Max(10, PlanetBookmarksPlugin.MaxPickerRows.Value);
            int shown = Math.Min(all.Count, total);

            // A star header is added whenever a row's star differs from the previous row's star.
            int lastStar = -1;
            for (int i = 0; i < shown; i++)
            {
                PlanetData p = all[i].Value;
                if (p.star != null && p.star.id != lastStar)
                {
                    lastStar = p.star.id;
                    AddStarHeader(p.star);
                }
                pickRows.Add(AddPickRow(p));
            }

            // 250 matches with a limit of 100 would show 100 rows and "+150 more". No matches show
            // only the "No planet matches" note.
            if (all.Count == 0)
            {
                Kit.Height(Kit.Label("none", pickContent, "No planet matches",
                    12, TextAnchor.MiddleCenter, Kit.TextSub, false), 40f);
            }
            else if (all.Count > shown)
            {
                Kit.Height(Kit.Label("more", pickContent, "+" + (all.Count - shown) + " more - type in the search box",
                    11, TextAnchor.MiddleCenter, Kit.TextSub, false), 24f);
            }

            RefreshDynamic();
        }

        private void AddStarHeader(StarData star)
        {
            // "?" stands in for a missing star name, followed by its distance text.
            string s = (star.displayName ?? "?") + "   " + StarDistance(star);
            Kit.Height(Kit.Label("star", pickContent, s, 11, TextAnchor.LowerLeft,
                new Color(Kit.Blue.r, Kit.Blue.g, Kit.Blue.b, 0.85f), true), 20f);
        }

        private PickRow AddPickRow(PlanetData p)
        {
            PickRow row = new PickRow();
            row.PlanetId = p.id;
            int id = p.id;

            Image bg = Kit.RoundBox("planet", pickContent, Color.white);
            bg.raycastTarget = true;
            Kit.Height(bg, 26f);

            Button button = bg.gameObject.AddComponent<Button>();
            button.targetGraphic = bg;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            ColorBlock cb = button.colors;
            cb.normalColor = new Color(0.06f, 0.1f, 0.15f, 0.85f);
            cb.highlightedColor = new Color(0.12f, 0.22f, 0.32f, 1f);
            cb.pressedColor = new Color(0.18f, 0.32f, 0.46f, 1f);
            cb.selectedColor = cb.normalColor;
            cb.fadeDuration = 0.06f;
            button.colors = cb;
            button.onClick.AddListener(delegate { Select(id); });

            row.Bg = bg;
            row.Bar = Kit.Plain("bar", bg.transform, new Color(0f, 0f, 0f, 0f));
            Kit.Place(row.Bar.rectTransform, new Vector2(0f, 0.5f), new Vector2(2f, 0f), new Vector2(3f, 18f));

            Bookmark b = Store.Find(p.id);
            // Bookmarked planets show their saved name in brackets, and the text turns orange.
            string left = p.displayName + (b != null ? "   [" + b.Name + "]" : "");
            Text nameText = Kit.Label("name", bg.transform, left, 13, TextAnchor.MiddleLeft,
                b != null ? Kit.Orange : Kit.TextMain, false);
            nameText.horizontalOverflow = HorizontalWrapMode.Wrap;
            nameText.verticalOverflow = VerticalWrapMode.Truncate;
            // The right inset of 118 leaves room for the type label, which fills the row
            // right-aligned.
            Kit.Stretch(nameText.rectTransform, 12f, 0f, 118f, 0f);

            Kit.Stretch(Kit.Label("type", bg.transform, SafeType(p), 11, TextAnchor.MiddleRight, Kit.TextSub, false).rectTransform, 0f, 0f, 8f, 0f);

            return row;
        }

        private void Select(int planetId)
        {
            selectedPlanetId = planetId;

            // Keep the name the user typed themselves; otherwise default to
            // the planet's game name (or their saved name for it).
            if (nameIsAuto || string.IsNullOrEmpty(nameField.text))
            {
                Bookmark b = Store.Find(planetId);
                PlanetData p = Planet(planetId);
                // The default name keeps auto mode on, so picking another planet can replace it
                // again.
                SetName(b != null ? b.Name : (p != null ? p.displayName : ""), true);
            }

            RefreshDynamic();
        }

        private void ZoomSelected()
        {
            // Zooming needs a selection that still resolves in the current galaxy.
            PlanetData p = selectedPlanetId != 0 ? Planet(selectedPlanetId) : null;
            if (p == null)
            {
                Kit.Popup("Choose a planet first");
                return;
            }

            Host.Deselect();
            Zoom.Request(p);
        }

        private void SelectCurrentPlanet()
        {
            // The HERE button goes through this overload so the user hears when no planet is
            // underfoot; Open uses the silent one.
            SelectCurrentPlanet(true);
        }

        private void SelectCurrentPlanet(bool tellIfNone)
        {
            PlanetData p = GameMain.localPlanet;
            if (p == null)
            {
                if (tellIfNone) Kit.Popup("You are not on a planet");
                return;
            }
            Select(p.id);
        }

        private void UpdateSelectedBox()
        {
            PlanetData p = selectedPlanetId != 0 ? Planet(selectedPlanetId) : null;
            if (p == null)
            {
                selectedLabel.text = "No planet chosen";
                selectedInfo.text = "pick one below, a saved planet, or HERE";
                selectedBar.color = Kit.TextSub;
                return;
            }

            Bookmark b = Store.Find(p.id);
            // Adds the saved name in quotes when this planet already has a bookmark.
            selectedLabel.text = p.displayName + (b != null ? "   (saved as \"" + b.Name + "\")" : "");
            // Star, planet type and distance, separated by middle dots; a missing star shows "?".
            selectedInfo.text = (p.star != null ? p.star.displayName : "?") + "  ·  " + SafeType(p) + "  ·  " + Distance(p);
            selectedBar.color = Kit.Orange;
        }

        private void SaveSelected()
        {
            PlanetData p = selectedPlanetId != 0 ? Planet(selectedPlanetId) : null;
            if (p == null)
            {
                Kit.Popup("Choose a planet first");
                return;
            }

            // The typed name goes through Store.Clean; if nothing is left, the planet's game name
            // is used instead.
            string name = Store.Clean(nameField.text);
            if (name.Length == 0) name = p.displayName;

            // Checked before the upsert, only to choose between "Renamed" and "Saved" in the
            // popup.
            bool renamed = Store.Find(p.id) != null;
            Store.Upsert(p.id, name);
            Store.Save();

            RebuildSaved();
            pickerDirty = true;
            RebuildPicker();
            Kit.Popup((renamed ? "Renamed: " : "Saved: ") + name);

            // Clears the field back to auto mode, so the next selection fills in its default name.
            SetName("", true);
            Host.Deselect();
        }

        private void SetName(string s, bool auto)
        {
            if (nameField == null) return;
            // settingName is raised only around the assignment. nameIsAuto is then set explicitly,
            // whatever the listener did.
            settingName = true;
            nameField.text = s ?? "";
            settingName = false;
            nameIsAuto = auto;
        }

        // ---------------------------------------------------------------
        // helpers
        // ---------------------------------------------------------------

        private static PlanetData Planet(int id)
        {
            GalaxyData g = GameMain.galaxy;
            // Ids of zero or less, or no loaded galaxy, give null without a lookup.
            if (g == null || id <= 0) return null;
            return g.PlanetById(id);
        }

        private static int CurrentGuide()
        {
            Player pl = GameMain.mainPlayer;
            // Returns 0 when there is no player or navigation, which matches no row's astroId.
            if (pl == null || pl.navigation == null) return 0;
            return pl.navigation.indicatorAstroId;
        }

        private static string SafeType(PlanetData p)
        {
            // Any exception while reading the type string becomes an empty label, as does a null
            // type.
            try { return p.typeString ?? ""; }
            catch (Exception) { return ""; }
        }

        private static string Describe(PlanetData p)
        {
            string star = p.star != null ? p.star.displayName : "?";
            return p.displayName + "  ·  " + star + "  ·  " + Distance(p);
        }

        private static string Distance(PlanetData p)
        {
            Player pl = GameMain.mainPlayer;
            if (pl == null) return "";

            PlanetData cur = GameMain.localPlanet;
            // Checks run from nearest to farthest: the player's own planet, then a planet in the
            // same system, then another system's star.
            if (cur != null && cur.id == p.id) return "you are here";

            // Same system: AU from the player's position.
            StarData curStar = GameMain.localStar;
            if (curStar != null && p.star != null && curStar.id == p.star.id)
            {
                // A separation of 80000 units here prints "2.00 AU".
                double au = (p.uPosition - pl.uPosition).magnitude / 40000.0;
                return au.ToString("0.00") + " AU";
            }

            // Some other system: light years to its star.
            if (p.star == null) return "";

            return StarDistance(p.star);
        }

        private static string StarDistance(StarData s)
        {
            Player pl = GameMain.mainPlayer;
            if (pl == null) return "";

            StarData cur = GameMain.localStar;
            if (cur != null && cur.id == s.id) return "this system";

            // A separation of 3,600,000 units prints "1.5 ly". The player's own system prints
            // "this system" instead.
            double ly = (s.uPosition - pl.uPosition).magnitude / 2400000.0;
            return ly.ToString("0.0") + " ly";
        }

        /// <summary>
        /// Widget references for one saved row, kept so RefreshDynamic can update bar colour, info,
        /// status and DEL text in place.
        /// </summary>
        private class SavedRow
        {
            public int PlanetId;
            public Image Bar;
            public Image Bg;
            public Text Name;
            public Text Info;
            public Text DelText;
            public Text State;
        }

        /// <summary>
        /// Widget references for one picker row; only the bar changes after it is built.
        /// </summary>
        private class PickRow
        {
            public int PlanetId;
            public Image Bg;
            public Image Bar;
        }
    }
}
