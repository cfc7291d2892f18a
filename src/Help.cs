/*
 * Waits for a touch on the close button, then shows it pressed, stops taking input and fades to
 * the "title" scene through GameManager.
 */
using UnityEngine;

public class Help : MonoBehaviour {

    // UIコンポーネント
    private GUITexture close;

    private bool isActive = true;

    private void Start () {
        // close
        close = GameObject.Find ("CloseButton").GetComponent<GUITexture> ();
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

            // The darkening and 2-pixel drop give pressed feedback; clearing isActive keeps
            // further touches from starting another scene load during the fade.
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

}
