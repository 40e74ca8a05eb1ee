/*
 * Lays out the cars in a row along negative z under carsHolder and slides carsHolder so the
 * current car lands at a fixed spot. Each car's x and the spot's offset come from one of three
 * size classes. Arrow keys call Move, which either eases the holder to the neighbouring car or, at
 * either end, bounces it briefly. While an animation runs, the moving flag makes Move queue one
 * further press in pendingMove, and the coroutine replays it when it finishes. ChooseCar stores an
 * unlocked car as the selection and loads scene 0, and Escape loads scene 0 without storing
 * anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Handles car selection presentation.
public class CarChooserScript : MonoBehaviour
{
    private const float MOVE_TIME = 0.5f;
    private const float CAR_SPACING = 12;
    /// <summary>
    /// CAR_X and CAR_DZ are indexed by size class (SIZE_SMALL, SIZE_MEDIUM, SIZE_LARGE). CAR_X
    /// gives a car's x position, and CAR_DZ gives the extra holder z that brings a car of that
    /// class into place.
    /// </summary>
    private static float[] CAR_X = new float[] { 0.75f, 2.25f, 3.75f };
    private static float[] CAR_DZ = new float[] { 6.35f, 5.00f, 5.25f };
    private const float CAR_OFFSET_Y = 0.05f;
    private const float OVERSCROLL_TIME = 0.25f;
    private const float OVERSCROLL_AMOUNT = 0.025f;

    // Thresholds for sizes
    private const float LARGE_THRESHOLD = 3.7f;
    private const float MEDIUM_THRESHOLD = 2.2f;
    #pragma warning disable 0219
    private const int SIZE_SMALL = 0;
    private const int SIZE_MEDIUM = 1;
    private const int SIZE_LARGE = 2;

    private int numCars;
    private int currentCar;
    private int[] carSizes;

    private bool moving;
    /// <summary>
    /// Holds at most one queued direction, 1 or -1, with 0 meaning none. A newer press overwrites
    /// an older one.
    /// </summary>
    private int pendingMove;

    private AudioSource audio;

    public GameObject carsHolder;
    public Shader lockedShader;
    public GameObject carNamePrefab;
    public AudioClip titleMusicClip;
    private AudioLooper titleMusicLoop;
    private AudioSource titleAudioSource;

    // Start is called before the first frame update
    void Start()
    {
        initCurrentCar();
        initCars();

        // Moves the holder by currentCar * CAR_SPACING plus the size offset, undoing the -i *
        // CAR_SPACING each car was placed at. With currentCar 2 and a medium car, the holder goes
        // to z = 29.
        carsHolder.transform.position = new Vector3(
            0, 0, currentCar * CAR_SPACING + CAR_DZ[carSizes[currentCar]]);

        Time.timeScale = 1;

        // Fetched before the title source is added below, so GetComponent returns the AudioSource
        // already on the object, used for the move sound, rather than the new one.
        audio = GetComponent<AudioSource>();

        titleAudioSource = gameObject.AddComponent<AudioSource>();
        print("Title music length: " + titleMusicClip.length);
        titleMusicLoop = new AudioLooper(
            titleMusicClip, 0.01f, titleMusicClip.length - 0.04f, TitleMusicStopCallback);
        titleMusicLoop.Prepare(titleAudioSource);
        titleAudioSource.Play();
    }

    void Update()
    {
        if(Input.GetKeyDown("left")) {
            Move(false);
        }
        if(Input.GetKeyDown("right")) {
            Move(true);
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CancelChoosing();
        }
    }

    // A callback invoked on title audio stop
    public void TitleMusicStopCallback() {
        print("Stop title music callback.");
    }

    public void Move(bool forward)
    {
        // While an animation runs the press is only recorded, and the finishing coroutine replays
        // it.
        if (!moving)
        {
            int direction = forward ? 1 : -1;
            currentCar += direction;
            // Stepping past either end clamps the index back and plays the bounce instead of
            // moving. Only a real step plays the move sound.
            if(currentCar >= numCars)
            {
                currentCar = numCars - 1;
                StartCoroutine(DoOverscroll());
            }
            else if (currentCar < 0)
            {
                currentCar = 0;
                StartCoroutine(DoOverscroll());
            }
            else
            {
                float targetZ = currentCar * CAR_SPACING + CAR_DZ[carSizes[currentCar]];
                audio.Play();
                StartCoroutine(DoMove(targetZ));
            }
        }
        else
        {
            // In case double clicks happen.
            pendingMove = forward ? 1 : -1;
        }
    }

    /// <summary>
    /// Eases the holder from its current z to targetZ over MOVE_TIME seconds of scaled time using
    /// CircInOutInterpolator. The last pass sees a time at or beyond endTime, which the clamped map
    /// holds at targetZ. moving is cleared before the queued move is replayed; otherwise Move would
    /// queue it again instead of running it.
    /// </summary>
    IEnumerator DoMove(float targetZ)
    {
        moving = true;
        float startZ = carsHolder.transform.position.z;
        float startTime = Time.time;
        float endTime = startTime + MOVE_TIME;
        float time = startTime;
        while (time < endTime)
        {
            time = Time.time;
            float z = MathUtils.ClampedMap(
                time, startTime, endTime,
                startZ, targetZ, MathUtils.CircInOutInterpolator);
            carsHolder.transform.position = new Vector3(
                carsHolder.transform.position.x,
                carsHolder.transform.position.y,
                z);
            yield return null;
        }
        moving = false;
        if(pendingMove != 0)
        {
            bool pendingForward = pendingMove == 1;
            pendingMove = 0;
            Move(pendingForward);
        }
    }

    IEnumerator DoOverscroll()
    {
        moving = true;
        float startZ = carsHolder.transform.position.z;
        // The bounce reaches 0.025 * 12 = 0.3 units, toward negative z at the first car and
        // positive z at the last.
        float targetZ = startZ + (currentCar == 0 ? -1 : 1) * OVERSCROLL_AMOUNT * CAR_SPACING;
        float startTime = Time.time;
        float endTime = startTime + OVERSCROLL_TIME;
        float time = startTime;
        while (time < endTime)
        {
            time = Time.time;
            // This is slightly overkill, do it in two steps.
            float theta = MathUtils.ClampedMap(
               time, startTime, endTime,
               0, Mathf.PI);
            float p = Mathf.Sin(theta);
            float z = MathUtils.ClampedMap(
                p, 0, 1,
                startZ, targetZ); 
            carsHolder.transform.position = new Vector3(
                carsHolder.transform.position.x,
                carsHolder.transform.position.y,
                z);
            yield return null;
        }
        moving = false;
        if(pendingMove != 0)
        {
            bool pendingForward = pendingMove == 1;
            pendingMove = 0;
            Move(pendingForward);
        }
    }


    private void initCurrentCar()
    {
        currentCar = Constants.GetCurrentSelectedCar();
        // -1 means nothing has been stored yet, so the first car is unlocked and saved as the
        // selection.
        if (currentCar == -1) {
            Constants.SetCarUnlocked(Constants.CAR_PREFAB_NAMES[0]);
            Constants.SetCurrentSelectedCar(0);
            currentCar = 0;
        }
    }

    private void initCars()
    {
        numCars = Constants.carPrefabs.Count;
        carSizes = new int[numCars];
        for (int i = 0;  i < numCars; ++i)
        {
            // Position
            float carEnd = -i * CAR_SPACING;

            // Instantiate from the car prefab
            GameObject car = Instantiate(Constants.carPrefabs[i]);
            NonPlayerCar nonPlayerCar = car.GetComponent<NonPlayerCar>();
            // Car i sits at -i * CAR_SPACING, shifted back by half its cameraAdjust and, for large
            // cars, by one more unit below.
            carEnd -= nonPlayerCar.cameraAdjust / 2;
            if (!Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[i]))
            {
                Constants.ApplyToTree(car, gameObject => {
                    Renderer renderer = gameObject.GetComponent<Renderer>();
                    if (renderer != null && renderer.material != null)
                    {
                        renderer.material.shader = lockedShader;
                        renderer.material.color = Color.gray;
                    }
                }, null);
            }
            RemoveUnecessaryComponents(car);

            // Visibility
            Vector3 carSize = Constants.SizeOfObjectTree(car);
            car.transform.parent = carsHolder.transform;

            // Position
            float offsetZ = 0;
            if(carSize.z > LARGE_THRESHOLD)
            {
                carSizes[i] = SIZE_LARGE;
                offsetZ = 1;
            }
            else if(carSize.z > MEDIUM_THRESHOLD)
            {
                carSizes[i] = SIZE_MEDIUM;
            }
            else
            {
                carSizes[i] = SIZE_SMALL; 
            }
            car.transform.position = new Vector3(
                CAR_X[carSizes[i]],
                CAR_OFFSET_Y,
                carEnd - offsetZ);
                    
            GameObject name = Instantiate(carNamePrefab);
            VoxelFont voxelFont = name.GetComponent<VoxelFont>();
            // NonPlayerCar was passed to Destroy earlier, but the component stays readable until
            // the current frame's update ends.
            voxelFont.text = car.GetComponent<NonPlayerCar>().carName;
            // Assigning a parent keeps the label's world position. That position is then pushed
            // back by i * CAR_SPACING + CAR_DZ, the amount Start and Move add to the holder when
            // car i is current.
            name.transform.parent = car.transform;
            name.transform.position = new Vector3(
                name.transform.position.x,
                name.transform.position.y,
                name.transform.position.z - i * CAR_SPACING - CAR_DZ[carSizes[i]]);
            if (!Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[i]))
            {
                voxelFont.darkText = true;
            }
        }
    }

    /// <summary>
    /// Removes the car's script, animator, colliders, Rigidbody and every AudioSource on its root,
    /// so the car sits still as a display model.
    /// </summary>
    private static void RemoveUnecessaryComponents(GameObject gameObject)
    {
        Animator animator = gameObject.GetComponent<Animator>();
        MeshCollider collider = gameObject.GetComponent<MeshCollider>();
        Rigidbody body = gameObject.GetComponent<Rigidbody>();
        NonPlayerCar enemyCarScript = gameObject.GetComponent<NonPlayerCar>();
        BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
        AudioSource[] audio = gameObject.GetComponents<AudioSource>();

        if (enemyCarScript != null)
        {
            Destroy(enemyCarScript);
        }

        if (animator != null)
        {
            Destroy(animator);
        }
        if (collider != null)
        {
            Destroy(collider);
        }

        // destroy non-animating bodies.
        if (body != null)
        {
            Destroy(body);
        }

        // destroy non-animating boxcolliders.
        if (boxCollider != null)
        {
            Destroy(boxCollider);
        }
        if (audio.Length > 0)
        {
            for (int i = 0; i < audio.Length; ++i)
            {
                Destroy(audio[i]);
            }
        }
    }

    public void ChooseCar()
    {
        // Locked cars are ignored. An unlocked one is stored as selected, the title music starts a
        // one-second fade, and scene 0 is loaded.
        if (Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[currentCar]))
        {
            StartCoroutine(FadeOutAudio(titleAudioSource, 1.0f));
            Constants.SetCurrentSelectedCar(currentCar);
            GetComponent<SceneFader>().LoadLevel(0);    
        }
    }

    public void CancelChoosing()
    {
        GetComponent<SceneFader>().LoadLevel(0);
    }

    
    /// <summary>
    /// Lowers the volume linearly to zero over time seconds of unscaled time. Mathf.Lerp clamps the
    /// fraction, so the volume reaches 0 and the loop ends.
    /// </summary>
    public static IEnumerator FadeOutAudio(AudioSource audioSource, float time)
    {
        var startVol = audioSource.volume;
        var startTime = Time.unscaledTime;

        while(audioSource.volume > 0)
        {
            var newVol = Mathf.Lerp(
                startVol, 0,
                (Time.unscaledTime - startTime) / time);
            audioSource.volume = newVol;
            yield return null;
        }
    }
}
