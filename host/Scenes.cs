/*
 * Builds each scene's objects in code and registers each builder under its scene name, so that a
 * level load can destroy the objects that are not kept and then run that builder. Every scene
 * opens with the close button. The object carrying the scene's script is made after the objects
 * that the script looks up.
 */
using UnityEngine;

/// <summary>
/// The scenes, built in code as the engine would load them: just the objects that each script
/// looks up, with blank placeholder art. Positions and sizes are in pixels of a 640 x 960 screen.
/// </summary>
public static class Scenes {

    public static void Register () {
        // The keys must match the names passed to Application.LoadLevel; a name with no builder
        // here fails at the dictionary lookup when the load runs.
        PlayerLoop.scenes ["title"] = TitleScene;
        PlayerLoop.scenes ["ad"] = AdScene;
        PlayerLoop.scenes ["main"] = MainScene;
        PlayerLoop.scenes ["result"] = ResultScene;
        PlayerLoop.scenes ["help"] = HelpScene;
        PlayerLoop.scenes ["info"] = InfoScene;
    }

    private static void TitleScene () {
        CloseButton ();
        GuiCamera ();
        Button ("ButtonP", 320, 480);
        Button ("ButtonQ", 160, 240);
        Button ("ButtonI", 480, 240);
        // AddComponent runs Awake at once, so the script is added last: by then every object it
        // looks up already exists.
        Script<Title> ();
    }

    private static void AdScene () {
        CloseButton ();
        Add<GUITexture> ("Ad").texture = Blank ();
        Script<Ad> ();
    }

    private static void MainScene () {
        CloseButton ();
        Add<Animator> ("char10");
        Add<Animator> ("taiko");
        Add<Animator> ("director");
        Add<ParticleSystem> ("Onpu");
        // A bare object with only its Transform; its rotation is what the main script turns.
        new GameObject ("CameraW");
        // The two audio sources join the script's object after its Awake has run. They are in
        // place before Start, which the loop first calls in the frame after the load.
        GameObject main = Script<Main> ();
        // Silent placeholder music of 60 beats of 750 ms, then the tap sound.
        main.AddComponent<AudioSource> ().clip = new AudioClip { length = 45 };
        main.AddComponent<AudioSource> ().clip = new AudioClip { length = 0.2f };
    }

    private static void ResultScene () {
        CloseButton ();
        GuiCamera ();
        Button ("ButtonP", 320, 160);
        Add<Dice> ("dice1");
        Add<Dice> ("dice2");
        Add<Dice> ("dice3");
        Add<GUIText> ("Score");
        Add<GUIText> ("Comment");
        Script<Results> ().AddComponent<AudioSource> ().clip = new AudioClip { length = 0.1f };
    }

    private static void HelpScene () {
        CloseButton ();
        GameObject camera = new GameObject ("Main Camera");
        camera.AddComponent<Camera> ();
        camera.AddComponent<GUILayer> ().texture = Blank ();
        Script<Help> ();
    }

    private static void InfoScene () {
        CloseButton ();
        Add<GUIText> ("Comment");
        Script<Info> ();
    }

    /// <summary>
    /// Each component gets its own new object named after it, so GameObject.Find can reach it by
    /// that name.
    /// </summary>
    private static T Add<T> (string name) where T : Component, new () {
        return new GameObject (name).AddComponent<T> ();
    }

    private static GameObject Script<T> () where T : MonoBehaviour, new () {
        // Every scene's script sits on an object named Script.
        return Add<T> ("Script").gameObject;
    }

    private static Texture2D Blank () {
        return new Texture2D (1, 1);
    }

    // Top right, 64 x 64.
    private static void CloseButton () {
        GUITexture close = Add<GUITexture> ("CloseButton");
        // HitTest adds the position times the screen size, and the position here is zero, so the
        // inset covers x 560 to 624 and y 880 to 944. A tap at (592, 912), as the tests use, lands
        // inside it.
        close.pixelInset = new Rect (560, 880, 64, 64);
        close.texture = Blank ();
    }

    private static void GuiCamera () {
        Add<Camera> ("Main Camera").gameObject.AddComponent<CameraGUI> ();
    }

    // A 3D button of 200 x 100 centred on (x, y).
    private static void Button (string name, float x, float y) {
        GameObject button = new GameObject (name);
        button.transform.position = new Vector3 (x, y, 0);
        button.AddComponent<Animation> ();
        button.AddComponent<Renderer> ();
        button.AddComponent<Collider> ().size = new Vector3 (200, 100, 10);
    }
}
