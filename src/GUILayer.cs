using UnityEngine;

public class GUILayer : MonoBehaviour {

	public Texture texture;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnRenderObject(){
		int width = Screen.width;
		int height = Screen.height;
		// The texture is drawn over the whole screen after each camera renders.
		Graphics.DrawTexture(new Rect(0, 0, width, height), texture);
	}
}
