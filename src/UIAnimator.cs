/*
 * Stores a panel's anchored position, can push the panel down to minus its own height, and later
 * slides it back over one second in a coroutine run on a host MonoBehaviour. RecordStartPosition
 * must come first, because SlideIn moves only y, toward the stored position.
 */
using System;
using System.Collections;
using UnityEngine;

// Slides a UI panel between its recorded position and a spot below the screen.
public class UIAnimator
{
    private Vector2 startPosition;

    public void RecordStartPosition(GameObject panel, bool moveOffScreen)
    {
        RectTransform rectTransform = panel.GetComponent<RectTransform>();
        startPosition = rectTransform.anchoredPosition;
        if (moveOffScreen)
        {
            rectTransform.anchoredPosition = new Vector2(startPosition.x, -rectTransform.rect.size.y);
        }
    }

    public void SlideIn(MonoBehaviour host, GameObject panel)
    {
        host.StartCoroutine(SlideTo(panel, startPosition));
    }

    private IEnumerator SlideTo(GameObject panel, Vector2 position)
    {
        yield return new WaitForEndOfFrame();

        RectTransform rectTransform = panel.GetComponent<RectTransform>();
        float startY = rectTransform.anchoredPosition.y;

        float totalTime = 0f;
        while (totalTime < 1.0f)
        {
            // Unscaled time keeps the slide going while timeScale is zero, and the clamp makes the
            // last step land exactly on the target.
            totalTime = Math.Min(1.0f, totalTime + Time.unscaledDeltaTime);
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x,
                Mathf.Lerp(startY, position.y, totalTime));
            yield return null;
        }
    }
}
