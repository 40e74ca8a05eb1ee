/*
 * Alternates the attached Image between sprite1 and sprite2 every period seconds while flashing is
 * set, otherwise holding sprite1; Update relies on the Image cached in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlashButtonScript : MonoBehaviour
{
    public Sprite sprite1, sprite2;
    /// <summary>
    /// Last sprite assigned, so image.sprite is written only on a change.
    /// </summary>
    private Sprite current;
    private Image image;
    public float period = 0.5f;
    public bool flashing = true;

    void Start()
    {
        current = sprite1;
        image = this.GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!flashing){
            if (current != sprite1){
                current = sprite1;
                image.sprite = current;
            }
        }else{
            // With period 0.5, time 1.2 gives t = 2, an even slot showing sprite1.
            int t = (int)(Time.time / period);
            if (t % 2 == 0){
                if (current != sprite1){
                    current = sprite1;
                    image.sprite = current;
                }
            }else{
                if (current != sprite2){
                    current = sprite2;
                    image.sprite = current;
                }
            }

        }
        
    }
}
