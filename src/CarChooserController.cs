/*
 * Builds the car-selection scene: one holder per car prefab, spaced along z under carsHolder. Each
 * holder has a car (greyed with lockedShader when locked), a clickable selector box named by its
 * index and a floating name label, and parking tiles with random clouds lie underneath. A Scroller
 * owns the scroll position and reports back through Highlighted, Moved and Selected, which keep
 * currentCar in step and slide the labels. Arrow keys feed the Scroller, and mouse clicks go to
 * Selected. Choosing an unlocked car saves it, fades the title music and pushes the car's
 * Rigidbody forward for a fixed number of frames before SceneFader loads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Handles car selection presentation.
public class CarChooserController : MonoBehaviour
{
    /// <summary>
    /// Accelerate applies a gentle push for this many frames and then a strong push for
    /// DRIVE_AWAY_FRAMES. The 70-frame total is counted in frames, so the drive-away lasts longer
    /// at lower frame rates.
    /// </summary>
    private const int WARM_UP_FRAMES = 30;
    private const int DRIVE_AWAY_FRAMES = 40;

    // Clouds
    private static string[] CLOUD_PREFABS = new string[] {
        "Clouds/cloud1", "Clouds/cloud2", "Clouds/cloud3" };
    private const float CLOUD_X_SPREAD = 40.0f;
    private const float CLOUD_Y_RANDOM_ADDITIONAL = 10.0f;
    private const float CLOUD_START_X = 5.0f;
    private const float CLOUD_START_Y = 6.0f;

    // Car naming: input to calculations
    private const float TEXT_X = 0.0f;
    private const float TEXT_Y = 2.5f;

    // Car naming: output from calculations
    private const float MIN_TEXT_OFFSET = -1.0f;
    private const float MAX_TEXT_OFFSET = 1.0f;

    // Text and float "presentation"
    private const float TEXT_Y_RAISE = 0.6f;
    private const float FLOAT_AMOUNT = 0.02f;

    /// <summary>
    /// Distance in z between neighbouring car holders. Moved uses the same value for each car's
    /// snap point, so holder placement and label animation line up only while both use it.
    /// </summary>
    private const float CAR_SPACING = 2.0f;

    public GameObject parkingTilePrefab;
    public GameObject carsHolder;
    public Shader lockedShader;
    public GameObject carNamePrefab;
    public Scroller scroller;
    public GameObject selectorPrefab;
    public GameObject toGoParent;
    public Text toGoText;
    public AudioClip titleMusicClip;
    public AudioClip pullAwayClip;
    private AudioLooper titleMusicLoop;
    private AudioSource titleAudioSource;

    /// <summary>
    /// Set as a world rotation after the car is parented, so every car faces the same way whatever
    /// its holder's rotation.
    /// </summary>
    private static Quaternion CAR_ROTATION = Quaternion.Euler(0, 120, 0);

    private List<GameObject> cars;
    private List<GameObject> carNames;

    private int numCars;
    private int currentCar;

    /// <summary>
    /// Starts true and is cleared in Start on anything that is not a handheld device. Update
    /// raycasts mouse clicks only when it is false.
    /// </summary>
    private bool supportsTouch = true;
    /// <summary>
    /// Set by the first successful ChooseCar, so later clicks or Selected calls cannot start a
    /// second drive-away.
    /// </summary>
    private bool carChosen;

    // Start is called before the first frame update
    void Start()
    {
        initCurrentCar();
        // initCars gives the Scroller its bounds and count, so both are in place before JumpTo is
        // called below.
        initCars();

        // Time.timeScale is global and persists across scene loads, so it is reset here. The
        // physics steps that carry Accelerate's push depend on it.
        Time.timeScale = 1;

        titleAudioSource = gameObject.AddComponent<AudioSource>();
        print("Title music length: " + titleMusicClip.length);
        // The looper is given a section of the clip from 0.01 s to 0.04 s before its end, and
        // TitleMusicStopCallback as its stop handler.
        titleMusicLoop = new AudioLooper(
            titleMusicClip, 0.01f, titleMusicClip.length - 0.04f, TitleMusicStopCallback);
        titleMusicLoop.Prepare(titleAudioSource);
        titleAudioSource.Play();

        // The callbacks are assigned before JumpTo, so any notification the jump raises already
        // reaches this controller.
        scroller.selectAction = Selected;
        scroller.highlightAction = Highlighted;
        scroller.moveAction = Moved;
        scroller.JumpTo(currentCar);
        if (UnityEngine.SystemInfo.deviceType != UnityEngine.DeviceType.Handheld)
        {
            supportsTouch = false;
        }

        int coins = Constants.GetPlayerCoins();
        // Coins still needed out of a fixed target of 100. With 37 coins the banner reads "EARN 63
        // MORE COINS", and at 100 or more the banner is hidden.
        int toGo = 100 - coins;
        if (toGo > 0)
        {
            toGoParent.SetActive(true);
            toGoText.text = "EARN " + toGo + " MORE COINS\nTO WIN A NEW CAR";
        }
        else
        {
            toGoParent.SetActive(false);
        }

        Stats.ChooseCarEnter();
    }

    void OnDestroy()
    {
        Stats.ChooseCarExit();
    }

    void Update()
    {
        if(Input.GetKeyDown("left")) {
            scroller.Scroll(-1);
        }
        if(Input.GetKeyDown("right")) {
            scroller.Scroll(1);
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CancelChoosing();
        }

        // Handheld devices skip this path. On other devices a left click is cast 100 units into
        // the scene against only the selector layer, and the hit selector's name is handed to
        // Selected.
        if (!supportsTouch)
        {
            // Detect mouse click.
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out hit, 100f, 1 << Scroller.SELECT_LAYER))
                {
                    Debug.Log("Click selection: " + hit.collider.gameObject.name);
                    Selected(hit.collider.gameObject.name);
                }
            }
        }
    }

    public void Selected(string selectedName)
    {
        Debug.Log("Selected: " + selectedName);
        // Selectors are named "SELECT-" plus their index, seven characters before the number, so
        // "SELECT-3" yields 3. A name in any other form makes int.Parse throw.
        currentCar = int.Parse(selectedName.Substring(7));
        Debug.Log("Selected index: " + currentCar);
        ChooseCar();

        Stats.ChooseCarSelected(selectedName);
    }

    public void Highlighted(int index)
    {
        Debug.Log("Highlighted: " + index);
        // Clamps to the valid car range: -1 becomes 0, and one past the last car becomes the last
        // index.
        if(index < 0)
        {
            index = 0;
        }
        else if(index >= Constants.CAR_PREFAB_NAMES.Length)
        {
            index = Constants.CAR_PREFAB_NAMES.Length - 1;
        }
        currentCar = index;
    }

    public void Moved(float pos)
    {
        // Only the labels of cars within two of currentCar are updated, clipped to the valid index
        // range. Labels further away keep the position they were last given.
        int start = Mathf.Max(currentCar - 2, 0);
        int end = Mathf.Min(currentCar + 2, numCars - 1);
        for(int i=start; i<=end; ++i)
        {
            // Same z as car i's holder in initCars, so pos equals snap when the Scroller is
            // centred on that car.
            float snap = i * CAR_SPACING;
            if(i == currentCar)
            {
                Debug.Log("Snap=" + snap + ", pos=" + pos);
            }

            // The distance from the snap point is mapped from 0..1 onto 2..-2 and then limited to
            // MIN_TEXT_OFFSET..MAX_TEXT_OFFSET. The wider target range keeps the label held at the
            // maximum while it is close to its snap point.
            float textOffset = MathUtils.ClampedMap(
                Mathf.Abs(pos-snap),
                0, 1,
                2, -2);
            textOffset = MathUtils.Clamp(textOffset, MIN_TEXT_OFFSET, MAX_TEXT_OFFSET);
            
            // Float strength runs opposite to the distance, from 1 at the snap point to 0 one unit
            // away. It is scaled by FLOAT_AMOUNT and handed to the label's FloatScript together
            // with TEXT_Y.
            float zShift = MathUtils.ClampedMap(
                Mathf.Abs(pos-snap), 0, 1,
                 1, 0);
            Vector3 oldTextPosition = carNames[i].transform.localPosition;
            carNames[i].transform.localPosition = new Vector3(
                textOffset, oldTextPosition.y, oldTextPosition.z);

            FloatScript floatScript = carNames[i].GetComponent<FloatScript>();
            floatScript.Adjust(zShift * FLOAT_AMOUNT, TEXT_Y);
        }
    }

    // A callback invoked on title audio stop
    public void TitleMusicStopCallback() {
        print("Stop title music callback.");
    }

    private void initCurrentCar()
    {
        currentCar = Constants.GetCurrentSelectedCar();
        // -1 means no car has been stored yet. The first car is then unlocked and saved as
        // selected, so a fresh player always has one drivable car.
        if (currentCar == -1) {
            Constants.SetCarUnlocked(Constants.CAR_PREFAB_NAMES[0]);
            Constants.SetCurrentSelectedCar(0);
            currentCar = 0;
        }
    }

    private void initCars()
    {
        numCars = Constants.carPrefabs.Count;
        // After the loop this holds the last car's z, (numCars - 1) * CAR_SPACING, or stays 0 when
        // there are no prefabs. It feeds both the Scroller bounds and the parking-tile range.
        float carEnd = 0;
        cars = new List<GameObject>();
        carNames = new List<GameObject>();
        for (int i = 0;  i < numCars; ++i)
        {
            // Position
            carEnd = i * CAR_SPACING;

            // Instantiate from the car prefab
            GameObject car = Instantiate(Constants.carPrefabs[i]);
            cars.Add(car);
            NonPlayerCar nonPlayerCar = car.GetComponent<NonPlayerCar>();
            // Every Renderer in the car's tree gets lockedShader and a grey tint. The same lock
            // test later darkens the name label.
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

            // Create a holder for car + name so the car is aligned.
            GameObject holder = new GameObject();
            // The holder carries the car and its label at z = i * CAR_SPACING, matching the snap
            // points used in Moved.
            holder.transform.parent = carsHolder.transform;
            holder.transform.localPosition = new Vector3(0, 0, carEnd);

            // Position
            car.transform.parent = holder.transform;
            float zOffset = 0;
            // Shifts the car by half its width in x, using the size measured before it was
            // parented.
            car.transform.localPosition = new Vector3(-carSize.x / 2, -zOffset, 0);
            car.transform.rotation = CAR_ROTATION;

            // Create a selector sized as a tower
            GameObject selector = Instantiate(selectorPrefab, car.transform);
            selector.transform.localPosition = new Vector3(
                    0,
                    0.75f,
                    0);
            selector.transform.localRotation = Quaternion.identity;
            selector.transform.localScale = new Vector3(
                    1.2f,
                    1.5f,
                    carSize.z);
            selector.name = "SELECT-" + i;
            selector.layer = Scroller.SELECT_LAYER;
            

            // Create names
            GameObject name = Instantiate(carNamePrefab);
            carNames.Add(name);
            VoxelFont voxelFont = name.GetComponent<VoxelFont>();
            // NonPlayerCar was passed to Destroy in RemoveUnecessaryComponents, but Unity only
            // removes destroyed components after the current frame's update, so carName is still
            // readable here.
            voxelFont.text = car.GetComponent<NonPlayerCar>().carName;
            name.transform.parent = holder.transform;
            name.transform.localPosition = new Vector3(MIN_TEXT_OFFSET, TEXT_Y, 0);
            name.transform.localRotation = Quaternion.Euler(0, 100, 180);
            name.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            name.SetActive(true);
            if (!Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[i]))
            {
                voxelFont.darkText = true;
            }
        }

        // Add parking tiles
        scroller.SetBounds(0, carEnd);
        scroller.SetCount(numCars);
        // Tiles are 16 units apart, starting one tile before the first car and continuing while z
        // is below carEnd + 16. With five cars carEnd is 8, giving tiles at -16, 0 and 16.
        for(float z=-16; z < carEnd + 16; z+=16)
        {
            AddParkingTile(z);
        }
    }

    /// <summary>
    /// Strips the car to a display model: its script, animator, colliders, the child InsideCar and
    /// every AudioSource on the root are destroyed. The Rigidbody is kept so Accelerate can still
    /// push the car.
    /// </summary>
    private static void RemoveUnecessaryComponents(GameObject gameObject)
    {
        Animator animator = gameObject.GetComponent<Animator>();
        MeshCollider collider = gameObject.GetComponent<MeshCollider>();
        Rigidbody body = gameObject.GetComponent<Rigidbody>();
        NonPlayerCar enemyCarScript = gameObject.GetComponent<NonPlayerCar>();
        BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
        InsideCar inside = gameObject.GetComponentInChildren<InsideCar>();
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

        // Freeze bodies except for sideways and forward movement.
        if (body != null)
        {
            body.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
        }

        // destroy non-animating boxcolliders.
        if (boxCollider != null)
        {
            Destroy(boxCollider);
        }

        // insides need no transition
        if (inside != null)
        {
            Destroy(inside);
        }

        // Fixed joints must not break.
        FixedJoint[] joints = gameObject.GetComponentsInChildren<FixedJoint>();
        // Joints are made unbreakable so the forces Accelerate applies cannot pull jointed parts
        // off the car.
        foreach (FixedJoint joint in joints)
        {
            joint.breakForce = Mathf.Infinity;
            joint.breakTorque = Mathf.Infinity;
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
        // Nothing happens for a locked car, or once a car has already been chosen.
        if (!carChosen && Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[currentCar]))
        {
            carChosen = true;
            GameObject selectedCar = cars[currentCar];

            // The pull-away sound is attached to the car itself so it travels with it. The car's
            // own AudioSources on its root were destroyed when it was prepared.
            AudioSource audioSource = selectedCar.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.loop = false;
            audioSource.clip = pullAwayClip;
            // Doppler makes the move audio sound slightly weird, so use less.
            audioSource.spatialBlend = 0.5f;
            audioSource.dopplerLevel = 0.25f;
            audioSource.minDistance = 0.5f;
            audioSource.maxDistance = 20;
            audioSource.Play();

            // Fades the title music over one second while the car drives off, then stores the
            // index as the selected car.
            StartCoroutine(FadeOutAudio(titleAudioSource, 1.0f));
            StartCoroutine(Accelerate(selectedCar));
            Constants.SetCurrentSelectedCar(currentCar);
        }
        else {
            // You can't accelerate a locked car, sorry.
        }
    }

    /// <summary>
    /// Pushes the car along the forward direction it had when the coroutine started: 10 * mass each
    /// frame for WARM_UP_FRAMES frames, then 100 * mass for DRIVE_AWAY_FRAMES. Scaling by mass
    /// gives every car the same acceleration whatever its Rigidbody mass. After 70 frames it loads
    /// scene 0 through SceneFader.
    /// </summary>
    IEnumerator Accelerate(GameObject car) {
        Rigidbody body = car.GetComponent<Rigidbody>();
        Vector3 forward = car.transform.forward;
        int count = WARM_UP_FRAMES + DRIVE_AWAY_FRAMES;
        for(int i=0; i < count; ++i)
        {
            int force = i < WARM_UP_FRAMES ? 10 : 100;
            body.AddForce(force * body.mass * forward);
            yield return null;
        }
        GetComponent<SceneFader>().LoadLevel(0);
    }

    public void CancelChoosing()
    {
        GetComponent<SceneFader>().LoadLevel(0);
        Stats.ChooseCarPressCancel();
    }

    
    /// <summary>
    /// Lowers the volume linearly from its starting level to zero over time seconds of unscaled
    /// time, so the fade still runs when timeScale is 0. Mathf.Lerp clamps its fraction to 1, so
    /// the volume reaches exactly 0 and the loop ends. With time 1 and a start of 0.8, the volume
    /// is 0.4 after half a second.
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

    private void AddParkingTile(float z)
    {
        // The base tile
        GameObject parkingTile = Instantiate(parkingTilePrefab);
        parkingTile.transform.position = new Vector3(0, 0, z);

        // Some random clouds
        int numClouds = Random.Range(3, 7);
        for(int i=0; i<numClouds; ++i)
        {
            // The float overloads include both bounds, so clouds land between x = -55 and -5 and
            // between y = 6 and 16 relative to the tile.
            float xOffset = Random.Range(-60f, -10);
            float yOffset = Random.Range(0, CLOUD_Y_RANDOM_ADDITIONAL);
            Vector3 position = new Vector3(
                CLOUD_START_X + xOffset, CLOUD_START_Y + yOffset, 0); 

            int prefabNumber = Random.Range(0, CLOUD_PREFABS.Length);
            string prefab = CLOUD_PREFABS[prefabNumber];

            // Each cloud prefab is loaded through Resources by path and then parented to the tile,
            // so the local position set next is relative to that tile.
            GameObject cloud = Instantiate(
                Resources.Load<GameObject>(prefab),
                Vector3.zero, Quaternion.identity);
            cloud.transform.parent = parkingTile.transform;
            cloud.transform.localPosition = position;
        }
    }
}
