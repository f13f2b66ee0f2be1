/*
 * Keeps two static registries of RectTransforms and answers whether a screen point falls inside
 * any registered rect. The public AddRect and RemoveRect fill one registry, and the internal
 * AddEvmevoRect and RemoveEvmevoRect fill the other. Both add paths go through CanAddRectToList,
 * which refuses null and duplicates with a warning. IsPointBlocked scans the internal list before
 * the custom one and records the first hit in a list supplied by the caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    public static class CanvasObstructionManager
    {
        static List<RectTransform> _evmevoRectList = new List<RectTransform>();
        static List<RectTransform> _customRectList = new List<RectTransform>();

        #region Public API
        
        /// <summary>
        /// Duplicates are checked per list, so the same rect may sit in both the custom and the
        /// internal registry.
        /// </summary>
        public static void AddRect(RectTransform rectTransform)
        {
            bool valid = CanAddRectToList(rectTransform, _customRectList);
            if (valid) _customRectList.Add(rectTransform);
        }

        public static void RemoveRect(RectTransform rectTransform)
        {
            bool exists = _customRectList.Contains(rectTransform);
            if (exists) _customRectList.Remove(rectTransform);
        }
        #endregion

        #region Package API

        /// <summary>
        /// Returns a new list holding only the custom rects, so callers can change it without
        /// touching the registry.
        /// </summary>
        public static List<RectTransform> GetCopyOfRectList()
        {
            var copy = new List<RectTransform>();
            copy.AddRange(_customRectList);
            return copy;
        }

        internal static void AddEvmevoRect(RectTransform rectTransform)
        {
            bool valid = CanAddRectToList(rectTransform, _evmevoRectList);
            if (valid) _evmevoRectList.Add(rectTransform);
        }

        internal static void RemoveEvmevoRect(RectTransform rectTransform)
        {
            bool exists = _evmevoRectList.Contains(rectTransform);
            if (exists) _evmevoRectList.Remove(rectTransform);
        }

        internal static bool IsPointBlocked(Vector2 screenPosition, List<GameObject> interfiring)
        {
            bool blocked = false;

            // Get list of all rect transforms registered by evmevo or the user
            var rectsToVerify = new List<RectTransform>();
            rectsToVerify.AddRange(_evmevoRectList);
            rectsToVerify.AddRange(_customRectList);

            // Check if point is inside this rect transform
            foreach (RectTransform rt in rectsToVerify)
            {
                // Destroyed rects compare equal to null in Unity, and they are skipped along with
                // inactive ones, but both stay registered.
                if (rt != null && rt.gameObject.activeInHierarchy)
                {
                    Bounds bounds = GetRectBounds(rt);
                    // The Vector2 widens to a Vector3 with z 0, so the point must also lie within
                    // the bounds' z range.
                    if (bounds.Contains(screenPosition))
                    {
                        if (!interfiring.Contains(rt.gameObject)) 
                            interfiring.Add(rt.gameObject);

                        blocked = true;
                        // Stops at the first hit, so each call appends at most one GameObject.
                        break;
                    }
                }
            }
            
            return blocked;
        }
        #endregion

        #region Private methods

        private static Bounds GetRectBounds(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            // Starting from a zero-size box at the first corner and encapsulating the other three
            // gives the axis-aligned box around the rect; for a rotated rect that box covers more
            // than the rect itself.
            var rectTransformBounds = new Bounds(corners[0], Vector3.zero);
            for (int i = 1; i < 4; i++) rectTransformBounds.Encapsulate(corners[i]);
            return rectTransformBounds;
        }

        private static bool CanAddRectToList(RectTransform rectTransform, List<RectTransform> targetRectTransformList)
        {
            bool valid = false;
            if (rectTransform == null)
            {
                EvmevoDebug.LogWarning("A null reference cannot be added to CanvasObstructionManager.");
            }
            else if (targetRectTransformList.Contains(rectTransform))
            {
                string format = "RectTransform \"{0}\" already exists in CanvasObstructionManager!";
                string msg = string.Format(format, rectTransform.gameObject.name);
                EvmevoDebug.LogWarning(msg);
            }
            else
            {
                valid = true;
            }
            return valid;
        }
        #endregion
    }
}
