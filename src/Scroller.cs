/*
 * Keeps a float position within [min, max] and applies it as an offset from the object's starting
 * z, with count stops spaced evenly between the bounds. A drag moves the position directly. A
 * release, Scroll or JumpTo sets a target stop, and Update glides toward it at a fixed speed,
 * calling highlightAction when it lands. moveAction hears every position change. A short touch tap
 * raycasts on SELECT_LAYER and passes the hit object's name to selectAction. Stops are recomputed
 * from the current bounds and count on every call.
 */
using System;
using UnityEngine;

// Scrolls its object along z between two bounds with evenly spaced stops; touches and the mouse drag it.
public class Scroller : MonoBehaviour
{
    private const float GLIDE_SPEED = 8.0f;
    private const float DRAG_SPEED = 0.01f;
    private const float TAP_DISTANCE = 20.0f;
    public const int SELECT_LAYER = 13;

    public Action<string> selectAction;
    public Action<int> highlightAction;
    public Action<float> moveAction;

    private float min;
    private float max;
    private int count = 1;

    private float position;
    private float startZ;

    private bool gliding;
    private int targetIndex;

    private bool dragging;
    private float dragDistance;
    private float lastMouseX;

    void Awake()
    {
        // Taken in Awake so that position 0 matches the object's scene z.
        startZ = transform.position.z;
    }

    public void SetBounds(float min, float max)
    {
        this.min = min;
        this.max = max;
    }

    public void SetCount(int count)
    {
        this.count = count;
    }

    public void JumpTo(int index)
    {
        gliding = false;
        targetIndex = ClampIndex(index);
        SetPosition(StopPosition(targetIndex));
        Settle();
    }

    public void Scroll(int direction)
    {
        // While a glide is running, Scroll counts from its target, so quick calls add up: two
        // Scroll(1) calls from stop 2 end at stop 4.
        int from = gliding ? targetIndex : NearestIndex();
        GlideTo(from + direction);
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                // The delta from the Began frame itself is not applied.
                StartDrag();
            }
            else if (dragging)
            {
                Drag(touch.deltaPosition.x);
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    dragging = false;
                    // Only an Ended touch whose total horizontal travel stays under 20 pixels is a
                    // tap; a Canceled touch never selects.
                    if (touch.phase == TouchPhase.Ended && dragDistance < TAP_DISTANCE)
                    {
                        Tap(touch.position);
                    }
                    GlideTo(NearestIndex());
                }
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            StartDrag();
            // The mouse gives no delta, so x is recorded here and differenced on each later frame.
            lastMouseX = Input.mousePosition.x;
        }
        else if (dragging)
        {
            if (Input.GetMouseButton(0))
            {
                float mouseX = Input.mousePosition.x;
                Drag(mouseX - lastMouseX);
                lastMouseX = mouseX;
            }
            else
            {
                // A mouse click selects through CarChooserController, so a release only settles.
                dragging = false;
                GlideTo(NearestIndex());
            }
        }

        if (gliding)
        {
            float target = StopPosition(targetIndex);
            float step = GLIDE_SPEED * Time.deltaTime;
            // Snapping once within one step stops overshoot; at 60 fps a step is about 8 / 60 =
            // 0.13.
            if (Mathf.Abs(target - position) <= step)
            {
                gliding = false;
                SetPosition(target);
                Settle();
            }
            else
            {
                SetPosition(position + (target > position ? step : -step));
            }
        }
    }

    private void StartDrag()
    {
        dragging = true;
        gliding = false;
        dragDistance = 0;
    }

    private void Drag(float deltaX)
    {
        dragDistance += Mathf.Abs(deltaX);
        if (deltaX != 0)
        {
            // Dragging right lowers the position. 100 pixels move one unit, clamped to the bounds.
            SetPosition(Mathf.Clamp(position - deltaX * DRAG_SPEED, min, max));
        }
    }

    private void Tap(Vector2 screenPoint)
    {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0));
        // The ray is limited to 100 units and to layer 13 only.
        if (Physics.Raycast(ray, out hit, 100f, 1 << SELECT_LAYER))
        {
            if (selectAction != null)
            {
                selectAction(hit.collider.gameObject.name);
            }
        }
    }

    private void GlideTo(int index)
    {
        targetIndex = ClampIndex(index);
        gliding = true;
    }

    private void Settle()
    {
        if (highlightAction != null)
        {
            highlightAction(targetIndex);
        }
    }

    private void SetPosition(float newPosition)
    {
        position = newPosition;
        Vector3 p = transform.position;
        transform.position = new Vector3(p.x, p.y, startZ + position);
        if (moveAction != null)
        {
            moveAction(position);
        }
    }

    private float Spacing()
    {
        // With count 1 or less, the spacing is 0 and every stop is at min.
        return count > 1 ? (max - min) / (count - 1) : 0;
    }

    private float StopPosition(int index)
    {
        return min + index * Spacing();
    }

    private int NearestIndex()
    {
        float spacing = Spacing();
        if (spacing <= 0)
        {
            return 0;
        }
        // Adding 0.5 before flooring rounds to the nearest stop. With min 0, max 4 and count 5,
        // the spacing is 1, and position 2.6 gives floor(3.1) = 3.
        return ClampIndex(Mathf.FloorToInt((position - min) / spacing + 0.5f));
    }

    private int ClampIndex(int index)
    {
        // If count is 0, Min gives -1 and Max raises it to 0.
        return Mathf.Max(0, Mathf.Min(index, count - 1));
    }
}
