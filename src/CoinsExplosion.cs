using UnityEngine;

/*
 * Script that is attached to the exploadingCoins gameObject. Has control over the
 * exploading coins, like enabling physics for them,..
 * 
 * To trigger the explosion, simply call `TriggerCoins()` when the player crashes 
 * into a car.
 */
public class CoinsExplosion : MonoBehaviour
{
    public GameObject coins;
    public GetCoinsController controller;

    // Use this for initialization
    void Start()
    {
        EnablePhysics(false);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void TriggerCoins()
    {
        EnablePhysics(true);
        controller.ShowMoney();
    }

    public void EnablePhysics(bool enabled)
    {
        Constants.ApplyToTree(coins, delegate (GameObject gameObject)
        {
            Rigidbody rB = gameObject.GetComponent<Rigidbody>();
            if (rB != null)
            {
                rB.isKinematic = !enabled;
                if (enabled)
                {
                    // this creates a good randomized effect for the coins flying.
                    float zVelocity = Random.Range(1f, 15f);
                    float xVelocity = Random.Range(-3f, 3f);
                    rB.AddForce(new Vector3(xVelocity, 0, zVelocity));
                }
            }
        });
    }

}
