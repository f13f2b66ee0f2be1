using UnityEngine;

namespace evmevo
{
    //A static class that provides mesh collider calculations
    internal static class MeshCalc
    {
        //Detects the square edges of given raycasted mesh from the camera. In 2D screen space.
        public static Rect DetectEdgesRect(Transform transform, Mesh mesh)
        {
            Vector3[] meshSpacePoints = new Vector3[8];

            Rect edgeRect = new Rect();
            {
                Bounds bounds = mesh.bounds;

                Vector3 center = bounds.center, extents = bounds.extents;
                meshSpacePoints[0] = new Vector3(center.x - extents.x, center.y + extents.y, center.z - extents.z);  // front top left     f1
                meshSpacePoints[1] = new Vector3(center.x + extents.x, center.y + extents.y, center.z - extents.z);  // front top right    f2
                meshSpacePoints[2] = new Vector3(center.x - extents.x, center.y - extents.y, center.z - extents.z);  // front bottom left  f3
                meshSpacePoints[3] = new Vector3(center.x + extents.x, center.y - extents.y, center.z - extents.z);  // front bottom right f4
                meshSpacePoints[4] = new Vector3(center.x - extents.x, center.y + extents.y, center.z + extents.z);  // back top left      b1
                meshSpacePoints[5] = new Vector3(center.x + extents.x, center.y + extents.y, center.z + extents.z);  // back top right     b2
                meshSpacePoints[6] = new Vector3(center.x - extents.x, center.y - extents.y, center.z + extents.z);  // back bottom left   b3
                meshSpacePoints[7] = new Vector3(center.x + extents.x, center.y - extents.y, center.z + extents.z);  // back bottom right  b4

                meshSpacePoints[0] = transform.TransformPoint(meshSpacePoints[0]);
                meshSpacePoints[1] = transform.TransformPoint(meshSpacePoints[1]);
                meshSpacePoints[2] = transform.TransformPoint(meshSpacePoints[2]);
                meshSpacePoints[3] = transform.TransformPoint(meshSpacePoints[3]);
                meshSpacePoints[4] = transform.TransformPoint(meshSpacePoints[4]);
                meshSpacePoints[5] = transform.TransformPoint(meshSpacePoints[5]);
                meshSpacePoints[6] = transform.TransformPoint(meshSpacePoints[6]);
                meshSpacePoints[7] = transform.TransformPoint(meshSpacePoints[7]);

                float xMin = float.MaxValue;//left-most point
                float xMax = float.MinValue;//right-most point
                float yMin = float.MaxValue;//bottom-most point
                float yMax = float.MinValue;//top-most point

                for (int i = 0; i < 8; i++)
                { 
                    Vector3 viewportPoint = EvmevoCamera.WorldToDisplay(meshSpacePoints[i]);  //this gets us the position in screen-space like we'd use for GUI/sprite elements

                    xMin = Mathf.Min(xMin, viewportPoint.x);
                    xMax = Mathf.Max(xMax, viewportPoint.x);
                    yMin = Mathf.Min(yMin, viewportPoint.y);
                    yMax = Mathf.Max(yMax, viewportPoint.y);
                }
                edgeRect.x = xMin;
                edgeRect.y = yMin;
                edgeRect.width = xMax - xMin;
                edgeRect.height = yMax - yMin;
            }

            return edgeRect;
        }
    }
}
