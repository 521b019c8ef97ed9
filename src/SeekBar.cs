/*
 * Turns left-mouse input on this UI element into seek percentages, checked each frame while
 * Seekable is true. A press inside the element's screen rectangle sets a flag; while the button
 * stays held, OnDragged gets the pointer's clamped 0–100 percent, and on release OnSeeked gets the
 * final percent before the flag clears.
 */
using UnityEngine;

public class SeekBar : MonoBehaviour
{
    // callback while user performs dragging actions
    public delegate void DragAction (float percent);
    public event DragAction OnDragged;
    // callback when user complete seeking
    public delegate void SeekAction (float percent);
    public event SeekAction OnSeeked;
    // mouse down flag
    private bool mouseDown = false;

    public bool Seekable = true;

    void Start ()
    {
        
    }

    public bool BeingSeeked {
        get {
            return mouseDown;
        }
    }

    void Update ()
    {
        if (Seekable) {
            // You can explicitly check if the user clicked inside the seekbar or not.
            if (Input.GetMouseButtonDown (0)) {
                Rect screenRect = ScreenUtils.RectTransformToScreenSpace (GetComponent<RectTransform> ());
                // Widens the hit area by half its height above and below, doubling the clickable
                // band.
                screenRect.yMin -= screenRect.height / 2;
                screenRect.yMax += screenRect.height / 2;
                // Mouse y is flipped to count from the screen top before the containment test.
                if (screenRect.Contains (new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y))) {
                    mouseDown = true;
                }
            }

            if (mouseDown && Input.GetMouseButton (0)) {
                Rect screenRect = ScreenUtils.RectTransformToScreenSpace (GetComponent<RectTransform> ());

                if (OnDragged != null) {
                    // Example: xMin 100, xMax 300 and pointer x 250 give 150*100/200 = 75;
                    // positions past either end clamp to 0 or 100.
                    float tmpPercent = ((Input.mousePosition.x - screenRect.xMin) * 100) / (screenRect.xMax - screenRect.xMin);
                    OnDragged (Mathf.Clamp(tmpPercent, 0, 100));
                }
            }

            if (Input.GetMouseButtonUp (0)) {
                if (BeingSeeked) {
                    Rect screenRect = ScreenUtils.RectTransformToScreenSpace (GetComponent<RectTransform> ());

                    if (OnSeeked != null) {
                        float seekedPercent = ((Input.mousePosition.x - screenRect.xMin) * 100) / (screenRect.xMax - screenRect.xMin);
                        OnSeeked (Mathf.Clamp (seekedPercent, 0, 100));
                    }
            
                }
                mouseDown = false;
            }

        }
    }
}
