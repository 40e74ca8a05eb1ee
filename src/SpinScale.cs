/*
 * Spins an object about the world up axis through the centre of its combined renderer bounds,
 * whenever isSpinning is set.
 */
using UnityEngine;

/*
 * Simply allows an object to rotate around its center
 */
public class SpinScale : MonoBehaviour
{
    public float rotationSpeed = 65.0f;

    public bool isSpinning = true;

    private Vector3 centerVector3;

    // Use this for initialization
    void Start()
    {
        // The centre is taken once, so later moves of the object are not tracked.
        centerVector3 = GetCarCenter(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (isSpinning)
        {
            transform.RotateAround(centerVector3, Vector3.up, rotationSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Expects a Renderer on the root and merges the bounds of child renderers into it.
    /// </summary>
    Vector3 GetCarCenter(GameObject carGameObject)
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

        return combinedBounds.center;
    }
}
