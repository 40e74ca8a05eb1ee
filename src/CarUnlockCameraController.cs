using UnityEngine;

public class CarUnlockCameraController : MonoBehaviour
{
    public GameObject carStage;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        transform.RotateAround(Vector3.zero, Vector3.up, 50 * Time.deltaTime);

        if (carStage != null)
        {
            transform.LookAt(carStage.transform);
        }
    }
}
