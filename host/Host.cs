using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: does the engine's part for the scripts. It keeps the one GameManager across scenes,
/// plays the taps of an input file frame by frame and prints what the screen shows.
/// </summary>
public static class Host {

    public static void Main (string[] args) {
        Boot ();
        Play (File.ReadAllLines (args [0]));
    }

    public static void Boot () {
        PlayerLoop.Reset ();
        Screen.width = 640;
        Screen.height = 960;
        Scenes.Register ();
        GameObject manager = new GameObject ("GameManager");
        manager.AddComponent<GameManager> ();
        GameObject.DontDestroyOnLoad (manager);
        Application.LoadLevel ("title");
    }

    /// <summary>
    /// Each line is "scene seconds x y", a tap on the pixel (x, y) from the bottom left, or
    /// "scene seconds show", once that scene has been loaded for that many seconds. After the last
    /// line the game runs one more second, so that a last fade can end.
    /// </summary>
    public static void Play (IEnumerable<string> lines) {
        foreach (string line in lines) {
            string[] f = line.Split (' ', StringSplitOptions.RemoveEmptyEntries);
            if (f.Length == 0) {
                continue;
            }
            float seconds = Number (f [1]);
            int waited = 0;
            // The frame to come is the one nearest to the time asked.
            while (Application.loadedLevelName != f [0] || Time.timeSinceLevelLoad + 1.5f * Time.deltaTime < seconds) {
                if (PlayerLoop.quit) {
                    return;
                }
                if (Application.loadedLevelName != f [0] && ++waited > 3600) {
                    Console.WriteLine ("the scene " + f [0] + " did not come within a minute of game time");
                    return;
                }
                Frame ();
            }
            if (f [2] == "show") {
                Frame ();
                Show ();
            } else {
                Frame (new Touch { phase = TouchPhase.Began, position = new Vector2 (Number (f [2]), Number (f [3])) });
            }
        }
        for (int i = 0; i < 60 && !PlayerLoop.quit; i++) {
            Frame ();
        }
    }

    private static float Number (string s) {
        return float.Parse (s, CultureInfo.InvariantCulture);
    }

    private static void Frame (params Touch[] touches) {
        PlayerLoop.Frame (touches);
        if (Time.timeSinceLevelLoad == 0) {
            Console.WriteLine ("scene " + Application.loadedLevelName);
        }
        if (PlayerLoop.quit) {
            Console.WriteLine ("quit");
        }
    }

    // What a player sees of each object, then what was drawn over the screen in this frame.
    private static void Show () {
        Console.WriteLine ("--- screen of " + Application.loadedLevelName + " at " + Time.timeSinceLevelLoad.ToString ("F2", CultureInfo.InvariantCulture) + " s");
        foreach (GameObject g in PlayerLoop.liveObjects) {
            List<string> seen = new List<string> ();
            GUIText text = g.GetComponent<GUIText> ();
            if (text != null) {
                seen.Add ("text \"" + text.text.Replace ("\n", "\n    ") + "\"");
            }
            GUITexture texture = g.GetComponent<GUITexture> ();
            if (texture != null) {
                seen.Add ("inset " + texture.pixelInset + " colour " + texture.color + (texture.texture is Texture2D t && t.bytes != null ? " image of " + t.bytes.Length + " bytes" : ""));
            }
            if (g.renderer != null) {
                seen.Add (g.renderer.enabled ? "shown" : "hidden");
            }
            if (g.transform.rotation.w != 1) {
                seen.Add ("rotation " + g.transform.rotation.eulerAngles);
            }
            Animator animator = g.GetComponent<Animator> ();
            if (animator != null) {
                seen.Add ("state " + animator.stateName);
            }
            ParticleSystem particles = g.GetComponent<ParticleSystem> ();
            if (particles != null) {
                seen.Add ("particles " + particles.startColor + " size " + particles.startSize.ToString ("F2", CultureInfo.InvariantCulture) + (particles.isPlaying ? " playing" : " stopped"));
            }
            if (seen.Count > 0) {
                Console.WriteLine ("  " + g.name + ": " + string.Join (", ", seen));
            }
        }
        foreach ((Rect rect, Texture texture) in PlayerLoop.drawn) {
            Console.WriteLine ("  drawn over " + rect + " in " + ((Texture2D)texture).GetPixel (0, 0));
        }
    }
}
