// Stand-in for Unity's Camera, Canvas and RectTransformUtility: one orthographic mapping between world and screen.
namespace UnityEngine
{
    /// <summary>
    /// Orthographic: screen = (world - camera position) * (Screen.height / (2 * orthographicSize))
    /// + (Screen.width / 2, Screen.height / 2); z is kept. The default size 6.4 shows 1280 screen
    /// pixels as 12.8 world units (100 pixels a unit).
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 6.4f;

        private float PixelsPerUnit { get { return Screen.height / (2f * orthographicSize); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = PixelsPerUnit;
            return new Vector3((position.x - c.x) * k + Screen.width / 2f, (position.y - c.y) * k + Screen.height / 2f, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 c = transform.position;
            float k = PixelsPerUnit;
            return new Vector3((position.x - Screen.width / 2f) / k + c.x, (position.y - Screen.height / 2f) / k + c.y, position.z);
        }
    }

    public class Canvas : Behaviour
    {
        /// <summary>Null for a screen space overlay canvas.</summary>
        public Camera worldCamera;
    }

    /// <summary>A null camera is the overlay mapping: world = screen.</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>The screen point on the rect's plane (its z).</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 p = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);
            worldPoint = new Vector3(p.x, p.y, rect.position.z);
            return true;
        }

        /// <summary>The screen point in the rect's local space (relative to its position, divided by its scale).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 world;
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
