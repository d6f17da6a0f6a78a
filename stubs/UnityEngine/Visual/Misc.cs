// Stand-in for the Unity engine (UnityEngine.GUI, GUISkin, GUIStyle, TextAnchor, Gizmos, AndroidJavaObject/Class, DrivenRectTransformTracker):
// immediate-mode debug drawing and Android calls do nothing; Java calls return default values.
using System;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public class GUIStyle
	{
	}

	public sealed class GUISkin : ScriptableObject
	{
		GUIStyle m_box = new GUIStyle();

		public GUIStyle box { get { return m_box; } set { m_box = value; } }
	}

	public class GUI
	{
		static GUISkin s_skin;

		public static GUISkin skin
		{
			get
			{
				if (s_skin == null) s_skin = ScriptableObject.CreateInstance<GUISkin>();
				return s_skin;
			}
			set { s_skin = value; }
		}

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	[Flags]
	public enum DrivenTransformProperties
	{
		None = 0,
		All = -1,
		AnchoredPositionX = 2,
		AnchoredPositionY = 4,
		AnchoredPositionZ = 8,
		Rotation = 16,
		ScaleX = 32,
		ScaleY = 64,
		ScaleZ = 128,
		AnchorMinX = 256,
		AnchorMinY = 512,
		AnchorMaxX = 1024,
		AnchorMaxY = 2048,
		SizeDeltaX = 4096,
		SizeDeltaY = 8192,
		PivotX = 16384,
		PivotY = 32768,
		AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
		AnchoredPosition3D = AnchoredPosition | AnchoredPositionZ,
		Scale = ScaleX | ScaleY | ScaleZ,
		AnchorMin = AnchorMinX | AnchorMinY,
		AnchorMax = AnchorMaxX | AnchorMaxY,
		Anchors = AnchorMin | AnchorMax,
		SizeDelta = SizeDeltaX | SizeDeltaY,
		Pivot = PivotX | PivotY
	}

	// Only the editor uses the driven-property marks (to lock inspector fields).
	public struct DrivenRectTransformTracker
	{
		public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
		public void Clear() { }
	}
}
