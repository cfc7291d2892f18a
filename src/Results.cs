/*
 * Shows a score screen. Start collects three dice, two texts and two buttons, reads the score and
 * the comment flags from GameManager, then starts startAnimation, which spins the dice one after
 * another and stops them on the hundreds, tens and ones digits of the score. Only when that
 * coroutine ends is the comment filled in and the play button drawn and given a collider, so a
 * raycast cannot reach it before then. The close button works at any time, and either button
 * clears isActive, which stops Update from handling more taps.
 */
using UnityEngine;
using System.Collections;

public class Results : MonoBehaviour {

	public GameObject[] dices_go;
	public Dice[] dices;
	private AudioSource click;
	private GUIText comment;
	private GUIText title;
	private GameObject playButton;
	private GUITexture closeButton;
	private bool isActive;

	private int score;
	/// <summary>
	/// Must not be longer than commentString (six entries), since createComment uses the same index
	/// into both arrays.
	/// </summary>
	private bool[] commentFlag;
	private static string s1 = "*たたくのが はやいかも";
	private static string s2 = "*たたくのが おそいかも";
	private static string s3 = "*リズムに のってるね";
	private static string s4 = "*おもしろい たたきかただね";
	private static string s5 = "*げんき いっぱい だね";
	private static string s6 = "*しずけさが うつくしいね";
	private static string t1 = "*これは きせき だ";
	private static string t2 = "*すごい すごい";
	private static string t3 = "*よくがんばりました";
	private static string t4 = "*そのちょうしで";
	private static string t5 = "*おんがくを たのしんでるね";
	private static string[] commentString = {s1, s2, s3, s4, s5, s6};

	void Start () {
		if(GameManager.language != "Japanese"){
		}


		// サイコロオブジェクトの取得用変数
		dices_go = new GameObject[3];
		dices_go[0] = GameObject.Find("dice1");
		dices_go[1] = GameObject.Find("dice2");
		dices_go[2] = GameObject.Find("dice3");
		// Diceスクリプトの取得用変数
		dices = new Dice[3];
		dices[0] = dices_go[0].GetComponent<Dice>();
		dices[1] = dices_go[1].GetComponent<Dice>();
		dices[2] = dices_go[2].GetComponent<Dice>();
		// サイコロを回転させる
		dices[0].rotateWithoutAnimation(10);
		dices[1].rotateWithoutAnimation(10);
		dices[2].rotateWithoutAnimation(10);

		click = GetComponent<AudioSource>();

		//　取得スコアを描くためのテキスト
		comment = GameObject.Find ("Comment").GetComponent<GUIText>();
		// Font sizes follow screen width: a 1080-pixel-wide screen gives 54 here and 108 for the
		// title.
		comment.fontSize = Mathf.RoundToInt(Screen.width * 0.05f);
		comment.guiText.text = string.Empty;

		//　べつのテキスト
		title = GameObject.Find ("Score").GetComponent<GUIText>();
		title.fontSize = Mathf.RoundToInt(Screen.width * 0.1f);
		if(GameManager.language == "Japanese"){
			title.guiText.text = "[とくてん]";
		}
		
		// ボタンのオブジェクトを取得用変数
		playButton = GameObject.Find("ButtonP");
		// ボタンは隠しておく
		playButton.renderer.enabled = false;
		closeButton = GameObject.Find("CloseButton").GetComponent<GUITexture>();
		isActive = true;
		playButton.renderer.enabled = false;
		playButton.collider.enabled = false;

		// スコアの取得
		SingletonMonoBehaviour<GameManager>.Instance.getScore(out score,out commentFlag);
		// アニメーション開始
		StartCoroutine(startAnimation());
	}
	
	void Update () {
		// ユーザーからの入力（スワイプまたはマウスによってスクリーン上が押された場所）を取得して
		Vector3 inputPosition;
		if (SingletonMonoBehaviour<GameManager>.Instance.GetUserInput(out inputPosition) && isActive) {
			// 何かパッドがおされれば
			
			// 2Dで当たり判定を行う。何かのパッド画像が押されていればtouch2DObjectの中で画面遷移
			bool do2DTouch = touch2DObject(inputPosition);
			
			// まだ画面遷移中じゃない　＆＆　2Dの当たり判定の画像以外が押されたら
			if (do2DTouch == false && isActive == true) {
				Ray ray = Camera.main.ScreenPointToRay(inputPosition);
				RaycastHit hit;
				if(Physics.Raycast(ray, out hit, 10.0f)) {
					//画面に映っているオブジェクトにタップすれば
					touchObject(hit.collider.gameObject);
				}
			}
		}
	}
	
	private bool touch2DObject(Vector3 inputPosition) {
		// Darkens the button and moves its inset down 2 pixels before loading the title scene, and
		// returns true so Update skips the raycast into the scene.
		if (closeButton.HitTest(inputPosition)) {
			closeButton.color = new Color(0.2f,0.2f,0.2f);
			Rect r = closeButton.pixelInset;
			r.y -= 2; closeButton.pixelInset = r;
			
			isActive = false;
			SingletonMonoBehaviour<GameManager>.Instance.LoadLevel("title",0.4f,Color.white);
			return true;
		}
		return false;
	}
	
	// タッチの処理
	private void touchObject(GameObject g) {
		if (null != g) {
			switch (g.name) {
			case "ButtonP":
				Animation anime = g.GetComponent<Animation>();
				if (anime.isPlaying == true) {
					anime.Stop();
				}
				anime.Play ();
				if (g.name == "ButtonP") {
					// 楽器選択に画面移行
					isActive = false;
					SingletonMonoBehaviour<GameManager>.Instance.LoadLevel("main",0.4f,Color.black);
				}
				break;
			}
		}
	}


	// スコアのアニメーションを開始する
	public IEnumerator startAnimation(){
		// スコアを計算
		int score100 = score / 100;
		// Splits the score into digits: 734 gives 7, 3 and 4, shown on dice 0, 1 and 2.
		int score10 = (score % 100) / 10; 
		int score1 = score % 10;

		// A score of 1000 would give a hundreds digit of 10, so that case is shown as 0, 0, 0.
		if(score100 == 10){
			score100 = 0;
			score10 = 0;
			score1 = 0;
		}

		float time = Time.time;

		// サイコロを回転
		while(Time.time - time <= 0.3f){yield return 0;}
		dices[0].playRandomAnimation();
		time = Time.time;
		while(Time.time - time <= 0.3f){yield return 0;}
		dices[1].playRandomAnimation();
		time = Time.time;
		while(Time.time - time <= 0.3f){yield return 0;}
		dices[2].playRandomAnimation();

		time = Time.time;
		while(Time.time - time <= 1.6f){yield return 0;}
		// サイコロを止める
		click.Play ();
		dices[2].playDestinationAnimation(score1);
		time = Time.time;
		while(Time.time - time <= 0.5f){yield return 0;}
		click.Play ();
		dices[1].playDestinationAnimation(score10);
		time = Time.time;
		while(Time.time - time <= 0.5f){yield return 0;}
		click.Play ();
		dices[0].playDestinationAnimation(score100);

		time = Time.time;
		while(Time.time - time <= 0.5f){yield return 0;}
		comment.guiText.text = createComment();
		playButton.renderer.enabled = true;
		playButton.collider.enabled = true;
	}

	string createComment(){
		string comment = string.Empty;
		
		if(GameManager.language == "Japanese"){
			// One line is picked by score band: 650 gets t3 and 1000 or more gets t1. Then one
			// line is added for each set flag. For any language other than Japanese the comment
			// stays empty.
			if(score >= 1000){comment += t1;}
			else if(score >= 700){comment += t2;}
			else if(score >= 600){comment += t3;}
			else if(score >= 500){comment += t4;}
			else{comment += t5;}
			
			for(int i=0;i<commentFlag.Length;i++){
				if(commentFlag[i]){
					comment += ("\n" + commentString[i]);
				}
			}
			
		}
		
		return comment;
	}

}
