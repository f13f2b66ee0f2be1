using System;
using UnityEngine;

namespace evmevo
{
	/// <summary>
	/// This class reads the Utilities status messaging. Example status message:
	/// {"version":1,"type":"riggs_status","subtype":"limits","data":{"min_visibility":10,"min_viewability":20,"max_angle":55}}
	/// min_visibility = the minimum percent of the mesh that the maximum overlap of screens rectangles pixels need to overlap to count as a successful start if play
	/// min_viewability = the minimum percent of the mesh that the maximum visible screens rectangles pixels need to cover to count as a successful start if play
	/// max_angle = the maximum angle of the mesh to the screen to count as a successful start of play
	/// </summary>
	static class LimitsUtility
	{
		[Serializable]
		class LimitsInfo
		{
			public float min_viewability = 0;
			public float min_visibility = 0;
			public float max_angle = 55;
		}

		static LimitsInfo limitsInfo = null;

		#region Public methods

		public static void Initialize()
		{	
			// Setup listener function
			LegacyNativeMessageReader.OnStatusEvent += OnLegacyStatusEvent;
		}

		public static void UnInitialize()
		{
			// Remove listener function
			LegacyNativeMessageReader.OnStatusEvent -= OnLegacyStatusEvent;
		}

		#endregion

		#region Private methods

		static private void OnLegacyStatusEvent(Message m)
		{
			if (m.subtype == "limits")
			{
				limitsInfo = (LimitsInfo)EvmevoJsonUtility.JsonDeserializer (typeof(LimitsInfo), m.data);
			}
		}

		#endregion

		#region Getter Methods

		static public float GetMinVisibility()
		{
			if (limitsInfo != null) {
				return limitsInfo.min_visibility;
			}
			return 0;
		}

		static public float GetMinViewability()
		{
			if (limitsInfo != null) {
				return limitsInfo.min_viewability;
			}
			return 0;
		}

		static public float GetMaxAngle()
		{
			if (limitsInfo != null) {
				return limitsInfo.max_angle;
			}
			return 180;
		}

		#endregion
    } 
}
