/*
 * Builds a car-selection scene in which every car prefab is spawned in a row. Locked cars are
 * drawn with lockedShader, and all cars lose their physics and script components. Start must fill
 * the size and x-position arrays before the camera is placed in front of the selected car. Arrow
 * keys then change the selected index and start a timed lerp of the camera in FixedUpdate. When
 * the lerp ends, the choose button is shown only if that car is unlocked. ChooseCar saves an
 * unlocked selection and loads scene 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarsLoader : MonoBehaviour
{
    public Shader lockedShader;

    public Button chooseCarButton;

    public float timeTakenDuringLerp = 0.5f;

    public float minCameraDistanceToCar = 2.5f;

    private float timeStartedMoving;

    private bool isMoving;

    private GameObject[] cars;

    /// <summary>
    /// Largest rendered dimension of each car, indexed like cars; it sets both spacing and camera
    /// distance.
    /// </summary>
    private float[] carSizes;

    /// <summary>
    /// Final x of each car, used as the camera's x target.
    /// </summary>
    private float[] carXPositions;

    private Vector3 startPosition;
    private Vector3 endPosition;
    private float initZCameraPosition;
    private float initYCameraPosition;

    private int currentCar;

    // Use this for initialization
    void Start()
    {
        initCurrentCar();
        initArrays();
        InitCarPositionsAndSpacings();
        // Recorded before initCameraPosition shifts the camera, so later targets in
        // StartMovingCamera are offsets from the scene's starting height and depth.
        initZCameraPosition = transform.position.z;
        initYCameraPosition = transform.position.y;
        initCameraPosition();
    }

    private void initCurrentCar()
    {
        currentCar = Constants.GetCurrentSelectedCar();
        // A value of -1 from GetCurrentSelectedCar is taken as no stored selection, so car 0 is
        // unlocked and selected.
        if (currentCar == -1)
        {
            // it is the first time the player visits this scene.
            // unlock the first car and proceed to normally run the scene
            Constants.SetCarUnlocked(Constants.CAR_PREFAB_NAMES[0]);
            Constants.SetCurrentSelectedCar(0);
            currentCar = 0;
        }
    }

    private void initArrays()
    {
        int arraysSize = Constants.carPrefabs.Count;
        cars = new GameObject[arraysSize];
        carSizes = new float[arraysSize];
        carXPositions = new float[arraysSize];
    }

    private void InitCarPositionsAndSpacings()
    {
        for (int i = 0; i < cars.Length; i++)
        {
            // Cars start at y -0.5; the second loop then shifts them along x and z.
            GameObject carObject = Instantiate(Constants.carPrefabs[i],
                                            new Vector3(0, -0.5f, 0),
                                            Quaternion.identity);

            // Locked cars get lockedShader on every renderer found by ApplyToTree, which turns
            // them grey.
            if (!Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[i]))
            {
                // change the car material to render grey
                Constants.ApplyToTree(carObject, delegate (GameObject gameObject)
                {
                    Renderer renderer = gameObject.GetComponent<Renderer>();
                    if (renderer != null && renderer.material != null)
                    {
                        renderer.material.shader = lockedShader;
                    }
                });
            }

            // Strips physics so the displayed cars stay still.
            Constants.ApplyToTree(carObject, RemoveUnecessaryComponents);

            // Only the currently selected car starts spinning.
            if (i == currentCar)
            {
                AddSpinAnimatorScript(carObject, true);
            }
            else
            {
                AddSpinAnimatorScript(carObject, false);
            }

            cars[i] = carObject;

            float size = GetCarWidth(carObject);
            carSizes[i] = size;
        }

        for (int i = 0; i < cars.Length; i++)
        {
            Vector3 xPos;
            Vector3 zPos;

            float totalXOffset = 0.0f;
            float totalZOffset = 0.0f;

            // Car 0 keeps offsets of 0 and stays at x 0.
            if (i > 0)
            {
                float xPosOfCarToTheLeft = carSizes[i - 1] / 2;
                float xPosOfThisCar = carSizes[i] / 2;
                float xPositionOfCarToTheLeftInWorld = cars[i - 1].transform.position.x;

                // Uses the previous car's already shifted x, so the gaps add up along the row.
                // With sizes 4 then 6: 0 + 2 + 3 + 3 = 8, leaving a gap of 3 between their
                // extents.
                totalXOffset = xPositionOfCarToTheLeftInWorld + xPosOfCarToTheLeft + xPosOfThisCar + 3;

                // Cars larger than 4 are pushed back by a quarter of their size; a size of 6 moves
                // back 1.5.
                if (xPosOfThisCar > 2)
                {
                    totalZOffset = carSizes[i] * (1 / 4.0f);
                }
            }

            xPos = new Vector3(totalXOffset, 0, 0);
            cars[i].transform.position += xPos;

            zPos = new Vector3(0, 0, totalZOffset);
            cars[i].transform.position += zPos;

            carXPositions[i] = totalXOffset;
        }
    }

    /// <summary>
    /// Same largest-extent measure as in CarUnlockScene. It expects a Renderer on the root and
    /// skips that renderer in the loop because GetComponentsInChildren returns it as well.
    /// </summary>
    float GetCarWidth(GameObject carGameObject)
    {
        Renderer carRenderer = carGameObject.GetComponent<Renderer>();

        Bounds combinedBounds = carRenderer.bounds;

        Renderer[] renderers = carGameObject.GetComponentsInChildren<Renderer>();

        foreach (Renderer childRenderer in renderers)
        {
            if (childRenderer != carRenderer)
            {
                combinedBounds.Encapsulate(childRenderer.bounds);
            }
        }

        float width = combinedBounds.size.x;
        float height = combinedBounds.size.y;
        float depth = combinedBounds.size.z;

        float biggest = Mathf.Max(Mathf.Max(width, height), depth);

        return biggest;
    }

    /// <summary>
    /// Acts only on the given object's own components; for child objects it only sets Rigidbodies
    /// to kinematic through ApplyToTree. Destroy takes effect at the end of the frame, so the later
    /// loop can still reach a Rigidbody queued here.
    /// </summary>
    public static void RemoveUnecessaryComponents(GameObject gameObject)
    {
        Animator animator = gameObject.GetComponent<Animator>();
        Rigidbody rigidBody = gameObject.GetComponent<Rigidbody>();
        NonPlayerCar nonPlayerCarScript = gameObject.GetComponent<NonPlayerCar>();
        Collider collider = gameObject.GetComponent<Collider>();
        WheelCollider wheelCollider = gameObject.GetComponent<WheelCollider>();
        Joint joint = gameObject.GetComponent<Joint>();

        if (nonPlayerCarScript != null)
        {
            Destroy(nonPlayerCarScript);
        }

        if (animator != null)
        {
            Destroy(animator);
        }

        if (collider != null)
        {
            Destroy(collider);
        }

        if (wheelCollider != null)
        {
            Destroy(wheelCollider);
        }

        // The Joint is destroyed before the Rigidbody, which a Joint requires on the same object.
        if (joint != null)
        {
            Destroy(joint);
        }

        if (rigidBody != null)
        {
            Destroy(rigidBody);
        }

        Constants.ApplyToTree(gameObject, delegate (GameObject obj)
        {
            Rigidbody rB = obj.GetComponent<Rigidbody>();
            if (rB != null)
            {
                rB.isKinematic = true;
            }
        });
    }

    /// <summary>
    /// Each car gets a SpinScale here, and UpdateSpinAnimation relies on that component being
    /// present.
    /// </summary>
    public static void AddSpinAnimatorScript(GameObject gameObject, bool startSpinning)
    {
        gameObject.AddComponent<SpinScale>();

        if (startSpinning)
        {
            gameObject.GetComponent<SpinScale>().isSpinning = true;
        }
        else
        {
            gameObject.GetComponent<SpinScale>().isSpinning = false;
        }
    }

    private void UpdateSpinAnimation(GameObject gameObject, bool spin)
    {
        if (spin)
        {
            gameObject.GetComponent<SpinScale>().isSpinning = true;
        }
        else
        {
            gameObject.GetComponent<SpinScale>().isSpinning = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Arrow keys are ignored while a move is running, so the index changes only once per
        // completed move.
        if (!isMoving)
        {
            if (Input.GetKeyDown("left"))
            {
                StartMovingCamera(false);
            }

            if (Input.GetKeyDown("right"))
            {
                StartMovingCamera(true);
            }
        }
    }

    void FixedUpdate()
    {
        if (isMoving)
        {
            float timeSinceStarted = Time.time - timeStartedMoving;
            // With timeTakenDuringLerp 0.5, a move that started 0.25 s ago gives 0.5, halfway.
            // Vector3.Lerp clamps values above 1, so the camera ends exactly on endPosition.
            float percentageComplete = timeSinceStarted / timeTakenDuringLerp;

            transform.position = Vector3.Lerp(startPosition, endPosition, percentageComplete);

            // The flag is cleared before the callback, which allows the next key press.
            if (percentageComplete >= 1.0f)
            {
                isMoving = false;
                OnCameraMoveComplete();
            }
        }
    }

    private void OnCameraMoveComplete()
    {
        // enable the selection button if the current car is already unlocked
        if (chooseCarButton != null)
        {
            chooseCarButton.gameObject.SetActive(Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[currentCar]));
        }
    }

    public void StartMovingCamera(bool toRight)
    {
        // Moves only if a neighbour exists in that direction; at either end of the row the key
        // does nothing.
        if ((toRight && currentCar + 1 < cars.Length) ||
            (!toRight && currentCar - 1 >= 0))
        {
            // Stops the old car and starts the new one, so exactly one car spins.
            UpdateSpinAnimation(cars[currentCar], false);

            if (toRight)
            {
                currentCar++;
            }
            else
            {
                currentCar--;
            }

            UpdateSpinAnimation(cars[currentCar], true);
        }
        else
        {
            // do nothing. an arrow key was pressed when we are at the extremity of the cars list.
            return;
        }

        // A size of 4 gives offsets of 3 up and 4 back. A size of 1 is raised to
        // minCameraDistanceToCar 2.5, which gives 1.875 up and 2.5 back.
        float size = carSizes[currentCar];

        // if the car is small, we want the camera to be at least minCameraDistanceToCar away
        size = Mathf.Max(size, minCameraDistanceToCar);

        // calculate the Y camera offset and the Z camera offset.
        // The yOffset and zOffset make sense only in the context of this function.
        float yOffset = size * 0.75f;
        float zOffset = size;

        isMoving = true;
        timeStartedMoving = Time.time;

        // Starts from wherever the camera is now, not from the previous target.
        startPosition = transform.position;
        // The x target is the car's absolute x, while y and z are taken relative to the values
        // recorded in Start.
        endPosition = new Vector3(carXPositions[currentCar], initYCameraPosition + yOffset, initZCameraPosition - zOffset);
    }

    private void initCameraPosition()
    {
        // Uses the same size clamp and offsets as StartMovingCamera, but adds them to the current
        // position once.
        float size = carSizes[currentCar];
        size = Mathf.Max(size, minCameraDistanceToCar);

        float yOffset = size * 0.75f;
        float zOffset = size;

        Vector3 startPos = new Vector3(carXPositions[currentCar], 0 + yOffset, -zOffset);

        transform.position += startPos;
    }

    public void ChooseCar()
    {
        // Locked cars cannot be chosen; the call then does nothing.
        if (Constants.IsCarUnlocked(Constants.CAR_PREFAB_NAMES[currentCar]))
        {
            Constants.SetCurrentSelectedCar(currentCar);
            Application.LoadLevel(0);
        }
    }

    public void CancelChoosing()
    {
        // Returns to scene 0 without storing the browsed index.
        Application.LoadLevel(0);
    }
}
