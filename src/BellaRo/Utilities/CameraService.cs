/*
 * Static helpers that turn a camera's pixel rectangle into world-space corners, then test or draw
 * against that rectangle. GetCameraBoundary is the zero-offset case of
 * GetCameraBoundaryWithPixelOffset. IsInCamera passes the resulting corners to IsInViewArea, and
 * DrawGizmosCameraBoundary outlines a pair of corners on the z = 0 plane.
 */
using UnityEngine;

namespace BellaRo.Utilities
{
    public class CameraService
    {
        /// <summary>
        /// Holds no state, and every other member is static.
        /// </summary>
        public CameraService() { }
        
        public static void GetCameraBoundary(Camera camera, float distanceFromCamera, out Vector3 bottomLeft, out Vector3 topRight) {
            GetCameraBoundaryWithPixelOffset(camera, distanceFromCamera, 0.0f, 0.0f, 0.0f, 0.0f, 
                out bottomLeft, out topRight);
        }

        public static void GetCameraBoundaryWithPixelOffset(Camera camera, float distanceFromCamera, float offsetTop, float offsetBottom, 
            float offsetLeft, float offsetRight, out Vector3 bottomLeft, out Vector3 topRight) 
        {
            // Screen coordinates start at the bottom-left pixel, so each offset moves its edge
            // inward. With pixelWidth 800 and offsetRight 20, the right edge is taken at screen x
            // 780. The z value is the distance in front of the camera at which the corners are
            // placed.
            bottomLeft = camera.ScreenToWorldPoint(new Vector3(offsetLeft, offsetBottom, distanceFromCamera));
            topRight = camera.ScreenToWorldPoint(new Vector3(camera.pixelWidth - offsetRight, camera.pixelHeight - offsetTop, distanceFromCamera));
        }

        public static bool IsInCamera(Camera camera, Transform t)
        {
            Vector3 bottomLeft = Vector3.zero;
            Vector3 topRight = Vector3.zero;
            
            // For an unrotated camera looking along +z, this distance puts the corners on the
            // world z = 0 plane.
            CameraService.GetCameraBoundary(camera, -camera.transform.position.z, out bottomLeft, out topRight);
            return IsInViewArea(bottomLeft, topRight, t);
        }

        public static bool IsInViewArea(Vector3 bottomLeft, Vector3 topRight, Transform t) {
            Vector3 position = t.position;
            // Only x and y are tested, with the edges included. The transform's z is ignored.
            return position.x >= bottomLeft.x && position.x <= topRight.x && position.y >= bottomLeft.y && position.y <= topRight.y;
        }


        /// <summary>
        /// Uses Gizmos, so it draws only when called during gizmo drawing such as OnDrawGizmos. The
        /// four lines are flattened to z = 0 whatever the corners' z is.
        /// </summary>
        public static void DrawGizmosCameraBoundary(Vector3 bottomLeft, Vector3 topRight) {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(new Vector3(bottomLeft.x, bottomLeft.y, 0.0f), new Vector3(bottomLeft.x, topRight.y, 0.0f));
            Gizmos.DrawLine(new Vector3(bottomLeft.x, bottomLeft.y, 0.0f), new Vector3(topRight.x, bottomLeft.y, 0.0f));
            Gizmos.DrawLine(new Vector3(topRight.x, topRight.y, 0.0f), new Vector3(bottomLeft.x, topRight.y, 0.0f));
            Gizmos.DrawLine(new Vector3(topRight.x, topRight.y, 0.0f), new Vector3(topRight.x, bottomLeft.y, 0.0f));
        }
    }

}
