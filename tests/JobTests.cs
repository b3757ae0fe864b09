/*
 * Checks the plug-in end to end, one test for each job it does for the player. Each test starts
 * over with Fresh, passing cfg text or bookmark file lines when the case needs them, then acts
 * through Do's scripted commands such as clicks, drags, keys and waits. Results are read from
 * several places: Show's text picture of the screen, the tip text Do returns, the cfg and bookmark
 * files on disk, or plug-in settings and game state directly.
 */
using System;
using System.IO;
using PlanetBookmarks.Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static PlanetBookmarks.Tests.Game;

namespace PlanetBookmarks.Tests
{
    // One test a job of the design, through the plug-in as the loader and the game join it.
    public class JobTests
    {
        [Fact]
        public void Job01_LoadBindsTheFiveSettingsFromTheCfgAndLogs()
        {
            // Console output is captured so the load message can be checked, and the finally
            // restores it even if Fresh throws, so later tests still write to the real console.
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            try { Fresh("[Button]\nPositionX = 12.5\n[Panel]\nMaxPickerRows = 25\n"); }
            finally { Console.SetOut(console); }
            Assert.Contains("PlanetBookmarks 1.0.0 loaded", log.ToString());
            Assert.Equal(12.5f, PlanetBookmarksPlugin.ButtonX.Value);
            Assert.Equal(25, PlanetBookmarksPlugin.MaxPickerRows.Value);
            // Reading the file back shows the settings were saved, including the ones left at
            // their defaults: PositionY = -1, Size = 46 and an empty ToggleKey sit beside the two
            // values taken from the cfg text.
            string cfg = File.ReadAllText(Cfg);
            foreach (string key in new[] { "[Button]", "PositionX = 12.5", "PositionY = -1", "Size = 46", "ToggleKey = ", "[Panel]", "MaxPickerRows = 25" })
                Assert.Contains(key, cfg);
            // The size the user wrote before the first start is the button's size.
            Assert.Equal(new Vector2(60f, 60f), Host.ButtonRect.sizeDelta);
        }

        [Theory]
        [InlineData("open esc", "close esc")]
        [InlineData("open tech", "close tech")]
        [InlineData("open dyson", "close dyson")]
        [InlineData("open dashboard", "close dashboard")]
        [InlineData("open demo", "close demo")]
        [InlineData("close game", "open game")]
        public void Job02_ButtonShowsOnTheGameViewAndHidesBehindScreens(string hide, string back)
        {
            // Each pair first hides the game view, either by opening a screen over it or by
            // closing it, and then brings it back. While the view is hidden the whole canvas is
            // gone, not just the button.
            Fresh();
            Assert.Contains("PlanetBookmarks_Button", Show());
            Do(hide);
            Assert.DoesNotContain("PlanetBookmarks_Canvas", Show());
            Do(back);
            Assert.Contains("PlanetBookmarks_Button", Show());
        }

        [Fact]
        public void Job03_ButtonClickTogglesHoverShowsTipAndGlow()
        {
            Fresh();
            // Hovering shows the t1 line with the name and tints the glow blue, and leaving
            // removes the tip again. Two clicks open the panel and then close it.
            Do("hover icon");
            string screen = Show();
            Assert.Contains("t1  \"Planet Bookmarks\"", screen);
            Assert.Contains("glow  [blue 0.", screen);
            Do("leave icon");
            Assert.DoesNotContain("t1  ", Show());
            Do("click icon");
            Assert.Contains("PlanetBookmarks_Panel", Show());
            Do("click icon");
            Assert.DoesNotContain("PlanetBookmarks_Panel", Show());
        }

        [Fact]
        public void Job03_DraggedButtonStaysOnScreenAndComesBackAtTheNextStart()
        {
            Fresh();
            // A drag far off the screen is clamped. (30, 30) is half of the 60 by 60 size seen in
            // the first test, measured from the left and bottom edges.
            Do("drag -5000 -5000 icon");
            Assert.Equal(new Vector2(30f, 30f), Host.ButtonRect.anchoredPosition);
            // From (30, 30), a drag of 300, 200.4 lands at 330, 230.4. The reloaded value being
            // exactly 230 shows the stored position is whole, and a drag never opens the panel.
            Do("drag 300 200.4 icon");
            Assert.DoesNotContain("PlanetBookmarks_Panel", Show());
            string cfg = File.ReadAllText(Cfg);
            Assert.Contains("PositionX = 330", cfg);
            Assert.Contains("PositionY = 230", cfg);
            World.LoadPlugins();
            Assert.Equal(330f, PlanetBookmarksPlugin.ButtonX.Value);
            Assert.Equal(230f, PlanetBookmarksPlugin.ButtonY.Value);
            // At the game's UI scale 1.5, a 30 pixel drag is 20 canvas units.
            MoveButton(100f, 100f);
            Do("scale 1.5");
            Assert.Contains("PlanetBookmarks_Canvas  scale 1.5", Show());
            Do("drag 30 0 icon");
            Assert.Equal(120f, Host.ButtonRect.anchoredPosition.x, 3);
        }

        [Fact]
        public void Job04_ToggleKeyFromTheCfgOpensAndClosesButNotWhileTyping()
        {
            // The key B + LeftControl means B with LeftControl held, so B alone does nothing.
            // While typing is on, the shortcut is ignored and the panel stays open.
            Fresh("[Button]\nToggleKey = B + LeftControl\n");
            Do("key B");
            Assert.DoesNotContain("PlanetBookmarks_Panel", Show());
            Do("key LeftControl+B");
            Assert.Contains("PlanetBookmarks_Panel", Show());
            Do("typing on");
            Do("key LeftControl+B");
            Assert.Contains("PlanetBookmarks_Panel", Show());
            Do("typing off");
            Do("key LeftControl+B");
            Assert.DoesNotContain("PlanetBookmarks_Panel", Show());
        }

        [Fact]
        public void Job05_PanelOpensBesideTheButtonClosesAndMovesByItsHeader()
        {
            Fresh();
            // With the button at (100, 500), the panel opens at 142,806 and X closes it.
            MoveButton(100f, 500f);
            Do("click icon");
            Assert.Contains("PlanetBookmarks_Panel  at 142,806 ", Show());
            Do("click X");
            Assert.DoesNotContain("PlanetBookmarks_Panel", Show());
            // In the right half of the screen it opens on the button's left.
            MoveButton(1500f, 500f);
            Do("click icon");
            Assert.Contains("PlanetBookmarks_Panel  at 988,806 ", Show());
            // A header drag of -100, 50 moves the panel by exactly that amount, from 988,806 to
            // 888,856.
            Do("drag -100 50 header");
            Assert.Contains("PlanetBookmarks_Panel  at 888,856 ", Show());
        }

        [Fact]
        public void Job06_SavedListShowsEachBookmarkWithPlanetStarAndDistance()
        {
            // One bookmark is on the current planet and shows "you are here". One in the same
            // system gives AU with two decimals, and one in another system gives light-years with
            // one decimal. Id 999 has no planet, so it keeps its name with a not-found line and
            // still counts among the 4 saved.
            Fresh(null, "101\tHome", "102\tDry", "202\tLava", "999\tGhost");
            Do("click icon");
            string screen = Show();
            Assert.Contains("count  \"4 saved\"", screen);
            Assert.Contains("\"Terra  ·  Sol Prime  ·  you are here\"", screen);
            Assert.Contains("\"Ares  ·  Sol Prime  ·  1.80 AU\"", screen);
            Assert.Contains("\"Cinder  ·  Vega Minor  ·  1.3 ly\"", screen);
            Assert.Contains("name  \"Ghost\"", screen);
            Assert.Contains("\"planet not found in this galaxy\"", screen);
            Assert.DoesNotContain("No saved planets yet", screen);

            // A second Fresh with no lines gives the empty list and its hint.
            Fresh();
            Do("click icon");
            screen = Show();
            Assert.Contains("count  \"0 saved\"", screen);
            Assert.Contains("No saved planets yet.", screen);
        }

        [Fact]
        public void Job07_ClickingASavedRowGuidesAndClickingAgainStops()
        {
            Fresh(null, "202\tLava home");
            Do("click icon");
            // Clicking a saved row sets the game's guide to that planet's id, 202, marks it
            // GUIDING with an orange bar and chooses it in the editor. A second click clears the
            // guide back to 0.
            Assert.Contains("tip: Guiding to Lava home", Do("click Lava home"));
            Assert.Equal(202, GameMain.mainPlayer.navigation.indicatorAstroId);
            string screen = Show();
            Assert.Contains("state  \"GUIDING\"", screen);
            Assert.Contains("bar  [orange]\n          name  \"Lava home\"", screen.Replace("\r", ""));
            Assert.Contains("name  \"Cinder   (saved as \"Lava home\")\"", screen);
            Assert.Contains("tip: Guide off: Lava home", Do("click Lava home"));
            Assert.Equal(0, GameMain.mainPlayer.navigation.indicatorAstroId);
            Assert.DoesNotContain("GUIDING", Show());
            // A guide set by the game itself shows within half a second.
            Do("guide Cinder");
            Do("wait 0.5");
            Assert.Contains("state  \"GUIDING\"", Show());
        }

        [Fact]
        public void Job08_EditChoosesTheBookmarkAndFocusesItsName()
        {
            Fresh(null, "101\tHome", "201\tIcebox");
            Do("click icon");
            // The second EDIT button chooses the second bookmark, Icebox on Frost, and puts its
            // saved name in the name box. It also moves the selection to the object named name.
            Do("click EDIT#2");
            string screen = Show();
            Assert.Contains("name  \"Frost   (saved as \"Icebox\")\"", screen);
            Assert.Contains("text  \"Icebox\"", screen);
            Assert.Equal("name", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void Job09_DeleteNeedsASecondClickAndSaves()
        {
            Fresh(null, "101\tHome", "201\tIcebox");
            Do("click icon");
            // DEL only arms the delete of Home and turns its label to SURE?. Clicking that removes
            // Home and rewrites the file without its line.
            Do("click DEL");
            Assert.Contains("text  \"SURE?\"", Show());
            Assert.Contains("tip: Deleted: Home", Do("click SURE?"));
            Assert.Equal(new[] { "201\tIcebox" }, File.ReadAllLines(Bookmarks));
            string screen = Show();
            Assert.Contains("count  \"1 saved\"", screen);
            Assert.DoesNotContain("SURE?", screen);
        }

        [Fact]
        public void Job10_PickerListsNearestStarFirstWithHeadersTypesAndSavedNames()
        {
            Fresh(null, "102\tDry");
            // After the move to Ember, Far Reach is the current system, so its planets come first,
            // then the other stars by distance with their planets under them. The loop needs each
            // string to start after the previous one, so a string out of order or missing fails,
            // since IndexOf then gives -1.
            Do("goto Ember");
            Do("click icon");
            string screen = Show();
            string[] order = { "\"Far Reach   this system\"", "\"Ember\"", "\"Glade\"", "\"Quartz\"", "\"Vega Minor   8.8 ly\"",
                "\"Frost\"", "\"Sol Prime   10.0 ly\"", "\"Terra\"", "\"Ares   [Dry]\" (orange)" };
            int at = 0;
            foreach (string s in order)
            {
                int next = screen.IndexOf(s, at, StringComparison.Ordinal);
                Assert.True(next > at, s + " is out of order");
                at = next;
            }
            Assert.Contains("type  \"Volcanic Ash\"", screen);
            // Count finds 13 planet entries. The search dRy matches the saved name Dry regardless
            // of case, which leaves only Ares.
            Assert.Equal(13, Count(screen, "planet"));
            Do("type search dRy");
            screen = Show();
            Assert.Equal(1, Count(screen, "planet"));
            Assert.Contains("\"Ares   [Dry]\"", screen);
        }

        [Fact]
        public void Job11_ChoosingFromThePickerOrHereFillsTheBoxAndTheName()
        {
            Fresh(null, "201\tIcebox");
            Do("click icon");
            // Choosing a planet fills the name box with its own name, or with the saved name when
            // it is bookmarked. The info line gives its star, type and distance.
            Do("click Jove");
            string screen = Show();
            Assert.Contains("name  \"Jove\"\n      info  \"Sol Prime  ·  Gas Giant  ·  4.00 AU\"", screen.Replace("\r", ""));
            Assert.Contains("text  \"Jove\"", screen);
            Do("click Frost   [Icebox]");
            screen = Show();
            Assert.Contains("name  \"Frost   (saved as \"Icebox\")\"", screen);
            Assert.Contains("text  \"Icebox\"", screen);
            // A name the user typed stays when another planet is chosen.
            Do("type name Mine");
            Do("click Ares");
            Assert.Contains("text  \"Mine\"", Show());
            // HERE chooses the planet the player stands on. Out in space it only answers with a
            // tip.
            Do("click HERE");
            Assert.Contains("name  \"Terra\"\n      info  \"Sol Prime  ·  Mediterranean  ·  you are here\"", Show().Replace("\r", ""));
            Do("space");
            Assert.Contains("tip: You are not on a planet", Do("click HERE"));
        }

        [Fact]
        public void Job12_SaveOrReturnStoresTheCleanedNameOrRenames()
        {
            Fresh();
            // In deep space with nothing chosen, SAVE only reports that a planet is needed.
            Do("space 0 0 0");
            Do("click icon");
            Assert.Contains("tip: Choose a planet first", Do("click SAVE"));
            Do("goto Terra");
            Do("click HERE");
            // The typed name is cleaned to "Home Base": the tab becomes a space and the ends are
            // trimmed. Return saves just as the button does.
            Do("type name   Home\tBase  ");
            Assert.Contains("tip: Saved: Home Base", Do("key Return"));
            Assert.Equal(new[] { "101\tHome Base" }, File.ReadAllLines(Bookmarks));
            // Saving a planet already in the file replaces its name, so 101 keeps a single line.
            Do("type name Casa");
            Assert.Contains("tip: Renamed: Casa", Do("click SAVE"));
            // A blank name keeps the planet's own name.
            Do("click Ares");
            Do("type name    ");
            Assert.Contains("tip: Saved: Ares", Do("click SAVE"));
            Assert.Equal(new[] { "101\tCasa", "102\tAres" }, File.ReadAllLines(Bookmarks));
        }

        [Fact]
        public void Job13_ZoomOpensTheStarMapOnTheChosenPlanet()
        {
            // The star map stays closed while nothing is chosen. With Jove chosen, ZOOM TO opens
            // it on that planet.
            Fresh();
            Do("space 0 0 0");
            Do("click icon");
            Assert.Contains("tip: Choose a planet first", Do("click ZOOM TO"));
            Assert.Contains("star map: closed", Show());
            Do("click Jove");
            Do("click ZOOM TO");
            Assert.Contains("star map: open, viewing Jove from 3200", Show());
        }

        [Fact]
        public void Job14_EachGalaxyKeepsItsOwnFileAndSwitchingResetsThePanel()
        {
            // The line oops is skipped, so two are counted, yet it stays in the first galaxy's
            // file because nothing was saved there. Loading galaxy2.txt switches to an empty list
            // and clears the chosen planet, so Cinder leaves the name box. Saving Haven then
            // writes only to the new galaxy's file.
            Fresh(null, "101\tHome", "oops", "202\tLava");
            Do("click icon");
            Do("type search vega");
            Do("click Cinder");
            Assert.Contains("count  \"2 saved\"", Show());
            Do("galaxy " + Path.Combine(AppContext.BaseDirectory, "galaxy2.txt"));
            string screen = Show();
            Assert.Contains("count  \"0 saved\"", screen);
            Assert.Contains("name  \"No planet chosen\"", screen);
            Assert.Contains("\"Haven\"", screen);
            Assert.DoesNotContain("text  \"Cinder\"", screen);
            Do("click Haven");
            Do("click SAVE");
            Assert.Equal(new[] { "101\tHaven" }, File.ReadAllLines(Path.Combine(Config, "PlanetBookmarks", "galaxy_98765_2.txt")));
            Assert.Equal(new[] { "101\tHome", "oops", "202\tLava" }, File.ReadAllLines(Bookmarks));
        }
    }
}
