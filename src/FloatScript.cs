/*
 * Idle until Adjust supplies an amplitude and a base height. After that, each frame it sets local
 * y from a sine of game time and leaves x and z as they are.
 */
using UnityEngine;

// Bobs its object up and down around a base local y.
public class FloatScript : MonoBehaviour
{
    private const float FLOAT_SPEED = 3.0f;

    private float amount;
    private float baseY;
    private bool adjusted;

    public void Adjust(float amount, float baseY)
    {
        this.amount = amount;
        this.baseY = baseY;
        adjusted = true;
    }

    void Update()
    {
        if (!adjusted)
        {
            return;
        }
        Vector3 p = transform.localPosition;
        // y swings between baseY - amount and baseY + amount with a period of 2π/3 seconds;
        // Time.time is game time, so the bob freezes at timeScale 0.
        transform.localPosition = new Vector3(p.x, baseY + amount * Mathf.Sin(Time.time * FLOAT_SPEED), p.z);
    }
}
