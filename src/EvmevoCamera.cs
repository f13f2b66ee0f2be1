/*
 * Picks the camera that Evmevo works with and turns world positions into screen pixels for it.
 * ActiveCamera takes the manual camera if one is set. Otherwise it takes the first camera in
 * Camera.allCameras that is not tagged "EditorOnly", and it picks again on every access.
 * UpdateViewCorners fills two shared static arrays in place, so it must run before
 * GetDisplayCorners or GetViewportRectCorners are read, and those getters hand out the same array
 * instances each time. The projection helpers return Vector3.zero when no camera is found.
 */
using UnityEngine;

namespace evmevo
{
    /// <summary>
    /// Utility class handling Camera functionality, including support for custom Cameras.
    /// <para />
    /// - If no Camera has been provided, the class will search for any active Camera in the scene instead.
    /// </summary>
    public static class EvmevoCamera
    {
        /// <summary>
        /// Share of the rendering width and height kept under VR calculations; the cut area is
        /// split evenly on both sides.
        /// </summary>
        private const float _vrMultiplierX = 0.8f;
        private const float _vrMultiplierY = 0.5f;

        static Camera _manualCamera = null;
        /// <summary>
        /// Corners run top-left, top-right, bottom-right, bottom-left in pixels with the origin at
        /// the bottom-left, the same order as _displayCorners.
        /// </summary>
        static Vector2[] _rectCorners = new Vector2[4];
        static Vector2[] _displayCorners = new Vector2[4];

        /// <summary>
        /// Returns the active camera being used for Evmevo, whether this be the result of a manual assignment to EvmevoCore, 
        /// or just the camera automatically being used by the scene as the main Camera display.
        /// </summary>
        public static Camera ActiveCamera
        {
            get
            {
                Camera cam = _manualCamera;

                if (cam == null)
                {
                    // The first eligible camera wins, so the order of Camera.allCameras decides
                    // the result when several cameras are active.
                    foreach (var c in Camera.allCameras)
                    {
                        if (c.CompareTag("EditorOnly")) continue;
                        
                        cam = c;
                        break;
                    }
                }

                return cam;
            }
        }

        /// <summary>
        /// Sets a manual camera in order to allow multiple Cameras within a scene for Evmevo calculations.
        /// <para>
        /// - Evmevo Raycasts will use the latest manual camera assigned.
        /// </para>
        /// </summary>
        public static void SetManualCamera(Camera cam)
        {
            // Null is rejected here, so ResetManualCamera is the only way to clear the manual
            // camera.
            if(cam != null)
            {
                _manualCamera = cam;
            }
            else
            {
                EvmevoDebug.LogWarning("Cannot set a null reference as the manual camera. Make sure to provide a valid Camera object.");
            }
        }


        /// <summary>
        /// Sets the default display camera for the purposes of Evmevo calculations, severing the link to any provided manual camera.
        /// <para>
        /// - This enables users to once again use the default camera in the scene as the destination camera for Evmevo.
        /// </para>
        /// </summary>
        public static void ResetManualCamera()
        {
            _manualCamera = null;
        }

        /// <summary>
        /// Updates the current camera corners, based on the rendering dimensions.
        /// <para />
        /// - This can vary, depending on whether VR display is enabled or not.
        /// </summary>
        internal static void UpdateViewCorners()
        {
            Camera cam = ActiveCamera;
            if(cam != null)
            {
                // With one display, or a targetDisplay that is not connected, index 0 is used;
                // else targetDisplay indexes Display.displays directly.
                int camIndex = Display.displays.Length > 1 && cam.targetDisplay < Display.displays.Length ? cam.targetDisplay : 0;
                Display display = Display.displays[camIndex];

                Vector2 resolution = new Vector2(display.renderingWidth, display.renderingHeight);
                Vector2 multiplier = EvmevoCore.IsUsingVRCalculations ? new Vector2(_vrMultiplierX, _vrMultiplierY) : Vector2.one;
                // Example at 1920x1080 in VR: the kept size is 1536x540 and the offset is (192,
                // 270), so the display corners span x 192 to 1728 and y 270 to 810.
                Vector2 offset = (resolution - resolution * multiplier) / 2.0f;

                _displayCorners[0] = offset + new Vector2(0.0f, resolution.y * multiplier.y);
                _displayCorners[1] = offset + resolution * multiplier;
                _displayCorners[2] = offset + new Vector2(resolution.x * multiplier.x, 0.0f);
                _displayCorners[3] = offset;

                // cam.rect is normalized, so each edge is scaled by the resolution and then
                // clamped to the display corners; in the VR example a full rect (0,0,1,1) shrinks
                // to the same 192..1728 by 270..810 box.
                Rect camRect = cam.rect;
                _rectCorners[0] = new Vector2(Mathf.Clamp(camRect.x * resolution.x, _displayCorners[3].x, _displayCorners[1].x), Mathf.Clamp((camRect.y + camRect.height) * resolution.y, _displayCorners[3].y, _displayCorners[1].y));
                _rectCorners[1] = new Vector2(Mathf.Clamp((camRect.x + camRect.width) * resolution.x, _displayCorners[3].x, _displayCorners[1].x), Mathf.Clamp((camRect.y + camRect.height) * resolution.y, _displayCorners[3].y, _displayCorners[1].y));
                _rectCorners[2] = new Vector2(Mathf.Clamp((camRect.x + camRect.width) * resolution.x, _displayCorners[3].x, _displayCorners[1].x), Mathf.Clamp(camRect.y * resolution.y, _displayCorners[3].y, _displayCorners[1].y));
                _rectCorners[3] = new Vector2(Mathf.Clamp(camRect.x * resolution.x, _displayCorners[3].x, _displayCorners[1].x), Mathf.Clamp(camRect.y * resolution.y, _displayCorners[3].y, _displayCorners[1].y));
            }
        }

        internal static Vector2[] GetDisplayCorners()
        {
            return _displayCorners;
        }

        internal static Vector2[] GetViewportRectCorners()
        {
            return _rectCorners;
        }

        internal static Vector3 WorldToDisplay(Vector3 position)
        {
	        Vector3 position_2D = Vector3.zero;

	        Camera cam = ActiveCamera;
            if(cam != null)
            {
		        position_2D = cam.WorldToScreenPoint(position);
	        }

	        return(position_2D);
        }

        internal static Vector3 WorldToViewportRect(Vector3 position)
        {
	        Vector3 position_2D = Vector3.zero;

	        Camera cam = ActiveCamera;
            if(cam != null)
            {
                // pixelRect is in screen pixels, so the clamp keeps x and y inside this camera's
                // own area while z is left as it is.
                Rect camRect = cam.pixelRect;
                Vector3 worldPos = cam.WorldToScreenPoint(position);

                worldPos.x = Mathf.Clamp(worldPos.x, camRect.xMin, camRect.xMax);
                worldPos.y = Mathf.Clamp(worldPos.y, camRect.yMin, camRect.yMax);

		        position_2D = worldPos;
	        }

	        return(position_2D);
        }

        internal static bool IsObjectInFrontOfCamera(Vector3 position)
        {
	        Vector3 position_2D = WorldToDisplay(position);

	        // WorldToScreenPoint puts the distance along the camera's forward axis in z, so a
	        // positive value means in front; with no camera z is 0 and the result is false.
	        bool isObjectAlignedWithCamera = position_2D.z > 0.0f;

	        return(isObjectAlignedWithCamera);
        }
    }
}
