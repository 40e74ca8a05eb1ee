/*
 * Shows and hides the attached Renderer in alternating period-long slots, visible in even slots
 * unless parity inverts that.
 */
using UnityEngine;

public class FlashingLight : MonoBehaviour
{
    new Renderer renderer;
    public float period = 0.5f;
    public bool parity = false;

    void Start(){
        renderer = this.GetComponent<Renderer>();
    }

    void Update()
    {
        float t = Time.time / period;
        bool visible = (Mathf.FloorToInt(t) % 2 == 0) ^ parity;
        if (visible) renderer.enabled = true;
        else renderer.enabled = false;
        
    }
}
