/*
 * Checks the smaller rules the job tests lean on, through the same Game helpers. The rules are:
 * cfg values that fail to parse, which bookmark lines are kept, how names are cleaned, when
 * distances switch units, how many picker rows show, what the search matches, when an armed delete
 * lapses, and how ClampToScreen keeps a rect on the screen.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static PlanetBookmarks.Tests.Game;

namespace PlanetBookmarks.Tests
{
    // The rules the jobs rest on: the files, distances, the picker, DEL and the screen edges.
    public class RuleTests
    {
        [Fact]
        public void CfgValuesThatDoNotReadFallBackToTheDefault()
        {
            // Size big, ToggleKey Nokey and MaxPickerRows 2.5 fail to parse. The defaults 46, None
            // and 150 apply instead, and the cfg is rewritten with Size = 46.
            Fresh("[Button]\nSize = big\nToggleKey = Nokey\n[Panel]\nMaxPickerRows = 2.5\n");
            Assert.Equal(46f, PlanetBookmarksPlugin.ButtonSize.Value);
            Assert.Equal(KeyCode.None, PlanetBookmarksPlugin.ToggleKey.Value.MainKey);
            Assert.Equal(150, PlanetBookmarksPlugin.MaxPickerRows.Value);
            Assert.Contains("Size = 46", File.ReadAllText(Cfg));
        }

        [Fact]
        public void BookmarkFileSkipsBadLinesAndNamesAreCleaned()
        {
            // Only 101 Home and 201 Icebox survive. Lines are dropped if they lack a tab, have an
            // id that is non-numeric, zero, negative or empty, or have a blank name. A repeated id
            // keeps its first line, and spaces around id and name are trimmed.
            Fresh(null, "101\tHome", "no tab", "x\tBad id", "0\tZero", "-3\tNegative", "\tNo id", "102\t   ", "101\tAgain", " 201 \t Icebox ");
            Do("click icon");
            string screen = Show();
            Assert.Contains("count  \"2 saved\"", screen);
            Assert.Contains("name  \"Home\"", screen);
            Assert.Contains("name  \"Icebox\"", screen);
            Assert.DoesNotContain("Again", screen);
            // Tab, CR and LF each become one space before trimming, so CR LF leaves two spaces.
            // Names are cut to 40 characters, and null gives an empty string.
            Assert.Equal("a b  c", Store.Clean(" \ta\rb\r\nc\n "));
            Assert.Equal(new string('x', 40), Store.Clean(new string('x', 45)));
            Assert.Equal("", Store.Clean(null));
        }

        [Fact]
        public void DistancesOffAPlanetAreAuInTheSystemAndLightYearsInDeepSpace()
        {
            Fresh(null, "101\tHome");
            // Just off Terra the distance is in AU and the picker calls Sol Prime this system. At
            // 0 0 0 it becomes light-years after a 0.5 second wait, but the picker's star line
            // changes only after the panel is reopened.
            Do("space");
            Do("click icon");
            string screen = Show();
            Assert.Contains("\"Terra  ·  Sol Prime  ·  0.00 AU\"", screen);
            Assert.Contains("\"Sol Prime   this system\"", screen);
            Do("space 0 0 0");
            Do("wait 0.5");
            screen = Show();
            Assert.Contains("\"Terra  ·  Sol Prime  ·  0.0 ly\"", screen);
            Do("click X");
            Do("click icon");
            Assert.Contains("\"Sol Prime   0.0 ly\"", Show());
        }

        [Theory]
        [InlineData(3, 10, "+3 more - type in the search box")]
        [InlineData(12, 12, "+1 more - type in the search box")]
        public void PickerShowsMaxPickerRowsButNeverUnderTen(int setting, int rows, string more)
        {
            // The setting is raised to at least 10 rows. A setting of 3 shows 10 of the 13 planets
            // and names the 3 left; 12 shows 12 rows and one more.
            Fresh("[Panel]\nMaxPickerRows = " + setting + "\n");
            Do("click icon");
            string screen = Show();
            Assert.Equal(rows, Count(screen, "planet"));
            Assert.Contains("more  \"" + more + "\"", screen);
        }

        [Fact]
        public void SearchMatchesPlanetStarOrSavedNameIgnoringCase()
        {
            Fresh(null, "303\tBog");
            Do("click icon");
            // OPA matches a single planet and far REACH a star with five planets. bOg matches the
            // saved name of Mire, and zzz matches nothing, which shows No planet matches.
            Do("type search OPA");
            Assert.Equal(1, Count(Show(), "planet"));
            Do("type search far REACH");
            Assert.Equal(5, Count(Show(), "planet"));
            Do("type search bOg");
            string screen = Show();
            Assert.Equal(1, Count(screen, "planet"));
            Assert.Contains("\"Mire   [Bog]\"", screen);
            Do("type search zzz");
            screen = Show();
            Assert.Equal(0, Count(screen, "planet"));
            Assert.Contains("none  \"No planet matches\"", screen);
        }

        [Fact]
        public void ArmedDeleteRunsOutAfterThreeSecondsAndOnClosing()
        {
            Fresh(null, "101\tHome");
            Do("click icon");
            Do("click DEL");
            // An armed DEL lapses after 3 seconds: it is still up at 2.5 and gone at 3.1. Closing
            // the panel also disarms it, and a later DEL arms it again.
            Do("wait 2.5");
            Assert.Contains("\"SURE?\"", Show());
            Do("wait 0.6");
            Assert.DoesNotContain("SURE?", Show());
            Do("click DEL");
            Do("click X");
            Do("click icon");
            Assert.DoesNotContain("SURE?", Show());
            Do("click DEL");
            Assert.Contains("\"SURE?\"", Show());
        }

        [Fact]
        public void ClampToScreenKeepsRectsInsideAndPinsOversizedOnes()
        {
            Fresh();
            RectTransform r = (RectTransform)new GameObject("probe").transform;
            // These numbers put the screen at 1080 high. A 64 unit rect at -50, 5000 moves to 32,
            // 1048, half its size inside the left and top edges, while one already inside stays
            // put.
            r.sizeDelta = new Vector2(64f, 64f);
            r.anchoredPosition = new Vector2(-50f, 5000f);
            Host.ClampToScreen(r);
            Assert.Equal(new Vector2(32f, 1048f), r.anchoredPosition);
            r.anchoredPosition = new Vector2(700f, 300f);
            Host.ClampToScreen(r);
            Assert.Equal(new Vector2(700f, 300f), r.anchoredPosition);
            // Wider and taller than the screen: the left and the top edge stay on it.
            r.pivot = new Vector2(0f, 1f);
            r.sizeDelta = new Vector2(3000f, 2000f);
            Host.ClampToScreen(r);
            Assert.Equal(new Vector2(0f, 1080f), r.anchoredPosition);
            Object.Destroy(r.gameObject);
        }
    }
}
