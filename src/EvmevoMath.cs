using UnityEngine;
using System.Collections.Generic;

namespace evmevo
{
	static class EvmevoMath
	{
		private static List<Vector2> _inputList = new List<Vector2> (8);
		private static List<Vector2> _outputList = new List<Vector2> (8);

		private const int _raycastScanWidth = 4;
		private const int _raycastScanHeight = 4;

		private const float _maxViewingAngle = 55.0f;

		/// <summary>
		/// Performs a vector lerp based on a cubic formulat based on 4 points of control
		/// </summary>
		/// <returns>The curve.</returns>
		/// <param name="a">First Point.</param>
		/// <param name="b">Second Point.</param>
		/// <param name="c">Third Point.</param>
		/// <param name="d">Four Point.</param>
		/// <param name="tValue">T value of the testing position vaue between 0 and 1.</param>

		public static Vector3 CubicCurve(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float tValue)
		{
			Vector3 ab = QuadraticCurve(a, b, c, tValue);
			Vector3 bc = QuadraticCurve(b, c, d, tValue);

			return Lerp(ab, bc, tValue);
		}

		/// <summary>
		/// Performs a vector lerp on a quadtratic formula based on 3 points of controls
		/// </summary>
		/// <returns>The curve.</returns>
		/// <param name="a">First Point.</param>
		/// <param name="b">Second Point.</param>
		/// <param name="c">Third Point.</param>
		/// <param name="tValue">T value of the testing position vaue between 0 and 1.</param>
		public static Vector3 QuadraticCurve(Vector3 a, Vector3 b, Vector3 c, float tValue )
		{
			Vector3 ab = Lerp(a, b, tValue);
			Vector3 bc = Lerp(b, c, tValue);

			return Lerp(ab, bc, tValue);
		}

		/// <summary>
		/// Linear vector based interpolation formula
		/// </summary>
		/// <returns>The lerp.</returns>
		/// <param name="a">Start point.</param>
		/// <param name="b">End point.</param>
		/// <param name="tValue">T value of the testing position vaue between 0 and 1.</param>
		public static Vector3 Lerp(Vector3 a, Vector3 b, float tValue)
		{
			return a + (b - a) * tValue;
		}
		/// <summary>
		/// Calculates the placement angle of the Mesh.
		/// These calculations assume a rectangular shaped plane in 3D space facing towards a Perspective Camera
		/// </summary>
		/// <returns>The placement angle.</returns>
		public static float CalculatePlacementAngle(Camera camera, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
		{
			float result;
			var cameraForward = camera.transform.forward;
			var planeForward = -GetForwardNormalFrom3Points(p0, p1, p3);

			var dotProductAngle = Vector3.Angle(cameraForward, planeForward);

			if (camera.orthographic) {
				result = dotProductAngle;
			} else {
				var cameraPos = camera.transform.position;
				var planeCenterPos = (p0+p1+p2+p3)/4.0f;

				var oppositeDotAngle = Vector3.Angle(-planeForward, -(planeCenterPos-cameraPos));
				var shiftAngle = Vector3.Angle(planeCenterPos-cameraPos, cameraForward);

				if (shiftAngle != 0) 
				{
					if (dotProductAngle <= oppositeDotAngle) {
						if (oppositeDotAngle <= shiftAngle) {
							result = _maxViewingAngle * (dotProductAngle / (shiftAngle + _maxViewingAngle));
						} else {
							var t = (oppositeDotAngle - shiftAngle) / (_maxViewingAngle - shiftAngle);
							t = Mathf.Min(1.0f, Mathf.Max(0.0f, t));
							result = t*oppositeDotAngle + (1.0f-t)*dotProductAngle; 
						}
					} else {
						if (oppositeDotAngle <= shiftAngle) {
							result = _maxViewingAngle * (dotProductAngle / (shiftAngle + _maxViewingAngle));
						} else {
							var t = (oppositeDotAngle - shiftAngle) / (_maxViewingAngle - shiftAngle);
							t = Mathf.Min(1.0f, Mathf.Max(0.0f, t));
							result = t*oppositeDotAngle + (1.0f-t)*(_maxViewingAngle * (dotProductAngle / (shiftAngle + _maxViewingAngle))); 
						}	
					}
				} else {
					result = oppositeDotAngle;
				}
			}
			return result;
		}

		private static Vector3 GetForwardNormalFrom3Points(Vector3 p0, Vector3 p1, Vector3 p2)
		{
			var vector0 = p0 - p1;
			var vector1 = p0 - p2;
			var forwardNormal = Vector3.Cross(vector0, vector1).normalized;

			return forwardNormal;

		}

		/// <summary>
		/// Calculates the screen score. It returns the visible fraction of the screen area.
		/// </summary>
		/// <returns>The screen score.</returns>
		/// <param name="clockwisePoints">Clockwise points.</param>
		/// <param name="screenCorners">Screen corners.</param>
		public static double CalculateScreenScore(List<Vector2> clockwisePoints, Vector2[] screenCorners)
		{
			List<Vector2> areaPoints = GetAreaPoints(clockwisePoints, screenCorners);
			var visibleArea = CalculatePolygonArea(areaPoints);
			
			var width = screenCorners[1].x - screenCorners[0].x;
			var height = screenCorners[1].y - screenCorners[2].y;
			
			var areaScreen = width * height;
			
			var completePercentage = visibleArea / areaScreen;
			
			return completePercentage;
		}
		
		/// <summary>
		/// Gets a new screen polygon that is the intersection area between the camera polygon and the Quad in 3D placement position.
		/// </summary>
		/// <returns>The area points.</returns>
		/// <param name="placementCorners">Placement corners.</param>
		/// <param name="screenCorners">Screen corners.</param>
		private static List<Vector2> GetAreaPoints(List<Vector2> placementCorners, Vector2[] screenCorners)
		{
			_inputList.Clear();
			_outputList.Clear();
			
			_outputList.AddRange(placementCorners);
			
			for (var i = 0 ; i < screenCorners.Length; i++)
			{
				_inputList.Clear();
				
				_inputList.AddRange(_outputList);
				_outputList.Clear();
				
				if (_inputList.Count == 0)
				{
					break;
				}
				
				var vertex0 = screenCorners[i];
				var vertex1 = screenCorners[(i+1)%screenCorners.Length];
				
				var startVertex = _inputList[_inputList.Count - 1];
				
				foreach (var point in _inputList)
				{
					var isInsideBounds = Cross(vertex0, vertex1, point) < 0;
					var wasInsideBounds = Cross(vertex0, vertex1, startVertex) < 0;
					
					if (isInsideBounds)
					{
						if (!wasInsideBounds)
						{
							//calculate intersection point
							var intersection1 = GetLinesIntersection(startVertex, point, vertex0, vertex1);
							_outputList.Add(intersection1);
						}
						_outputList.Add(point);
					}
					else if (wasInsideBounds)
					{
						var intersection2 = GetLinesIntersection(startVertex, point, vertex0, vertex1);
						
						_outputList.Add(intersection2);
					}
					
					startVertex = point;
				}
			}

			return _outputList;
		}

		/// <summary>
		/// Gets the lines intersection.
		/// </summary>
		/// <returns>The lines intersection.</returns>
		/// <param name="line1From">Line1 from.</param>
		/// <param name="line1To">Line1 to.</param>
		/// <param name="line2From">Line2 from.</param>
		/// <param name="line2To">Line2 to.</param>
		private static Vector2 GetLinesIntersection(Vector2 line1From, Vector2 line1To, Vector2 line2From, Vector2 line2To)
		{
			var A1 = line1From.x * line1To.y - line1From.y * line1To.x;
			var B1 = line2From.x - line2To.x;
			var C1n = line1From.x - line1To.x;
			
			var C0 = line2From.x * line2To.y - line2From.y * line2To.x;
			var A0 = line2From.y - line2To.y;
			var B0 = line1From.y - line1To.y;
			
			var den = C1n * A0 - B0 * B1;
			
			var xNominator = A1 * B1 - C1n * C0;
			var yNominator = A1 * A0 - B0 * C0;
						
			var xPos = xNominator / den;
			var yPos = yNominator / den;
			
			Vector2 intersection;
			
			intersection.x = xPos;
			intersection.y = yPos;
			
			return intersection;
		}

		/// <summary>
		/// Calculates the polygon area.
		/// </summary>
		/// <returns>The polygon area.</returns>
		/// <param name="clockwiseScreenPoints">Clockwise screen points.</param>
		private static float CalculatePolygonArea(List<Vector2> clockwiseScreenPoints)
		{
			float xSum = 0f;
			float ySum = 0f;
			
			var totalVertices = clockwiseScreenPoints.Count;
			
			for (int i = 0; i < totalVertices; i++)
			{
				var currentIndex = (i+1) % totalVertices;
				xSum += clockwiseScreenPoints[i].x * clockwiseScreenPoints[currentIndex].y;
				ySum += clockwiseScreenPoints[i].y * clockwiseScreenPoints[currentIndex].x;
			}
			
			var area = Mathf.Abs(xSum - ySum) * 0.5f;
			
			return area;
		}

		/// <summary>
		/// Calculates the 2D cross product of the vectors from point o to a and from point o to b.
		/// Its sign tells on which side of the line a to b point o lies.
		/// </summary>
		/// <returns>The cross product.</returns>
		/// <param name="a">Line start point.</param>
		/// <param name="b">Line end point.</param>
		/// <param name="o">Tested point.</param>
		private static float Cross(Vector2 a, Vector2 b, Vector2 o)
		{
			return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
		}
	
		/// <summary>
	    /// Checks if all the mesh normals are equal, i.e. the mesh is a flat plane.
	    /// </summary>
	    /// <returns><c>true</c>, if the mesh is a flat plane, <c>false</c> otherwise.</returns>
	    /// <param name="normals">Normals.</param>
		public static bool IsMeshFlatPlane(Vector3[] normals)
		{ 
			for (int i = 1; i < normals.Length; i++) {  
				var normal = normals[i]; 
				var lastNormal = normals[i - 1];  
				if (lastNormal != normal) {  
					return false;
				}  
			}  
			
			return true;
		}

		/// <summary>
		/// Gets the mesh bounding box.
		/// </summary>
		/// <returns>The mesh bounding box.</returns>
		/// <param name="meshVertices">Mesh vertices.</param>
		public static Vector3[] GetMeshBoundingBox(Vector3[] meshVertices)
		{
			float minX = float.MaxValue;
			float maxX = float.MinValue;
			
			float minY = float.MaxValue;
			float maxY = float.MinValue;
			
			float minZ = float.MaxValue;
			float maxZ = float.MinValue;
			
			foreach (var vertex in meshVertices)
			{
				if (vertex.x < minX)
				{
					minX = vertex.x;
				}
				if (vertex.y < minY)
				{
					minY = vertex.y;
				}
				if (vertex.x > maxX)
				{
					maxX = vertex.x;
				}
				if (vertex.y > maxY)
				{
					maxY = vertex.y;
				}
				if (vertex.z > maxZ)
				{
					maxZ = vertex.z;
				}
				if (vertex.z < minZ)
				{
					minZ = vertex.z;
				}
			}
			var corners = new Vector3[4];
			
			corners[0] = new Vector3(minX, maxY, maxZ);
			corners[1] = new Vector3(maxX, maxY, maxZ);
			corners[2] = new Vector3(maxX, minY, minZ);
			corners[3] = new Vector3(minX, minY, minZ);
			
			return corners;
		}

		/// <summary>
		/// Gets the flat mesh direction.
		/// </summary>
		/// <returns>The flat mesh direction.</returns>
		/// <param name="flatMeshCorners">Flat mesh corners.</param>
		public static  Vector3 GetFlatMeshDirection(Vector3[] flatMeshCorners)
		{
			var correctDirection = CalculateNormal(flatMeshCorners[0], flatMeshCorners[1], flatMeshCorners[2]);
			
			var reverseDirection = -correctDirection;
			return reverseDirection;
		}
		
		/// <summary>
		/// Calculates the normal.
		/// </summary>
		/// <returns>The normal.</returns>
		/// <param name="v0">V0.</param>
		/// <param name="v1">V1.</param>
		/// <param name="v2">V2.</param>
		private static Vector3 CalculateNormal(Vector3 v0, Vector3 v1, Vector3 v2)
		{
			var v10 = v1 - v0;
			var v20 = v2 - v0;
			return Vector3.Cross(v10, v20).normalized;
		}


		/// <summary>
		/// Gets the width of the scan raycast.
		/// </summary>
		/// <value>The width of the scan raycast.</value>
		public static int RaycastScanWidth
		{
			get { return _raycastScanWidth; }
		}
		
		/// <summary>
		/// Gets the height of the raycast scan.
		/// </summary>
		/// <value>The height of the raycast scan.</value>
		public static int RaycastScanHeight
		{
			get { return _raycastScanHeight; }
		}

		/// <summary>
		/// Distributes"n*m"s points on the plane.
		/// </summary>
		/// <returns>The points on plane.</returns>
		/// <param name="planeCorners">Plane corners.</param>
		public static Vector3[] DistributePointsOnPlane(Vector3[] planeCorners)
		{
			int counter = 0;
			
			var u = planeCorners[1] - planeCorners[0];
			var v = planeCorners[3] - planeCorners[0];
			
			var points = new Vector3[_raycastScanWidth * _raycastScanHeight];
			
			for (int j =0; j < _raycastScanHeight; j++)
			{
				var t = (j+0.5f) / _raycastScanHeight;
				for (int i = 0; i < _raycastScanWidth; i++)
				{
					var s = (i+0.5f)/ _raycastScanWidth;
					
					var result = (u * s)  + planeCorners[0] + v * t;
					points[counter] = result;
					counter++;
				}
			}
			
			return points;
		}

		/// <summary>
		/// Determines if is point within rect the specified point corners.
		/// </summary>
		/// <returns><c>true</c> if is point within rect the specified point corners; otherwise, <c>false</c>.</returns>
		/// <param name="point">Point.</param>
		/// <param name="corners">Corners.</param>
		public static bool IsPointWithinRect(Vector2 point, Vector2[] corners)
		{
			bool isWithinRect = false;
			
			if (corners.Length == 4)
			{
				isWithinRect = (point.x >= corners[3].x 
				                && point.x <= corners[1].x 
				                && point.y >= corners[3].y 
				                && point.y <= corners[1].y);
			}
			
			return isWithinRect;
		}

		/// <summary>
		/// Retrieves the corrected transform scale
		/// </summary>
		/// <returns>Corrected scale</returns>
		/// <param name="currentLocalScale">Current local scale</param>
		/// <param name="currentLossyScale">Current lossy scale</param>
		/// <param name="desiredLossyScale">Desired lossy scale</param>
		public static Vector3 AdjustLocalScaleToWorldSpace(Vector3 currentLocalScale, 
		                                                   Vector3 currentLossyScale, 
		                                                   Vector3 desiredLossyScale)
		{
			Vector3 aspectTextureScale =  new Vector3(currentLossyScale.x != 0 ? currentLocalScale.x * (desiredLossyScale.x / currentLossyScale.x) : desiredLossyScale.x,
			                                          currentLossyScale.y != 0 ? currentLocalScale.y * (desiredLossyScale.y / currentLossyScale.y) : desiredLossyScale.y,
			                                          currentLossyScale.z != 0 ? currentLocalScale.z * (desiredLossyScale.z / currentLossyScale.z) : desiredLossyScale.z);
			
			return aspectTextureScale;
		}

		/// <summary>
		/// Determines if is rectangle facing opposite direction the specified meshScreenCornerPoints.
		/// </summary>
		/// <returns><c>true</c> if is rectangle facing opposite direction the specified meshScreenCornerPoints; otherwise, <c>false</c>.</returns>
		/// <param name="meshScreenCornerPoints">Mesh screen corner points.</param>
		public static bool IsRectangleFacingOppositeDirection(List<Vector2> meshScreenCornerPoints)
		{
			var a = meshScreenCornerPoints[0] - meshScreenCornerPoints[1];
			var b = meshScreenCornerPoints[0] - meshScreenCornerPoints[3];
			var crossProduct = a.x*b.y - a.y*b.x;
			
			bool isRectangleOppositeDir = Mathf.Sign(crossProduct) < 0;
			
			return isRectangleOppositeDir;
		}
	}
}
