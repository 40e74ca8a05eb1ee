using UnityEngine;

public class CoinController : MonoBehaviour {

	float coinSize;

    public GameObject player;
    public MainGame mainGame;

    // Use this for initialization
    void Start () {
		coinSize = GetComponent<Renderer>().bounds.size.z;
	}
	
	public void OnTriggerEnter (Collider other) {
        if (other.CompareTag ("Player")) {
        }
        
	}

    // After the player and road are done moving for a frame, we can do road alignment for this coin
    private void LateUpdate()
    {
        if (player == null)
        {
            return;
        }
        // The player at max can get to 32f away 
        // So we want to make sure we are 50f away to draw the non-hit coins

        float dist = transform.position.z - player.transform.position.z;

        // 2 scenarios im considering : the coin is behind/ front of the player.

        if (-dist > 50f)
        {
            // the coin is behind us & far away
            Destroy(gameObject);
        }
        else if (dist > 32f)
        {
            Vector2 roadTransform = mainGame.GetRoadTransform(transform.position.z, coinSize);
            transform.rotation = Quaternion.Euler(roadTransform.x,
                transform.eulerAngles.y, transform.eulerAngles.z);
            transform.position = new Vector3(transform.position.x, roadTransform.y + 0.025f, transform.position.z);
        }
        else
        {
            // flat
            transform.position = new Vector3(transform.position.x, 0,
                transform.position.z);
            transform.rotation = Quaternion.identity;
        }   

    }
}
