using UnityEngine;

public class CameraGUI : MonoBehaviour {

	// Use this for initialization
	void Start () {
		Vector3 position;
		position.z = -1;
		// The camera is centred on the screen and the orthographic size is set to half the height,
		// so one world unit equals one pixel.
		position.x = (Screen.width/2);
		position.y = (Screen.height/2);
		transform.position = position;

		camera.orthographicSize = (Screen.height/2);
		Debug.Log ("camera");
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
