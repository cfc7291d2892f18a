/*
 * Runs a rhythm tapping game against the BGM track, counting time in 750 ms beats, three to a 2250
 * ms measure. Each frame Update drives the director and camera animations from the music time and
 * ends the game once the music stops. It scores any new touch through checkUserInputBeat, which
 * records the signed offset from the nearest beat and returns a 0 to 3 grade. That grade sets the
 * note particle's color and size. At the end, examination turns the offsets and the miss and
 * double counters into a score and flags for GameManager, and the result scene follows after one
 * second.
 */
using UnityEngine;
using System.Collections;

public class Main : MonoBehaviour {

    private GameObject taiko;
    private AudioSource BGM;
    private AudioSource taikoClick;

    public AudioClip ac1;

    // 入力の時
    private MusicTime prevBeat;
    // ディレクターのアニメーションのための現在のビート
    private MusicTime prevDirectorBeat;

    // UIコンポーネント
    private GUITexture close;

    // アニメーション
    private Animator taiko_animator;

    private bool isActive = true;

    // ユーザータイミングのスコア
    private static int BEAT_COUNT = 61;
    /// <summary>
    /// Only indexes BEAT_START-1 through BEAT_END-1, 6 to 53, whose beats fall from 4500 to 39750
    /// ms, count toward misses, doubles and the final score.
    /// </summary>
    private static int BEAT_START = 7;
    private static int BEAT_END = 54;
    /// <summary>
    /// One slot per beat counted from time 0, holding beat time minus touch time in ms, so positive
    /// is early and negative is late; INT_UNDEFINED marks a beat with no touch.
    /// </summary>
    private int[] userInputs;
    private static int ONE_BEAT_MSEC = 750;
    private static int ONE_MEASURE_MSEC = 2250;
    private static int INT_UNDEFINED = -32768;

    private GameObject char_go;
    private Animator char_animator;
    private string prevAction;

    private Animator director_animator;

    private ParticleSystem noteParticle;

    /// <summary>
    /// Both arrays are indexed by the 0 to 3 grade from checkUserInputBeat, rising in size with the
    /// grade.
    /// </summary>
    private static Color[] notePerticleColors = new Color[]{
        new Color (0.49f, 0.56f, 0.96f),
        new Color (0.47f, 0.65f, 0.35f),
        new Color (0.95f, 0.65f, 0.25f),
        new Color (0.83f, 0.12f, 0.11f)
    };
    private static float[] notePerticleSizes = new float[]{
        0.1f,
        0.2f,
        0.3f,
        0.4f
    };

    /// <summary>
    /// scoreMiss counts touches that fall between beat windows inside the scored span; scoreDouble
    /// counts repeat touches on an already recorded scored beat.
    /// </summary>
    private int scoreMiss;
    private int scoreDouble;

    private NoteParticleAnimation noteParticleAnimation;

    private GameObject cameraMan;
    private Vector2 cameraDest;

    private void Awake () {
        // A measure of -1 means no beat has been seen yet; checkGameFinish and
        // updateNoteParticleOnBeatTiming wait until Update replaces it.
        prevBeat = new MusicTime (-1, -1);
        prevDirectorBeat = new MusicTime (-1, -1);
        userInputs = new int[BEAT_COUNT];

        for (int i = 0; i < userInputs.Length; i++) {
            userInputs [i] = INT_UNDEFINED;
        }
    }

    private void Start () {
        scoreMiss = 0;
        scoreDouble = 0;

        char_go = GameObject.Find ("char10");
        char_animator = char_go.GetComponent<Animator> ();
        char_animator.Play ("beat");
        prevAction = "beat";

        taiko = GameObject.Find ("taiko");
        // アニメーターコンポーネントをゲット
        taiko_animator = taiko.GetComponent<Animator> ();
        taiko_animator.Play ("taiko_ochiru");

        GameObject director = GameObject.Find ("director");
        director_animator = director.GetComponent<Animator> ();

        GameObject obj = GameObject.Find ("CloseButton");
        close = obj.GetComponent<GUITexture> ();

        // The first AudioSource on this object is the music and the second is the tap sound, so
        // their order on the object matters.
        AudioSource[] a = GetComponents<AudioSource> ();
        BGM = a [0];
        BGM.Play ();

        taikoClick = a [1];

        noteParticle = GameObject.Find ("Onpu").GetComponent<ParticleSystem> ();

        cameraMan = GameObject.Find ("CameraW");
        setCameraDest ();
    }

    private void Update () {

        directorAnimation ();

        updateCameraAngle ();

        MusicTime current = time2beat (BGM.time * 1000);

        // This runs before input handling, so a touch in the frame where the game ends is graded 0
        // and not recorded.
        checkGameFinish ();

        // 入力をチェック
        Vector3 position;
        bool isStarted = SingletonMonoBehaviour<GameManager>.Instance.GetUserInput (out position);

        // 入力があったとき
        if (isStarted) {

            // A touch on close while active leaves the scene. Any other touch, even after play
            // ends, still plays the tap sound and animations, but it is graded only while
            // isActive.
            if (close.HitTest (position) && isActive) {
                pressCloseButton ();

            } else {
                int score = 0;

                if (isActive) {
                    score = checkUserInputBeat (BGM.time * 1000);
                }

                taikoClick.Play ();

                taiko_animator.Play ("taiko_tataku");
                
                animateChar ();

                setNoteParticleScore (position, score);
                
                correctCharAxisY ();
            }

        }

        updateNoteParticle ();

        // On a beat change the particle reacts to the beat just left, before prevBeat moves on.
        if (current.measure != prevBeat.measure || current.beat != prevBeat.beat) {
            updateNoteParticleOnBeatTiming ();
            prevBeat = current;
        }
    }

    // Cameraを動かせる
    private void updateCameraAngle () {
        Quaternion destination = Quaternion.Euler (cameraDest.x, cameraDest.y, cameraMan.transform.rotation.eulerAngles.z);
        Quaternion rot = Quaternion.Lerp (cameraMan.transform.rotation, destination, Time.deltaTime);
        
        cameraMan.transform.rotation = rot;
        
        Vector3 destinationVector = new Vector3 (destination.eulerAngles.x, destination.eulerAngles.y, destination.eulerAngles.z);
        Vector3 rotVector = new Vector3 (rot.eulerAngles.x, rot.eulerAngles.y, rot.eulerAngles.z);
        
        // Once the floored Euler angles match the target, a new random target within ±2 degrees on
        // x and y is picked, so the camera keeps drifting.
        if (Mathf.FloorToInt (destinationVector.x) == Mathf.FloorToInt (rotVector.x)
            && Mathf.FloorToInt (destinationVector.y) == Mathf.FloorToInt (rotVector.y)
            && Mathf.FloorToInt (destinationVector.z) == Mathf.FloorToInt (rotVector.z)) {
            setCameraDest ();
        }
    }

    private void setCameraDest () {
        cameraDest = new Vector2 (Random.Range (-2.0f, 2.0f), Random.Range (-2.0f, 2.0f));
    }
    
    private void correctCharAxisY () {
        Quaternion charRot = char_go.transform.rotation;
        float latestY = Mathf.Lerp (charRot.y, 180.0f, Time.deltaTime);
        charRot.y = latestY;
        char_go.transform.rotation = charRot;
    }

    private void checkGameFinish () {
        // The prevBeat check keeps this from firing before the music has started; isActive,
        // cleared by close or an earlier finish, stops a second examination.
        if (!BGM.isPlaying && prevBeat.measure != -1 && isActive) {
            isActive = false;
            examination ();
            StartCoroutine (finishGameWithDelay ());
        }
    }

    private void examination () {
        // Points are taken from 1000: 0.1 per ms of total absolute offset, 10 per double, 10 per
        // miss and 20 per untouched beat, floored at 0. For example, all 48 beats touched 50 ms
        // off give 1000 - 240 = 760.
        int score = 1000;

        int late = 0;
        int early = 0;
        int noInput = 0;

        int sumScore = 0;
        int validBeatCount = 0;

        for (int beat = BEAT_START - 1; beat <= BEAT_END - 1; beat++) {
            if (userInputs [beat] == INT_UNDEFINED) {
                noInput++;
            } else {
                sumScore += Mathf.Abs (userInputs [beat]);
                validBeatCount++;
                
                // Offsets beyond 100 ms count as late when negative and as early when positive.
                if (userInputs [beat] < -100) {
                    late++;
                } else if (userInputs [beat] > 100) {
                    early++;
                }
            }
        }
        
        // This is the mean absolute offset of the touched beats; flag 2 is set when it is under 70
        // ms.
        float aveScore = (float)sumScore / validBeatCount;
        
        // 減点主義
        score -= Mathf.RoundToInt (sumScore * 0.1f);
        score -= scoreDouble * 10;
        score -= scoreMiss * 10;
        score -= noInput * 20;
        
        if (score < 0) {
            score = 0;
        }
        
        bool[] comment = new bool[6];
        
        comment [0] = false;
        comment [1] = false;
        comment [2] = false;
        comment [3] = false;
        comment [4] = false;
        comment [5] = false;
        
        // Flags are set in order, and the later miss, double and no-input checks clear some
        // earlier flags, so those later checks win.
        if (early > 20) {
            comment [0] = true;
        }
        
        if (late > 20) {
            comment [1] = true;
        }
        
        if (aveScore < 70) {
            comment [2] = true;
        }
        
        if (scoreMiss > 10) {
            comment [3] = true;
            // タイミングに関してはコメントしない
            comment [0] = false;
            comment [1] = false;
        }
        
        if (scoreDouble > 10) {
            comment [4] = true;
            // タイミングに関してはコメントしない
            comment [0] = false;
            comment [1] = false;
        }
        
        if (noInput > 20) {
            comment [5] = true;
            // タイミングに関してはコメントしない
            comment [2] = false;
        }

        // Common scriptにスコアを引き渡す
        SingletonMonoBehaviour<GameManager>.Instance.setScore (score, comment);
    }

    private void pressCloseButton () {
        close.color = new Color (0.2f, 0.2f, 0.2f);
        Rect rect = close.pixelInset;
        rect.y -= 2;
        close.pixelInset = rect;
        SingletonMonoBehaviour<GameManager>.Instance.LoadLevel ("title", 0.4f, new Color32 (0, 0, 0, 255));
        isActive = false;
    }

    private void updateNoteParticle () {
        // Each frame the start size and color move a deltaTime*10 share toward the target from the
        // last graded touch; nothing changes before the first touch.
        if (noteParticleAnimation != null && noteParticle.startSize != noteParticleAnimation.size) {
            float size = Mathf.Lerp (noteParticle.startSize, noteParticleAnimation.size, Time.deltaTime * 10);
            noteParticle.startSize = size;
        }
        
        if (noteParticleAnimation != null && noteParticle.startColor != noteParticleAnimation.color) {
            Color color = Color.Lerp (noteParticle.startColor, noteParticleAnimation.color, Time.deltaTime * 10);
            noteParticle.startColor = color;
        }
    }
    
    private void updateNoteParticleOnBeatTiming () {
        // musicTime2Beat is 1-based, hence the -1. The particle stops if the beat just left has no
        // recorded touch and plays otherwise.
        if (prevBeat.measure != -1) {
            int beat = musicTime2Beat (prevBeat);
                
            if (userInputs [beat - 1] == INT_UNDEFINED) {
                if (noteParticle.isPlaying) {
                     noteParticle.Stop ();
                }
            } else {
                if (!noteParticle.isPlaying) {
                    noteParticle.Play ();
                }
            }
        }
    }

    private void setNoteParticleScore (Vector3 inputPosition, int score) {
        noteParticleAnimation = new NoteParticleAnimation (notePerticleColors [score], notePerticleSizes [score]);
        
        updateNoteParticle ();
    }

    private void animateChar () {
        if (prevAction == "beat") {
            char_animator.Play ("beat2");
            prevAction = "beat2";
        } else {
            char_animator.Play ("beat");
            prevAction = "beat";
        }
    }

    private IEnumerator finishGameWithDelay () {
        float s = Time.time;
        
        // 1秒間たったら切り替える
        while (Time.time - s <= 1) {
            yield return 0;
        }
        SingletonMonoBehaviour<GameManager>.Instance.LoadLevel ("result", 0.4f, new Color32 (0, 0, 0, 255));
    }

    private void directorAnimation () {
        // The director reads the beat 160 ms behind the music, clamped at 0. Nothing plays in
        // measures 1 and 2; after that beats 1, 2 and 3 play the transitions, and the first beat
        // of measure 3 uses p0to1.
        float time = BGM.time - 0.16f;

        if (time < 0) {
            time = 0;
        }

        MusicTime current = time2beat (time * 1000);

        if (current.measure != prevDirectorBeat.measure || current.beat != prevDirectorBeat.beat) {
            if (current.measure <= 2) {
                // p00
            } else if (current.beat == 1) {
                if (current.measure == 3) {
                    director_animator.Play ("p0to1");
                } else {
                    director_animator.Play ("p3to1");
                }
            } else if (current.beat == 2) {
                director_animator.Play ("p1to2");
            } else if (current.beat == 3) {
                director_animator.Play ("p2to3");
            }
            prevDirectorBeat = current;
        }
    }

    private int checkUserInputBeat (float inputTime) {
        int score = 0;
        // A touch at exactly 0 ms records offset 0 for beat index 0 but returns grade 0.
        if (inputTime == 0.0f) {
            userInputs [0] = 0;
        } else {
            // 0.49 of a beat sets the window: remainders up to 367 ms snap to the earlier beat,
            // those from 383 ms snap to the next, and the gap between returns null.
            MusicTime beat = time2beatWithRange (inputTime, 0.49f);
            
            if (beat != null) {
                // Worked case: a touch at 1480 ms has remainder 730, so it snaps to 0-based beat 2
                // at 1500 ms with offset 20, graded 3. A touch at 1140 ms gets offset 360, graded
                // 1.
                float beatMusicTime = (beat.measure - 1) * ONE_MEASURE_MSEC + (beat.beat - 1) * ONE_BEAT_MSEC;
                int beatNumber = musicTime2Beat (beat) - 1;
                int nextBeatNumber = beatNumber + 1;

                // Touches past beat index 60 get 0. Only the first touch per beat is graded: under
                // 70 ms gives 3, under 110 gives 2, otherwise 1. A later touch gets 0 and counts
                // as a double only in the scored span, since nextBeatNumber is the 1-based beat.
                if (beatNumber < BEAT_COUNT) {
                    if (userInputs [beatNumber] == INT_UNDEFINED) {
                        userInputs [beatNumber] = Mathf.FloorToInt (beatMusicTime - inputTime);

                        if (Mathf.RoundToInt (Mathf.Abs (userInputs [beatNumber])) < 70) {
                            // Perfect
                            score = 3;
                        } else if (Mathf.RoundToInt (Mathf.Abs (userInputs [beatNumber])) < 110) {
                            // Good
                            score = 2;
                        } else {
                            // Miss
                            score = 1;
                        }
                            
                    } else {
                        // 二回目
                        score = 0;
                        if (nextBeatNumber >= BEAT_START && nextBeatNumber <= BEAT_END) {
                             scoreDouble++;
                        }
                    }
                }

            } else {
                // 範囲外
                score = 0;
                // A touch in the gap between windows gets 0 and counts as a miss only between beat
                // 7's time, 4500 ms, and beat 54's, 39750 ms.
                float timeBeatStart = beat2time (BEAT_START);
                float timeBeatEnd = beat2time (BEAT_END);

                if (inputTime >= timeBeatStart && inputTime <= timeBeatEnd) {
                    scoreMiss++;
                }
            }
        }

        return score;
    }

    private float beat2time (int beat) {
        return (beat - 1) * ONE_BEAT_MSEC;
    }

    // 時間をタイミングにする
    private MusicTime time2beat (float time) {
        // Maps ms to a 1-based measure and beat, e.g. 1800 ms gives measure 1, beat 3, and 2300 ms
        // gives measure 2, beat 1.
        return new MusicTime (Mathf.FloorToInt (time) / ONE_MEASURE_MSEC + 1, Mathf.FloorToInt (time) % ONE_MEASURE_MSEC / ONE_BEAT_MSEC + 1);
    }

    // 時間をタイミングにする
    private MusicTime time2beatWithRange (float time, float range) {
        int rtime = Mathf.RoundToInt (time);
        int beat = rtime / ONE_BEAT_MSEC;
        int enableRange = Mathf.FloorToInt (range * ONE_BEAT_MSEC);
        int disableRange = ONE_BEAT_MSEC - enableRange;

        if ((rtime % ONE_BEAT_MSEC) > enableRange && (rtime % ONE_BEAT_MSEC) < disableRange) {
            return null;
        }

        if ((rtime % ONE_BEAT_MSEC) >= disableRange) {
            beat++;
        }
        
        return beat2MusicTime (beat);
    }

    // musicTime変換
    private MusicTime beat2MusicTime (int beat) {
        // Takes a 0-based beat count, and musicTime2Beat returns that count plus one, e.g. count 2
        // gives measure 1, beat 3, which maps to 3.
        return new MusicTime (beat / 3 + 1, beat % 3 + 1);
    }

    private int musicTime2Beat (MusicTime beat) {
        return (beat.measure - 1) * 3 + beat.beat;
    }

    /// <summary>
    /// A mutable pair of a 1-based measure and a beat from 1 to 3 within it.
    /// </summary>
    public class MusicTime {
        public int measure;
        public int beat;

        public MusicTime (int measure, int beat) {
            this.measure = measure;
            this.beat = beat;
        }
    }
    
    public class NoteParticleAnimation {
        public Color color;
        public float size;

        public NoteParticleAnimation (Color color, float size) {
            this.size = size;
            this.color = color;
        }
    }
}
