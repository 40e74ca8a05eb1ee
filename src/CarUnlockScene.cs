/*
 * Builds a car-unlock screen: a random car other than index 0 is spawned at the origin and
 * stripped of its physics and script components. The camera is then zoomed and pulled back
 * according to the car's largest dimension, and game time is paused. BuyCar resumes time, charges
 * 100 and records that car as unlocked; PlayWithUnlockedCar and Close both load scene 0.
 */
using UnityEngine;

public class CarUnlockScene : MonoBehaviour
{
    public GameObject carUnlocked;

    public GameObject carStage;

    public GameObject lightBeam;

    public float minCameraOrthographicSize = 3.0f;

    private int indexUnlocked;

    private float initCameraY;

    private float initCameraZ;

    // Use this for initialization
    void Start()
    {
        // The int overload of Random.Range excludes its upper bound, so with 5 prefabs this gives
        // 1 to 4 and index 0 is never picked.
        indexUnlocked = Random.Range(1, Constants.carPrefabs.Count);
        carUnlocked = Constants.InstantiateCarFromPrefab(indexUnlocked);

        CarsLoader.RemoveUnecessaryComponents(carUnlocked);
        carUnlocked.transform.position = Vector3.zero;

        float carWidth = GetCarWidth(carUnlocked);
        // A largest dimension of 5 gives 3.5; one of 3 gives 2.1, which is raised to the 3.0
        // minimum.
        Camera.main.orthographicSize = Mathf.Max(minCameraOrthographicSize, carWidth * 0.7f);
        // For a dimension of 5 the camera rises by 5 and moves back 10 along z.
        transform.position = new Vector3(transform.position.x, transform.position.y + carWidth, transform.position.z - (carWidth * 2.0f));
        initCameraZ = transform.position.z;
        initCameraY = transform.position.y;

        // Pauses time-based motion until BuyCar sets the scale back to 1.
        Time.timeScale = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        transform.LookAt(carUnlocked.transform);
    }

    public void PlayWithUnlockedCar()
    {
        Constants.SetCurrentSelectedCar(indexUnlocked);

        Application.LoadLevel(0);
    }

    public void Close()
    {
        Application.LoadLevel(0);
    }


    public void BuyCar()
    {
        Time.timeScale = 1.0f;
        Constants.ChargeMoney(100);

        // Uses the same index Start spawned, so the recorded name matches the car on screen.
        Constants.SetCarUnlocked(Constants.CAR_PREFAB_NAMES[indexUnlocked]);
    }


    /// <summary>
    /// Widens the stage in x and z, keeping its height, only when its rendered width is below
    /// minWidth. A width of 2 with minWidth 4 gives a factor of (4/2)*1.5 = 3, and the car is moved
    /// forward by minWidth/4.
    /// </summary>
    private void SetCarStageScale(GameObject carStage, float minWidth)
    {
        Renderer carStageRenderer = carStage.GetComponent<Renderer>();

        Bounds carStageBounds = carStageRenderer.bounds;

        if (carStageBounds.size.x < minWidth)
        {
            float scale = (minWidth / carStageBounds.size.x) * 1.5f;

            carStage.transform.localScale = new Vector3(carStage.transform.localScale.x * scale,
                                                        carStage.transform.localScale.y,
                                                        carStage.transform.localScale.z * scale);

            carUnlocked.transform.position = new Vector3(carUnlocked.transform.position.x,
                                                        carUnlocked.transform.position.y,
                                                        carUnlocked.transform.position.z + (minWidth * 0.25f));
        }

    }

    private void SetLightBeamScale(GameObject lightBeam, float minWidth)
    {
        Renderer lightBeamRenderer = lightBeam.GetComponent<Renderer>();

        Bounds lightBeamBounds = lightBeamRenderer.bounds;

        if (lightBeamBounds.size.x < minWidth)
        {
            // Scales x and y by twice the needed ratio: a width of 2 with minWidth 4 gives 4.
            float scale = (minWidth / lightBeamBounds.size.x) * 2f;

            lightBeam.transform.localScale = new Vector3(lightBeam.transform.localScale.x * scale,
                                                        lightBeam.transform.localScale.y * scale,
                                                        lightBeam.transform.localScale.z);
        }
    }

    /// <summary>
    /// Returns the largest extent of the union of all renderer bounds, not only the x width. The
    /// root's Renderer seeds the union, and the loop skips it because GetComponentsInChildren
    /// returns it as well.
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



}
