/*
 * xUnit tests that drive the whole game through the start's Boot and Play, using the same line
 * format as an input file. They then check the loaded scene, the score, the printed output and
 * what the scene objects show. Tests run one at a time because the loop, the clock and the kept
 * GameManager are static state that all of them share. Each Boot destroys every object and loads
 * the title anew. Helpers build the tap lines for a song, capture console output and switch the UI
 * culture around a run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>Each test starts the game as the start does and taps where a player would.</summary>
public class GameTests {
    /// <summary>
    /// A tap on the title's ButtonP one second in, which leads to the ad scene.
    /// </summary>
    private const string ToAd = "title 1 320 480";
    /// <summary>
    /// The point (592, 912) falls inside the close button's inset, x 560 to 624 and y 880 to 944.
    /// </summary>
    private const string CloseAd = "ad 1 592 912";

    private static GameManager Manager => SingletonMonoBehaviour<GameManager>.Instance;

    /// <summary>
    /// Boot's Reset also destroys the kept GameManager, so no state carries over from an earlier
    /// test except the frame count.
    /// </summary>
    private static void Start (params string[] lines) {
        Host.Boot ();
        Host.Play (lines);
    }

    /// <summary>
    /// The old writer is put back in finally, so a failing run cannot leave the console captured
    /// for later tests.
    /// </summary>
    private static string Printed (Action run) {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter ();
        Console.SetOut (printed);
        try {
            run ();
        } finally {
            Console.SetOut (console);
        }
        return printed.ToString ();
    }

    // A tap on each scored beat, offset seconds after it; the music starts a frame after the load.
    private static string[] Song (float offset, params string[] after) {
        // Beats 7 to 54 give 48 taps. Beat 7 with offset 0 is tapped at 0.75 × 6 + 1/60 ≈ 4.517 s
        // after main loads, at (320, 300).
        return new[] { ToAd, CloseAd }
            .Concat (Enumerable.Range (7, 48).Select (beat => string.Format (CultureInfo.InvariantCulture, "main {0} 320 300", 0.75f * (beat - 1) + 1 / 60f + offset)))
            .Concat (after).ToArray ();
    }

    private static int Score (out bool[] comment) {
        int score;
        Manager.getScore (out score, out comment);
        return score;
    }

    private static void InLanguage (string culture, Action run) {
        CultureInfo ui = CultureInfo.CurrentUICulture;
        // The stub's Application.systemLanguage reads CurrentUICulture, so this picks the game's
        // language; finally restores the old culture even if run throws.
        CultureInfo.CurrentUICulture = new CultureInfo (culture);
        try {
            run ();
        } finally {
            CultureInfo.CurrentUICulture = ui;
        }
    }

    [Theory]
    [InlineData ("title 1 320 480", "ad")]
    [InlineData ("title 1 160 240", "help")]
    [InlineData ("title 1 480 240", "info")]
    [InlineData ("title 1 320 480|ad 1 592 912", "main")]
    [InlineData ("title 1 320 480|main 0 show", "main")]
    [InlineData ("title 1 320 480|ad 1 592 912|main 3 592 912", "title")]
    [InlineData ("title 1 160 240|help 1 592 912", "title")]
    [InlineData ("title 1 480 240|info 1 592 912", "title")]
    public void EachButtonLeadsToItsScreen (string lines, string scene) {
        Start (lines.Split ('|'));
        Assert.Equal (scene, Application.loadedLevelName);
    }

    [Theory]
    [InlineData ("title 1 160 240|help 1 592 912|help 1.2 592 912")]
    [InlineData ("title 1 480 240|info 1 592 912|info 1.2 592 912")]
    [InlineData ("title 1 320 480|ad 1 592 912|main 3 592 912|main 3.2 592 912")]
    public void ASecondCloseTapDuringTheFadeLoadsTheTitleOnce (string lines) {
        string printed = Printed (() => Start (lines.Split ('|')));
        // Boot prints the title once, so a count of two means the close taps together loaded the
        // title only once more.
        Assert.Equal (2, printed.Split ("scene title").Length - 1);
    }

    [Fact]
    public void TitleCloseQuitsAfterTheFade () {
        Start ("title 1 592 912");
        Assert.True (PlayerLoop.quit);
        // Play stops driving frames as soon as quit is set, so the clock still shows when the quit
        // came: after the fade, not at the tap at 1 s.
        Assert.True (Time.timeSinceLevelLoad > 1.2f);
    }

    [Fact]
    public void TheAdIsKeptAndItsImageOpensTheLink () {
        string printed = Printed (() => {
            using (new AdServer ("https://shop.example/item\n")) {
                Start (ToAd, "ad 1 320 480");
            }
            // A later visit, with the server gone, shows the kept ad.
            Host.Play (new[] { "ad 2 592 912", "main 1 592 912", ToAd, "ad 1 320 480" });
        });
        Texture2D image;
        string link;
        Manager.getAd (out image, out link);
        Assert.Equal (AdServer.Image, image.bytes);
        Assert.Equal ("https://shop.example/item\n", link);
        // One OpenURL for each of the two taps on the ad image, the second made with the kept ad.
        Assert.Equal (2, printed.Split ("OpenURL https://shop.example/item\n").Length - 1);
    }

    [Theory]
    [InlineData ("none")]
    [InlineData ("ftp://shop.example/item")]
    public void AnAdLinkThatIsNoWebPageOpensNothing (string link) {
        using (new AdServer (link)) {
            Assert.DoesNotContain ("OpenURL", Printed (() => Start (ToAd, "ad 1 320 480")));
        }
    }

    [Fact]
    public void TapsOnTheBeatScoreNear1000InThePerfectColour () {
        Start (Song (0, "main 41 show"));
        ParticleSystem notes = GameObject.Find ("Onpu").GetComponent<ParticleSystem> ();
        Assert.Equal (0.83f, notes.startColor.r, 2);
        Assert.Equal (0.12f, notes.startColor.g, 2);
        Assert.Equal (0.4f, notes.startSize, 2);
        Host.Play (new[] { "result 0 show" });
        bool[] comment;
        Assert.InRange (Score (out comment), 990, 1000);
    }

    [Fact]
    public void NoTapsScore40 () {
        Start (ToAd, CloseAd, "result 0 show");
        bool[] comment;
        // Every beat left untapped costs 20: 1000 − 48 × 20 = 40.
        Assert.Equal (1000 - 48 * 20, Score (out comment));
        Assert.True (comment [5]);
    }

    [Fact]
    public void ASecondTapOnABeatCosts10 () {
        // The second song is shifted 0.05 s and loses its two leading lines. OrderBy is stable and
        // puts non-main lines first, at −1, so each beat gets a tap, then a second tap 0.05 s
        // later.
        Start (Song (0).Concat (Song (0.05f).Skip (2)).OrderBy (Seconds).Append ("result 0 show").ToArray ());
        bool[] comment;
        // Each second tap costs 10, so 520 is expected, with up to 5 more lost to timing.
        Assert.InRange (Score (out comment), 1000 - 48 * 10 - 5, 1000 - 48 * 10);
        Assert.True (comment [4]);
    }

    private static float Seconds (string line) {
        return line.StartsWith ("main") ? float.Parse (line.Split (' ') [1], CultureInfo.InvariantCulture) : -1;
    }

    [Theory]
    [InlineData (0.15f, 1)]
    [InlineData (-0.15f, 0)]
    public void TapsOffTheBeatAreCalledLateOrEarly (float offset, int flag) {
        Start (Song (offset, "result 0 show"));
        bool[] comment;
        Score (out comment);
        Assert.True (comment [flag]);
        Assert.False (comment [1 - flag]);
    }

    [Fact]
    public void TheCameraSwaysWhileTheSongPlays () {
        Start (ToAd, CloseAd, "main 10 show");
        Assert.NotEqual (Vector3.zero, GameObject.Find ("CameraW").transform.rotation.eulerAngles);
    }

    private static void ToResult (int score, params string[] lines) {
        // The title gives the GameManager a scene to live in before the score is set by hand; the
        // result scene then comes through a 0.4 s black fade.
        Start ("title 0 show");
        Manager.setScore (score, new[] { false, true, false, false, false, false });
        Manager.LoadLevel ("result", 0.4f, Color.black);
        Host.Play (lines);
    }

    [Theory]
    [InlineData (487, 4, 8, 7, "*おんがくを たのしんでるね")]
    [InlineData (1000, 0, 0, 0, "*これは きせき だ")]
    public void TheDiceStopOnTheScoreWithAJapaneseComment (int score, int hundreds, int tens, int ones, string top) {
        InLanguage ("ja-JP", () => ToResult (score, "result 5 show"));
        int[] faces = { hundreds, tens, ones };
        for (int i = 0; i < 3; i++) {
            // A fresh die turned without animation gives the rotation that shows each digit. The
            // dot product's absolute value is checked because q and −q are the same rotation.
            Dice face = new GameObject ("face").AddComponent<Dice> ();
            face.rotateWithoutAnimation (faces [i]);
            Quaternion p = face.transform.rotation, q = GameObject.Find ("dice" + (i + 1)).transform.rotation;
            Assert.True (Math.Abs (p.x * q.x + p.y * q.y + p.z * q.z + p.w * q.w) > 0.9999f);
        }
        Assert.Equal (top + "\n*たたくのが おそいかも", GameObject.Find ("Comment").GetComponent<GUIText> ().text);
    }

    [Theory]
    [InlineData ("result 2 320 160", "result")]
    [InlineData ("result 5 320 160", "main")]
    [InlineData ("result 5 592 912", "title")]
    public void ThePlayButtonWorksOnceTheDiceStop (string tap, string scene) {
        ToResult (487, tap);
        Assert.Equal (scene, Application.loadedLevelName);
    }

    [Fact]
    public void InfoShowsTheScreenAndLanguageWithTheEnglishGreeting () {
        InLanguage ("en-US", () => Start ("title 1 480 240", "info 1 show"));
        string text = GameObject.Find ("Comment").GetComponent<GUIText> ().text;
        Assert.StartsWith ("Thank you", text);
        Assert.Contains ("[screenSize]\n640x960\n[language]\nEnglish\n", text);
    }

    [Fact]
    public void ASceneChangeFadesOutInTheColourAskedAndLeavesNothingDrawn () {
        Start ("title 0 show");
        Manager.LoadLevel ("info", 0.4f, new Color (1, 0, 0));
        float alpha = 0;
        // Twelve frames are 0.2 s, half of the 0.4 s fade, so the overlay stays red and grows more
        // opaque each frame, ending between 0.5 and 0.9.
        for (int i = 0; i < 12; i++) {
            PlayerLoop.Frame ();
            Color overlay = ((Texture2D)PlayerLoop.drawn.Single ().texture).GetPixel (0, 0);
            Assert.Equal ((1f, 0f, 0f), (overlay.r, overlay.g, overlay.b));
            Assert.True (i == 0 || overlay.a > alpha);
            alpha = overlay.a;
        }
        Assert.InRange (alpha, 0.5f, 0.9f);
        Host.Play (new[] { "info 1 show" });
        // Once the new scene has loaded, no overlay is drawn.
        Assert.Empty (PlayerLoop.drawn);
    }
}
