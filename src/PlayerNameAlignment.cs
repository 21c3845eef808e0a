/*
 * Each frame, places this UI element 32 units above where its grandparent projects on screen, with
 * the screen coordinates scaled by screen width.
 */
using UnityEngine;

public class PlayerNameAlignment : MonoBehaviour
{
    private Transform topParent;
    private RectTransform rect;

    private void Start()
    {
        topParent = transform.parent.parent;
        rect = GetComponent<RectTransform>();
    }

    private void Update()
    {
        // Equals Screen.width / 1280, so at 1920 pixels wide f is 1.5.
        float f = 0.00078125f * Screen.width;

        if (Camera.main)
        {
            rect.anchoredPosition = new Vector2((Camera.main.WorldToScreenPoint(topParent.position) / f).x, (Camera.main.WorldToScreenPoint(topParent.position) / f).y + 32f);
        }
    }
}
