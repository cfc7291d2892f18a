/*
 * Builds a support screen of device and screen details. Start gathers them into a dictionary and
 * wraps each value to 40-character lines with addReturnCode. It then writes them under a Japanese
 * or English greeting into the Comment text. Touching the close button fades back to the "title"
 * scene with a 0.4-second black fade.
 */
using UnityEngine;
using System.Collections.Generic;

public class Info : MonoBehaviour {

    private static Dictionary<string, string> dictionary;

    // UIコンポーネント
    private GUITexture close;
    private GUIText comment;

    private bool isActive = true;

    private static int MAX_LEN = 40;

    private void Start () {
        // The static dictionary is rebuilt on every Start, so Add never meets a key left from an
        // earlier visit.
        dictionary = new Dictionary<string, string> ();

        dictionary.Add ("screenSize", Screen.width + "x" + Screen.height);
        dictionary.Add ("language", GameManager.language);
        dictionary.Add ("deviceModel", SystemInfo.deviceModel);
        dictionary.Add ("deviceName", SystemInfo.deviceName);
        dictionary.Add ("graphicsDeviceName", SystemInfo.graphicsDeviceName);
        dictionary.Add ("graphicsDeviceVendor", SystemInfo.graphicsDeviceVendor);
        dictionary.Add ("graphicsMemorySize", "" + SystemInfo.graphicsMemorySize);
        dictionary.Add ("operatingSystem", SystemInfo.operatingSystem);
        dictionary.Add ("processorCount", "" + SystemInfo.processorCount);
        dictionary.Add ("processorType", SystemInfo.processorType);
        dictionary.Add ("systemMemorySize", "" + SystemInfo.systemMemorySize);

        // close
        close = GameObject.Find ("CloseButton").GetComponent<GUITexture> ();
        comment = GameObject.Find ("Comment").GetComponent<GUIText> ();

        // Comment
        comment.fontSize = Mathf.RoundToInt (Screen.width * 0.04f);

        string disp = string.Empty;

        foreach (string key in dictionary.Keys) {
            disp += "[" + key + "]\n" + addReturnCode (dictionary [key]) + "\n";
        }

        string comm = "ご利用いただきありがとうございます。\n以下はサポート用の情報です。";

        // Any language other than exactly "Japanese", including an empty one, gets the English
        // text.
        if (GameManager.language != "Japanese") {
            comm = "Thank you your kindness.\nFollowing info is for support.";
        }

        comment.text = comm + "\n\n" + disp;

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
        if (close.HitTest (p)) {

            close.color = new Color (0.2f, 0.2f, 0.2f);
            Rect rect = close.pixelInset;
            rect.y -= 2;
            close.pixelInset = rect;
            isActive = false;
            SingletonMonoBehaviour<GameManager>.Instance.LoadLevel ("title", 0.4f, new Color32 (0, 0, 0, 255));

            return true;

        }

        return false;
    }

    /// <summary>
    /// Cuts s into full 40-character lines plus any remainder, e.g. 95 characters give 40, 40 and
    /// 15. At exactly 80 the trailing newline is removed, and 40 or fewer characters are returned
    /// unchanged.
    /// </summary>
    private string addReturnCode (string s) {
        string o = string.Empty;

        if (s.Length > MAX_LEN) {

            int repeat = s.Length / MAX_LEN;

            for (int i = 0; i < repeat; i++) {
                o += s.Substring (i * MAX_LEN, MAX_LEN) + "\n";

            }

            int res = s.Length % MAX_LEN;

            if (res != 0) {
                o += s.Substring (repeat * MAX_LEN, res);
            } else {
                o = o.Substring (0, o.Length - 1);
            }
        } else {
            o = s;
        }

        return o;
    }

}
