/*
 * Camera of the map editor: dragging with the middle mouse button pans it, and GoTo places it at a
 * point plus offset.
 */
using UnityEngine;

namespace MapEditor
{
    public class EditorCamera : MonoBehaviour
    {
        public Vector2 offset; // Position of the camera relative to the point it looks at

        private Camera cam;
        private Vector3 dragOrigin;

        private void Awake()
        {
            cam = GetComponent<Camera>();
        }

        private void Update()
        {
            if(Input.GetMouseButtonDown(2))
            {
                dragOrigin = cam.ScreenToWorldPoint(Input.mousePosition);
            }
            else if(Input.GetMouseButton(2))
            {
                // Moving by the gap between the press point and the cursor's current world point
                // keeps that point under the cursor while dragging.
                Vector3 difference = dragOrigin - cam.ScreenToWorldPoint(Input.mousePosition);
                // Z is kept so the camera stays at its depth.
                transform.position = new Vector3(transform.position.x + difference.x, transform.position.y + difference.y, transform.position.z);
            }
        }

        // Looks at the position
        public void GoTo(Vector2 position)
        {
            transform.position = new Vector3(position.x + offset.x, position.y + offset.y, transform.position.z);
        }
    }
}
