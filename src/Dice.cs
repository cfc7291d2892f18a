/*
 * Turns a die model either at once or by per-frame animation, driven by status: 0 is idle, 1 spins
 * by a fixed random step each frame, and 2 eases toward a stored target rotation.
 * playRandomAnimation and playDestinationAnimation set the step or target before switching status.
 * The two WithoutAnimation methods set the rotation directly and leave status unchanged, so a
 * running animation continues from the new rotation.
 */
using UnityEngine;


public class Dice : MonoBehaviour {
    static Vector3 face1 = new Vector3 (54.51619f, -2.176682f, -540.4435f);
    static Vector3 face2 = new Vector3 (-30.10464f, -558.9301f, -226.3331f);
    static Vector3 face3 = new Vector3 (42.56197f, -497.7156f, -305.6093f);
    static Vector3 face4 = new Vector3 (13.9411f, -416.5893f, -78.33038f);
    static Vector3 face5 = new Vector3 (36.34546f, -626.4877f, -142.7925f);
    static Vector3 face6 = new Vector3 (-57.60822f, -538.8857f, -0.09622192f);
    static Vector3 face7 = new Vector3 (34.25745f, -539.5085f, 88.07736f);
    static Vector3 face8 = new Vector3 (-35.32288f, -634.686f, 35.76544f);
    static Vector3 face9 = new Vector3 (-71.88318f, -618.2445f, 494.2445f);
    static Vector3 face0 = new Vector3 (-12.54633f, 30.0491f, 12.5298f);
    static Vector3 faceH = new Vector3 (37.25191f, -90.19641f, 148.9887f);

    /// <summary>
    /// Index i holds the Euler angles of facei for 0 through 9, and index 10 holds faceH, which
    /// Start applies.
    /// </summary>
    static Vector3[] list = new Vector3[]{
        face0,face1,face2,face3,face4,face5,face6,face7,face8,face9,faceH
    };

    Vector3 angleForRandomRoation;

    int status;
    Vector3 destination;

    void Start () {
        //　初期状態は0。

        status = 0;

        rotateWithoutAnimation (10);
    }

    void Update () {
        switch (status) {
        case 1:
            //　playRandomAnimation(1);で回転は開始する

            updateRandomRotation ();

            break;
        case 2:
            //　playDestinationAnimation(1);で回転は開始する

            updateDestinationRotation ();

            break;
            
        default:
            //　アニメーションは停止中である
            break;
        }

        

    }

    void setAngleForRandomRotation () {
        // Each axis gets its own step between 5.4 and 10.8 degrees, kept until the next
        // playRandomAnimation and applied once per frame without time scaling.
        angleForRandomRoation = new Vector3 (Random.Range (5.4f, 10.8f), Random.Range (5.4f, 10.8f), Random.Range (5.4f, 10.8f));
    }

    public void updateRandomRotation () {
        transform.Rotate (angleForRandomRoation);
    }

    void updateDestinationRotation () {
        Quaternion originalRotation = transform.rotation;
        Quaternion destinationRotation = Quaternion.Euler (destination);
        // Each frame covers a deltaTime*10 share of the remaining turn, about a sixth at 60 fps,
        // so the die approaches the target ever more slowly and status stays 2.
        transform.rotation = Quaternion.Lerp (originalRotation, destinationRotation, Time.deltaTime * 10);
    }

    public void playDestinationAnimation (int value) {
        destination = list [value];
        status = 2;
    }

    public void playRandomAnimation () {
        setAngleForRandomRotation ();
        status = 1;
    }

    public void rotateWithoutAnimation (int value) {
        transform.rotation = Quaternion.Euler (list [value]);
    }

    public void rotateRandomWithoutAnimation () {
        Vector3 random = new Vector3 (Random.Range (0f, 360f), Random.Range (0f, 360f), Random.Range (0f, 360f));
        transform.rotation = Quaternion.Euler (random);
    }
}
