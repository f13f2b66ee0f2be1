/*
 * Answers whether the nearest physics hit under a screen point belongs to a given object or one of
 * its ancestors, using Unity 3D and 2D raycasts by default. SetUnityPhysics installs the built-in
 * check and empty begin/end hooks only while no check delegate exists, and SetCustomRaycasting
 * replaces the check with a caller's delegate. The trigger mode chosen at setup is kept in a
 * static field and used by every 3D raycast, and hits are gathered into shared static buffers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace evmevo
{
    public static class EvmevoPhysicsUtility
    {
        public static bool IsUsingCustomPhysics { get; private set; }

        /// <summary>
        /// Ignore makes 3D raycasts skip trigger colliders and Collide makes them count; assigned
        /// from the raycastTriggerIgnore setting.
        /// </summary>
        private static QueryTriggerInteraction queryTrigger;

        // Defines necessary raycast callback dependency
        public static bool DebugRaycast = true;
        /// <summary>
        /// The built-in implementation returns true when the nearest hit at screen point sv is
        /// gameObject or an ancestor of it, writes that hit point to closestP (zero when nothing is
        /// hit), and adds a non-matching nearest hit object to interferingColliders.
        /// </summary>
        public delegate bool CheckRaycastDelegate(GameObject gameObject,
            LayerMask _raycastLayerMask,
            List<GameObject> interferingColliders,
            Camera camera,
            Vector2 sv,
            out Vector3 closestP);

        public static CheckRaycastDelegate CheckRaycast = null;
        public delegate void BeginRaycastDelegate(GameObject gameObject);
        public static BeginRaycastDelegate BeginRaycast = null;
        public delegate void EndRaycastDelegate(GameObject gameObject);
        public static EndRaycastDelegate EndRaycast = null;

        /// <summary>
        /// Both buffers are reused by every check; the NonAlloc queries fill at most 16 entries
        /// each, so any further hits along the ray are not considered.
        /// </summary>
        private static RaycastHit[] raycastHits = new RaycastHit[16];
        private static RaycastHit2D[] raycastHits2D = new RaycastHit2D[16];
        public static void SetUnityPhysics(bool raycastTriggerIgnore)
        {
            // A delegate already installed through SetCustomRaycasting makes CheckRaycast
            // non-null, so the Unity handlers are not added over it.
            if (CheckRaycast == null)
            {
                try
                {
                    // For example, raycastTriggerIgnore true gives Ignore, so trigger colliders in
                    // front of the object do not block the ray.
                    QueryTriggerInteraction q = (raycastTriggerIgnore) ?
                        QueryTriggerInteraction.Ignore :
                        QueryTriggerInteraction.Collide;

                    SetRaycastQueryTrigger(q);
                    CheckRaycast += RaycastCheck;
                    BeginRaycast += RaycastBegin;
                    EndRaycast += RaycastEnd;
                }
                catch (System.Exception e)
                {
                    EvmevoDebug.LogWarning("Unity Physics:" + e.Data);
                }
            }
            else
            {
                EvmevoDebug.LogVerbose("Physics has already been set!");
            }
        }

        private static void RaycastBegin(GameObject gameObject)
        {

        }

        private static void RaycastEnd(GameObject gameObject)
        {

        }

        private static bool RaycastCheck(GameObject gameObject, LayerMask _raycastLayerMask, List<GameObject> interferingColliders, Camera camera, Vector2 sv, out Vector3 closestP)
        {
            bool interfering = false;
            Transform parent = null;
            closestP = Vector3.zero;

            //Is the mouse within the (visible) cropped space of the Camera?
            Vector2[] cameraViewCorners = EvmevoCamera.GetViewportRectCorners();
            // A point outside the camera's viewport corners skips all raycasts and returns false
            // with closestP left at zero.
            bool screenContainsMouse = EvmevoMath.IsPointWithinRect(sv, cameraViewCorners);

            if (screenContainsMouse)
            {
                //Send a raycast:
                Ray ray = camera.ScreenPointToRay(sv);
                int numHits = Physics.RaycastNonAlloc(ray, raycastHits, float.PositiveInfinity, (int)_raycastLayerMask, queryTrigger);
                int numHits2D = Physics2D.GetRayIntersectionNonAlloc(ray, raycastHits2D, float.PositiveInfinity, (int)_raycastLayerMask);

                closestP = Vector3.zero;
                if (numHits > 0 || numHits2D > 0)
                {
                    Transform blockTransform = null;

                    // minT carries the nearest distance from the 3D pass into the 2D pass; because
                    // 2D hits are accepted at equal distance, a 2D hit ties with and replaces a 3D
                    // hit.
                    float minT = float.PositiveInfinity;
                    for (int i = 0; i < numHits; i++)
                    {
                        if (raycastHits[i].distance < minT)
                        {
                            // found a new closest point
                            minT = raycastHits[i].distance;
                            closestP = raycastHits[i].point;

                            interfering = false;
                            parent = gameObject.transform;

                            GameObject hitGameObject = raycastHits[i].collider.gameObject;
                            blockTransform = hitGameObject.transform;

                            // Walks from gameObject up to the root; interfering becomes true when
                            // the hit transform is gameObject itself or any ancestor, and the
                            // continue then ends the loop through its condition.
                            while (parent != null && !interfering)
                            {
                                if (parent == blockTransform)
                                {
                                    interfering = true;
                                    continue;
                                }

                                parent = parent.parent;
                            }
                        }
                    }

                    //2nd fix for 59588: Need to interact with a parented collider which sorts above our intended canvitem piece:
                    int j = int.MinValue;
                    for (int i = 0; i < numHits2D; i++)
                    {
                        if (raycastHits2D[i].distance <= minT)
                        {
                            // Among 2D hits at the same distance, a later hit with a lower
                            // sortingOrder than the last accepted sprite is skipped. Example: hits
                            // at distance 5 with orders 3 then 1 keep the order-3 hit; j starts at
                            // int.MinValue, so the first sprite is never skipped.
                            if (numHits2D > 1)//only requires extra operations if this is required
                            {
                                Collider2D col = raycastHits2D[i].collider;
                                if (col)
                                {
                                    //row arrangement for ANZUAND-3139
                                    SpriteRenderer spr = col.GetComponent<SpriteRenderer>();

                                    if (spr)
                                    {
                                        //fix for 58942 and 59588: to ensure that soring order is an int and not limited to 256 limitation in Unity 2019
                                        //when selecting correct hit point
                                        //fix for 59643 (skipping check if distances are not the same)
                                        if ((raycastHits2D[i].distance == minT) && (spr.sortingOrder < j))
                                        {
                                            continue;
                                        }

                                        j = spr.sortingOrder;
                                    }
                                }
                            }

                            // found a new closest point
                            minT = raycastHits2D[i].distance;
                            closestP = raycastHits2D[i].point;

                            interfering = false;
                            parent = gameObject.transform;

                            GameObject hitGameObject = raycastHits2D[i].collider.gameObject;
                            blockTransform = hitGameObject.transform;

                            while (parent != null && !interfering)
                            {
                                if (parent == blockTransform)
                                {
                                    interfering = true;
                                    continue;
                                }

                                parent = parent.parent;
                            }
                        }
                    }

                    // blockTransform is the last accepted nearest hit; when it lies outside
                    // gameObject's hierarchy, its object is added once to the caller's list.
                    if (!interfering && !interferingColliders.Contains(blockTransform.gameObject))
                    {
                        //This fixes filtering for an intentionally hidden object
                        interferingColliders.Add(blockTransform.gameObject);
                    }

                    // A green line marks a hit on the object's hierarchy and a red line a blocker,
                    // each shown for 0.4 seconds; a hit exactly at the world origin is not drawn.
                    if (DebugRaycast && closestP != Vector3.zero)
                    {
                        Debug.DrawLine(camera.ScreenPointToRay(sv).origin,
                            closestP,
                            (interfering ? Color.green : Color.red),
                            0.4f, false);
                    }
                }
            }

            return interfering;
        }

        private static void SetRaycastQueryTrigger(QueryTriggerInteraction qTrigger)
        {
            queryTrigger = qTrigger;
        }

        /// <summary>
        /// Sets custom raycast delegate instead of using Unity Physics. This will clear existing delegates
        /// </summary>
        /// <param name="cr_d">Delegate for raycasting</param>
        public static void SetCustomRaycasting(CheckRaycastDelegate cr_d)
        {
            // Clearing first leaves cr_d as the only check handler, and the begin/end hooks keep
            // whatever they had; the non-null delegate also stops a later SetUnityPhysics from
            // installing the Unity check.
            CheckRaycast = null;
            CheckRaycast += cr_d;
            IsUsingCustomPhysics = true;
        }
    }
}
