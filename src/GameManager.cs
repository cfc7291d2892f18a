/*
 * Holds shared state and screen fades for the other scripts, which reach it through
 * SingletonMonoBehaviour's Instance. LoadLevel and quitWithFadeOut start coroutines that raise
 * fadeAlpha with a sine ease-out while OnGUI draws a full-screen tinted quad, then load the scene
 * or quit. Scene changes also fade back out. GetUserInput reports only the start of the first
 * touch, and the set and get pairs carry the score flags and the ad image and link from one
 * scene's script to another's.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameManager : SingletonMonoBehaviour<GameManager> {

    private Texture2D blackTexture;

    private float fadeAlpha;
    private bool isFading;

    private Color color = Color.black;

    public static string language = string.Empty;

    private void Awake () {
        blackTexture = new Texture2D (1, 1);
    }

    int score;
    bool[] comment;
    Texture2D adImage;
    private string linkURL;

    private static float Hermite (float start, float end, float value) {
        return Mathf.Lerp (start, end, value * value * (3.0f - 2.0f * value));

    }

    private static float Sinerp (float start, float end, float value) {
        // Sine ease-out: value 0.5 gives sin(π/4), about 0.707, so alpha rises fast and slows near
        // the end.
        return Mathf.Lerp (start, end, Mathf.Sin (value * Mathf.PI * 0.5f));

    }

    public void OnGUI () {
        if (!this.isFading)
            return;

        Color color = new Color (this.color.r, this.color.g, this.color.b, fadeAlpha);
        // The single pixel is rewritten on each GUI call so that its color and alpha track
        // fadeAlpha; StretchToFill then spreads it over the screen.
        this.blackTexture.SetPixel (0, 0, color);
        this.blackTexture.Apply ();
        
        GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), this.blackTexture, ScaleMode.StretchToFill);

    }

    public void LoadLevel (string scene, float interval, Color c) {
        color = c;
        StartCoroutine (TransScene (scene, interval));
    }

    public bool GetUserInput (out Vector3 position) {

        bool positionValid = false;

        // タッチ数を取得
        int myTouchCount = Input.touchCount;

        // タッチされているとき
        if (myTouchCount >= 1) {

            // タッチ情報を取得
            // タッチ情報（Touch）は、構造体であるため、
            // タッチしていないときはヌル値になることはない。
            // タッチしていてもしていなくても取得できる。
            // したがって、後で条件分岐を行う必要がある。
            Touch myTouch = Input.touches [0];

            // タッチフェーズが開始したとき
            if (myTouch.phase == TouchPhase.Began) {
                // Only the Began phase of the first touch counts, so a held finger yields true
                // once; every other case returns false with a zero position.
                positionValid = true;
                position = myTouch.position;

            } else {
                position = Vector3.zero; 

            }
        
        } else {
            position = Vector3.zero;
        }


        return positionValid;

    }

    public void setScore (int score, bool[] comment) {
        this.score = score;
        this.comment = comment;
    }

    public void getScore (out int score, out bool[] comment) {
        score = this.score;
        comment = this.comment;
    }

    public void setAdImage (Texture2D t) {
        adImage = t;
    }

    public void setAdLink (string s) {
        linkURL = s;
    }

    public void getAd (out Texture2D t, out string s) {
        t = adImage;
        s = linkURL;
    }

    public void quitWithFadeOut (Color c) {
        color = c;
        StartCoroutine (TransQuit ());
    }

    private IEnumerator TransQuit () {

        this.isFading = true;

        float time = 0.0f;
        float interval = 0.2f; 
        while (time <= interval) {

            this.fadeAlpha = Sinerp (0.0f, 1.0f, time / interval);

            time += Time.deltaTime;

            yield return 0;

        }

        Application.Quit ();
    }

    private IEnumerator TransScene (string scene, float interval) {

        this.isFading = true;

        float time = 0.0f;
        // Alpha climbs from 0 to 1 over interval seconds before the scene loads, then falls back
        // over the same interval; isFading is cleared only at the end, so OnGUI keeps drawing
        // across the load.
        while (time <= interval) {

            this.fadeAlpha = Sinerp (0.0f, 1.0f, time / interval);

            time += Time.deltaTime;

            yield return 0;

        }

        Application.LoadLevel (scene);

        time = 0.0f;
        while (time <= interval) {

            this.fadeAlpha = Sinerp (1.0f, 0.0f, time / interval);

            time += Time.deltaTime;

            yield return 0;
        }
        this.isFading = false;
    }

}
