/*
 * Converts a RectTransform to a screen Rect with a top-left origin: it scales the size by
 * lossyScale, flips y against Screen.height, then shifts by the pivot.
 */
using UnityEngine;

public class ScreenUtils
{
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        rect.x -= (transform.pivot.x * size.x);
        rect.y -= ((1.0f - transform.pivot.y) * size.y);

        return rect;
    }
}
