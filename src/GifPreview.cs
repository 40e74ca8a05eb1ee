/*
 * Loops a recorded crash clip in a panel once the game is over. OnGUI checks MainGame and GifMaker
 * on each GUI pass; when the clip is ready and recording has stopped, it lines the panel up
 * horizontally with another object and starts one CrashPreview coroutine, which swaps the
 * RawImage's texture every 0.1 seconds. StopPreviewAndHideUI ends the loop and clears
 * shouldShowPreviewWhenDone, so OnGUI never starts it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GifPreview : MonoBehaviour
{
    public RawImage previewRawImage;
    public GameObject parentPanel;
    public MainGame mainGame;
    public GameObject matchInsetOfObject;

    private int frame = 0;
    private bool showPreview = true;

    public Coroutine previewCoroutine;

    private bool needToApply = true;

    private bool shouldShowPreviewWhenDone = true;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
    void OnGUI()
    {   
        // OnGUI can run several times per frame, so the previewCoroutine null check keeps the
        // preview to a single coroutine.
        if (mainGame.gameOver && shouldShowPreviewWhenDone && GifMaker.IsPreviewReady && !GifMaker.IsRecording && previewCoroutine == null)
        {
            RectTransform myOtherRectTransform = matchInsetOfObject.GetComponent<RectTransform>();
            RectTransform myRectTransform = parentPanel.GetComponent<RectTransform>();
            myRectTransform.position = new Vector3(myOtherRectTransform.position.x,
                                    myRectTransform.position.y, myRectTransform.position.z);
            previewCoroutine = StartCoroutine(CrashPreview());
        }
    }

    private IEnumerator CrashPreview()
    {
        while (showPreview)
        {
            List<RenderTexture> textures = GifMaker.GetScaledRenderTextures();

            RenderTexture textureToDraw = textures[frame];

            if (needToApply)
            {
            }

            previewRawImage.texture = textureToDraw;

            // Wraps the index so the clip repeats: with 5 frames, frame 4 becomes (4 + 1) % 5 = 0,
            // and reaching 0 marks one full pass as done.
            frame = (frame + 1) % textures.Count;

            if (frame == 0)
            {
                needToApply = false;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    public void StopPreviewAndHideUI()
    {
        if (previewCoroutine != null)
        {
            StopCoroutine(previewCoroutine);
        }
        shouldShowPreviewWhenDone = false;
        RectTransform rectTransform = parentPanel.GetComponent<RectTransform>();
        // An inset of -500 with a size of 0 places the panel 500 units beyond its parent's left
        // edge, out of view.
        rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, -500, 0);
    }
}
