/*
 * Runs the title screen. Start stores the system language in GameManager.language, which the score
 * screen later checks, and sets up the ad banner. A tap goes first to the close button, which
 * fades out and quits. Otherwise a raycast picks one of three buttons, and each plays its
 * animation and loads the "ad", "help" or "info" scene. Every one of these clears isActive, so no
 * later tap is handled.
 */
using UnityEngine;

public class Title : MonoBehaviour {

	private GUITexture close;
	private bool isActive = true;

	void Awake(){
	}

	void Start () {
		GameManager.language = Application.systemLanguage.ToString();
		close = GameObject.Find ("CloseButton").GetComponent<GUITexture>();

		// AdMob の初期化
		AdBannerObserver.Initialize ("YOUR_ADMOB_AD_UNIT_ID", string.Empty, 30.0f);
	}
	

	void Update () {
		// ユーザーからの入力（スワイプまたはマウスによってスクリーン上が押された場所）を取得して
		Vector3 inputPosition;
		if (SingletonMonoBehaviour<GameManager>.Instance.GetUserInput(out inputPosition) && isActive) {
			// 何かパッドがおされれば

			// 2Dで当たり判定を行う。何かのパッド画像が押されていればtouch2DObjectの中で画面遷移
			bool do2DTouch = touch2DObject();

			// まだ画面遷移中じゃない　＆＆　2Dの当たり判定の画像以外が押されたら
			if (do2DTouch == false) {
				Ray ray = Camera.main.ScreenPointToRay(inputPosition);
				RaycastHit hit;
				if(Physics.Raycast(ray, out hit, 10.0f)) {
					//画面に映っているオブジェクトにタップすれば
					touchObject(hit.collider.gameObject);
				}
			}
		}
	}

	private bool touch2DObject() {
		// Returning true keeps Update from also raycasting into the scene for the same tap.
		if (close.HitTest(Input.mousePosition)) {
			close.color = new Color(0.2f,0.2f,0.2f);
			Rect r = close.pixelInset;
			r.y -= 2; close.pixelInset = r;

			isActive = false;
			SingletonMonoBehaviour<GameManager>.Instance.quitWithFadeOut(Color.black);
			return true;
		}
		return false;
	}

	private void touchObject(GameObject g) {
		if (null != g) {
			switch (g.name) {
			case "ButtonP":
			case "ButtonI":
			case "ButtonQ":
				Animation anime = g.GetComponent<Animation>();
				// Stopping a running animation first lets each tap restart it from the beginning.
				if (anime.isPlaying == true) {
					anime.Stop();
				}
				anime.Play ();
				if (g.name == "ButtonP") {
					// 楽器選択に画面移行
					isActive = false;
					SingletonMonoBehaviour<GameManager>.Instance.LoadLevel("ad",0.4f,Color.black);
				}else if (g.name == "ButtonQ") {
					// HELP説明画面に移行
					isActive = false;
					SingletonMonoBehaviour<GameManager>.Instance.LoadLevel("help",0.4f,Color.black);
				}else if (g.name == "ButtonI") {
					// INFO説明画面に移行
					isActive = false;
					SingletonMonoBehaviour<GameManager>.Instance.LoadLevel("info",0.4f,Color.black);

				}
				break;
			}
		}
	}
}
