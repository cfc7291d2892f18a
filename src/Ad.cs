/*
 * Shows a centered ad image, then moves to the "main" scene through GameManager's fade. The change
 * happens when the close button is touched or after five seconds. The image and link come from
 * GameManager's cache; when no image is cached, loadWWW downloads both and stores each back, so
 * later visits skip the download. isActive lets only the first of the close touch and the timer
 * start the scene change.
 */
using UnityEngine;
using System;
using System.Collections;

public class Ad : MonoBehaviour {

    // UIコンポーネント
    private GUITexture adImage;
    private GUITexture close;

    private WWW www;
    private WWW www2;
    private string linkURL;

    private Texture ad;

    // GUIStyle
    private GUIStyle guiStyle;

    private bool isActive = true;

    private void Start () {
        // UIコンポーネントの取得
        adImage = GameObject.Find ("Ad").GetComponent<GUITexture> ();
        // UIサイズの指定
        int w = Mathf.RoundToInt (Screen.width * 0.8f);
        // Width is 80% of the screen and height is width/1.2, e.g. a 1080-pixel screen gives 864
        // by 720, centered by the offsets below.
        int h = Mathf.RoundToInt (w / 1.2f);
        // 位置を調整
        Rect rect = adImage.pixelInset;
        rect.x = (Screen.width - w) / 2;
        rect.y = (Screen.height - h) / 2;
        rect.width = w;
        rect.height = h;
        // 位置を再割当
        adImage.pixelInset = rect;
        // close
        close = GameObject.Find ("CloseButton").GetComponent<GUITexture> ();
        // 広告イメージのロード
        Texture2D t;
        string s;
        SingletonMonoBehaviour<GameManager>.Instance.getAd (out t, out s);

        if (t == null) {
            // loadWWW
            StartCoroutine (loadWWW ());
        } else {
            // 設定
            adImage.texture = t;
            linkURL = s;
        }
        // 自動で戻る
        StartCoroutine (autoStart ());
    }

    private void Update () {

        // 入力をチェック
        Vector3 position;
        bool isStarted = SingletonMonoBehaviour<GameManager>.Instance.GetUserInput (out position);

        // 入力があったとき
        if (isStarted && isActive) {
            // 画面タッチを実行
            touch2DObject (position);
        }

    }

    private bool touch2DObject (Vector3 p) {
        // Close is checked before the ad image, so a touch over both counts as close; the button
        // is darkened and shifted down 2 pixels to look pressed.
        if (close.HitTest (p)) {

            close.color = new Color (0.2f, 0.2f, 0.2f);
            Rect rect = close.pixelInset;
            rect.y -= 2;
            close.pixelInset = rect;
            isActive = false;
            SingletonMonoBehaviour<GameManager>.Instance.LoadLevel ("main", 0.4f, new Color32 (0, 0, 0, 255));

            return true;

        } else if (adImage.HitTest (p)) {

            // Only an absolute http or https address, after trimming, is opened; null, empty and
            // "none" are rejected first.
            if (linkURL != null && linkURL != string.Empty && linkURL != "none" && isWebLink (linkURL)) {
                Application.OpenURL (linkURL.Trim ());
            }
            return true;
        }

        return false;

    }

    private static bool isWebLink (string s) {
        Uri uri;
        if (!Uri.TryCreate (s.Trim (), UriKind.Absolute, out uri)) {
            return false;
        }
        return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
    }

    private IEnumerator autoStart () {
        float s = Time.time;

        // 5秒間たったらメイン画面に切り替える
        while (Time.time - s <= 5) {
            yield return 0;
        }

        if (!isActive) {
            yield break;
        }

        isActive = false;

        SingletonMonoBehaviour<GameManager>.Instance.LoadLevel ("main", 0.4f, new Color32 (0, 0, 0, 255));
        yield break;
    }

    private IEnumerator loadWWW () {
        // The link text is fetched before the image. Each is applied and cached only if its
        // request reports no error, and a failed first request does not stop the second.
        www = new WWW ("http://apps.example/furusato/ad.txt");
        yield return www;

        if (string.IsNullOrEmpty (www.error)) {
            linkURL = www.text;
            SingletonMonoBehaviour<GameManager>.Instance.setAdLink (www.text);
        }

        www2 = new WWW ("http://apps.example/furusato/ad.jpg");
        yield return www2;

        if (string.IsNullOrEmpty (www2.error)) {
            adImage.texture = www2.texture;
            SingletonMonoBehaviour<GameManager>.Instance.setAdImage (www2.texture);
        }

        yield break;
    }
}
