using UnityEngine;

/// <summary>
/// Sits on the scene camera and keeps its view inside the movable area: the view is clamped to the
/// area where it fits, and centred on the area where it does not.
/// </summary>
public class CameraControllerBehaviour : MonoBehaviour
{
    private Camera cam;
    private Vector3 startPosition;
    private float minX, minY, maxX, maxY;
    private bool hasArea;

    void Awake()
    {
        cam = GetComponent<Camera>();
    }

    void Start()
    {
        startPosition = transform.position;
    }

    public void SetMovableArea(float minX, float minY, float maxX, float maxY)
    {
        this.minX = minX;
        this.minY = minY;
        this.maxX = maxX;
        this.maxY = maxY;
        hasArea = true;
    }

    /// <summary>
    /// Puts the camera back where the scene placed it.
    /// </summary>
    public void ResetPosition()
    {
        transform.position = startPosition;
    }

    public void SetPosition(Vector3 pos)
    {
        transform.position = Clamp(pos);
    }

    public void FollowMan(Vector3 manPos)
    {
        transform.position = Clamp(manPos);
    }

    /// <summary>
    /// Takes x and y from the target, keeps the camera's own z.
    /// </summary>
    private Vector3 Clamp(Vector3 target)
    {
        float x = target.x, y = target.y;
        if (hasArea)
        {
            float halfHeight = cam.orthographicSize;
            float halfWidth = halfHeight * Screen.width / Screen.height;
            x = Fit(x, minX, maxX, halfWidth);
            y = Fit(y, minY, maxY, halfHeight);
        }
        return new Vector3(x, y, transform.position.z);
    }

    private static float Fit(float value, float min, float max, float half)
    {
        if (max - min <= half * 2) return (min + max) / 2;
        return Mathf.Min(Mathf.Max(value, min + half), max - half);
    }
}
