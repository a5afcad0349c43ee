using UnityEngine;

/// <summary>
/// HUD arrow that points at targetTransform as seen from the main camera. The arrow's graphic
/// points up at rotation zero.
/// </summary>
public class Arrow2D : MonoBehaviour
{
    public Transform targetTransform;

    private void Update()
    {
        if (targetTransform == null || Camera.main == null)
        {
            return;
        }

        var screenPoint = Camera.main.WorldToScreenPoint(targetTransform.position);
        var direction = new Vector2(screenPoint.x - Screen.width * 0.5f, screenPoint.y - Screen.height * 0.5f);

        // A point behind the camera projects mirrored through the screen centre.
        if (screenPoint.z < 0)
        {
            direction = -direction;
        }

        transform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90);
    }
}
